using System.Collections.Generic;
using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// Serializable description of one object's joint: type, anchor, limits, discrete states and
    /// grasp-related options.
    /// </summary>
    [System.Serializable]
    public class VG_ObjectJointConfig
    {
        /// <summary>
        /// The corresponding object transform.
        /// </summary>
        [Tooltip("The corresponding object transform.")]
        public Transform m_transform;
        /// <summary>
        /// Object current joint type.
        /// </summary>
        [Tooltip("Object current joint type, default is floating.")]
        public VG_JointType m_jointType = VG_JointType.FLOATING;
        /// <summary>
        /// Object current motion type.
        /// </summary>
        [Tooltip("The ID of the avatar to which this hand belongs, default is limited.")]
        public VG_MotionType m_motionType;
        /// <summary>
        /// The affordance of the object.
        /// </summary>
        [Tooltip("The affordance of the object, default is only graspable.")]
        public int m_affordance = VG_Affordances.VG_AFFORD_TRANSLATE;/// <summary>
                                    /// Joint anchor (center) position in object's coordinate frame.
                                    /// </summary>
        [Tooltip("Joint anchor (center) in object's coordinate frame")]
        public Vector3 m_anchorPosition = Vector3.zero;
        /// <summary>
        /// /// Joint anchor rotation in object's coordinate frame, z-axis is joint axis, y-axis is planar joint's y-axis.
        /// </summary>
        [Tooltip("Joint anchor rotation in object's coordinate frame, z-axis is joint axis, y-axis is planar joint's y-axis.")]
        public Quaternion m_anchorRotation = Quaternion.identity;
        /// <summary>
        /// Its components are compared by index with m_discrete when checking whether the discrete
        /// states come from the limits.
        /// </summary>
        [Tooltip("Joint limit for prismatic (m) or revolute (deg), for cone joint swing and twist angle (deg), for planar joint (m) along x-axis of joint anchor.")]
        public Vector2 m_limit = Vector2.zero;
        /// <summary>
        /// For planar joints, this is compared by index with m_discrete2 in the same way.
        /// </summary>
        [Tooltip("Joint limit for planar joint (m) along y-axis of joint anchor.")]
        public Vector2 m_limit2 = Vector2.zero;
        /// <summary>
        /// Screw rate for revolute joint, in unit cm/degree, default 0
        /// </summary>
        [Tooltip("Screw rate for revolute joint, in unit cm/degree, default 0")]
        public float m_screwRate;
        /// <summary>
        /// Push axis in object's coordinate frame.
        /// </summary>
        [Tooltip("Push axis in object's coordinate frame.")]
        public Vector3 m_pushAxis = Vector3.forward;
        /// <summary>
        /// The object's zero local position w.r.t its parent.
        /// </summary>
        [Tooltip("The object's zero local position w.r.t its parent.")]
        public Vector3 m_zeroLocalPosition = Vector3.zero;
        /// <summary>
        /// The object's zero local rotation w.r.t its parent.
        /// </summary>        
        [Tooltip("The object's zero local position w.r.t its parent.")]
        public Quaternion m_zeroLocalRotation = Quaternion.identity;
        /// <summary>
        /// If object can only be picked up by more than 1 hands.
        /// </summary>
        [Tooltip("If object can only be picked up by more than 1 hands.")]
        public bool m_isDualHandOnly;
        /// <summary>
        /// Set weight (kg) that is simulating effect of heavy lifting. If 0 will be lifted directly.
        /// </summary>
        [Tooltip("Set weight (kg) that is simulating effect of heavy lifting. If 0 will be lifted directly.")]
        public float m_simulatedWeight;

        /// <summary>
        /// Discrete states for prismatic revolute or planar joint.
        /// </summary>
        [Tooltip("Discrete states for prismatic revolute or planar joint.")]
        public List<float> m_discrete = new List<float>();

        /// <summary>
        /// Seconday discrete states along y-axis of the planar joint anchor.
        /// </summary>
        [Tooltip("Secondary discrete states along y-axis of the planar joint anchor.")]
        public List<float> m_discrete2 = new List<float>();

        /// <summary>
        /// Shallow copy. The two discrete lists are shared with the source, so editing either
        /// config's list changes both.
        /// </summary>
        public void CopyFrom(VG_ObjectJointConfig srcConfig)
        {
            m_transform = srcConfig.m_transform;
            m_jointType = srcConfig.m_jointType;
            m_motionType = srcConfig.m_motionType;
            m_affordance = srcConfig.m_affordance;
            m_anchorPosition = srcConfig.m_anchorPosition;
            m_anchorRotation = srcConfig.m_anchorRotation;
            m_limit = srcConfig.m_limit;
            m_limit2 = srcConfig.m_limit2;
            m_screwRate = srcConfig.m_screwRate;
            m_pushAxis = srcConfig.m_pushAxis;
            m_zeroLocalPosition = srcConfig.m_zeroLocalPosition;
            m_zeroLocalRotation = srcConfig.m_zeroLocalRotation;
            m_isDualHandOnly = srcConfig.m_isDualHandOnly;
            m_simulatedWeight = srcConfig.m_simulatedWeight;
            m_discrete = srcConfig.m_discrete;
            m_discrete2 = srcConfig.m_discrete2;
        }

        /// <summary>
        /// True when the discrete states only mirror the joint limits. Joint types other than
        /// revolute, prismatic and planar always return true. The other types need exactly two
        /// states that equal m_limit, and planar also needs m_discrete2 to equal m_limit2. For
        /// example, with limit (0, 90), discrete {0, 90} gives true, while {0, 45, 90} or {90, 0}
        /// gives false.
        /// </summary>
        public bool IsDiscreteStatesFromJointLimit()
        {
            if (m_jointType != VG_JointType.REVOLUTE && m_jointType != VG_JointType.PRISMATIC && m_jointType != VG_JointType.PLANAR)
            {
                return true;
            }

            // An empty list, or any count other than two, never counts as coming from the limits.
            if (m_discrete.Count != 2)
            {
                return false;
            }

            // Exact float comparison, so a state that differs from the limit by rounding does not
            // match.
            var discreteMatchesLimit = m_discrete[0] == m_limit[0] && m_discrete[1] == m_limit[1];
            if (m_jointType != VG_JointType.PLANAR)
            {
                return discreteMatchesLimit;
            }

            if (!discreteMatchesLimit)
            {
                return false;
            }

            // Planar joints also need exactly two secondary states before they are compared with
            // m_limit2.
            if (m_discrete2.Count != 2)
            {
                return false;
            }

            return m_discrete2[0] == m_limit2[0] && m_discrete2[1] == m_limit2[1];
        }
    }
}
