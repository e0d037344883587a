/*
 * Wraps one Unity Transform as an object known to the native grasp library and keeps the two in
 * step. The constructor creates a native transform-data handle and subscribes to VG_Controller
 * events, so each instance tracks the hands holding it directly or through an upstream movable
 * object. SendToLibrary first runs SetObjectPhysical, which compares the current Rigidbody or
 * ArticulationBody with the last recorded kind and reports changes to the library. It then pushes
 * the parent and pose. FillJointConfig and SetObjectDiscreteStates convert joint data between the
 * library's convention and Unity's. Two VG_PhysicalProperty caches hold body settings across
 * grabbing and across joint changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using IntPtr = System.IntPtr;
using ElleRel.Helpers;
#pragma warning disable CS1591 // Disable missing comments

namespace ElleRel
{
    internal class VG_Object
    {
        /// <summary>
        /// The wrapped transform; its instance ID is the key for every library call made by this
        /// class.
        /// </summary>
        public Transform m_transform;
        /// <summary>
        /// Native transform-data handle created once in the constructor and refilled and resent on
        /// every SendToLibrary call.
        /// </summary>
        public IntPtr m_transformData;
        public uint m_hash;
        /// <summary>
        /// Cached physics components; SetObjectPhysical and the recover methods refresh them with
        /// TryGetComponent, which sets them to null when the component is absent, so either may be
        /// null.
        /// </summary>
        public Rigidbody m_rigidbody;
        public ArticulationBody m_articulationbody;
        /// <summary>
        /// Physical kind recorded by the last SetObjectPhysical call; the next call compares it
        /// with a fresh detection to find transitions.
        /// </summary>
        public VG_PhysicalBy m_isPhysicalBy;
        public VG_Articulation m_VGArticulationCache;
        public VG_ChangeArticulationBy m_changeArticulationBy;
        /// <summary>
        /// Joint description read back from the library; FillJointConfig overwrites this same
        /// instance instead of replacing it.
        /// </summary>
        public VG_ObjectJointConfig m_jointConfig = new VG_ObjectJointConfig();
        bool m_isRootArticulationBody = true; // 记录一个状态，如果状态发生变化，则说明，子arti变为根arti，需要重新设置joint ArticulationBody根节点的属性，而子节点不需要设置。
        /// <summary>
        /// Body settings saved by DestroyObjectPhysicalProperty and restored by
        /// RecoverObjectPhysicalProperty; UpdatePhysicalPropertyForGrabbing also refreshes it when
        /// the kinds match.
        /// </summary>
        public VG_PhysicalProperty m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty();
        /// <summary>
        /// Body settings saved before grabbing; an m_isPhysicalBy of NotPhysical here is treated as
        /// "not grabbed" by UpdatePhysicalPropertyForGrabbing.
        /// </summary>
        public VG_PhysicalProperty m_physicalPropertyCacheForGrabbing = new VG_PhysicalProperty();
        public VG_ObjectJointConfig m_VGArticulationPropertyCache = new VG_ObjectJointConfig();
        /// <summary>
        /// Hands whose selected object is this transform; m_indirectHands holds hands whose
        /// upstream movable object is this transform. Sets keep repeated events from adding
        /// duplicates.
        /// </summary>
        public HashSet<VG_HandStatus> m_hands = new HashSet<VG_HandStatus>();
        public HashSet<VG_HandStatus> m_indirectHands = new HashSet<VG_HandStatus>();

        /// <summary>
        /// Every instance subscribes to the same global events, so each handler below filters by
        /// comparing the hand's objects with m_transform. Scale is left out of the initial
        /// transform data (useTScale false).
        /// </summary>
        internal VG_Object(Transform obj)
        {
            m_transform = obj;
            m_transformData = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataFromObject(m_transformData, obj,
                useTScale: false);

            VG_Controller.OnObjectJointChanged.AddListener(UpdateHandsUpstreamMovableObjectOnArticulation);
            VG_Controller.OnObjectInternalJointChanged.AddListener(UpdateHandsUpstreamMovableObjectOnObject);
            VG_Controller.OnObjectGrasped.AddListener(AddHand);
            VG_Controller.OnObjectReleased.AddListener(RemoveHand);
            VG_Controller.OnUpstreamMovableObjectRemoved.AddListener(RemoveIndirectHand);
            VG_Controller.OnUpstreamMovableObjectChanged.AddListener(AddIndirectHand);
            
            // Bodies are looked up once here, but SetObjectPhysical looks them up again on each
            // sync, so these first values only matter until then.
            obj.TryGetComponent<Rigidbody>(out m_rigidbody);
            obj.TryGetComponent<ArticulationBody>(out m_articulationbody);
            m_VGArticulationCache = UnityHelper.GetEnabledComponent<VG_Articulation>(obj, drawError: true);
        }

        /// <summary>
        /// Returns true when the library reports any joint type other than FLOATING. A failed
        /// lookup counts as not articulated. The flag is passed straight through to the library
        /// query; SetObjectPhysical calls this with true and with false.
        /// </summary>
        internal bool IsArticulated(bool originally)
        {
            int jointType=0;
            var ret = VG_SelectionInterface.DLLvgsGetObjectJointType(m_transform.GetInstanceID(), originally, ref jointType);
            if (ret != VG_ReturnCode.SUCCESS)
            {
                return false;
            }
            return jointType != (int)VG_JointType.FLOATING;
        }

        /// <summary>
        /// Destroyed transforms (Unity's overloaded null check) and inactive objects are skipped.
        /// The physical state is updated before the pose is sent, so the library knows whether the
        /// object is physical when it receives the new pose.
        /// </summary>
        internal void SendToLibrary(bool updateOnlyGlobalPose = false)
        {
            if(m_transform == null)
            {
                return;
            }
            if(!m_transform.gameObject.activeInHierarchy)
            {
                return;
            }
            SetObjectPhysical();
            m_transform.hasChanged = false; // 防止下次Update时再次更新
            // A root transform sends -1 as its parent ID.
            VG_SelectionInterface.DLLvgsTransformDataSetParentId(m_transformData,
                m_transform.parent == null ? -1 : m_transform.parent.GetInstanceID());
            VG_TransformDataHelper.FillTransformDataPoseFromObject(m_transformData, m_transform, true);
            VG_SelectionInterface.DLLvgsSetObjectPoseAndParent(m_transformData, true, updateOnlyGlobalPose);
        }

        /// <summary>
        /// Reads a world matrix from native transform data. With setAll, the pose is written even
        /// on inactive objects and the Rigidbody check in the matrix overload is bypassed.
        /// Otherwise inactive objects are left untouched.
        /// </summary>
        internal void SetPose(IntPtr t, bool setAll = false)
        {
            var m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(t).ToMatrix();

            if (setAll)
            {
                m_transform.SetPositionAndRotation(m.ToPosition(), m.ToQuaternion());
                return;
            }

            if (m_transform.gameObject.activeInHierarchy)
            {
                SetPose(m);
            }
        }

        /// <summary>
        /// Skipped for a non-kinematic Rigidbody that has any constraints, so the physics engine
        /// keeps driving it. For example, a dynamic body with FreezeRotationX is not moved, while
        /// kinematic or unconstrained bodies are.
        /// </summary>
        internal void SetPose(Matrix4x4 m)
        {
            if (m_rigidbody != null && !m_rigidbody.isKinematic && m_rigidbody.constraints != RigidbodyConstraints.None)
            {
                return;
            }
            m.ToPQ(out var p, out var q);
            m_transform.SetPositionAndRotation(p, q);
        }

        /// <summary>
        /// Declared with new rather than override, so callers that hold an object reference or use
        /// string interpolation get object.ToString. The tags add up: an articulated object that
        /// also passes IsObject gives "[ART][OBJ] name (id)", and one with neither gives "[RIG]
        /// name (id)".
        /// </summary>
        internal new string ToString()
        {
            var id = m_transform.GetInstanceID();
            var name = m_transform.FullName();
            var type = "";
            if(m_transform.GetActiveComponent<VG_ArticulationBase>(drawError: true) != null)
            {
                type += "[ART]";
            }
            if(m_transform.IsObject())
            {
                type += "[OBJ]";
            }
            if(type == "")
            {
                type = "[RIG]";
            }
            return $"{type} {name} ({id})";
        }

        /// <summary>
        /// Copies the library's current joint description into m_jointConfig. The x components of
        /// vectors are negated, revolute and cone values go from radians to degrees, and planar
        /// ranges are reversed and negated. If the config read fails, only the transform and joint
        /// type are updated and the other fields keep their previous values.
        /// </summary>
        internal void FillJointConfig()
        {
            m_jointConfig.m_transform = m_transform;

            int type = 0;
            VG_SelectionInterface.DLLvgsGetObjectJointType(m_transform.GetInstanceID(), false, ref type);
            m_jointConfig.m_jointType = (VG_JointType)type;

            // Temporary native buffer; it is deleted on both the failure path and the success
            // path.
            var t = VG_TransformDataHelper.CreateDefaultTransformData();
            var ret = VG_SelectionInterface.DLLvgsGetObjectJointConfig(m_transform.GetInstanceID(), t);
            if(ret != VG_ReturnCode.SUCCESS)
            {
                VG_SelectionInterface.DLLvgsTransformDataDelete(t);
                return;
            }
            m_jointConfig.m_motionType = (VG_MotionType)VG_SelectionInterface.DLLvgsTransformDataGetArticulationMotionType(t);
            m_jointConfig.m_affordance = VG_SelectionInterface.DLLvgsTransformDataGetAffordance(t);
            float x = 0, y = 0, z = 0;
            VG_SelectionInterface.DLLvgsTransformDataGetArticulationPivot(t, ref x, ref y, ref z);
            // Negating x converts the library's pivot into Unity's coordinate convention; both
            // axes and the push axis are converted the same way below.
            m_jointConfig.m_anchorPosition = new Vector3(-x, y, z);
            VG_SelectionInterface.DLLvgsTransformDataGetArticulationAxis(t, ref x, ref y, ref z);
            var axis0 = new Vector3(-x, y, z);
            VG_SelectionInterface.DLLvgsTransformDataGetArticulationAxis2(t, ref x, ref y, ref z);
            // for safety, fix axis1 when it is zero
            var axis1 = new Vector3(-x, y, z);
            // When the secondary axis is zero, a perpendicular one is built by crossing axis0 with
            // a permuted copy. For example, axis0 (1,0,0) has x≠y, is swapped to (0,1,0), and the
            // cross product gives (0,0,1).
            if(axis1 == Vector3.zero)
            {
                var a = axis0;
                // If all three components are equal, no swap happens and a equals axis0; a swap
                // of x and y can also give -axis0, as for (1,-1,0). Both cross to zero, and then
                // the z axis, off axis0's line in both cases, is crossed instead.
                if(axis0.x != axis0.y)
                {
                    a = new Vector3(a.y, a.x, a.z);
                }
                else if(axis0.x != axis0.z)
                {
                    a = new Vector3(a.z, a.y, a.x);
                }
                else if(axis0.y != axis0.z)
                {
                    a = new Vector3(a.x, a.z, a.y);
                }
                axis1 = Vector3.Cross(axis0, a);
                if (axis1 == Vector3.zero)
                {
                    // For axis0 (1,1,1), no swap happens and the first cross product is zero, so
                    // this gives (1,-1,0). If axis0 itself is zero, the result stays zero.
                    axis1 = Vector3.Cross(axis0, Vector3.forward);
                }
            }
            // axis0 becomes the anchor's forward (z) direction, and axis1 is used as the up hint.
            m_jointConfig.m_anchorRotation = Quaternion.LookRotation(axis0, axis1);
            float l0 = 0, l1 = 0;
            VG_SelectionInterface.DLLvgsTransformDataGetArticulationRange(t, ref l0, ref l1);
            m_jointConfig.m_limit = new Vector2(l0, l1);
            // A planar range (a,b) becomes (-b,-a); for example, (0.1,0.4) becomes (-0.4,-0.1).
            // This keeps the minimum first after the sign flip.
            if(m_jointConfig.m_jointType == VG_JointType.REVOLUTE || m_jointConfig.m_jointType == VG_JointType.CONE)
            {
                m_jointConfig.m_limit *= Mathf.Rad2Deg;
            }
            else if(m_jointConfig.m_jointType == VG_JointType.PLANAR)
            {
                m_jointConfig.m_limit = new Vector2(-m_jointConfig.m_limit.y, -m_jointConfig.m_limit.x);
            }

            // For planar joints, m_limit2 stores the library's velocity value in x and its
            // screw-rate value in y; for other joint types it is zero.
            if(m_jointConfig.m_jointType == VG_JointType.PLANAR)
            {
                var vel = VG_SelectionInterface.DLLvgsTransformDataGetArticulationVelocity(t);
                var screw = VG_SelectionInterface.DLLvgsTransformDataGetArticulationScrewRate(t);
                m_jointConfig.m_limit2 = new Vector2(vel, screw);
            }
            else
            {
                m_jointConfig.m_limit2 = new Vector2(0, 0);
            }

            if(m_jointConfig.m_jointType == VG_JointType.REVOLUTE)
            {
                // only revolute support screw rate now
                m_jointConfig.m_screwRate = VG_SelectionInterface.DLLvgsTransformDataGetArticulationScrewRate(t);
            }
            else
            {
                m_jointConfig.m_screwRate = 0;
            }

            // The buffer is freed here because the reads below query by instance ID; x, y and z
            // are reused for the push axis.
            VG_SelectionInterface.DLLvgsTransformDataDelete(t);

            VG_SelectionInterface.DLLvgsGetObjectPushAxis(m_transform.GetInstanceID(), ref x, ref y, ref z);
            m_jointConfig.m_pushAxis = new Vector3(-x, y, z);

            {
                // Separate scope with its own temporary buffer for the zero local pose, freed
                // right after its matrix is read.
                var t2 = VG_TransformDataHelper.CreateDefaultTransformData();
                VG_SelectionInterface.DLLvgsGetObjectZeroLocalPose(m_transform.GetInstanceID(), t2);
                var m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(t2).ToMatrix();
                m_jointConfig.m_zeroLocalPosition = m.ToPosition();
                m_jointConfig.m_zeroLocalRotation = m.ToQuaternion();
                VG_SelectionInterface.DLLvgsTransformDataDelete(t2);
            }

            m_jointConfig.m_isDualHandOnly = VG_SelectionInterface.DLLvgsIsDualHandsOnly(m_transform.GetInstanceID(), false);
            m_jointConfig.m_simulatedWeight = VG_SelectionInterface.DLLvgsGetSimulatedWeight(m_transform.GetInstanceID(), false);

            // fill discrete
            m_jointConfig.m_discrete.Clear();

            var stateCount = VG_SelectionInterface.DLLvgsGetObjectDiscreteStatesCount(m_transform.GetInstanceID(), false);
            if(stateCount > 0)
            {
                var states = new float[stateCount];
                // HandleHelper exposes the managed array to the native call, which fills it.
                // Revolute states are then converted to degrees. Planar states are reversed and
                // negated, so [0.1,0.2,0.5] becomes [-0.5,-0.2,-0.1]. Prismatic states are kept as
                // they are.
                var ptr = new HandleHelper<float>(states);
                VG_SelectionInterface.DLLvgsGetObjectDiscreteStates(m_transform.GetInstanceID(), false, ptr.ptr);
                foreach(var state in states)
                {
                    m_jointConfig.m_discrete.Add(state);
                }
                if(m_jointConfig.m_jointType == VG_JointType.REVOLUTE)
                {
                    for (int i = 0; i < m_jointConfig.m_discrete.Count; i++)
                    {
                        m_jointConfig.m_discrete[i] *= Mathf.Rad2Deg;
                    }
                }
                else if(m_jointConfig.m_jointType == VG_JointType.PLANAR)
                {
                    m_jointConfig.m_discrete.Reverse();
                    for(int i = 0; i < m_jointConfig.m_discrete.Count; i++)
                    {
                        m_jointConfig.m_discrete[i] = -m_jointConfig.m_discrete[i];
                    }
                }
            }
            // Secondary states are fetched only for planar joints and are copied without any unit
            // or sign conversion.
            m_jointConfig.m_discrete2.Clear();
            if(m_jointConfig.m_jointType == VG_JointType.PLANAR)
            {
                var stateCount2 = VG_SelectionInterface.DLLvgsGetObjectSecondaryDiscreteStatesCount(m_transform.GetInstanceID(), false);
                if(stateCount2 > 0)
                {
                    var states = new float[stateCount2];
                    var ptr = new HandleHelper<float>(states);
                    VG_SelectionInterface.DLLvgsGetObjectSecondaryDiscreteStates(m_transform.GetInstanceID(), false, ptr.ptr);
                    foreach(var state in states)
                    {
                        m_jointConfig.m_discrete2.Add(state);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the inverse of FillJointConfig's conversion and mutates the caller's list in
        /// place. For example, a revolute 90 becomes about 1.5708, and planar [-0.5,-0.1] becomes
        /// [0.1,0.5]. Any return code ordered below SUCCESS is reported as
        /// ARTICULATION_SETUP_FAILED.
        /// </summary>
        internal VG_ReturnCode SetObjectDiscreteStates(VG_JointType jointType,
            System.Collections.Generic.List<float> discreteStates)
        {
            if(jointType == VG_JointType.REVOLUTE)
            {
                for(int i = 0; i < discreteStates.Count; i++)
                {
                    discreteStates[i] = discreteStates[i] * Mathf.Deg2Rad;
                }
            }
            else if(jointType == VG_JointType.PLANAR)
            {
                discreteStates.Reverse();
                for(int i = 0; i < discreteStates.Count; i++)
                {
                    discreteStates[i] = -discreteStates[i];
                }
            }
            var discreteStatesPtr = new HandleHelper<float>(discreteStates.ToArray());
            var ret = VG_SelectionInterface.DLLvgsRegisterDiscreteStatesForObject(m_transform.GetInstanceID(), discreteStatesPtr.ptr, (uint)discreteStatesPtr.count);
            if(ret < VG_ReturnCode.SUCCESS)
            {
                VG_Debug.LogError($"Could not register discrete states for articulated object {m_transform.name}");
                return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Only planar joints may register secondary states. The list is sent as is, with no
        /// conversion, and is not modified.
        /// </summary>
        internal VG_ReturnCode SetObjectSecondaryDiscreteStates(VG_JointType jointType,
            System.Collections.Generic.List<float> discreteStates)
        {
            if(jointType != VG_JointType.PLANAR)
            {
                VG_Debug.LogError($"Should not register secondary discrete states non-planar joint object {m_transform.name}");
                return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
            }
            var discreteStatesPtr = new HandleHelper<float>(discreteStates.ToArray());
            var ret = VG_SelectionInterface.DLLvgsRegisterSecondaryDiscreteStatesForObject(m_transform.GetInstanceID(), discreteStatesPtr.ptr, (uint)discreteStatesPtr.count);
            if(ret < VG_ReturnCode.SUCCESS)
            {
                VG_Debug.LogError($"Could not register discrete states2 for articulated object {m_transform.name}");
                return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
            }            
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Only prismatic, revolute and planar joints register states; other types return SUCCESS
        /// without doing anything. More than one explicit state is used as is. Otherwise, a valid
        /// min&lt;max range becomes two states, so one state with min 0 and max 90 on a revolute
        /// joint registers [0, π/2]. If neither applies, the primary registration is skipped.
        /// </summary>
        internal VG_ReturnCode SetObjectDiscreteStates(VG_ArticulationBase articulation)
        {
            if(!(articulation.m_type == VG_JointType.PRISMATIC ||
                articulation.m_type == VG_JointType.REVOLUTE ||
                articulation.m_type == VG_JointType.PLANAR))
            {
                return VG_ReturnCode.SUCCESS;
            }
            bool found = false;
            var discreteStates = new System.Collections.Generic.List<float>();
            if(articulation.m_discreteStates.Count > 1)
            {
                // The copy matters because the overload called below converts the list in place;
                // without it, the articulation's own stored states would be rewritten.
                discreteStates = new System.Collections.Generic.List<float>(articulation.m_discreteStates.ToArray());
                found = true;
            }
            else if(articulation.m_min < articulation.m_max)
            {
                discreteStates.Add(articulation.m_min);
                discreteStates.Add(articulation.m_max);
                found = true;
            }
            if(found)
            {
                VG_ReturnCode ret = SetObjectDiscreteStates(articulation.m_type, discreteStates);
                if(ret != VG_ReturnCode.SUCCESS)
                {
                    return ret;
                }
            }
            // Only planar joints go on to the secondary states, chosen by the same rule using
            // m_discreteStates2 and m_min2/m_max2.
            if(articulation.m_type != VG_JointType.PLANAR)
            {
                return VG_ReturnCode.SUCCESS;
            }
            bool found2 = false;
            var discreteStates2 = new System.Collections.Generic.List<float>();
            if(articulation.m_discreteStates2.Count > 1)
            {
                discreteStates2 = new System.Collections.Generic.List<float>(articulation.m_discreteStates2.ToArray());
                found2 = true;
            }
            else if(articulation.m_min2 < articulation.m_max2)
            {
                discreteStates2.Add(articulation.m_min2);
                discreteStates2.Add(articulation.m_max2);
                found2 = true;
            }
            if(found2)
            {
                VG_ReturnCode ret = SetObjectSecondaryDiscreteStates(articulation.m_type, discreteStates2);
                if(ret != VG_ReturnCode.SUCCESS)
                {
                    return ret;
                }
            }
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Returns the live set, so changes made by the event handlers show up in it.
        /// </summary>
        internal HashSet<VG_HandStatus> GetHands()
        {
            return m_hands;
        }
        /// <summary>
        /// Note that thresh is compared with squared distances. Without a Renderer, a hand 0.3 from
        /// the pivot gives 0.09 &lt; 0.1, which is in range. With a Renderer, the squared length of
        /// the bounds extents is subtracted first: with extents of length 0.5, a hand 0.5 from the
        /// bounds center gives 0.25 − 0.25 = 0, which is in range.
        /// </summary>
        internal bool InRangeOfHand(float thresh = 0.1f)
        {
            var hands = VG_Controller.GetHands();
            foreach(var hand in hands)
            {
                if(m_transform.TryGetComponent<Renderer>(out var r))
                {
                    if((hand.m_hand.position - r.bounds.center).sqrMagnitude - r.bounds.extents.sqrMagnitude < thresh)
                    {
                        return true;
                    }
                }
                else
                {
                    var dist = (hand.m_hand.position - m_transform.position).sqrMagnitude;
                    if(dist < thresh) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Handles both grasp and release for direct and indirect holders, since one grasp event
        /// can make this transform a hand's selected object and its upstream movable object.
        /// </summary>
        internal void AddHand(VG_HandStatus hand)
        {
            if(hand.m_selectedObject == m_transform)
            {
                m_hands.Add(hand);
            }
            if(hand.m_upstreamMovableObject == m_transform)
            {
                m_indirectHands.Add(hand);
            }
        }
        internal void RemoveHand(VG_HandStatus hand)
        {
            if(hand.m_selectedObject == m_transform)
            {
                m_hands.Remove(hand);
            }
            if(hand.m_upstreamMovableObject == m_transform)
            {
                m_indirectHands.Remove(hand);
            }
        }
        /// <summary>
        /// Driven by the upstream-movable-object changed and removed events; only the indirect set
        /// is touched.
        /// </summary>
        internal void AddIndirectHand(VG_HandStatus hand)
        {
            if(hand.m_upstreamMovableObject == m_transform)
            {
                m_indirectHands.Add(hand);
            }
        }
        internal void RemoveIndirectHand(VG_HandStatus hand)
        {
            if(hand.m_upstreamMovableObject == m_transform)
            {
                m_indirectHands.Remove(hand);
            }
        }
        /// <summary>
        /// Maps the event's transform to its registered VG_Object and reacts only when that is this
        /// very instance (reference comparison), because every instance receives the event.
        /// </summary>
        internal void UpdateHandsUpstreamMovableObjectOnArticulation(VG_Articulation art)
        {
            if(SelectionInterface.m_objectHandler.TryGetObject(art.transform.GetInstanceID(), out var obj))
            {
                if(this == obj)
                {
                    UpdateHandsUpstreamMovableObject();
                }
            }
        }
        internal void UpdateHandsUpstreamMovableObjectOnObject(Transform selectedObject)
        {
            if(SelectionInterface.m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out var obj))
            {
                if(this == obj)
                {
                    UpdateHandsUpstreamMovableObject();
                }
            }
        }
        /// <summary>
        /// Asks each direct and indirect hand to recompute its upstream movable object.
        /// </summary>
        internal void UpdateHandsUpstreamMovableObject()
        {
            foreach(var hand in m_hands)
            {
                hand.UpdateHandsUpstreamMovableObject();
            }
            // Indirect hands are copied first so that m_indirectHands can change while the hands
            // are updated without invalidating the enumeration.
            var indirectHandsSnapshot = new HashSet<VG_HandStatus>();
            foreach(var hand in m_indirectHands)
            {
                indirectHandsSnapshot.Add(hand);
            }
            foreach(var hand in indirectHandsSnapshot)
            {
                hand.UpdateHandsUpstreamMovableObject();
            }
        }
        /// <summary>
        /// Returns false with FLOATING and zero vectors when there is no ArticulationBody. Root
        /// bodies report FLOATING. Non-root joint types other than the four mapped ones also stay
        /// FLOATING. The axis is the anchor's x direction, which is the articulation's primary
        /// axis.
        /// </summary>
        internal bool GetArticulationBodyParams(out VG_JointType type, out Vector3 center, out Vector3 axis)
        {
            type = VG_JointType.FLOATING;
            center = Vector3.zero;
            axis = Vector3.zero;
            if(!m_transform.gameObject.TryGetComponent<ArticulationBody>(out var articulationBody))
            {
                return false;
            }
            type = VG_JointType.FLOATING;
            if(!articulationBody.isRoot)
            {
                if(articulationBody.jointType == ArticulationJointType.RevoluteJoint)
                {
                    type = VG_JointType.REVOLUTE;
                }
                else if(articulationBody.jointType == ArticulationJointType.SphericalJoint)
                {
                    type = VG_JointType.CONE;
                }
                else if(articulationBody.jointType == ArticulationJointType.PrismaticJoint)
                {
                    type = VG_JointType.PRISMATIC;
                }
                else if(articulationBody.jointType == ArticulationJointType.FixedJoint)
                {
                    type = VG_JointType.FIXED;
                }
            }

            center = articulationBody.anchorPosition;
            axis = articulationBody.anchorRotation * Vector3.right;
            return true;
        }
        /// <summary>
        /// A non-kinematic Rigidbody takes priority over an ArticulationBody, and a kinematic
        /// Rigidbody alone counts as not physical. The branches below handle leaving physics,
        /// entering physics, switching body kind and root changes, then refresh the external joint.
        /// </summary>
        internal VG_ReturnCode SetObjectPhysical()
        {
            VG_PhysicalBy physicalBy = VG_PhysicalBy.NotPhysical;
            if(m_transform.TryGetComponent<Rigidbody>(out m_rigidbody) && !m_rigidbody.isKinematic)
            {
                physicalBy = VG_PhysicalBy.RigidBody;
            }else if(m_transform.TryGetComponent<ArticulationBody>(out m_articulationbody))
            {
                physicalBy = VG_PhysicalBy.ArticulationBody;
            }

            // Leaving physics: the library is told, the colliders are disconnected and the grab
            // cache is reset. A non-interactable object is forced to a FIXED joint and, if it was
            // not articulated originally, its original joint is restored. The external joint is
            // always removed.
            if(physicalBy == VG_PhysicalBy.NotPhysical)
            {
                if(m_isPhysicalBy != VG_PhysicalBy.NotPhysical)
                {
                    VG_SelectionInterface.DLLvgsSetPhysicalObject(m_transform.GetInstanceID(), false);
                    VG_SelectionInterface.DLLvgsUpdateLinkedObjects();
                    VG_ColliderManager.DisconnectObjectWithJoint(this);
                    ResetPhysicalPropertyForGrabbing();
                    if(!VG_SelectionInterface.DLLvgsIsObjectInteractable(m_transform.GetInstanceID(), recursive: false))
                    {
                        VG_Controller.ChangeObjectJoint(m_transform, VG_JointType.FIXED, VG_MotionType.Limited,
                            null);
                        if(!IsArticulated(true))
                        {
                            // 如果原始不是Articulation Body，将joint重置回ko.
                            VG_SelectionInterface.DLLvgsSetOriginalObjectJointArticulation(m_transform.GetInstanceID());
                        }
                    }
                    VG_SelectionInterface.DLLvgsDeleteExternalJoint(m_transform.GetInstanceID());
                }
                m_isPhysicalBy = physicalBy;
                return VG_ReturnCode.SUCCESS;
            }

            // Entering physics: a joint that is articulated at this moment is forced to FLOATING
            // so the library and the physics body do not both constrain the object.
            if(m_isPhysicalBy == VG_PhysicalBy.NotPhysical)
            {
                var ret = VG_SelectionInterface.DLLvgsSetPhysicalObject(m_transform.GetInstanceID(),
                    isphysical: true);
                if(ret != VG_ReturnCode.SUCCESS)
                {
                    m_isPhysicalBy = physicalBy; // avoid log warning.
                    return VG_ReturnCode.DLL_FUNCTION_FAILED;
                }
                VG_SelectionInterface.DLLvgsUpdateLinkedObjects();
                if(IsArticulated(false))
                {
                    VG_Debug.LogWarning($"Since {m_transform.name} become physical, force joint to {VG_JointType.FLOATING}.", m_transform);
                    VG_Controller.ChangeObjectJoint(m_transform, VG_JointType.FLOATING, VG_MotionType.Limited,
                         null);
                }
                VG_ColliderManager.ConnectObjectWithJoint(this);
            }
            else if(physicalBy != m_isPhysicalBy)
            {
                VG_ColliderManager.ConnectObjectWithJoint(this);
            }
            else if(physicalBy == VG_PhysicalBy.ArticulationBody)
            {
                if(m_isRootArticulationBody != m_articulationbody.isRoot)
                {
                    VG_ColliderManager.ConnectObjectWithJoint(this);
                }
                m_isRootArticulationBody = m_articulationbody.isRoot;
            }

            // The external joint mirrors the body on every call. A root ArticulationBody gives
            // FIXED when immovable and FLOATING otherwise; a non-root one uses its mapped type. A
            // constrained Rigidbody becomes a FIXED joint with zero anchor and axis, and an
            // unconstrained one has its external joint removed.
            if (physicalBy == VG_PhysicalBy.ArticulationBody && m_articulationbody != null)
            {
                VG_JointType type = 
                    m_articulationbody.isRoot ? 
                    m_articulationbody.immovable ? VG_JointType.FIXED : VG_JointType.FLOATING : // 根ArticulationBody的Type没有意义
                    Joint.GetJointTypeArticulationBody(m_articulationbody.jointType);
                var center = m_articulationbody.anchorPosition;
                var axis = m_articulationbody.anchorRotation * Vector3.right;
                VG_SelectionInterface.DLLvgsCreateExternalJoint(m_transform.GetInstanceID(), 
                    m_articulationbody.isRoot, type, center.x, center.y, center.z, axis.x, axis.y, axis.z);
            }
            else if (physicalBy == VG_PhysicalBy.RigidBody && m_rigidbody != null)
            {
                if (m_rigidbody.constraints != RigidbodyConstraints.None)
                {
                    VG_SelectionInterface.DLLvgsCreateExternalJoint(m_transform.GetInstanceID(), 
                    false, VG_JointType.FIXED, 0, 0, 0, 0, 0, 0);
                }
                else
                {
                    VG_SelectionInterface.DLLvgsDeleteExternalJoint(m_transform.GetInstanceID());
                }
            }

            // m_isPhysicalBy still holds the previous value here, so the grab cache is refreshed
            // only if the object was already physical before this call.
            if (m_isPhysicalBy != VG_PhysicalBy.NotPhysical)
            {
                UpdatePhysicalPropertyForGrabbing();
            }
            
            m_isPhysicalBy = physicalBy;
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Acts on a Rigidbody only while it is kinematic. An ArticulationBody entry in the cache
        /// with no body present clears the cache. Always returns SUCCESS.
        /// </summary>
        internal VG_ReturnCode ResetPhysicalPropertyForGrabbing()
        {
            // 用于恢复可能已经变化的对象属性,特别是在drop时，重置rigidBody和articulationBody对象。
            if (m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.RigidBody && m_rigidbody != null)
            {
                if (m_rigidbody.isKinematic) // rigid body替换
                {
                    m_rigidbody = m_physicalPropertyCacheForGrabbing.RecoverRigidBody(m_transform);
                    m_rigidbody.isKinematic = true; // 恢复后重置状态，等到松开时才设置为非kinematic且重建joint,这样可以防止we can not set ObjectA target and origin at once, using ObjectA as root 对象的问题
                }
            }
            else if(m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.ArticulationBody && m_articulationbody == null)
            {
                // 如果cache中标记为ArticulationBody，但对象中没有，或对象被销毁，则重置缓存。
                m_physicalPropertyCacheForGrabbing.Reset();
            }
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Recaptures the current body settings but keeps the cached useGravity.
        /// SetPhysicalPropertyForGrabbing turned gravity off on the body, so recapturing it would
        /// overwrite the pre-grab value with false. The joint-change cache follows when it
        /// describes the same kind of body.
        /// </summary>
        internal VG_ReturnCode UpdatePhysicalPropertyForGrabbing()
        {
            if (m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.NotPhysical) // not grabbed
            {
                return VG_ReturnCode.INVALID_OBJECT;
            }

            bool useGravityCached = m_physicalPropertyCacheForGrabbing.m_useGravity;
            if (m_rigidbody != null)
            {
                m_physicalPropertyCacheForGrabbing = new VG_PhysicalProperty(m_rigidbody);
                m_physicalPropertyCacheForGrabbing.m_useGravity = useGravityCached;
                if (m_physicalPropertyCacheForJointChange.m_isPhysicalBy == VG_PhysicalBy.RigidBody)  // 被抓取时相关属性被修改，抓取之前需要保存的属性被修改，用抓取时一样的属性作为更新
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_physicalPropertyCacheForGrabbing);
                }
            }
            else if (m_articulationbody != null)
            {
                if (m_articulationbody.immovable)
                {
                    VG_Debug.LogError($"Can not set {m_transform.name} ArticulationBody for grabbing when it is immovable!", m_transform);
                    return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
                }

                m_physicalPropertyCacheForGrabbing = new VG_PhysicalProperty(m_articulationbody);
                m_physicalPropertyCacheForGrabbing.m_useGravity = useGravityCached;
                if (m_physicalPropertyCacheForJointChange.m_isPhysicalBy == VG_PhysicalBy.ArticulationBody)
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_physicalPropertyCacheForGrabbing);
                }
            }

            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// The snapshot is taken before interpolation and gravity are changed, so the cache holds
        /// the original values that RecoverPhysicalPropertyForGrabbing restores. A Rigidbody is
        /// preferred over an ArticulationBody, and with neither present nothing changes.
        /// </summary>
        internal VG_ReturnCode SetPhysicalPropertyForGrabbing()
        {
            // 设置属性以便用于grabbed时，保存原始状态。
            if (m_rigidbody != null)
            {
                m_physicalPropertyCacheForGrabbing = new VG_PhysicalProperty(m_rigidbody);
                m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                m_rigidbody.useGravity = false;
            }
            else if (m_articulationbody != null)
            {
                if (m_articulationbody.immovable)
                {
                    VG_Debug.LogError($"Can not set {m_transform.name} ArticulationBody for grabbing when it is immovable!", m_transform);
                    return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
                }
                m_physicalPropertyCacheForGrabbing = new VG_PhysicalProperty(m_articulationbody);
                m_articulationbody.useGravity = false;
            }
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// The TryGetComponent calls in the conditions also refresh the cached body fields. Each
        /// recover result is stored back, because recovering may return a different component
        /// instance.
        /// </summary>
        internal void RecoverPhysicalPropertyForGrabbing()
        {
            if(m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.RigidBody && 
                m_transform.TryGetComponent<Rigidbody>(out m_rigidbody) //也意味着 m_transform.TryGetComponent<ArticulationBody>(out m_articulationbody) == false
                                                                        // but still need to connect
                && !m_rigidbody.isKinematic // PhysicalProperty参数保存时还没有isKinematic，因此不能判断其是否设置为Kinematic
            )
            {
                m_rigidbody = m_physicalPropertyCacheForGrabbing.RecoverRigidBody(m_transform);
            }
            else if(m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.ArticulationBody &&
                m_transform.TryGetComponent<ArticulationBody>(out m_articulationbody))
            {
                m_articulationbody = m_physicalPropertyCacheForGrabbing.RecoverArticulationBody(m_transform);
            }
        }

        // 申请改变关节类型时为了防止Unity出错，暂时销毁。
        internal VG_ReturnCode DestroyObjectPhysicalProperty()
        {
            // While grabbed, the live body's settings were altered for grabbing, so the grab cache
            // is saved instead of the body's current values. Object.Destroy takes effect at the
            // end of the frame, not immediately.
            if (m_rigidbody != null)
            {
                if (m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.RigidBody)
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_physicalPropertyCacheForGrabbing);
                }
                else
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_rigidbody);
                }
                UnityEngine.Object.Destroy(m_rigidbody);
            }
            else if (m_articulationbody != null)
            {
                // An immovable ArticulationBody is refused, and both the component and the cache
                // are left as they are.
                if (m_articulationbody.immovable)
                {
                    VG_Debug.LogError($"Can not destroy {m_transform.name}'s ArticulationBody when it is immovable for change VG articulation into constrained joint type.",
                        m_transform);
                    return VG_ReturnCode.ARTICULATION_SETUP_FAILED;
                }
                
                if (m_physicalPropertyCacheForGrabbing.m_isPhysicalBy == VG_PhysicalBy.ArticulationBody)
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_physicalPropertyCacheForGrabbing);
                }
                else
                {
                    m_physicalPropertyCacheForJointChange = new VG_PhysicalProperty(m_articulationbody);
                }
                UnityEngine.Object.Destroy(m_articulationbody);
            }
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Re-adds a body only when the joint-change cache names that kind and the component is
        /// missing; the TryGetComponent in the condition also refreshes the cached field. A
        /// recovered ArticulationBody is always re-registered as physical. A recovered Rigidbody is
        /// re-registered only if it is not kinematic, and SetObjectPhysical picks it up later
        /// otherwise.
        /// </summary>
        internal void RecoverObjectPhysicalProperty()
        {
            // 从销毁物理属性恢复
            if (m_physicalPropertyCacheForJointChange.m_isPhysicalBy == VG_PhysicalBy.RigidBody && !m_transform.TryGetComponent(out m_rigidbody))
            {
                m_rigidbody = m_physicalPropertyCacheForJointChange.RecoverRigidBody(m_transform);
                if (!m_rigidbody.isKinematic) //in GrabbingMode, rigidBody added but still keep as kinematic
                {
                    VG_SelectionInterface.DLLvgsSetPhysicalObject(m_transform.GetInstanceID(), true);
                    VG_ColliderManager.ConnectObjectWithJoint(this);
                    m_isPhysicalBy = VG_PhysicalBy.RigidBody;
                }
            }
            else if (m_physicalPropertyCacheForJointChange.m_isPhysicalBy == VG_PhysicalBy.ArticulationBody && !m_transform.TryGetComponent(out m_articulationbody))
            {
                m_articulationbody = m_physicalPropertyCacheForJointChange.RecoverArticulationBody(m_transform);
                VG_SelectionInterface.DLLvgsSetPhysicalObject(m_transform.GetInstanceID(), true);
                VG_ColliderManager.ConnectObjectWithJoint(this);
                m_isPhysicalBy = VG_PhysicalBy.ArticulationBody;
            }
        }
    }
}
