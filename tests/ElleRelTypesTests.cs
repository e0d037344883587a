using System;
using System.Collections.Generic;
using ElleRel;
using ElleRel.Helpers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules carried by ElleRel's own types (issue 3): matrix layout shared with the native side,
    /// component choice, controller creation by name, bone tags, profiles and articulations.
    /// </summary>
    public class ElleRelTypesTests
    {
        public ElleRelTypesTests()
        {
            EngineHost.Reset("Test");
            EngineHost.Output = _ => { };
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        private static void AssertNear(Quaternion expected, Quaternion actual)
        {
            Assert.True(Mathf.Abs(Quaternion.Dot(expected, actual)) > 0.99999f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void MatrixWrittenIntoNativeRecordReadsBackAsSamePose()
        {
            VG_TransformDataHelper.Init();
            IntPtr record = VG_TransformDataHelper.CreateDefaultTransformData();
            Vector3 p = new Vector3(1.5f, -2f, 0.25f);
            Quaternion q = Quaternion.Euler(30f, 120f, -45f);
            Vector3 s = new Vector3(2f, 3f, 0.5f);
            VG_TransformDataHelper.FillTransformDataPose(record, Matrix4x4.TRS(p, q, s), false);

            Matrix4x4 m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(record).ToMatrix();
            VG_SelectionInterface.DLLvgsTransformDataDelete(record);

            AssertNear(p, m.ToPosition());
            AssertNear(q, m.ToQuaternion());
            AssertNear(s, m.ToScale());
        }

        [Fact]
        public void ScaleCarriedInRowThreeIsReadAsScaleAndLeavesPoseIntact()
        {
            VG_TransformDataHelper.Init();
            GameObject go = new GameObject("Scaled");
            go.transform.SetPositionAndRotation(new Vector3(0f, 1f, 2f), Quaternion.Euler(0f, 90f, 0f));
            go.transform.localScale = new Vector3(0.5f, 2f, 4f);
            IntPtr record = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataPoseFromObject(record, go.transform, true);

            Matrix4x4 m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(record).ToMatrix();
            VG_SelectionInterface.DLLvgsTransformDataDelete(record);

            AssertNear(new Vector3(0.5f, 2f, 4f), m.ToScale());
            AssertNear(go.transform.position, m.ToPosition());
            AssertNear(go.transform.rotation, m.ToQuaternion());
        }

        [Fact]
        public void ActiveComponentIsTheEnabledArticulation()
        {
            GameObject go = new GameObject("Drawer");
            VG_Articulation off = go.AddComponent<VG_Articulation>();
            VG_Articulation on = go.AddComponent<VG_Articulation>();
            off.enabled = false;

            Assert.Same(on, go.transform.GetActiveComponent<VG_ArticulationBase>());
            Assert.True(UnityHelper.IsActiveObject(go.transform));

            on.enabled = false;
            Assert.Null(go.transform.GetActiveComponent<VG_Articulation>());
            Assert.True(go.transform.IsObject());
            Assert.False(UnityHelper.IsActiveObject(go.transform));
        }

        [Fact]
        public void EnforceUniqueComponentLeavesOnlyTheGivenArticulationEnabled()
        {
            GameObject go = new GameObject("Door");
            VG_Articulation first = go.AddComponent<VG_Articulation>();
            VG_Articulation second = go.AddComponent<VG_Articulation>();

            UnityHelper.EnforceUniqueComponent(go.transform, (VG_ArticulationBase)second);

            Assert.False(first.enabled);
            Assert.True(second.enabled);
            Assert.Same(second, UnityHelper.GetEnabledComponent<VG_ArticulationBase>(go.transform, true));
        }

        [Fact]
        public void ExternalControllerIsCreatedByClassName()
        {
            Assert.True(UnityHelper.CreateExternalController(" TestDeviceController", 7, VG_HandSide.RIGHT, null, out VG_ExternalController controller));
            TestDeviceController device = Assert.IsType<TestDeviceController>(controller);
            Assert.Equal(7, device.m_avatarID);
            Assert.Equal(VG_HandSide.RIGHT, device.m_handType);
            Assert.Equal(VG_HandSide.RIGHT, device.m_sideSeenByConstructor);

            Assert.False(UnityHelper.CreateExternalController("NoSuchController", 7, VG_HandSide.LEFT, null, out controller));
            Assert.Null(controller);
        }

        [Fact]
        public void DisplayNameIsCleanedToAnAlphanumericName()
        {
            Assert.Equal("Cup_1", "Cup (1)(Clone)".GetDisplayName());
            Assert.True(ConversionHelper.IsAlphaNum("Red Mug".GetDisplayName()));
        }

        private static (VG_AvatarHandle, Transform wrist, List<Transform> fingers) CreateHand()
        {
            VG_TransformDataHelper.Init();
            GameObject root = new GameObject("HandRig");
            Transform wrist = new GameObject("Wrist_L").transform;
            wrist.SetParent(root.transform, false);
            List<Transform> bones = new List<Transform> { wrist };
            List<Transform> fingers = new List<Transform>();
            for (int f = 0; f < VG_HandProfile.NUM_FINGERS; ++f)
            {
                Transform parent = wrist;
                for (int b = 0; b < 3; ++b)
                {
                    Transform bone = new GameObject("F" + f + "B" + b).transform;
                    bone.SetParent(parent, false);
                    bone.localPosition = new Vector3(0.02f * f, 0f, 0.03f);
                    fingers.Add(bone);
                    bones.Add(bone);
                    parent = bone;
                }
            }
            SkinnedMeshRenderer renderer = root.AddComponent<SkinnedMeshRenderer>();
            renderer.bones = bones.ToArray();
            VG_Avatar avatar = new VG_Avatar { m_skeletalMesh = renderer };
            avatar.ExtractIDFromSkeletalMesh();
            return (new VG_AvatarHandle(avatar), wrist, fingers);
        }

        [Fact]
        public void BoneTagsVerifyOnlyWithThreeBonesPerFingerOfTheRig()
        {
            var (handle, wrist, fingers) = CreateHand();
            handle.SetBone(VG_HandSide.LEFT, VG_BoneType.WRIST, wrist);
            for (int i = 0; i < fingers.Count; ++i)
            {
                Assert.True(handle.SetFingerBone(VG_HandSide.LEFT, i / 3, i % 3, fingers[i], "slot" + i));
            }
            Assert.True(handle.VerifyBoneTags(VG_HandSide.LEFT));
            Assert.True(handle.HasHand(VG_HandSide.LEFT, out int handID));
            Assert.Equal(wrist.GetInstanceID(), handID);
            Assert.False(handle.HasHand(VG_HandSide.RIGHT, out _));

            Assert.False(handle.SetFingerBone(VG_HandSide.LEFT, 2, 1, new GameObject("NotABone").transform, "Middle1_L"));
            Assert.True(handle.SetFingerBone(VG_HandSide.LEFT, 2, 1, null, "Middle1_L"));
            Assert.False(handle.VerifyBoneTags(VG_HandSide.LEFT));
        }

        [Fact]
        public void HandProfileTagsTheBonesItNames()
        {
            var (handle, wrist, fingers) = CreateHand();
            VG_HandProfile profile = ScriptableObject.CreateInstance<VG_HandProfile>();
            profile.m_leftHand.m_wrist = "wrist_l";
            for (int i = 0; i < fingers.Count; ++i)
            {
                profile.m_leftHand.m_fingerBones[(i / 3) * VG_HandProfile.NUM_FINGER_BONES + i % 3] = fingers[i].name;
            }
            handle.m_avatar.m_handProfile = profile;

            Assert.True(handle.FillBoneTagsFromHandProfile());
            Assert.True(handle.VerifyBoneTags(VG_HandSide.LEFT));
            Assert.True(handle.GetFingerBone(VG_HandSide.LEFT, 4, 2, out Transform pinkyTip));
            Assert.Same(fingers[14], pinkyTip);
        }

        [Fact]
        public void ProfilesRotateOnlyTheBonesTheirOffsetsNameInTheBoneFrame()
        {
            Matrix4x4 pose = Matrix4x4.TRS(new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 30f, 0f), Vector3.one);
            VG_HandProfile hand = ScriptableObject.CreateInstance<VG_HandProfile>();
            hand.m_rightHand.m_mapping.m_thumbRotation = new Vector3(0f, 0f, 90f);
            VG_ControllerProfile device = ScriptableObject.CreateInstance<VG_ControllerProfile>();
            device.m_leftWristRotation = new Vector3(90f, 0f, 0f);

            Matrix4x4 thumb = hand.ModifyPose(pose, VG_HandSide.RIGHT, false, true);
            AssertNear(new Vector3(1f, 2f, 3f), thumb.ToPosition());
            AssertNear(Quaternion.Euler(0f, 30f, 0f) * Quaternion.Euler(0f, 0f, 90f), thumb.ToQuaternion());
            Assert.Equal(pose, hand.ModifyPose(pose, VG_HandSide.RIGHT, false, false));

            AssertNear(Quaternion.Euler(0f, 30f, 0f) * Quaternion.Euler(90f, 0f, 0f), device.ModifyPose(pose, VG_HandSide.LEFT, true).ToQuaternion());
            Assert.Equal(pose, device.ModifyPose(pose, VG_HandSide.RIGHT, true));
            Assert.Equal(pose, device.ModifyPose(pose, VG_HandSide.LEFT, false));
        }

        [Fact]
        public void XRHandControllerKeepsTheFingersOfAScaledRigAtTheirOffset()
        {
            Host.Session session = new Host.Session(new System.IO.StringWriter());
            session.Find("Rig").transform.localScale = new Vector3(2f, 2f, 2f);
            Transform finger = session.Find("Index2_R").transform;
            Vector3 offset = finger.position - session.Find("Wrist_R").transform.position;
            VG_XRHandController controller = new VG_XRHandController(session.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID(), VG_HandSide.RIGHT, null);
            EngineHost.SetHandDevice(false, new Vector3(10.3f, 1.1f, 0.2f), Quaternion.identity, 0f);

            Assert.True(controller.Compute());
            int id = 0;
            while (!controller.m_mapping.GetTransform(id, out Transform t) || t != finger) ++id;
            AssertNear(new Vector3(10.3f, 1.1f, 0.2f) + offset, controller.m_poses[id].ToPosition());
        }

        [Fact]
        public void ArticulationTakesOverAJointConfigAndRecognizesIt()
        {
            VG_Articulation articulation = new GameObject("Lid").AddComponent<VG_Articulation>();
            VG_ObjectJointConfig config = new VG_ObjectJointConfig
            {
                m_jointType = VG_JointType.REVOLUTE,
                m_anchorPosition = new Vector3(0f, 0.1f, 0f),
                m_anchorRotation = Quaternion.Euler(0f, 90f, 0f),
                m_limit = new Vector2(0f, 90f),
                m_affordance = 1 | 2,
                m_pushAxis = new Vector3(1f, 0f, 0f),
            };

            articulation.SetArticulationProperty(config);

            Assert.True(articulation.IsSameArticulation(config));
            Assert.True(articulation.IsPushable());
            AssertNear(new Vector3(-1f, 0f, 0f), articulation.GetPushAxis().Value);
            config.m_limit = new Vector2(0f, 45f);
            Assert.False(articulation.IsSameArticulation(config));
            articulation.m_affordances.SetAffordances(1);
            Assert.Null(articulation.GetPushAxis());
        }
    }

    /// <summary>
    /// A device controller as a program would write one, found by CreateExternalController by its
    /// class name.
    /// </summary>
    public class TestDeviceController : VG_ExternalController
    {
        public VG_HandSide m_sideSeenByConstructor;

        public TestDeviceController(int avatarID, VG_HandSide side, Transform origin)
        {
            m_sideSeenByConstructor = side;
        }

        public override bool Compute() => m_poses.Count > 0;
        public override float GetGrabStrength() => m_avatarID;
        public override Color GetConfidence() => Color.green;
        public override void HapticPulse(VG_HandStatus hand, float amplitude = 0.5f, float duration = 0.015f, int finger = 5) => m_isTracking = amplitude > 0;
    }
}
