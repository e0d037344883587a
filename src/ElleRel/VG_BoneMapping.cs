using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ElleRel.Config;

namespace ElleRel
{
    /// <summary>
    /// Helper class to be implemented by <code>VG_ExternalController.m_mapping</code>
    /// to provide the controller bone mapping that will be transmitted to the Client Interface.
    /// </summary>
    [Serializable]
    public class VG_BoneMapping
    {
        /// <summary>The bone that represents the wrist (formerly called palm) bone</summary>
        public Transform Hand_WristRoot; // Palm

        /// <summary>
        /// These fingers have no own summary; bone 1 is nearest the wrist, as the finger indices in
        /// Initialize() show.
        /// </summary>
        public Transform Hand_Thumb1;
        public Transform Hand_Thumb2;

        /// <summary>The third bone of the thumb.</summary>
        public Transform Hand_Thumb3;

        public Transform Hand_Index1;
        public Transform Hand_Index2;
        public Transform Hand_Index3;
        public Transform Hand_Middle1;
        public Transform Hand_Middle2;
        public Transform Hand_Middle3;
        public Transform Hand_Ring1;
        public Transform Hand_Ring2;
        public Transform Hand_Ring3;
        public Transform Hand_Pinky1;
        public Transform Hand_Pinky2;
        public Transform Hand_Pinky3;

        /// <summary>
        /// Initialize the mapping from the avatar given by avatarID and bone side.
        /// Uses @see VG_Controller.GetBone() and @see VG_Controller.GetFingerBone()
        /// to resolve IDs to bone <code>Transform</code>'s. </summary>
        /// <param name="avatarID">The ID of the avatar.</param>
        /// <param name="side">The hand side of the bones.</param>
        public virtual void Initialize(int avatarID, VG_HandSide side)
        {
            // Each out parameter overwrites the public field, so values assigned in the inspector
            // are replaced by the avatar's bones.
            VG_Controller.GetBone(avatarID, side, VG_BoneType.WRIST, out Hand_WristRoot);
            // Thumb
            VG_Controller.GetFingerBone(avatarID, side, 0, 0, out Hand_Thumb1);
            // Arguments are finger index (0 = thumb to 4 = pinky), then bone index (0 to 2) along
            // that finger.
            VG_Controller.GetFingerBone(avatarID, side, 0, 1, out Hand_Thumb2);
            VG_Controller.GetFingerBone(avatarID, side, 0, 2, out Hand_Thumb3);
            // Index Finger
            VG_Controller.GetFingerBone(avatarID, side, 1, 0, out Hand_Index1);
            VG_Controller.GetFingerBone(avatarID, side, 1, 1, out Hand_Index2);
            VG_Controller.GetFingerBone(avatarID, side, 1, 2, out Hand_Index3);
            // Middle
            VG_Controller.GetFingerBone(avatarID, side, 2, 0, out Hand_Middle1);
            VG_Controller.GetFingerBone(avatarID, side, 2, 1, out Hand_Middle2);
            VG_Controller.GetFingerBone(avatarID, side, 2, 2, out Hand_Middle3);
            // Ring
            VG_Controller.GetFingerBone(avatarID, side, 3, 0, out Hand_Ring1);
            VG_Controller.GetFingerBone(avatarID, side, 3, 1, out Hand_Ring2);
            VG_Controller.GetFingerBone(avatarID, side, 3, 2, out Hand_Ring3);
            // Pinky
            VG_Controller.GetFingerBone(avatarID, side, 4, 0, out Hand_Pinky1);
            VG_Controller.GetFingerBone(avatarID, side, 4, 1, out Hand_Pinky2);
            VG_Controller.GetFingerBone(avatarID, side, 4, 2, out Hand_Pinky3);
        }

        /// <summary>
        /// Compute the number of bones available. This is computed as the last ID plus 1.
        /// </summary>
        /// <returns>Number of bones.</returns>
        public int GetNumBones()
        {
            // Assumes entries were added in ascending ID order; Last() follows insertion order,
            // not the largest key, and throws on an empty mapping.
            return m_BoneToTransform.Last().Key + 1;
        }

        /// <summary>
        /// Get the <code>Transform</code> corresponding to the bone with ID.
        /// </summary>
        /// <param name="bone">ID of the bone.</param>
        /// <param name="pose">The <code>Transform</code>.</param>
        /// <returns>Success.</returns>
        public bool GetTransform(int bone, out Transform pose)
        {
            if (m_BoneToTransform.ContainsKey(bone))
            {
                pose = m_BoneToTransform[bone];
                // A listed ID whose Transform is null still reports failure, with null in the out
                // value.
                return pose != null;
            }
            else
            {
                pose = null;
                return false;
            }
        }

        /// <summary>
        /// Compare bone with the wrist bone.
        /// </summary>
        /// <param name="bone">The bone to test.</param>
        /// <returns>If the bone is the wrist.</returns>
        public bool IsWrist(Transform bone)
        {
            return bone == Hand_WristRoot;
        }

        /// <summary>
        /// Tests for any of the three thumb bones.
        /// </summary>
        public bool IsThumb(Transform bone)
        {
            return bone == Hand_Thumb1 || bone == Hand_Thumb2 || bone == Hand_Thumb3;
        }

        /// <summary>
        /// Get the parent bone ID for the given ID.
        /// </summary>
        /// <param name="bone">ID.</param>
        /// <returns>Parent ID.</returns>
        public int GetParent(int bone)
        {
            // -1 means no parent and is what DebugDraw() treats as a root.
            if(!m_BoneToParent.ContainsKey(bone)) return -1;
            return m_BoneToParent[bone];
        }
        
        /// <summary>
        /// Provide a string represention of this mapping.
        /// </summary>
        /// <returns>The bones and their parents.</returns>
        public string ToString()
        {
            string output = "Bones:\n";
            // Throws if a listed transform is null.
            foreach (int id in m_BoneToTransform.Keys) output += $" {id}: {m_BoneToTransform[id].name}\n";
            output += "Parents:\n";
            foreach (int id in m_BoneToParent.Keys)
                output += $" {id}: {m_BoneToParent[id]} ({(m_BoneToParent[id]<0 ? "None":m_BoneToTransform[m_BoneToParent[id]].name)})\n";
            return output;
        }
        
        protected Dictionary<int, Transform> m_BoneToTransform = new Dictionary<int, Transform> ();
        protected Dictionary<int, int> m_BoneToParent = new Dictionary<int, int>();
    }
}
