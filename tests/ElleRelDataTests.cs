/*
 * Tests for ElleRel's grasp database, recording and replay, manual bone mapping, debug output and
 * free-tier refusals, all driven through a host Session that runs typed lines and writes
 * everything to one StringWriter. xUnit builds a new instance for each test, so every test gets
 * its own Session, its own temporary directory and a log that starts empty. Run returns only the
 * text printed since it was called, and Results takes from that text the answer after " -> " on
 * each call line. Avatar ids are read again from the current session on each use, because one test
 * replaces the session partway through. Dispose turns file logging off and deletes the directory,
 * and it sets a flag that stops a listener the recording test leaves on the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElleRel;
using Host;
using UnityEngine;
using Xunit;
using RC = ElleRel.VG_Core.vgsReturnCode;

/// <summary>
/// ElleRel's grasp database, recording and replay, manual hand mapping, debug logging and free
/// tier, through the host's scene and lines.
/// </summary>
public class ElleRelDataTests : IDisposable
{
    /// <summary>
    /// Receives all of the session's output. Run and Results read only the part written after their
    /// own start.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// A Guid in the name gives each test instance its own directory, so database, recording and
    /// log files from different tests never meet.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "ellerel-data-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Not readonly, because the carry-over test replaces it with a second Session that writes to
    /// the same log.
    /// </summary>
    Session s;
    /// <summary>
    /// Set by Dispose. The OnPostUpdate listener added in the recording test is never removed, so
    /// it checks this flag and stops collecting once its test has ended.
    /// </summary>
    bool disposed;

    public ElleRelDataTests()
    {
        // Created before the Session starts so that save paths under it already have a parent
        // directory.
        Directory.CreateDirectory(dir);
        s = new Session(log);
    }

    /// <summary>
    /// The avatar id that the controller calls take is the instance id of the rig's
    /// SkinnedMeshRenderer. It is looked up on every use, so it follows s when s is replaced.
    /// </summary>
    int avatar => s.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID();
    int replay => s.Find("ReplayRig").GetComponent<SkinnedMeshRenderer>().GetInstanceID();

    public void Dispose()
    {
        // Set first, so the leftover listener does nothing from here on.
        disposed = true;
        // Turns file logging off before the directory that may hold the Debug test's log file is
        // deleted.
        VG_Debug.DisableLog();
        Directory.Delete(dir, true);
    }

    string Run(params string[] lines)
    {
        // Marks the current end of the log. For example, if 120 characters are already there, only
        // the text from character 120 onward is returned.
        int at = log.GetStringBuilder().Length;
        foreach (var line in lines) s.Run(line);
        return log.ToString().Substring(at);
    }

    /// <summary>What the call lines answered (the text after "->"), in order.</summary>
    string[] Results(params string[] lines) =>
        Run(lines).Split('\n').Where(l => l.Contains(" -> ")).Select(l => l.Substring(l.IndexOf(" -> ") + 4).Trim()).ToArray();

    /// <summary>
    /// Looks the name up in whichever session s is at the time of the call.
    /// </summary>
    Transform T(string name) => s.Find(name).transform;

    /// <summary>
    /// Compares by distance, so a difference below 1e-4 in any direction passes.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    // ---- one test per job ----

    [Fact]
    public void GraspDB_StoresLabelsDeletesSavesAndReloadsTheHeldObjectsGrasps()
    {
        // At startup there is no database yet, so a warning is printed and the Cube appears among
        // the unbaked objects.
        Assert.Contains("Warning: No baked grasps found. Set your grasp db in MyElleRel", log.ToString());
        Assert.Contains(T("Cube"), VG_Controller.GetUnbakedObjects());
        // The right-hand device is put at the Cube with the trigger fully pressed, and 0.1 s lets
        // the hand take hold, so a "current" grasp exists for ADD_CURRENT.
        Run("hand right 10 1 0 grab 1", "wait 0.1");
        // n counts every grasp the Cube has for this avatar's right hand, and p counts only the
        // primary ones.
        string n = $"call VG_Controller.GetNumGraspsInDB Cube {avatar} RIGHT", p = $"call VG_Controller.GetNumPrimaryGraspsInDB Cube {avatar} RIGHT";
        string edit = $"call VG_Controller.EditGrasp {avatar} RIGHT ", db = Path.Combine(dir, "grasps.db");

        // The count goes from 0 to 1 after adding. The call with no avatar or side also sees 1,
        // while the left hand sees 0, so the grasps are stored per hand side.
        Assert.Equal(new[] { "0", "SUCCESS", "1", "1", "0" }, Results(n, edit + "ADD_CURRENT", n,
            "call VG_Controller.GetNumGraspsInDB Cube", $"call VG_Controller.GetNumGraspsInDB Cube {avatar} LEFT"));
        // The only grasp, at index 0, has id 1, the hand's pose (10, 1, 0) with identity rotation,
        // and the PRIMARY label it was given when added.
        Assert.Matches(@"^SUCCESS, graspId = 1, p = \(10, 1, 0\), q = \(0, 0, 0, 1\), type = UNKNOWN_GRASPTYPE, label = PRIMARY$",
            Results($"call VG_Controller.GetGrasp Cube {avatar} RIGHT 0")[0]);
        // Toggling clears the primary label (1 to 0), PRIMARY_CURRENT sets it again (back to 1)
        // and CLEAR_PRIMARY clears it (0).
        Assert.Equal(new[] { "1", "SUCCESS", "0", "SUCCESS", "1", "SUCCESS", "0" }, Results(p,
            $"call VG_Controller.TogglePrimaryGraspOnObject {avatar} RIGHT Cube", p, edit + "PRIMARY_CURRENT", p, edit + "CLEAR_PRIMARY", p));
        // The SUCCESS answers are filtered out. DELETE_CURRENT lowers the count from 2 to 1, and
        // DISABLE_CURRENT also lowers it from 2 to 1, so disabled grasps are left out of the
        // count.
        Assert.Equal(new[] { "2", "1", "2", "1" }, Results(edit + "ADD_CURRENT", n, edit + "DELETE_CURRENT", n,
            edit + "ADD_CURRENT", n, edit + "DISABLE_CURRENT", n).Where(r => r != "SUCCESS"));

        // Written to disk before the hand's grasps are deleted, so the reload below has something
        // to restore.
        Run($"call VG_Controller.SaveState {db}");
        // Deleting every hand grasp leaves 0, and loading the file brings the count back to 1.
        Assert.Equal(new[] { "SUCCESS", "0", "SUCCESS", "1" }, Results(edit + "DELETE_ALL_HAND_GRASPS", n, $"call VG_Controller.LoadGraspDB {db}", n));
        // Index 1 still answers, with the DISABLED label, even though the count says 1. Disabled
        // grasps are kept through save and load and stay reachable by index.
        Assert.EndsWith("label = DISABLED", Results($"call VG_Controller.GetGrasp Cube {avatar} RIGHT 1")[0]);
    }

    [Fact]
    public void GetGrasp_PastTheLastGrasp_AnswersTheEnginesRefusal()
    {
        Run("hand right 10 1 0 grab 1", "wait 0.1", $"call VG_Controller.EditGrasp {avatar} RIGHT ADD_CURRENT");
        // Only one grasp exists, so index 7 lies past the end and the answer starts with
        // INVALID_TARGET.
        Assert.StartsWith("INVALID_TARGET,", Results($"call VG_Controller.GetGrasp Cube {avatar} RIGHT 7")[0]);
    }

    [Fact]
    public void Recording_SavedCollectedAndLoaded_IsReplayedStepByStepOnTheReplayAvatar()
    {
        // The hand is placed before recording starts, so the first recorded step begins near the
        // Cube.
        Run("hand right 10 0.9 0", "wait 0.05");
        var seen = new List<Vector3>();
        Transform watched = T("Wrist_R");
        // Collects the watched wrist's position after every update. While watched is the live
        // Wrist_R it always collects. Once watched becomes the replay wrist, it collects only
        // while that avatar is replaying.
        VG_Controller.OnPostUpdate.AddListener(() => { if (!disposed && (watched == T("Wrist_R") || VG_Controller.IsReplaying(replay))) seen.Add(watched.position); });
        // The "new" subdirectory is not created by the test, so the SUCCESS answer and the file
        // read below show that saving creates it.
        string file = Path.Combine(dir, "new", "take.rec");
        // The hand and wait lines print no " -> ", so the three answers belong to StartRecording,
        // StopRecording and SaveRecording.
        Assert.Equal(new[] { "SUCCESS", "SUCCESS", "SUCCESS" }, Results("call VG_Controller.StartRecording",
            "hand right 10 1 0", "wait 0.05", "hand right 10 1.1 0", "wait 0.05", "hand right 10 1.2 0", "wait 0.05",
            "call VG_Controller.StopRecording", $"call VG_Controller.SaveRecording {file}"));
        // A copy is taken, because seen is cleared before the replay.
        var recorded = seen.ToList();
        // The bytes handed back directly must match the saved file byte for byte.
        Assert.Equal(RC.SUCCESS, VG_Controller.CollectRecording(out byte[] bytes));
        Assert.Equal(File.ReadAllBytes(file), bytes);

        // A missing file answers ARGUMENT_ERROR and prints a warning. The real file loads, and the
        // replay avatar reported is ReplayRig.
        Assert.Equal(new[] { "ARGUMENT_ERROR", "SUCCESS", $"SUCCESS, avatarID = {replay}" }, Results($"call VG_Controller.LoadRecording {file}.missing",
            $"call VG_Controller.LoadRecording {file}", "call VG_Controller.GetReplayAvatarID"));
        Assert.Contains("Warning: Cannot find recording file.", log.ToString());
        // The replay's starting right-wrist pose is the first recorded position.
        Assert.Contains("p_right = (10, 1, 0)", Results($"call VG_Controller.GetReplayStartWristPose {replay} null")[0]);

        seen.Clear();
        // From here on the listener follows the replay wrist, and only while replaying.
        watched = T("ReplayWrist_R");
        // The replay is stopped after 0.03 s and resumed 0.1 s later, and the 1 s wait lets it run
        // to its end.
        Assert.Equal(new[] { "SUCCESS", "true", "SUCCESS", "false", "SUCCESS" }, Results($"call VG_Controller.StartReplay {replay}",
            $"call VG_Controller.IsReplaying {replay}", "wait 0.03", $"call VG_Controller.StopReplay {replay}",
            $"call VG_Controller.IsReplaying {replay}", "wait 0.1", $"call VG_Controller.ResumeReplay {replay}", "wait 1"));
        Assert.Contains($"Started replay on avatar {replay}", log.ToString());
        // An equal count and matching positions show that pausing and resuming neither skips nor
        // repeats a step.
        Assert.Equal(recorded.Count, seen.Count);
        for (int i = 0; i < seen.Count; i++) Near(recorded[i], seen[i]);
        // After the end IsReplaying is false and IsReplaySuccess is true. Starting a replay on the
        // Cube and setting the avatar's recording states also succeed.
        Assert.Equal(new[] { "false", "true", "SUCCESS", "SUCCESS" }, Results($"call VG_Controller.IsReplaying {replay}", "call VG_Controller.IsReplaySuccess",
            $"call VG_Controller.StartReplayOnObject Cube {replay} RIGHT 0", $"call VG_Controller.SetRecordingStatesOnAvatar {replay} true"));

        // After the replay avatar is unregistered and registered again, it gets the same id and
        // the same number, with no failure printed.
        string again = Run($"call VG_Controller.StopReplay {replay}", $"call VG_Controller.UnRegisterAvatar {replay}", "call VG_Controller.RegisterReplayAvatar ReplayRig");
        Assert.Contains($"-> SUCCESS, id = {replay}", again);
        Assert.Contains($"[ElleRel] Registered Replay avatar (#2) with id: {replay}.", again);
        Assert.DoesNotContain("failed", again);
    }

    [Fact]
    public void Map_FillsTheSlotsWithTheRigsBonesOfThoseNames_ARigWithoutWristsIsRefused()
    {
        // The "map" line registers the rig as a validation avatar, assigns bones by name and
        // analyses the hands, and prints each call's answer.
        string output = Run("map Rig");
        Assert.Contains($"RegisterValidationAvatar -> SUCCESS, id = {avatar}", output);
        Assert.Contains($"[ElleRel] Registered Validation avatar (#1) with id: {avatar}.", output);
        Assert.Contains("ManualAssignBones -> true", output);
        Assert.Contains("AnalyzeManualMappedHands -> true", output);
        // Finger 1, bone 2 on the left hand is answered with the Index2_L transform.
        Assert.Equal(RC.SUCCESS, VG_Controller.GetFingerBone(avatar, VG_HandSide.LEFT, 1, 2, out Transform bone));
        Assert.Same(T("Index2_L"), bone);

        // With both wrists renamed, no bone carries a wrist name, so the mapping is refused.
        T("Wrist_L").name = "Palm_L";
        T("Wrist_R").name = "Palm_R";
        Assert.Contains("ManualAssignBones -> false", Run("map Rig"));
    }

    [Fact]
    public void Debug_ReachesOutputAndLogFileAtItsLevel_NativeMessagesAndDebugDrawArrive()
    {
        string file = Path.Combine(dir, "vg.log");
        // "four" is logged after DisableLog, so it reaches the output but not the file.
        string output = Run($"call VG_Debug.EnableLog {file}", "call VG_Debug.Log one", "call VG_Debug.LogWarning two",
            "call VG_Debug.LogError three", "call VG_Debug.DisableLog", "call VG_Debug.Log four");
        // Lines starting with ">" echo the typed lines and are skipped. Warnings and errors get
        // their prefixes only in the output.
        Assert.Equal(new[] { "one", "Warning: two", "Error: three", "four" }, output.Split('\n').Where(l => l.Length > 0 && !l.StartsWith(">")));
        // The file holds the bare messages, with no prefixes and no line breaks, and nothing
        // written after DisableLog.
        Assert.Equal("onetwothree", File.ReadAllText(file));

        // Native info messages are passed on as warnings with a "[VG] Info:" prefix.
        Assert.Contains($"Warning: [VG] Info: hand calibration mode started on avatar {avatar}", Run($"call VG_Controller.SetCalibrationMode {avatar} true"));
        // A log file is not a recording, and the native error comes out as an Error line.
        Assert.Contains($"Error: [VG] Error: could not read recording file {file}", Run($"call VG_Controller.LoadRecording {file}"));

        // Debug draw is off, so no marker object appears for the wrist.
        Run("hand right 10.2 1 -0.5", "wait 0.1");
        Assert.Null(s.Find("0_Wrist_R"));
        // With debug draw on, objects named like "0_Wrist_R" follow the hand's bones and carry a
        // LineRenderer.
        Run("set ElleRel.m_debugSettings.m_externalControllerDebugDraw true", "hand right 10.3 1 -0.5", "wait 0.1");
        Near(T("Wrist_R").position, s.Find("0_Wrist_R").transform.position);
        Assert.NotNull(s.Find("0_Wrist_R").GetComponent<LineRenderer>());
        Assert.NotNull(s.Find("3_Thumb2_R"));
    }

    [Fact]
    public void FreeTier_RefusedCallsStillAnswerUnsupported()
    {
        string bytes = Path.Combine(dir, "grasp.bin");
        // The file exists, so LoadGrasp's refusal does not come from a missing path.
        File.WriteAllText(bytes, "grasp");
        string[] results = Results("call VG_Controller.RegisterRemoteAvatar ReplayRig", "call VG_Controller.GetFingerDofs Wrist_R",
            "call VG_Controller.GetGrasp 1", $"call VG_Controller.LoadGrasp {bytes}", "call VG_Controller.DeleteGrasp 1",
            "call VG_Controller.SetFirstGrabber Cube Wrist_R");
        // Six answers show that each refused call still printed one.
        Assert.Equal(6, results.Length);
        Assert.All(results, r => Assert.StartsWith("UNSUPPORTED_FUNCTION", r));
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void Map_OneHandedRigIsMapped_AFingerBoneOutsideItsWristIsRefused()
    {
        T("Wrist_L").name = "Palm_L";
        // Renaming only the left wrist still lets the right hand be mapped alone.
        Assert.Contains("ManualAssignBones -> true", Run("map Rig"));
        // Index0_R stays below the right wrist under another finger, so it is not reported.
        T("Index0_R").SetParent(T("Pinky2_R"));
        // Middle0_R leaves the right wrist's subtree, and the mapping fails with an error naming
        // it and the wrist.
        T("Middle0_R").SetParent(T("Wrist_L"));
        string output = Run("map Rig");
        Assert.Contains("ManualAssignBones -> false", output);
        Assert.Contains("Error: Bone Middle0_R (Middle0_R) is not below the RIGHT wrist Wrist_R.", output);
        Assert.DoesNotContain("Index0_R (", output);
    }

    [Fact]
    public void GraspDB_IsKeyedByTheObjectsShapeAndScale_SoItCarriesOverToTheNextRun()
    {
        string db = Path.Combine(dir, "grasps.db");
        Run("hand right 10 1 0 grab 1", "wait 0.1", $"call VG_Controller.EditGrasp {avatar} RIGHT ADD_CURRENT", $"call VG_Controller.SaveState {db}");
        // A fresh session and scene that share the old log. The database file is the only thing
        // carried over.
        s = new Session(log);
        // Before loading, the new Cube has 0 grasps. After loading it has the saved one, while the
        // Drawer still has 0.
        Assert.Equal(new[] { "0", "SUCCESS", "1", "0" }, Results($"call VG_Controller.GetNumGraspsInDB Cube {avatar} RIGHT",
            $"call VG_Controller.LoadGraspDB {db}", $"call VG_Controller.GetNumGraspsInDB Cube {avatar} RIGHT", $"call VG_Controller.GetNumGraspsInDB Drawer {avatar} RIGHT"));
    }

    [Fact]
    public void EditsAndReplayWithoutTheirInput_FailWithoutEffect()
    {
        string edit = $"call VG_Controller.EditGrasp {avatar} RIGHT ";
        // With nothing held, recorded or loaded, the edits fail. Toggling with a wrist as the
        // object answers ARGUMENT_ERROR. Collecting reports no recording, and replay fails.
        Assert.Equal(new[] { "DLL_FUNCTION_FAILED", "DLL_FUNCTION_FAILED", "ARGUMENT_ERROR", "NO_SENSOR_DB, recording = null", "DLL_FUNCTION_FAILED" },
            Results(edit + "ADD_CURRENT", edit + "DISABLE_CURRENT", $"call VG_Controller.TogglePrimaryGraspOnObject {avatar} RIGHT Wrist_R",
                "call VG_Controller.CollectRecording", $"call VG_Controller.StartReplay {replay}"));
        Assert.Contains("Warning: Could not collect recording. No recording stored", log.ToString());
        // The failed StartReplay printed no start message and left the avatar not replaying.
        Assert.DoesNotContain("Started replay", log.ToString());
        Assert.False(VG_Controller.IsReplaying(replay));
    }
}
