using System.Collections.Generic;
using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// The articulation component put on interactable objects. It can be compared with and
    /// updated from a joint configuration read back from the native side.
    /// </summary>
    public class VG_Articulation : VG_ArticulationBase
    {
        /// <summary>
        /// Tolerance for positions and limits (m or deg) when comparing with a joint config.
        /// </summary>
        private const float TOLERANCE = 1e-3f;

        /// <summary>
        /// True when this component describes the given joint: type, motion type, anchor, limits
        /// (the second pair for planar joints), screw rate (revolute) and affordances. Values go
        /// through the native side as floats, so they are compared with a small tolerance.
        /// </summary>
        public bool IsSameArticulation(VG_ObjectJointConfig config)
        {
            if (config == null || config.m_jointType != m_type || config.m_motionType != m_motionType)
            {
                return false;
            }
            Init();
            if (config.m_affordance != GetAffordance())
            {
                return false;
            }
            if (m_type == VG_JointType.FLOATING || m_type == VG_JointType.FIXED)
            {
                // These joints carry no anchor or limits.
                return true;
            }
            if ((config.m_anchorPosition - m_anchorPosition).magnitude > TOLERANCE
                || Quaternion.Angle(config.m_anchorRotation, m_anchorRotation) > 0.1f)
            {
                return false;
            }
            if (!Near(config.m_limit.x, m_min) || !Near(config.m_limit.y, m_max))
            {
                return false;
            }
            if (m_type == VG_JointType.PLANAR && (!Near(config.m_limit2.x, m_min2) || !Near(config.m_limit2.y, m_max2)))
            {
                return false;
            }
            return m_type != VG_JointType.REVOLUTE || Near(config.m_screwRate, m_screwRate);
        }

        /// <summary>
        /// Takes over a joint configuration (e.g. after the joint was changed by properties), so
        /// the component shows what the native side now uses.
        /// </summary>
        public void SetArticulationProperty(VG_ObjectJointConfig config)
        {
            m_type = config.m_jointType;
            m_motionType = config.m_motionType;
            m_anchorPosition = config.m_anchorPosition;
            m_anchorRotation = config.m_anchorRotation;
            m_min = config.m_limit.x;
            m_max = config.m_limit.y;
            m_min2 = m_type == VG_JointType.PLANAR ? config.m_limit2.x : 0f;
            m_max2 = m_type == VG_JointType.PLANAR ? config.m_limit2.y : 0f;
            m_screwRate = config.m_screwRate;
            m_affordances.SetAffordances(config.m_affordance);
            m_pushAxis = config.m_pushAxis;
            m_dualHandsOnly = config.m_isDualHandOnly;
            m_simulatedWeight = config.m_simulatedWeight;
            m_discreteStates = new List<float>(config.m_discrete);
            m_discreteStates2 = new List<float>(config.m_discrete2);
        }

        private static bool Near(float a, float b)
        {
            return Mathf.Abs(a - b) <= TOLERANCE;
        }
    }
}
