/*
 * Unit tests on ElleRel types outside the full controller: pose matrices written into native
 * transform records and read back, choice of the enabled articulation component, creating an
 * external controller by class name, XR hand controller finger poses on a scaled rig, and joint
 * configs applied to an articulation. The constructor resets the engine host and discards its
 * output. xUnit runs it before every test. Each native record a test creates is deleted by that
 * test once its matrix has been read.
 */
using System;
using System.Collections.Generic;
using ElleRel;
using ElleRel.Helpers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules carried by ElleRel's own types: matrix layout shared with the native side,
    /// component choice, controller creation by name, bone tags, profiles and articulations.
    /// </summary>
    public class ElleRelTypesTests
    {
        public ElleRelTypesTests()
        {
            // Resets the host before every test, since xUnit makes a new instance for each test.
            EngineHost.Reset("Test");
            // Output is discarded. These tests check values only.
            EngineHost.Output = _ => { };
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        private static void AssertNear(Quaternion expected, Quaternion actual)
        {
            // Using the dot product's absolute value lets q and −q, which are the same rotation,
            // compare equal.
            Assert.True(Mathf.Abs(Quaternion.Dot(expected, actual)) > 0.99999f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void MatrixWrittenIntoNativeRecordReadsBackAsSamePose()
        {
            // Init is called before any record is created or filled.
            VG_TransformDataHelper.Init();
            IntPtr record = VG_TransformDataHelper.CreateDefaultTransformData();
            Vector3 p = new Vector3(1.5f, -2f, 0.25f);
            Quaternion q = Quaternion.Euler(30f, 120f, -45f);
            Vector3 s = new Vector3(2f, 3f, 0.5f);
            // A non-uniform scale (2, 3, 0.5) is written together with the rotation, so reading
            // back has to separate the scale from the rotation.
            VG_TransformDataHelper.FillTransformDataPose(record, Matrix4x4.TRS(p, q, s), false);

            Matrix4x4 m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(record).ToMatrix();
            // Deleted once its matrix has been read. The asserts use only m.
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
            // The object's scale (0.5, 2, 4) must come back as scale, with position and rotation
            // unchanged.
            VG_TransformDataHelper.FillTransformDataPoseFromObject(record, go.transform, true);

            Matrix4x4 m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(record).ToMatrix();
            VG_SelectionInterface.DLLvgsTransformDataDelete(record);

            AssertNear(new Vector3(0.5f, 2f, 4f), m.ToScale());
            AssertNear(go.transform.position, m.ToPosition());
            AssertNear(go.transform.rotation, m.ToQuaternion());
        }

        [Fact]
        public void BoneWithASensorBodyAndNoArticulationBodyMovesThere()
        {
            VG_TransformDataHelper.Init();
            GameObject go = new GameObject("Wrist");
            // The wrist is given a Rigidbody as sensor body and no articulation body.
            VG_Bone bone = new VG_Bone(go.transform, 0) { m_sensorBody = go.AddComponent<Rigidbody>() };

            bone.MoveTo(Matrix4x4.TRS(new Vector3(1f, 2f, 3f), Quaternion.identity, Vector3.one));
            // The bone's native record is deleted after the move.
            VG_SelectionInterface.DLLvgsTransformDataDelete(bone.m_transformData);

            AssertNear(new Vector3(1f, 2f, 3f), go.transform.position);
        }

        [Fact]
        public void ActiveComponentIsTheEnabledArticulation()
        {
            GameObject go = new GameObject("Drawer");
            VG_Articulation off = go.AddComponent<VG_Articulation>();
            VG_Articulation on = go.AddComponent<VG_Articulation>();
            // Of two articulations on one object, only the second is enabled.
            off.enabled = false;

            // Found through the base type as well. An enabled articulation makes the object
            // active.
            Assert.Same(on, go.transform.GetActiveComponent<VG_ArticulationBase>());
            Assert.True(UnityHelper.IsActiveObject(go.transform));

            on.enabled = false;
            // With both disabled, none is found. The object still counts as an object but no
            // longer as active.
            Assert.Null(go.transform.GetActiveComponent<VG_Articulation>());
            Assert.True(go.transform.IsObject());
            Assert.False(UnityHelper.IsActiveObject(go.transform));
        }

        [Fact]
        public void ExternalControllerOfAnUnknownClassIsNotCreated()
        {
            // An unknown class name answers false and leaves the out value null.
            Assert.False(UnityHelper.CreateExternalController("NoSuchController", 7, VG_HandSide.LEFT, null, out VG_ExternalController controller));
            Assert.Null(controller);
        }

        [Fact]
        public void XRHandControllerKeepsTheFingersOfAScaledRigAtTheirOffset()
        {
            Host.Session session = new Host.Session(new System.IO.StringWriter());
            // The rig is doubled in size before the offset is measured, so the offset is the
            // scaled one.
            session.Find("Rig").transform.localScale = new Vector3(2f, 2f, 2f);
            Transform finger = session.Find("Index2_R").transform;
            Vector3 offset = finger.position - session.Find("Wrist_R").transform.position;
            VG_XRHandController controller = new VG_XRHandController(session.Find("Rig").GetComponent<SkinnedMeshRenderer>().GetInstanceID(), VG_HandSide.RIGHT, null);
            // The device pose is (10.3, 1.1, 0.2) with identity rotation and trigger 0.
            EngineHost.SetHandDevice(false, new Vector3(10.3f, 1.1f, 0.2f), Quaternion.identity, 0f);

            Assert.True(controller.Compute());
            int id = 0;
            while (!controller.m_mapping.GetTransform(id, out Transform t) || t != finger) ++id;
            // The finger pose is the device position plus the scaled offset.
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

            // The config is applied to the articulation.
            articulation.SetArticulationProperty(config);

            // The applied config is recognized as the same one. Affordance 1 | 2 = 3 makes the
            // articulation pushable.
            Assert.True(articulation.IsSameArticulation(config));
            Assert.True(articulation.IsPushable());
            // The push axis comes back as (-1, 0, 0).
            AssertNear(new Vector3(-1f, 0f, 0f), articulation.GetPushAxis().Value);
            config.m_limit = new Vector2(0f, 45f);
            // A changed limit (90 to 45) no longer matches.
            Assert.False(articulation.IsSameArticulation(config));
            articulation.m_affordances.SetAffordances(1);
            // With affordances set to 1 alone, there is no push axis.
            Assert.Null(articulation.GetPushAxis());
        }
    }
}
