using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace ElleRel
{
    /// <summary>
    /// Bone mapping of an XR hand controller: ID 0 is the wrist, then the thumb to the pinky with
    /// three bones each (IDs 1..15), each bone's parent the bone before it on its finger.
    /// </summary>
    public class VG_XRHandMapping : VG_BoneMapping
    {
        public override void Initialize(int avatarID, VG_HandSide side)
        {
            base.Initialize(avatarID, side);
            Transform[] bones =
            {
                Hand_WristRoot,
                Hand_Thumb1, Hand_Thumb2, Hand_Thumb3,
                Hand_Index1, Hand_Index2, Hand_Index3,
                Hand_Middle1, Hand_Middle2, Hand_Middle3,
                Hand_Ring1, Hand_Ring2, Hand_Ring3,
                Hand_Pinky1, Hand_Pinky2, Hand_Pinky3
            };
            m_BoneToTransform.Clear();
            m_BoneToParent.Clear();
            for (int id = 0; id < bones.Length; ++id)
            {
                m_BoneToTransform[id] = bones[id];
                // The first bone of a finger hangs on the wrist.
                m_BoneToParent[id] = id == 0 ? -1 : (id - 1) % 3 == 0 ? 0 : id - 1;
            }
        }
    }

    /// <summary>
    /// External controller for an XR hand controller (UnityEngine.XR input device of the hand's
    /// side): the device pose drives the wrist, the fingers keep their rest pose on the wrist, the
    /// trigger is the grab strength, and haptic pulses go to the device.
    /// </summary>
    public class VG_XRHandController : VG_ExternalController
    {
        /// <summary>
        /// Each bone's rest pose in the wrist's unscaled frame (the frame Compute puts at the device
        /// pose), taken when the mapping is resolved.
        /// </summary>
        private Dictionary<int, Matrix4x4> m_restPoses = new Dictionary<int, Matrix4x4>();
        private float m_grabStrength;

        public VG_XRHandController(int avatarID, VG_HandSide side, Transform origin)
        {
            m_avatarID = avatarID;
            m_handType = side;
            m_origin = origin;
            m_enabled = true;
            m_mapping = new VG_XRHandMapping();
            Initialize();
            m_initialized = m_mapping.GetTransform(0, out Transform wrist);
            for (int id = 1; m_initialized && id < GetNumBones(); ++id)
            {
                if (m_mapping.GetTransform(id, out Transform bone))
                {
                    m_restPoses[id] = Matrix4x4.TRS(wrist.position, wrist.rotation, Vector3.one).inverse * bone.localToWorldMatrix;
                }
            }
        }

        private InputDevice Device => InputDevices.GetDeviceAtXRNode(m_handType == VG_HandSide.LEFT ? XRNode.LeftHand : XRNode.RightHand);

        public override bool Compute()
        {
            InputDevice device = Device;
            if (!m_initialized || !device.isValid
                || !device.TryGetFeatureValue(CommonUsages.devicePosition, out Vector3 position)
                || !device.TryGetFeatureValue(CommonUsages.deviceRotation, out Quaternion rotation))
            {
                return false;
            }
            device.TryGetFeatureValue(CommonUsages.trigger, out m_grabStrength);
            Matrix4x4 wrist = Matrix4x4.TRS(position, rotation, Vector3.one);
            SetPose(0, wrist);
            foreach (KeyValuePair<int, Matrix4x4> rest in m_restPoses)
            {
                SetPose(rest.Key, wrist * rest.Value);
            }
            return true;
        }

        public override float GetGrabStrength()
        {
            return m_grabStrength;
        }

        public override Color GetConfidence()
        {
            return m_isTracking ? Color.green : Color.red;
        }

        public override void HapticPulse(VG_HandStatus hand, float amplitude = 0.5f, float duration = 0.015f, int finger = 5)
        {
            Device.SendHapticImpulse(0, amplitude, duration);
        }
    }
}
