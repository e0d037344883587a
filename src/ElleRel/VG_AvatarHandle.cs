using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ElleRel.Helpers;

namespace ElleRel
{
    /// <summary>
    /// Per-avatar runtime handle: the rig's bones with their native transform records (pinned as
    /// one array for the native side), the bone tags of both hands, and the avatar-specific
    /// selection weights.
    /// </summary>
    internal class VG_AvatarHandle
    {
        internal int m_avatarID;
        internal VG_Avatar m_avatar;
        /// <summary>
        /// Native transform record of each bone, indexed like m_bones (parents before children).
        /// </summary>
        internal nint[] m_transforms;
        /// <summary>
        /// m_transforms pinned, handed to avatar registration and to the per-step pose exchange.
        /// </summary>
        internal HandleHelper<nint> m_transformsHandle;

        private List<VG_Bone> m_bones = new List<VG_Bone>();
        private Dictionary<int, int> m_boneIndices = new Dictionary<int, int>();
        /// <summary>
        /// The pose each record held after the last Update, to tell bones the native side moved
        /// from those it only echoed back.
        /// </summary>
        private Matrix4x4[] m_lastPoses;

        /// <summary>
        /// Bone tags of one hand: tagged bones by type (the wrist) and the finger slots, each with
        /// the slot name it was set under.
        /// </summary>
        private class HandTags
        {
            internal Dictionary<VG_BoneType, Transform> m_bones = new Dictionary<VG_BoneType, Transform>();
            internal Transform[] m_fingers = new Transform[VG_HandProfile.NUM_FINGERS * VG_HandProfile.NUM_FINGER_BONES];
            internal string[] m_fingerNames = new string[VG_HandProfile.NUM_FINGERS * VG_HandProfile.NUM_FINGER_BONES];
            internal bool m_active = true;

            internal Transform Wrist => m_bones.TryGetValue(VG_BoneType.WRIST, out Transform t) ? t : null;
        }
        private Dictionary<VG_HandSide, HandTags> m_hands = new Dictionary<VG_HandSide, HandTags>
        {
            { VG_HandSide.LEFT, new HandTags() }, { VG_HandSide.RIGHT, new HandTags() }
        };

        private Dictionary<Transform, float> m_selectionWeights = new Dictionary<Transform, float>();

        internal VG_AvatarHandle(VG_Avatar avatar)
        {
            m_avatar = avatar;
            m_avatarID = avatar.m_avatarID;

            // Parents come first, so Update can place a parent before its children.
            List<Transform> rig = new List<Transform>();
            if (avatar.m_skeletalMesh != null)
            {
                foreach (Transform bone in avatar.m_skeletalMesh.bones)
                {
                    if (bone != null && !rig.Contains(bone))
                    {
                        rig.Add(bone);
                    }
                }
            }
            rig = rig.OrderBy(Depth).ToList();

            m_transforms = new nint[rig.Count];
            m_lastPoses = new Matrix4x4[rig.Count];
            for (int i = 0; i < rig.Count; ++i)
            {
                VG_Bone bone = new VG_Bone(rig[i], i);
                m_bones.Add(bone);
                m_boneIndices[rig[i].GetInstanceID()] = i;
                m_transforms[i] = bone.m_transformData;
                // The pose the record was created with (VG_TransformDataHelper.FillTransformDataFromRig).
                m_lastPoses[i] = Matrix4x4.TRS(rig[i].position.TrimEpsilon(), rig[i].rotation, Vector3.one);
            }
            m_transformsHandle = new HandleHelper<nint>(m_transforms);
        }

        private static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                depth++;
            }
            return depth;
        }

        #region Bones

        /// <summary>
        /// The bone with this instance ID, or null if it is not a bone of this avatar.
        /// </summary>
        internal Transform GetBone(int instanceID)
        {
            return m_boneIndices.TryGetValue(instanceID, out int index) ? m_bones[index].m_transform : null;
        }

        /// <summary>
        /// Index of the bone in m_transforms, or -1.
        /// </summary>
        internal int GetBoneIndex(int instanceID)
        {
            return m_boneIndices.TryGetValue(instanceID, out int index) ? index : -1;
        }

        /// <summary>
        /// True if the hand has a wrist; handID is the wrist's instance ID.
        /// </summary>
        internal bool HasHand(VG_HandSide side, out int handID)
        {
            handID = -1;
            if (!m_hands.TryGetValue(side, out HandTags hand) || hand.Wrist == null)
            {
                return false;
            }
            handID = hand.Wrist.GetInstanceID();
            return true;
        }

        internal void SetBone(VG_HandSide side, VG_BoneType boneType, Transform t)
        {
            if (!m_hands.TryGetValue(side, out HandTags hand))
            {
                VG_Debug.LogError("Cannot tag a bone for hand side " + side + ".");
                return;
            }
            if (t == null)
            {
                hand.m_bones.Remove(boneType);
            }
            else if (GetBoneIndex(t.GetInstanceID()) < 0)
            {
                VG_Debug.LogError("Transform " + t.name + " is not a bone of avatar " + m_avatarID + ".", t);
                return;
            }
            else
            {
                hand.m_bones[boneType] = t;
            }
            AssignBoneSides();
        }

        internal bool GetFingerBone(VG_HandSide side, int finger, int bone, out Transform t)
        {
            t = null;
            int slot = FingerSlot(finger, bone);
            if (slot < 0 || !m_hands.TryGetValue(side, out HandTags hand))
            {
                return false;
            }
            t = hand.m_fingers[slot];
            return t != null;
        }

        /// <summary>
        /// Tags a finger bone slot; t may be null (tips are optional), which clears the slot.
        /// False for an invalid slot or side, or a transform that is not a bone of this avatar.
        /// </summary>
        internal bool SetFingerBone(VG_HandSide side, int finger, int bone, Transform t, string boneName)
        {
            int slot = FingerSlot(finger, bone);
            if (slot < 0 || !m_hands.TryGetValue(side, out HandTags hand))
            {
                VG_Debug.LogError("Invalid finger bone " + boneName + " (finger " + finger + ", bone " + bone + ", " + side + ").");
                return false;
            }
            if (t != null && GetBoneIndex(t.GetInstanceID()) < 0)
            {
                VG_Debug.LogError("Finger bone " + boneName + " (" + t.name + ") is not a bone of avatar " + m_avatarID + ".", t);
                return false;
            }
            hand.m_fingers[slot] = t;
            hand.m_fingerNames[slot] = boneName;
            AssignBoneSides();
            return true;
        }

        internal void ClearBoneTags()
        {
            foreach (HandTags hand in m_hands.Values)
            {
                hand.m_bones.Clear();
                Array.Clear(hand.m_fingers, 0, hand.m_fingers.Length);
                Array.Clear(hand.m_fingerNames, 0, hand.m_fingerNames.Length);
            }
            AssignBoneSides();
        }

        /// <summary>
        /// A hand's tags are complete when it has a wrist and every finger its first three bones
        /// (the tip is optional), all inside the wrist's hierarchy. Missing or misplaced slots
        /// are logged.
        /// </summary>
        internal bool VerifyBoneTags(VG_HandSide side)
        {
            if (!m_hands.TryGetValue(side, out HandTags hand) || hand.Wrist == null)
            {
                VG_Debug.LogError("No wrist tagged for the " + side + " hand of avatar " + m_avatarID + ".");
                return false;
            }
            bool valid = true;
            for (int finger = 0; finger < VG_HandProfile.NUM_FINGERS; ++finger)
            {
                for (int bone = 0; bone < VG_HandProfile.NUM_FINGER_BONES; ++bone)
                {
                    int slot = FingerSlot(finger, bone);
                    Transform t = hand.m_fingers[slot];
                    string slotName = hand.m_fingerNames[slot] ?? ("finger " + finger + " bone " + bone);
                    if (t == null)
                    {
                        if (bone < VG_HandProfile.NUM_FINGER_BONES - 1)
                        {
                            VG_Debug.LogError("Bone " + slotName + " of the " + side + " hand is not set.");
                            valid = false;
                        }
                    }
                    else if (!t.IsChildOf(hand.Wrist) || t == hand.Wrist)
                    {
                        VG_Debug.LogError("Bone " + slotName + " (" + t.name + ") is not below the " + side + " wrist " + hand.Wrist.name + ".");
                        valid = false;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Hands the bone tags of both hands to the native side.
        /// </summary>
        internal void SetHandBones()
        {
            foreach (KeyValuePair<VG_HandSide, HandTags> kv in m_hands)
            {
                foreach (KeyValuePair<VG_BoneType, Transform> tag in kv.Value.m_bones)
                {
                    if (VG_SelectionInterface.DLLvgsSetBone(m_avatarID, kv.Key, tag.Key, tag.Value.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                    {
                        VG_Debug.LogError("Could not set " + tag.Key + " bone " + tag.Value.name + " of avatar " + m_avatarID + ".");
                    }
                }
                for (int slot = 0; slot < kv.Value.m_fingers.Length; ++slot)
                {
                    Transform t = kv.Value.m_fingers[slot];
                    if (t == null)
                    {
                        continue;
                    }
                    if (VG_SelectionInterface.DLLvgsSetFingerBone(m_avatarID, kv.Key, slot / VG_HandProfile.NUM_FINGER_BONES, slot % VG_HandProfile.NUM_FINGER_BONES, t.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                    {
                        VG_Debug.LogError("Could not set finger bone " + t.name + " of avatar " + m_avatarID + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Lets the native side analyze the manually tagged hands, then takes over the bones it
        /// settled on.
        /// </summary>
        internal bool AnalyzeManualMappedHands()
        {
            if (VG_SelectionInterface.DLLvgsAnalyzeManualMappedHands(m_avatarID) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.LogError("Could not analyze the manually mapped hands of avatar " + m_avatarID + ".");
                return false;
            }
            FillBoneTags();
            return true;
        }

        /// <summary>
        /// Reads the wrists and finger bones the native side uses into the tags; slots it does
        /// not report are kept.
        /// </summary>
        internal void FillBoneTags()
        {
            IntPtr t = VG_TransformDataHelper.CreateDefaultTransformData();
            foreach (KeyValuePair<VG_HandSide, HandTags> kv in m_hands)
            {
                if (VG_SelectionInterface.DLLvgsGetBone(m_avatarID, kv.Key, VG_BoneType.WRIST, t) == VG_IReturnCode.SUCCESS)
                {
                    Transform wrist = GetBone(VG_SelectionInterface.DLLvgsTransformDataGetId(t));
                    if (wrist != null)
                    {
                        kv.Value.m_bones[VG_BoneType.WRIST] = wrist;
                    }
                }
                for (int slot = 0; slot < kv.Value.m_fingers.Length; ++slot)
                {
                    if (VG_SelectionInterface.DLLvgsGetFingerBone(m_avatarID, kv.Key, slot / VG_HandProfile.NUM_FINGER_BONES, slot % VG_HandProfile.NUM_FINGER_BONES, t) < VG_IReturnCode.SUCCESS)
                    {
                        continue;
                    }
                    Transform bone = GetBone(VG_SelectionInterface.DLLvgsTransformDataGetId(t));
                    if (bone != null)
                    {
                        kv.Value.m_fingers[slot] = bone;
                    }
                }
            }
            VG_SelectionInterface.DLLvgsTransformDataDelete(t);
            AssignBoneSides();
        }

        /// <summary>
        /// Tags the bones named in the avatar's hand profile. True if the profile gave at least
        /// one wrist found in the rig.
        /// </summary>
        internal bool FillBoneTagsFromHandProfile()
        {
            VG_HandProfile profile = m_avatar.m_handProfile;
            if (profile == null)
            {
                return false;
            }
            bool found = false;
            foreach (KeyValuePair<VG_HandSide, HandTags> kv in m_hands)
            {
                VG_HandProfile.VG_HandBones names = profile.GetHand(kv.Key);
                Transform wrist = FindBone(names?.m_wrist);
                if (wrist == null)
                {
                    if (!string.IsNullOrEmpty(names?.m_wrist))
                    {
                        VG_Debug.LogWarning("Hand profile " + profile.name + ": wrist " + names.m_wrist + " is not a bone of avatar " + m_avatarID + ".");
                    }
                    continue;
                }
                found = true;
                kv.Value.m_bones[VG_BoneType.WRIST] = wrist;
                int count = names.m_fingerBones == null ? 0 : Math.Min(names.m_fingerBones.Length, kv.Value.m_fingers.Length);
                for (int slot = 0; slot < count; ++slot)
                {
                    string boneName = names.m_fingerBones[slot];
                    Transform bone = FindBone(boneName);
                    if (bone == null && !string.IsNullOrEmpty(boneName))
                    {
                        VG_Debug.LogWarning("Hand profile " + profile.name + ": bone " + boneName + " is not a bone of avatar " + m_avatarID + ".");
                    }
                    kv.Value.m_fingers[slot] = bone;
                    kv.Value.m_fingerNames[slot] = boneName;
                }
            }
            AssignBoneSides();
            return found;
        }

        private Transform FindBone(string boneName)
        {
            if (string.IsNullOrEmpty(boneName))
            {
                return null;
            }
            VG_Bone bone = m_bones.FirstOrDefault(b => b.m_transform != null && string.Equals(b.m_transform.name, boneName, StringComparison.OrdinalIgnoreCase));
            return bone?.m_transform;
        }

        private static int FingerSlot(int finger, int bone)
        {
            if (finger < 0 || finger >= VG_HandProfile.NUM_FINGERS || bone < 0 || bone >= VG_HandProfile.NUM_FINGER_BONES)
            {
                return -1;
            }
            return finger * VG_HandProfile.NUM_FINGER_BONES + bone;
        }

        /// <summary>
        /// A bone belongs to a hand if it is that hand's wrist or lies below it.
        /// </summary>
        private void AssignBoneSides()
        {
            foreach (VG_Bone bone in m_bones)
            {
                bone.m_side = VG_HandSide.UNKNOWN_HANDSIDE;
                if (bone.m_transform == null)
                {
                    continue;
                }
                foreach (KeyValuePair<VG_HandSide, HandTags> kv in m_hands)
                {
                    Transform wrist = kv.Value.Wrist;
                    if (wrist != null && bone.m_transform.IsChildOf(wrist))
                    {
                        bone.m_side = kv.Key;
                        break;
                    }
                }
            }
        }

        #endregion

        #region Pose

        /// <summary>
        /// Puts the native hand pose onto the rig: the bone records are refreshed from the native
        /// side and every bone of an active hand that it moved is placed there, parents first.
        /// Bones it only echoed keep following their parents. The records then hold the rig's
        /// current pose for the next exchange.
        /// </summary>
        internal void Update()
        {
            if (m_bones.Count == 0)
            {
                return;
            }
            if (VG_SelectionInterface.DLLvgsGetTransforms(m_avatarID, m_transformsHandle.ptr, (uint)m_transformsHandle.count) != VG_IReturnCode.SUCCESS)
            {
                return;
            }
            for (int i = 0; i < m_bones.Count; ++i)
            {
                VG_Bone bone = m_bones[i];
                if (bone.m_transform == null || bone.m_side == VG_HandSide.UNKNOWN_HANDSIDE || !m_hands[bone.m_side].m_active)
                {
                    continue;
                }
                Matrix4x4 pose = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(bone.m_transformData).ToMatrix();
                if (!SamePose(pose, m_lastPoses[i]))
                {
                    bone.MoveTo(pose);
                }
            }
            for (int i = 0; i < m_bones.Count; ++i)
            {
                Transform t = m_bones[i].m_transform;
                if (t == null)
                {
                    continue;
                }
                m_lastPoses[i] = Matrix4x4.TRS(t.position.TrimEpsilon(), t.rotation, Vector3.one);
                VG_TransformDataHelper.FillTransformDataPose(m_transforms[i], m_lastPoses[i], false);
            }
        }

        private static bool SamePose(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; ++i)
            {
                if (Mathf.Abs(a[i] - b[i]) > 1e-5f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Switches a hand on or off. A hand that goes off is moved to resetPos and no longer
        /// follows the native pose until it is switched on again.
        /// </summary>
        internal void SetActive(VG_HandSide side, bool active, Vector3 resetPos)
        {
            if (!m_hands.TryGetValue(side, out HandTags hand))
            {
                return;
            }
            if (hand.m_active && !active && hand.Wrist != null)
            {
                hand.Wrist.position = resetPos;
            }
            hand.m_active = active;
        }

        /// <summary>
        /// Gives each hand bone of a physical avatar a small sphere collider and a kinematic body
        /// that follows the pose, and the wrist the collision tracker hands use.
        /// </summary>
        internal void CreateColliders()
        {
            foreach (KeyValuePair<VG_HandSide, HandTags> kv in m_hands)
            {
                Transform wrist = kv.Value.Wrist;
                if (wrist == null)
                {
                    continue;
                }
                if (!wrist.TryGetComponent<VG_ColliderTest>(out _))
                {
                    VG_ColliderTest tracker = wrist.gameObject.AddComponent<VG_ColliderTest>();
                    tracker.m_objectType = VG_ColliderTest.ObjectType.HAND;
                }
            }
            foreach (VG_Bone bone in m_bones)
            {
                if (bone.m_transform == null || bone.m_side == VG_HandSide.UNKNOWN_HANDSIDE)
                {
                    continue;
                }
                GameObject go = bone.m_transform.gameObject;
                if (!go.TryGetComponent<Collider>(out _))
                {
                    SphereCollider sphere = go.AddComponent<SphereCollider>();
                    sphere.radius = 0.01f;
                }
                if (!go.TryGetComponent<Rigidbody>(out Rigidbody body))
                {
                    body = go.AddComponent<Rigidbody>();
                    body.isKinematic = true;
                    body.useGravity = false;
                }
                bone.m_rigidBody = body;
            }
        }

        #endregion

        #region Selection weights

        internal VG_ReturnCode GetAvatarSpecificObjectSelectionWeight(Transform obj, out float weight)
        {
            weight = 0;
            if (obj == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (VG_SelectionInterface.DLLvgsGetAvatarSpecificObjectSelectionWeight(m_avatarID, obj.GetInstanceID(), ref weight) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The weights set for this avatar (destroyed objects left out), as a new dictionary.
        /// </summary>
        internal Dictionary<Transform, float> GetAvatarSpecificObjectSelectionWeights()
        {
            return m_selectionWeights.Where(kv => kv.Key != null).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        internal VG_ReturnCode SetAvatarSpecificObjectSelectionWeight(Transform obj, float weight)
        {
            if (obj == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (VG_SelectionInterface.DLLvgsSetAvatarSpecificObjectSelectionWeight(m_avatarID, obj.GetInstanceID(), weight) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            m_selectionWeights[obj] = weight;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Forgets the weights; called after the native side cleared its own.
        /// </summary>
        internal void ClearAvatarSpecificObjectSelectionWeights()
        {
            m_selectionWeights.Clear();
        }

        #endregion
    }
}
