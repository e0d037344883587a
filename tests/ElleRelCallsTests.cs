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
public class ElleRelCallsTests
{
    readonly StringWriter log = new StringWriter();
    readonly Session s;
    readonly int avatar;

    public ElleRelCallsTests()
    {
        s = new Session(log);
        avatar = s.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID();
    }

    /// <summary>Runs the lines ({0} is the rig's avatar id); returns what they printed.</summary>
    string Run(params string[] lines)
    {
        int at = log.GetStringBuilder().Length;
        foreach (var line in lines) s.Run(string.Format(line, avatar));
        return log.ToString().Substring(at);
    }

    /// <summary>The answer of one call line, e.g. "SUCCESS, weight = 1".</summary>
    string Call(string line)
    {
        string printed = Run("call VG_Controller." + line).Trim();
        return printed.Substring(printed.LastIndexOf(" -> ") + 4);
    }

    Transform T(string name) => s.Find(name).transform;

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
    }

    // ---- one test per job ----

    [Fact]
    public void Avatars_RegisterActivateOffsetAndQueryBones()
    {
        Assert.Equal("SUCCESS, avatarID = " + avatar, Call("GetAvatarID Rig"));
        Assert.Equal("SUCCESS, avatarID = " + avatar, Call("GetSensorControlledAvatarID"));
        Assert.Equal("SUCCESS", Call("UnRegisterAvatar {0}"));
        Assert.Null(VG_Controller.GetHand(avatar, VG_HandSide.LEFT));
        Assert.Equal("UNKNOWN_AVATAR", Call("UnRegisterAvatar {0}"));
        const string setup = "Rig m_profile=VG_ControllerProfiles/VG_CP_XRHand";
        Assert.Equal("SUCCESS, id = " + avatar, Call("RegisterSensorAvatar " + setup));
        Assert.Equal("AVATAR_ALREADY_REGISTERED, id = " + avatar, Call("RegisterSensorAvatar " + setup));
        Assert.Same(T("Wrist_L"), VG_Controller.GetHand(avatar, VG_HandSide.LEFT).m_hand);

        Assert.Equal("true", Call("IsMissingSensorData {0} LEFT"));
        Run("hand left 10 1 0.2", "step 2");
        Assert.Equal("false", Call("IsMissingSensorData {0} LEFT"));
        Run("call VG_Controller.SetSensorOffset {0} EXTERNAL_CONTROLLER 0,0.1,0", "step 2");
        Near(new Vector3(10f, 1.1f, 0.2f), T("Wrist_L").position);
        Assert.Equal("SUCCESS, p = (10, 1, 0.2), q = (0, 0, 0, 1)", Call("GetSensorPose {0} LEFT"));

        Run("call VG_Controller.SetAvatarActive {0} false false", "hand left 10 1.5 0.2", "step 2");
        Assert.False(s.Find("Rig").GetComponent<SkinnedMeshRenderer>().enabled);
        Near(Vector3.zero, T("Wrist_L").position);
        Run("call VG_Controller.SetAvatarActive {0} true true", "step 2");
        Assert.True(s.Find("Rig").GetComponent<SkinnedMeshRenderer>().enabled);
        Near(new Vector3(10f, 1.6f, 0.2f), T("Wrist_L").position);
        Run("call VG_Controller.SetSensorActive {0} LEFT false", "hand left 10 1 0.2", "step 2");
        Near(Vector3.zero, T("Wrist_L").position);

        Assert.Equal("SUCCESS, t = Wrist_R", Call("GetBone {0} RIGHT WRIST"));
        Assert.Equal("SUCCESS, t = Index2_R", Call("GetFingerBone {0} RIGHT 1 1"));
        Assert.Equal("SUCCESS, boneIdx = " + s.Find("Rig").GetComponent<SkinnedMeshRenderer>().bones.ToList().IndexOf(T("Index2_R")),
            Call("GetBoneIndex {0} Index2_R"));
        Assert.Contains("Info: hand calibration mode started on avatar " + avatar, Run("call VG_Controller.SetCalibrationMode {0} true"));
        Assert.Contains("Info: finger calibration mode started on avatar " + avatar, Run("call VG_Controller.SetFingerCalibrationMode {0} true"));
        Assert.Equal("SUCCESS", Call("SetAvatarMirrorHandControl {0} false"));
        Assert.NotEqual("SUCCESS", Call("SetAvatarMirrorHandControl 7 false"));
    }
}
