using System;
using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// Describes a hand model: which rig bones are each hand's wrist and finger bones (by name),
    /// and the rotations aligning device poses with the model's bones.
    /// </summary>
    public class VG_HandProfile : ScriptableObject
    {
        /// <summary>
        /// Bone slots per finger: three bones and the optional tip.
        /// </summary>
        public const int NUM_FINGER_BONES = 4;
        /// <summary>
        /// Thumb, index, middle, ring, pinky.
        /// </summary>
        public const int NUM_FINGERS = 5;

        /// <summary>
        /// One hand's bone names; finger slots are in the order Thumb0..ThumbTip, Index0..IndexTip,
        /// ..., PinkyTip (NUM_FINGER_BONES per finger). Empty names leave a slot unmapped.
        /// </summary>
        [Serializable]
        public class VG_HandBones
        {
            [Tooltip("Name of the wrist bone.")]
            public string m_wrist = "";
            [Tooltip("Names of the finger bones, 4 per finger from thumb to pinky.")]
            public string[] m_fingerBones = new string[NUM_FINGERS * NUM_FINGER_BONES];
            [Tooltip("Rotational offsets aligning device poses with this hand's bones.")]
            public VG_HandMapping m_mapping = new VG_HandMapping();
        }

        [Tooltip("The left hand's bones.")]
        public VG_HandBones m_leftHand = new VG_HandBones();
        [Tooltip("The right hand's bones.")]
        public VG_HandBones m_rightHand = new VG_HandBones();

        internal VG_HandBones GetHand(VG_HandSide side)
        {
            return side == VG_HandSide.LEFT ? m_leftHand : m_rightHand;
        }

        /// <summary>
        /// Rotates a pose in its own frame by the hand mapping's offset for that kind of bone
        /// (wrist, thumb or other finger).
        /// </summary>
        public Matrix4x4 ModifyPose(Matrix4x4 pose, VG_HandSide side, bool isWrist, bool isThumb)
        {
            VG_HandMapping mapping = GetHand(side).m_mapping;
            if (mapping == null)
            {
                return pose;
            }
            Vector3 euler = isWrist ? mapping.m_wristRotation : isThumb ? mapping.m_thumbRotation : mapping.m_fingerRotation;
            if (euler == Vector3.zero)
            {
                return pose;
            }
            return pose * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(euler), Vector3.one);
        }
    }
}
