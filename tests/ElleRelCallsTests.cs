/*
 * Drives ElleRel's VG_Controller through the host Session's text command line and checks both what
 * it prints and what it does to the scene's rig, Cube, Ball and Drawer. xUnit builds a new
 * instance of the class for every test, so each test gets a fresh Session and log. Run turns
 * capitalised lines into VG_Controller calls, fills in the avatar id and returns only the log text
 * that those lines added. Call reduces that text to the answer after the last " -> ". Events reads
 * the event lines from the whole log, and listeners added through Listen are removed again in
 * Dispose.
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

/// <summary>
/// ElleRel's public calls run from the host's call line on the scene's rig, objects and drawer:
/// avatars and bones, gestures, interaction and throw settings, selection weights, joints.
/// </summary>
public class ElleRelCallsTests : IDisposable
{
    /// <summary>
    /// The log that the Session writes to for this test. Run, Call and Events all read their
    /// results from it.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Clean-up actions queued by Listen. Dispose runs them when the test ends.
    /// </summary>
    readonly List<Action> undo = new List<Action>();
    readonly Session s;
    readonly int avatar;

    public ElleRelCallsTests()
    {
        s = new Session(log);
        // The avatar id is the instance id of the Rig's SkinnedMeshRenderer.
        // Avatars_RegisterActivateOffsetAndQueryBones asserts that GetAvatarID Rig answers with
        // this same number.
        avatar = s.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID();
    }

    /// <summary>
    /// VG_Controller's events are reached statically, so a listener that is not removed here would
    /// still be attached during later tests.
    /// </summary>
    public void Dispose() => undo.ForEach(a => a());

    /// <summary>Runs the lines ({0} is the rig's avatar id; "Name args" is a VG_Controller call); returns what they printed.</summary>
    string Run(params string[] lines)
    {
        // Remembers the current length of the log, so the substring returned covers only the
        // output of these lines and not earlier ones.
        int at = log.GetStringBuilder().Length;
        // An uppercase first letter marks a VG_Controller method name. Lowercase host commands
        // such as hand, wait and step pass through unchanged. string.Format puts the avatar id in
        // place of {0}, so any other braces in a line must be replaced before it gets here.
        foreach (var line in lines) s.Run((char.IsUpper(line[0]) ? "call VG_Controller." : "") + string.Format(line, avatar));
        return log.ToString().Substring(at);
    }

    /// <summary>The answer of one call, e.g. "SUCCESS, weight = 1".</summary>
    string Call(string line)
    {
        string printed = Run(line).Trim();
        // The +4 skips the " -> " separator. If several calls printed, only the answer after the
        // last separator is kept, for example "SUCCESS, weight = 1".
        return printed.Substring(printed.LastIndexOf(" -> ") + 4);
    }

    /// <summary>Listens to the event until the test ends.</summary>
    void Listen<T>(UnityEvent<T> e, UnityAction<T> a)
    {
        e.AddListener(a);
        // Queues the matching RemoveListener, so Dispose detaches exactly this delegate.
        undo.Add(() => e.RemoveListener(a));
    }

    /// <summary>What the host printed for the layer's event, in order.</summary>
    string[] Events(string name) =>
        log.ToString().Split('\n').Where(l => l.StartsWith($"Event: VG_Controller.{name} ")).Select(l => l.Substring(l.IndexOf(' ', 7) + 1).Trim()).ToArray();

    /// <summary>
    /// The transform of the scene object with that name, as the Session finds it.
    /// </summary>
    Transform T(string name) => s.Find(name).transform;

    /// <summary>
    /// True while the rig avatar's right hand reports that it holds an object.
    /// </summary>
    bool Holding() => VG_Controller.GetHand(avatar, VG_HandSide.RIGHT).IsHolding();

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // Compares by the distance between the two vectors, not by each component. The default
        // tolerance is 1 mm.
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
    }

    // ---- one test per job ----

    [Fact]
    public void Avatars_RegisterActivateOffsetAndQueryBones()
    {
        var skin = s.Find("Rig").GetComponent<SkinnedMeshRenderer>();
        // Both ways of asking for the avatar must give the renderer's instance id from the
        // constructor.
        Assert.Equal("SUCCESS, avatarID = " + avatar, Call("GetAvatarID Rig"));
        Assert.Equal("SUCCESS, avatarID = " + avatar, Call("GetSensorControlledAvatarID"));
        Assert.Equal("SUCCESS", Call("UnRegisterAvatar {0}"));
        // After unregistering, the avatar has no hands, and a second unregister reports
        // UNKNOWN_AVATAR instead of succeeding.
        Assert.Null(VG_Controller.GetHand(avatar, VG_HandSide.LEFT));
        Assert.Equal("UNKNOWN_AVATAR", Call("UnRegisterAvatar {0}"));
        const string setup = "RegisterSensorAvatar Rig m_profile=VG_ControllerProfiles/VG_CP_XRHand";
        // Registering the same rig again gives back the same id. Repeating the registration
        // reports AVATAR_ALREADY_REGISTERED with that id.
        Assert.Equal("SUCCESS, id = " + avatar, Call(setup));
        Assert.Equal("AVATAR_ALREADY_REGISTERED, id = " + avatar, Call(setup));
        Assert.Same(T("Wrist_L"), VG_Controller.GetHand(avatar, VG_HandSide.LEFT).m_hand);

        Assert.Equal("true", Call("IsMissingSensorData {0} LEFT"));
        // The left hand counts as missing sensor data until a "hand left" pose has been fed and
        // time has moved on.
        Run("hand left 10 1 0.2", "wait 0.1");
        Assert.Equal("false", Call("IsMissingSensorData {0} LEFT"));
        Run("SetSensorOffset {0} EXTERNAL_CONTROLLER 0,0.1,0", "wait 0.1");
        // The offset's 0.1 on y is added to the tracked height of 1, giving 1.1. GetSensorPose
        // still reports the raw sensor pose (10, 1, 0.2).
        Near(new Vector3(10f, 1.1f, 0.2f), T("Wrist_L").position);
        Assert.Equal("SUCCESS, p = (10, 1, 0.2), q = (0, 0, 0, 1)", Call("GetSensorPose {0} LEFT"));

        // Off: the wrists go to the reset position and the rig hides; the tracked device turns them on again.
        Run("SetAvatarActive {0} false false");
        Assert.False(skin.enabled);
        Near(Vector3.zero, T("Wrist_L").position);
        Run("SetAvatarActive {0} true true", "hand left 10 1.5 0.2", "wait 0.1");
        Assert.True(skin.enabled);
        // The offset set earlier still holds after the avatar is switched off and on: the fed
        // height of 1.5 plus 0.1 gives 1.6.
        Near(new Vector3(10f, 1.6f, 0.2f), T("Wrist_L").position);
        Run("SetSensorActive {0} LEFT false 1,1,1");
        // Switching the left sensor off puts the wrist at the given position, here (1, 1, 1).
        Near(Vector3.one, T("Wrist_L").position);

        Assert.Equal("SUCCESS, t = Wrist_R", Call("GetBone {0} RIGHT WRIST"));
        Assert.Equal("SUCCESS, t = Index1_R", Call("GetFingerBone {0} RIGHT 1 1"));
        Assert.StartsWith("SUCCESS, boneIdx = ", Call("GetBoneIndex {0} Index2_R"));
        // Cube is not a bone of the avatar, so the index is -1 with INVALID_LIMB.
        Assert.Equal("INVALID_LIMB, boneIdx = -1", Call("GetBoneIndex {0} Cube"));
        Assert.Contains("Info: hand calibration mode started on avatar " + avatar, Run("SetCalibrationMode {0} true"));
        Assert.Contains("Info: finger calibration mode started on avatar " + avatar, Run("SetFingerCalibrationMode {0} true"));
        Assert.Equal("SUCCESS", Call("SetAvatarMirrorHandControl {0} false"));
        // 7 is not a registered avatar id, so the call must not succeed.
        Assert.NotEqual("SUCCESS", Call("SetAvatarMirrorHandControl 7 false"));
    }

    [Fact]
    public void Gestures_MakeGetAndRelease()
    {
        Assert.Equal("SUCCESS", Call("MakeGesture {0} LEFT PUSH_GESTURE"));
        Assert.Equal("SUCCESS, gesture = PUSH_GESTURE", Call("GetCurrentGesture {0} LEFT"));
        Assert.Equal("SUCCESS", Call("ReleaseGesture {0} LEFT"));
        // After ReleaseGesture the current gesture reads as UNKNOWN_GESTURETYPE.
        Assert.Equal("SUCCESS, gesture = UNKNOWN_GESTURETYPE", Call("GetCurrentGesture {0} LEFT"));
        Assert.NotEqual("SUCCESS", Call("MakeGesture 7 LEFT PUSH_GESTURE"));
        // Once the layer is released the calls answer that, rather than failing.
        VG_Controller.Release();
        // The calls still answer with their usual fields, but the status is DLL_NOT_INITIALIZED
        // and the values are the defaults.
        Assert.Equal("DLL_NOT_INITIALIZED, gesture = UNKNOWN_GESTURETYPE", Call("GetCurrentGesture {0} LEFT"));
        Assert.Equal("0, wristControllers = []", Call("GetExternalControllers VG_ControllerProfiles/VG_CP_XRHand"));
    }

    /// <summary>Holds the Ball, moves it 1.2 m/s along x and lets go; the velocity it leaves with.</summary>
    Vector3 Throw(params string[] whileHeld)
    {
        // Grabs the Ball at x = 10.5 and lets time run so that the grasp takes hold before the
        // movement starts.
        Run("hand right 10.5 1 0 grab 1", "wait 0.1");
        Run(whileHeld);
        // Fifteen steps of 0.02 m take the hand from 10.52 to 10.8. That is 1.2 m/s only if each
        // step advances 1/60 s. Invariant formatting keeps the decimal point that the command
        // parser reads, whatever the culture.
        for (int i = 1; i <= 15; i++) Run(FormattableString.Invariant($"hand right {10.5f + i * 0.02f} 1 0 grab 1"), "step");
        Run("hand right 10.8 1 0 grab 0", "wait 0.1");
        var ball = T("Ball").GetComponent<Rigidbody>();
        var v = ball.linearVelocity;
        (ball.linearVelocity, ball.transform.position) = (Vector3.zero, new Vector3(10.5f, 1f, 0f));
        return v;
    }

    [Fact]
    public void InteractionAndThrowSettings_ReachObjectsAndTheThrow()
    {
        // Gives the Cube its own VG_Interactable, so its fields can be checked directly after each
        // call.
        var cube = s.Find("Cube").AddComponent<VG_Interactable>();
        Assert.Equal("SUCCESS", Call("SetInteractionTypeForObject Cube JUMP_PRIMARY_GRASP"));
        Assert.Equal("JUMP_PRIMARY_GRASP", Call("GetInteractionTypeForObject Cube"));
        Assert.Equal(VG_InteractionType.JUMP_PRIMARY_GRASP, cube.m_interactionType);
        Assert.Equal("SUCCESS", Call("SetGlobalInteractionType STICKY_HAND"));
        // The Drawer has no type of its own, so the global STICKY_HAND is what it reports.
        Assert.Equal("STICKY_HAND", Call("GetInteractionTypeForObject Drawer"));
        Run("hand right 10 1 0 grab 1", "wait 0.1");
        Assert.Equal("SUCCESS", Call("SetInteractionTypeForSelectedObject {0} RIGHT TRIGGER_GRASP"));
        // The right hand at (10, 1, 0) is holding the Cube, so the call for the selected object
        // changes the Cube's type.
        Assert.Equal("TRIGGER_GRASP", Call("GetInteractionTypeForObject Cube"));
        // Lets go, so that Throw starts with an empty hand.
        Run("hand right 10 1 0 grab 0", "wait 0.1");

        // With no setting made, the Ball leaves at 2.4 m/s, twice the hand's 1.2 m/s. The
        // per-object scale of 1 then brings it down to 1.2.
        Near(new Vector3(2.4f, 0f, 0f), Throw(), 0.1f);
        Assert.Equal("SUCCESS", Call("SetThrowVelocityScaleForObject Ball 1"));
        Near(new Vector3(1.2f, 0f, 0f), Throw(), 0.1f);
        Near(new Vector3(0.6f, 0f, 0f), Throw("SetThrowVelocityScaleForSelectedObject {0} RIGHT 0.5"), 0.1f);
        Assert.Equal("SUCCESS", Call("SetGlobalThrowVelocityScale 3"));
        Assert.Equal(3f, cube.m_throwVelocityScale);
        // The global scale of 3 overrides the Ball's earlier 0.5 (1.2 × 3 = 3.6), and the test
        // also checks that it reaches the Cube's own field.
        Near(new Vector3(3.6f, 0f, 0f), Throw(), 0.15f);
        Run("SetGlobalThrowAngularVelocityScale 0.5", "SetThrowAngularVelocityScaleForObject Cube 2", "SetGraspButton TRIGGER");
        Assert.Equal(2f, cube.m_throwAngularVelocityScale);
        Assert.Equal("TRIGGER", Call("GetGraspButton"));
    }

    [Fact]
    public void SelectionWeights_DecideWhatTheHandGrasps()
    {
        Assert.Equal("SUCCESS", Call("SetObjectSelectionWeight Cube 0"));
        Run("hand right 10 1 0 grab 1", "wait 0.1");
        // With the Cube's weight at 0, closing the hand at the Cube selects nothing.
        Assert.Null(VG_Controller.GetHand(avatar, VG_HandSide.RIGHT).m_selectedObject);
        Run("hand right 10 1 0 grab 0", "wait 0.1", "SetObjectSelectionWeight Cube 1", "hand right 10 1 0 grab 1", "wait 0.1");
        Assert.True(Holding());
        Assert.Contains("Warning: Selection weight should be non-negative", Run("SetObjectSelectionWeight Drawer -2"));
        Assert.Equal("SUCCESS, weight = 0", Call("GetObjectSelectionWeight Drawer"));
        // Each event carries the weight as it was requested, so it shows -2 even though the
        // Drawer's stored weight is 0.
        Assert.Equal(new[] { "Cube 0", "Cube 1", "Drawer -2" }, Events("OnObjectSelectionWeightChanged"));

        Assert.Equal("SUCCESS", Call("SetAvatarSpecificObjectSelectionWeight {0} Ball 3"));
        Assert.Equal("SUCCESS, weight = 3", Call("GetAvatarSpecificObjectSelectionWeight {0} Ball"));
        Assert.Equal("SUCCESS", Call("ClearAvatarSpecificObjectSelectionWeights {0}"));
        // Clearing the avatar-specific weights raises the event again for the Ball, now with
        // weight 1.
        Assert.Equal(new[] { $"Ball {avatar} 3", $"Ball {avatar} 1" }, Events("OnAvatarSpecificObjectSelectionWeightChanged"));
        Assert.Equal("[Cube, Ball, Drawer]", Call("GetSelectableObjects"));
        Assert.Equal("[Cube, Ball, Drawer]", Call("GetSelectableObjectsFromScene"));
    }

    [Fact]
    public void ArticulatedObjects_MoveAlongTheirJointsAndChangeJoints()
    {
        var configs = new List<VG_JointType>();
        var articulations = new List<VG_Articulation>();
        Listen(VG_Controller.OnObjectJointChangedOnJointConfig, c => configs.Add(c.m_jointType));
        // Both listeners are attached for this test only, through Listen.
        Listen(VG_Controller.OnObjectJointChanged, articulations.Add);
        Assert.Equal("SUCCESS, jointState = 0", Call("GetObjectJointState Drawer"));
        Run("SetObjectJointState Drawer 0.2", "wait 0.1");
        Assert.Equal("SUCCESS, jointState = 0.2", Call("GetObjectJointState Drawer"));
        // The Drawer's zero pose is (11, 1, 0), so a joint state of 0.2 moves it to z = 0.2.
        Near(new Vector3(11f, 1f, 0.2f), T("Drawer").position);
        Run("SetObjectJointState Drawer 0.9", "wait 0.1");
        // A requested state of 0.9 ends up as 0.3, which the Drawer's limit allows.
        Assert.Equal("SUCCESS, jointState = 0.3", Call("GetObjectJointState Drawer"));
        Assert.Equal("SUCCESS", Call("StopSettingObjectJointState Drawer"));

        // The anchor overload: a hinge on the Cube, anchored at the Ball.
        Assert.Equal("SUCCESS", Call("ChangeObjectJoint Cube REVOLUTE Limited Ball 0,90"));
        Assert.Equal("SUCCESS, jointType = REVOLUTE", Call("GetObjectJointType Cube false"));
        Assert.Equal("SUCCESS", Call("RecoverObjectJoint Cube"));
        Assert.Equal("SUCCESS, jointType = FLOATING", Call("GetObjectJointType Cube false"));
        // A second recover finds nothing to undo. It raises no joint-config event, as the four
        // entries checked at the end of this test show.
        Assert.Equal("ARTICULATION_NO_CHANGE", Call("RecoverObjectJoint Cube"));

        // The component overload: the Ball's own hinge; its body goes and comes back.
        var hinge = s.Find("Ball").GetComponents<VG_Articulation>()[1];
        Assert.Equal("SUCCESS", Call("ChangeObjectJoint Ball Ball#1"));
        Assert.Equal("SUCCESS, jointType = REVOLUTE", Call("GetObjectJointType Ball false"));
        Run("wait 0.1");
        Assert.True(hinge.enabled);
        // While the hinge is in use the Ball has no Rigidbody. The Rigidbody is back after the
        // recover and a wait.
        Assert.Null(s.Find("Ball").GetComponent<Rigidbody>());
        Assert.Equal("SUCCESS", Call("RecoverObjectJoint Ball"));
        Run("wait 0.1");
        Assert.False(hinge.enabled);
        Assert.NotNull(s.Find("Ball").GetComponent<Rigidbody>());
        // The order is: the Cube's hinge, the Cube recovered, the Ball's hinge, the Ball
        // recovered.
        Assert.Equal(new[] { VG_JointType.REVOLUTE, VG_JointType.FLOATING, VG_JointType.REVOLUTE, VG_JointType.FLOATING }, configs);
        Assert.Contains(hinge, articulations);

        // The Drawer gives no secondary joint state, so the answer is ARGUMENT_ERROR with 0. The
        // PLANAR joint set on the Cube next does give one.
        Assert.Equal("ARGUMENT_ERROR, secondaryJointState = 0", Call("GetObjectSecondaryJointState Drawer"));
        Run("ChangeObjectJoint Cube PLANAR Limited null 0,1 0 0,1", "SetObjectJointState Cube 0.2 0.3", "wait 0.1");
        Assert.Equal("SUCCESS, secondaryJointState = 0.3", Call("GetObjectSecondaryJointState Cube"));

        foreach (var call in new[] { "SetDualHandsOnly {1} true", "SetSimulatedWeight {1} 0.5", "SetObjectAffordances {1} m_graspable=true;m_snaps=true" })
        {
            // {1} is replaced here because string.Format in Run fills only {0}. Each call must
            // succeed on the Drawer and fail on the Rig.
            Assert.Equal("SUCCESS", Call(call.Replace("{1}", "Drawer")));
            Assert.NotEqual("SUCCESS", Call(call.Replace("{1}", "Rig")));
        }
        Assert.True(T("Drawer").GetComponent<VG_Articulation>().m_dualHandsOnly);
        Assert.Equal(33, T("Drawer").GetComponent<VG_Articulation>().GetAffordance());
        Assert.StartsWith("SUCCESS, p = (11, 1, 0)", Call("GetObjectZeroPose " + T("Drawer").GetInstanceID() + " false"));
        // 7 is not the id of any object, so the zero pose cannot be read.
        Assert.StartsWith("DLL_FUNCTION_FAILED", Call("GetObjectZeroPose 7 false"));
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void SensorOffset_MovesTrackedWristsOnceAndLeavesUntrackedOnes()
    {
        // The wait of 0.2 after setting the offset lets more than one update pass.
        Run("hand left 10 1 0.2", "wait 0.1", "SetSensorOffset {0} EXTERNAL_CONTROLLER 0,0.1,0 0,90,0", "wait 0.2");
        // The wrist sits at 1 + 0.1 = 1.1, not higher, so the offset is applied once and does not
        // build up from one update to the next.
        Near(new Vector3(10f, 1.1f, 0.2f), T("Wrist_L").position);
        Near(new Vector3(0f, 90f, 0f), T("Wrist_L").rotation.eulerAngles, 0.01f);
        // The index bone moves with the wrist turned by 90 degrees.
        Near(new Vector3(10.08f, 1.1f, 0.2f), T("Index0_L").position, 0.05f);
        // The untracked right hand stays where a hand without data goes.
        Near(Vector3.zero, T("Wrist_R").position);
    }

    [Fact]
    public void JointStates_ConvertDegreesClampAndNegatePerType()
    {
        // For a REVOLUTE joint the state is in degrees. Setting 45 turns the Cube 45 degrees away
        // from the identity rotation.
        Run("wait 0.1", "ChangeObjectJoint Cube REVOLUTE Limited Cube 0,90", "SetObjectJointState Cube 45", "wait 0.1");
        Assert.Equal("SUCCESS, jointState = 45", Call("GetObjectJointState Cube"));
        Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, T("Cube").rotation), 1);
        Run("SetObjectJointState Cube 120", "wait 0.1");
        // A request of 120 is held at the joint's upper limit of 90.
        Assert.Equal("SUCCESS, jointState = 90", Call("GetObjectJointState Cube"));
        // A hand next to the drawer does not hold it back from the state set.
        Run("hand right 10.7 1 0", "wait 0.1", "SetObjectJointState Drawer 0.1", "wait 0.1");
        // The hand is near the Drawer but has not grabbed it, and the Drawer still reaches 0.1.
        Near(new Vector3(11f, 1f, 0.1f), T("Drawer").position);

        Run("RecoverObjectJoint Cube", "ChangeObjectJoint Cube PLANAR Limited null 0,1 0 0,1", "SetObjectJointState Cube 0.4 -1", "wait 0.1");
        Assert.Equal("SUCCESS, jointState = 0.4", Call("GetObjectJointState Cube"));
        // The secondary state of -1 is held at the lower limit of 0 for the secondary range (0,
        // 1).
        Assert.Equal("SUCCESS, secondaryJointState = 0", Call("GetObjectSecondaryJointState Cube"));
    }

    [Fact]
    public void SelectionWeights_AvatarSpecificOverridesGeneralUntilCleared()
    {
        // The avatar-specific weight of 1 lets the hand grasp the Cube even though the Cube's
        // general weight is 0.
        Run("SetObjectSelectionWeight Cube 0", "SetAvatarSpecificObjectSelectionWeight {0} Cube 1", "hand right 10 1 0 grab 1", "wait 0.1");
        Assert.True(Holding());
        Run("hand right 10 1 0 grab 0", "wait 0.1", "ClearAvatarSpecificObjectSelectionWeights {0}", "hand right 10 1 0 grab 1", "wait 0.1");
        // Once the avatar-specific weights are cleared, the general weight of 0 applies again and
        // the Cube is not grasped.
        Assert.False(Holding());
    }
}
