/*
 * Records bone assignments that the user makes by hand for one avatar, then passes them to the
 * native controller. VG_AvatarHandAssignment keeps one VG_HandBoneMap per side. Each map holds a
 * wrist slot and twenty finger slots, and their names and labels are built from the side.
 * ManualAssignBones clears the avatar's bone tags, and then each side sends its transforms through
 * VG_Controller and checks its tags. AnalyzeManualMappedHands then sets the hand bones and runs
 * the controller's analysis.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElleRel
{
	/// <summary>
	/// Serializable, so Unity can save these offsets as part of whatever component or asset holds
	/// them.
	/// </summary>
	[System.Serializable]
	public class VG_HandMapping{
		[TooltipAttribute("The rotational offset to align the wrist.")]
		public Vector3 m_wristRotation = Vector3.zero;
		[TooltipAttribute("The rotational offset to align the fingers.")]
		public Vector3 m_fingerRotation = Vector3.zero;
		[TooltipAttribute("The rotational offset to align the thumb.")]
		public Vector3 m_thumbRotation = Vector3.zero;
	}

    public class VG_AvatarHandAssignment
    {
        /// <summary>
        /// Stays -1 until SetAvatarID is called, and every controller call below uses it, so set it
        /// first.
        /// </summary>
        int m_avatarID = -1;
        /// <summary>
        /// Both sides are created up front, so a lookup by LEFT or RIGHT never misses.
        /// </summary>
        public Dictionary<VG_HandSide, VG_HandBoneMap> m_handBoneMap = new Dictionary<VG_HandSide, VG_HandBoneMap>
        { { VG_HandSide.LEFT, new VG_HandBoneMap(VG_HandSide.LEFT)}, { VG_HandSide.RIGHT, new VG_HandBoneMap(VG_HandSide.RIGHT)} };
        public void SetAvatarID(int avatarID)
        {
            m_avatarID = avatarID;
        }
        /// <summary>
        /// Drops every assigned transform on both sides, but slot names and labels stay.
        /// </summary>
        public void Clear()
        {
            foreach(var bone in m_handBoneMap)
                bone.Value.Clear();
        }
        public bool ManualAssignBones()
        {
            // With no wrist on either side there is nothing to send, so the controller's tags are
            // left alone and the method returns false.
            if (m_handBoneMap[VG_HandSide.LEFT].m_wrist.m_transform == null
                && m_handBoneMap[VG_HandSide.RIGHT].m_wrist.m_transform == null)
                return false;
            // Old tags are cleared once for the whole avatar, before either side sets new bones.
            VG_Controller.ClearBoneTags(m_avatarID);
            bool success = true;
            // Both sides are always processed. A failing side makes the result false but does not
            // stop the other side, and a side without a wrist counts as true.
            foreach(var bone in m_handBoneMap)
                if (!bone.Value.ManualAssignBones(m_avatarID, bone.Key)) success = false;
            return success;
        }
        public bool AnalyzeManualMappedHands()
        {
            // The hand bones are pushed to the controller before the analysis runs on them, and
            // only SUCCESS gives true.
            VG_Controller.SetHandBones(m_avatarID);
            return VG_Controller.AnalyzeManualMappedHands(m_avatarID) == VG_ReturnCode.SUCCESS;
        }
    }

    public class VG_HandBoneMap{
        /// <summary>
        /// One mapping slot: m_name is the bone name given to the controller, m_toolTip is a
        /// readable label, and m_transform is the user's bone, null while unset.
        /// </summary>
        public class StringTPair
        {
            public string m_name;
            public string m_toolTip;
            public Transform m_transform;
            public StringTPair(string name, string toolTip, Transform t)
            {
                m_name = name; m_toolTip = toolTip; m_transform = t;
            }
            /// <summary>
            /// Only the assignment is dropped, so the name and label stay for reuse.
            /// </summary>
            public void Clear()
            {
                m_transform = null;
            }
        }

        public StringTPair m_wrist;   //VG_HandBoneMap of wrist bone

        /// <summary>
        /// Ordered finger by finger with four slots each: thumb, index, middle, ring, then pinky.
        /// </summary>
        public List<StringTPair> m_fingerBoneMap = new List<StringTPair>();

        public VG_HandBoneMap(VG_HandSide side)
        {
            string[] fingerBoneType =
            {
                "Metacarpal",   //first joint
                "Proximal Phalange",    //second joint
                "Middle Phalange",  //third joint
                "Distal Phalange",   //fourth joint
                "Finger Tip (Optional)",    //Finger tip
            };
            // A prefix for labels and a suffix for names, e.g. the left index tip becomes
            // IndexTip_L, labelled Left Index Finger Tip (Optional).
            string handName = side == VG_HandSide.LEFT ? "Left " : "Right ";
            string handSuffix = side == VG_HandSide.LEFT ? "_L" : "_R";
            
            m_wrist = new StringTPair("Wrist" + handSuffix, handName + "Wrist Bone", null);

            // Every slot starts with no transform. Thumb labels take fingerBoneType 0, 1, 3 and 4,
            // and the other fingers take 1 to 4.
            m_fingerBoneMap = new List<StringTPair>
            {   //Thumb3 usually is not a legit bone for most of avatar model
                new StringTPair("Thumb0" + handSuffix, handName + "Thumb " + fingerBoneType[0], null),
                new StringTPair("Thumb1" + handSuffix, handName + "Thumb " + fingerBoneType[1], null),
                new StringTPair("Thumb2" + handSuffix, handName + "Thumb " + fingerBoneType[3], null),

                new StringTPair("ThumbTip" + handSuffix, handName + "Thumb " + fingerBoneType[4], null),
                // ---------------------------------------------------------
                // index fingers' joints
                new StringTPair("Index0" + handSuffix, handName + "Index " + fingerBoneType[1], null),
                new StringTPair("Index1" + handSuffix, handName + "Index " + fingerBoneType[2], null),
                new StringTPair("Index2" + handSuffix, handName + "Index " + fingerBoneType[3], null),
                new StringTPair("IndexTip" + handSuffix, handName + "Index " + fingerBoneType[4], null),
                // ---------------------------------------------------------
                // middle fingers' joints
                new StringTPair("Middle0" + handSuffix, handName + "Middle " + fingerBoneType[1], null),
                new StringTPair("Middle1" + handSuffix, handName + "Middle " + fingerBoneType[2], null),
                new StringTPair("Middle2" + handSuffix, handName + "Middle " + fingerBoneType[3], null),
                new StringTPair("MiddleTip" + handSuffix, handName + "Middle " + fingerBoneType[4], null),
                // ---------------------------------------------------------
                // ring fingers' joints
                new StringTPair("Ring0" + handSuffix, handName + "Ring " + fingerBoneType[1], null),
                new StringTPair("Ring1" + handSuffix, handName + "Ring " + fingerBoneType[2], null),
                new StringTPair("Ring2" + handSuffix, handName + "Ring " + fingerBoneType[3], null),
                new StringTPair("RingTip" + handSuffix, handName + "Ring " + fingerBoneType[4], null),
                // ---------------------------------------------------------
                // pinky fingers' joints
                new StringTPair("Pinky0" + handSuffix, handName + "Pinky " + fingerBoneType[1], null),
                new StringTPair("Pinky1" + handSuffix, handName + "Pinky " + fingerBoneType[2], null),
                new StringTPair("Pinky2" + handSuffix, handName + "Pinky " + fingerBoneType[3], null),
                new StringTPair("PinkyTip" + handSuffix, handName + "Pinky " + fingerBoneType[4], null),
            };
        }

        public bool ManualAssignBones(int avatarID, VG_HandSide side)
        {
            // A side with no wrist is treated as unused and counts as success, so a mapping for
            // one hand only still passes.
            if (m_wrist.m_transform == null)
                return true;
            VG_Controller.SetBone(avatarID, side, VG_BoneType.WRIST, m_wrist.m_transform);
            // Slot i goes to finger i / NUM_FINGER_BONES and bone i % NUM_FINGER_BONES. If that
            // constant is 4, slot 5 (Index1) gives finger 1, bone 1. Null transforms are passed on
            // as they are.
            for(int i = 0; i<m_fingerBoneMap.Count;++i){ 
                int finger = i / VG_HandProfile.NUM_FINGER_BONES;
                int fingerBone = i % VG_HandProfile.NUM_FINGER_BONES;
                VG_Controller.SetFingerBone(avatarID, side, finger, fingerBone, m_fingerBoneMap[i].m_transform, m_fingerBoneMap[i].m_name);
            }
            // The result rests on the controller's own check of the tags just set for this side.
            if (VG_Controller.VerifyBoneTags(avatarID, side) == VG_ReturnCode.SUCCESS)
                return true;
            return false;
        }

        public void Clear()
        {
            m_wrist.Clear();
            foreach(var finger in m_fingerBoneMap)
                finger.Clear();
        }
    }
}
