/*
 * Tests for the ElleRel layer started in the host scene: startup and per-step updating, hands
 * following the XR hand devices, grasp and release events, forced and blocked releases, and haptic
 * pulses. Each test first calls Start, which builds a Session and reads the rig's avatar id, and
 * then types device and wait lines through Run. Controller events are reached through the
 * VG_Controller type and so outlive any one test. Record and the full-release test therefore queue
 * a removal for each listener, and Dispose runs these removals. Hand status objects are kept and
 * read again after later steps, so they reflect the hand's current state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElleRel;
using Host;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using RC = ElleRel.VG_Core.vgsReturnCode;

/// <summary>
/// The ElleRel layer started in the host's scene: the hand rig driven by the XR hand devices,
/// grasping, releasing and haptics, through the host's lines.
/// </summary>
public class ElleRelStartTests : IDisposable
{
    /// <summary>
    /// Shared with the Session. Run returns only the part written during the call.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Each entry removes a listener added during the test. Dispose runs them all.
    /// </summary>
    readonly List<Action> unsubscribe = new List<Action>();
    Session s;
    /// <summary>
    /// Zero until Start runs. Every test calls Start before using it.
    /// </summary>
    int avatar;

    /// <summary>
    /// The avatar id is the instance id of the rig's SkinnedMeshRenderer, which the controller
    /// calls take.
    /// </summary>
    Session Start()
    {
        s = new Session(log);
        avatar = s.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID();
        return s;
    }

    public void Dispose()
    {
        unsubscribe.ForEach(a => a());
    }

    /// <summary>Runs the lines; returns what they printed.</summary>
    string Run(params string[] lines)
    {
        // Marks where this call's output begins in the log.
        int at = log.GetStringBuilder().Length;
        foreach (var line in lines) s.Run(line);
        return log.ToString().Substring(at);
    }

    Transform T(string name) => s.Find(name).transform;

    /// <summary>
    /// Returns the hand's status object. Tests keep it and read it again after later steps.
    /// </summary>
    VG_HandStatus Hand(VG_HandSide side) => VG_Controller.GetHand(avatar, side);

    /// <summary>Records which objects the event was raised for, until the test ends.</summary>
    List<Transform> Record(UnityEvent<VG_HandStatus> e)
    {
        var seen = new List<Transform>();
        // Stores the hand's selected object at the moment the event fires.
        UnityAction<VG_HandStatus> a = h => seen.Add(h.m_selectedObject);
        e.AddListener(a);
        unsubscribe.Add(() => e.RemoveListener(a));
        return seen;
    }

    /// <summary>
    /// The default tolerance is 1 mm. The throw test passes wider ones.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
    }

    // ---- one test per job ----

    [Fact]
    public void Start_InitializesRegistersAndStepsWhileTheMainScriptIsEnabled()
    {
        // The listeners only count, so they may stay after the test.
        int pre = 0, post = 0;
        VG_Controller.OnPreUpdate.AddListener(() => pre++);
        VG_Controller.OnPostUpdate.AddListener(() => post++);
        // Started after the counters are attached, so the startup steps are counted too until the
        // reset below.
        Start();

        Assert.Contains("Initialized ElleRel SDK (version 1.7.0-free).", log.ToString());
        Assert.Contains("[ElleRel] Registered avatar (#1) with id: " + avatar + ".", log.ToString());
        // OnInitialize is raised exactly once at startup.
        Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("Event: VG_Controller.OnInitialize"));
        // This avatar's hands are listed left first, then right, as their wrist transforms.
        Assert.Equal(new[] { T("Wrist_L"), T("Wrist_R") }, VG_Controller.GetHands().Where(h => h.m_avatarID == avatar).Select(h => h.m_hand));
        Assert.Equal(new[] { "Ball", "Cube", "Drawer" }, VG_Controller.GetSelectableObjects().Select(t => t.name).OrderBy(n => n));

        // 0.1 s is five physics steps.
        (pre, post) = (0, 0);
        Run("wait 0.1");
        Assert.Equal((5, 5), (pre, post));
        // Disabling the main script stops the pre and post updates. Enabling it resumes them, and
        // destroying it leaves the controller disabled after one step.
        var main = s.Find("ElleRel").GetComponent<MyElleRel>();
        main.enabled = false;
        Run("wait 0.1");
        Assert.Equal((5, 5), (pre, post));
        main.enabled = true;
        Run("wait 0.1");
        Assert.Equal((10, 10), (pre, post));
        UnityEngine.Object.Destroy(main);
        Run("step");
        Assert.False(VG_Controller.IsEnabled());
    }

    [Fact]
    public void Hands_FollowTheDeviceAndItsTrigger()
    {
        Start();
        // The sensor is on from the first physics step that the device tracks.
        Run("hand left 9.7 1 0", "step");
        Near(new Vector3(9.7f, 1f, 0f), T("Wrist_L").position);
        // The finger's offset from the wrist is taken before the move. With identity device
        // rotation the finger keeps it at the new position.
        Vector3 finger = T("Index2_R").position - T("Wrist_R").position;
        Run("hand right 10.3 1.1 0.2 grab 0.3", "wait 0.1");
        Near(new Vector3(10.3f, 1.1f, 0.2f), T("Wrist_R").position);
        Near(new Vector3(10.3f, 1.1f, 0.2f) + finger, T("Index2_R").position);
        // The trigger value 0.3 comes back as the grab strength, to 3 decimals.
        Assert.Equal(0.3f, VG_Controller.GetGrabStrength(avatar, VG_HandSide.RIGHT), 3);
    }

    [Fact]
    public void HandStatus_ReportsModeSelectionStrengthAndHolders()
    {
        Start();
        Run("hand right 10 1 0 grab 0.2", "wait 0.1");
        var hand = Hand(VG_HandSide.RIGHT);
        // Looking the hand up by its wrist transform gives the same status object.
        Assert.Same(hand, VG_Controller.GetHand(T("Wrist_R")));
        // A light 0.2 grab selects the nearby Cube but leaves the hand EMPTY, not holding.
        Assert.Equal((VG_InteractionMode.EMPTY, T("Cube"), 0.2f), (hand.m_mode, hand.m_selectedObject, hand.m_grabStrength));

        // The game's own strength overrides the device's until the next step.
        VG_Controller.SetExternalGrabStrength(avatar, VG_HandSide.RIGHT, 0.9f);
        // Runs one update directly. 0.7 matches the change 0.9 − 0.2 from the previous strength.
        VG_Controller.IsolatedUpdate();
        Assert.Equal(0.9f, VG_Controller.GetGrabStrength(avatar, VG_HandSide.RIGHT), 3);
        Assert.Equal(0.7f, VG_Controller.GetGrabVelocity(avatar, VG_HandSide.RIGHT), 3);

        // A full grab with the hand raised makes the hand hold the Cube, and the Cube counts as
        // lifted with this avatar's right hand as its only holder.
        Run("hand right 10 1.2 0 grab 1", "wait 0.1");
        Assert.True(hand.IsHolding());
        Assert.True(VG_Controller.IsLiftingObject(T("Cube")));
        VG_Controller.GetGraspingAvatars(T("Cube"), out var holders);
        Assert.Equal(new[] { new KeyValuePair<int, VG_HandSide>(avatar, VG_HandSide.RIGHT) }, holders);
    }

    [Fact]
    public void Grasp_HoldsTheNearObjectReleasesItAndThrowsABody()
    {
        Start();
        var grasped = Record(VG_Controller.OnObjectGrasped);
        var released = Record(VG_Controller.OnObjectReleased);
        var fully = Record(VG_Controller.OnObjectFullyReleased);
        // The hand grasps at (10, 1, 0) and moves to (10, 1.3, 0.1), and the Cube follows it
        // there.
        Run("hand right 10 1 0 grab 1", "wait 0.1", "hand right 10 1.3 0.1 grab 1", "wait 0.1");
        Assert.Equal(new[] { T("Cube") }, grasped);
        Near(new Vector3(10f, 1.3f, 0.1f), T("Cube").position);
        // Letting go raises both release events once. 0.1 s after the hand has moved away, the
        // Cube is still where it was released.
        Run("hand right 10 1.3 0.1 grab 0", "wait 0.1", "hand right 10 1 0", "wait 0.1");
        Assert.Equal(new[] { T("Cube") }, released);
        Assert.Equal(new[] { T("Cube") }, fully);
        Near(new Vector3(10f, 1.3f, 0.1f), T("Cube").position);

        // The Ball is held through a joint; moving 1.2 m/s along x it leaves at twice that (throw scale 2).
        Run("hand right 10.5 1 0 grab 1", "wait 0.1");
        // Fifteen steps of 0.02 m move the hand from 10.5 to 10.8. The tolerance allows the Ball
        // to trail by about one step.
        for (int i = 1; i <= 15; i++) Run(FormattableString.Invariant($"hand right {10.5f + i * 0.02f} 1 0 grab 1"), "step");
        Near(new Vector3(10.8f, 1f, 0f), T("Ball").position, 0.021f);
        Run("hand right 10.8 1 0 grab 0", "wait 0.1");
        Near(new Vector3(2.4f, 0f, 0f), T("Ball").GetComponent<Rigidbody>().linearVelocity, 0.1f);
    }

    [Fact]
    public void Grasp_JumpSwitchForceReleaseAndBlockRelease()
    {
        Start();
        // A hand far from every object grasps nothing.
        Run("hand left 9 1 0 grab 1", "wait 0.1");
        // The status object is kept and read again after each grasp and release below.
        var hand = Hand(VG_HandSide.LEFT);
        Assert.Equal(VG_InteractionMode.EMPTY, hand.m_mode);
        Assert.Null(hand.m_selectedObject);

        // A jump grasp takes hold from far away.
        Assert.Equal(RC.SUCCESS, VG_Controller.JumpGraspObject(avatar, VG_HandSide.LEFT, T("Cube")));
        Run("wait 0.1");
        Assert.Equal((true, T("Cube")), (hand.IsHolding(), hand.m_selectedObject));
        // Switching swaps the held object for the Ball.
        Assert.Equal(RC.SUCCESS, VG_Controller.SwitchGraspObject(avatar, VG_HandSide.LEFT, T("Ball")));
        Run("wait 0.1");
        Assert.Equal((true, T("Ball")), (hand.IsHolding(), hand.m_selectedObject));

        // While release is blocked, letting go of the trigger does not release.
        VG_Controller.SetBlockReleaseObject(avatar, VG_HandSide.LEFT, true);
        Run("hand left 9 1 0 grab 0", "wait 0.1");
        Assert.True(hand.IsHolding());
        // Unblocking lets the already released trigger take effect on the next steps.
        VG_Controller.SetBlockReleaseObject(avatar, VG_HandSide.LEFT, false);
        Run("wait 0.1");
        Assert.False(hand.IsHolding());

        // Each overload lets go of a held object, though the trigger stays pressed.
        Run("hand left 9 1 0 grab 1");
        foreach (Func<RC> release in new Func<RC>[] {
            () => VG_Controller.ForceReleaseObject(avatar, VG_HandSide.LEFT),
            () => VG_Controller.ForceReleaseObject(avatar),
            () => VG_Controller.ForceReleaseObject(T("Cube")) })
        {
            // The Cube is jump grasped again before each overload, so each one starts from a hold.
            VG_Controller.JumpGraspObject(avatar, VG_HandSide.LEFT, T("Cube"));
            Run("wait 0.1");
            Assert.True(hand.IsHolding());
            Assert.Equal(RC.SUCCESS, release());
            Run("wait 0.1");
            Assert.False(hand.IsHolding());
        }

        // The rig is not a graspable object, so both calls answer ARGUMENT_ERROR.
        Assert.Equal(RC.ARGUMENT_ERROR, VG_Controller.JumpGraspObject(avatar, VG_HandSide.LEFT, T("Rig")));
        Assert.Equal(RC.ARGUMENT_ERROR, VG_Controller.SwitchGraspObject(avatar, VG_HandSide.LEFT, T("Rig")));
    }

    [Fact]
    public void Haptics_PulseTheHandDeviceOnGraspAndRelease()
    {
        Start();
        // The grasp and the release each send the same pulse line to the right device.
        Assert.Contains("Haptics: right 0.5 0.015", Run("hand right 10 1 0 grab 1", "wait 0.1"));
        Assert.Contains("Haptics: right 0.5 0.015", Run("hand right 10 1 0 grab 0", "wait 0.1"));
        // The left device never pulses.
        Assert.DoesNotContain("Haptics: left", log.ToString());
    }

    [Fact]
    public void Haptics_OnePulsePerEventAfterTheLayerRestarts()
    {
        Start();
        // The fade reloads the scene and restarts the layer. A single pulse line for one grasp
        // shows that the restart did not leave a second handler behind.
        string grasp = Run("call SceneFader.LoadSceneWithFade Room", "wait 1", "hand right 10 1 0 grab 1", "wait 0.1");
        Assert.Single(grasp.Split('\n'), l => l.StartsWith("Haptics: right"));
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void Release_AfterAShortStillHoldGivesNoVelocity()
    {
        // The throw velocity is measured from where the object was grasped, not from an old pose.
        Start();
        // 0.06 s is three steps with the hand still before release, so the Ball leaves with no
        // speed.
        Run("hand right 10.5 1 0 grab 1", "wait 0.06", "hand right 10.5 1 0 grab 0", "wait 0.1");
        Near(Vector3.zero, T("Ball").GetComponent<Rigidbody>().linearVelocity);
    }

    [Fact]
    public void FullRelease_GoesToTheHandThatHeldTheObject()
    {
        // The left hand only has the Cube selected; the right hand holds and lets go of it.
        Start();
        var sides = new List<VG_HandSide>();
        // Records which hand each full-release event reports.
        UnityAction<VG_HandStatus> a = h => sides.Add(h.m_side);
        VG_Controller.OnObjectFullyReleased.AddListener(a);
        unsubscribe.Add(() => VG_Controller.OnObjectFullyReleased.RemoveListener(a));
        // The left hand's light grab selects the Cube without holding it, while the right hand
        // grasps it.
        Run("hand left 10 1 0 grab 0.2", "hand right 10 1 0 grab 1", "wait 0.1");
        Assert.Equal(T("Cube"), Hand(VG_HandSide.LEFT).m_selectedObject);
        Run("hand right 10 1 0 grab 0", "wait 0.1");
        // Only the right hand, which held the Cube, receives the event.
        Assert.Equal(new[] { VG_HandSide.RIGHT }, sides);
    }
}
