using System.Collections.Generic;
using UnityEngine;
using ElleRel.Helpers;

namespace ElleRel
{
    /// <summary>
    /// The joint an interactable object moves on, and its grasp options. The enabled component
    /// marks the object as interactable; disabled ones are alternatives that ChangeObjectJoint can
    /// switch to. Anchor, axes and push axis are given in the object's own frame.
    /// </summary>
    public abstract class VG_ArticulationBase : MonoBehaviour
    {
        [Tooltip("Joint type of the object, default is floating.")]
        public VG_JointType m_type = VG_JointType.FLOATING;
        [Tooltip("Limited or continuous motion along the joint.")]
        public VG_MotionType m_motionType = VG_MotionType.Limited;

        [Tooltip("Joint anchor (center) in the object's frame.")]
        public Vector3 m_anchorPosition = Vector3.zero;
        [Tooltip("Joint anchor rotation in the object's frame; z is the joint axis, y the planar joint's second axis.")]
        public Quaternion m_anchorRotation = Quaternion.identity;

        [Tooltip("Lower limit: m for prismatic and planar (along x), deg for revolute and cone.")]
        public float m_min;
        [Tooltip("Upper limit: m for prismatic and planar (along x), deg for revolute and cone.")]
        public float m_max;
        [Tooltip("Lower limit of a planar joint along y (m).")]
        public float m_min2;
        [Tooltip("Upper limit of a planar joint along y (m).")]
        public float m_max2;
        [Tooltip("Screw rate for revolute joints, in cm/degree.")]
        public float m_screwRate;

        [Tooltip("Discrete states for prismatic, revolute or planar joints (at least two).")]
        public List<float> m_discreteStates = new List<float>();
        [Tooltip("Secondary discrete states along y of a planar joint.")]
        public List<float> m_discreteStates2 = new List<float>();

        [Tooltip("Push axis in the object's frame, used when the object is pushable.")]
        public Vector3 m_pushAxis = Vector3.forward;
        [Tooltip("If the object can only be picked up by two hands.")]
        public bool m_dualHandsOnly;
        [Tooltip("Weight (kg) simulating heavy lifting; 0 lifts directly.")]
        public float m_simulatedWeight;
        [Tooltip("What hands can do with the object.")]
        public VG_Affordances m_affordances = new VG_Affordances();

        /// <summary>
        /// Set around a disable done by the SDK itself (switching to another articulation), so
        /// OnDisable can tell it apart from a user switching the component off.
        /// </summary>
        private bool m_transientDisable;
        /// <summary>
        /// Objects hidden from the native side because the user switched their articulation off.
        /// </summary>
        private static HashSet<int> m_hiddenByUser = new HashSet<int>();

        /// <summary>
        /// Normalizes the anchor rotation; must run before ToPQ.
        /// </summary>
        public void Init()
        {
            m_anchorRotation = Quaternion.Normalize(m_anchorRotation);
        }

        /// <summary>
        /// The joint pivot in the object's frame.
        /// </summary>
        public void ToPQ(out Vector3 pivotPos, out Quaternion pivotRot)
        {
            pivotPos = m_anchorPosition;
            pivotRot = m_anchorRotation;
        }

        /// <summary>
        /// True when the user placed the joint center (a non-zero anchor position); otherwise the
        /// object's origin serves as the center.
        /// </summary>
        public bool IsJointCenterSpecified()
        {
            return m_anchorPosition != Vector3.zero;
        }

        /// <summary>
        /// The affordance bits (graspable 1, index-push 2, palm-push 4, ...).
        /// </summary>
        public int GetAffordance()
        {
            return m_affordances.GetAffordances();
        }

        public bool IsPushable()
        {
            return m_affordances.IsPushable();
        }

        /// <summary>
        /// The push axis as the native side takes it (x mirrored, as every axis sent to it), or
        /// null for objects that cannot be pushed. Reading it back (FillJointConfig) mirrors x
        /// again and gives m_pushAxis.
        /// </summary>
        public Vector3? GetPushAxis()
        {
            if (!IsPushable())
            {
                return null;
            }
            return new Vector3(-m_pushAxis.x, m_pushAxis.y, m_pushAxis.z);
        }

        public void SetTransientDisable(bool transient)
        {
            m_transientDisable = transient;
        }

        /// <summary>
        /// A user switching the articulation off hides a registered object from the hands;
        /// switching one on again shows it.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (m_transientDisable || !VG_Controller.IsEnabled())
            {
                return;
            }
            if (!SelectionInterface.m_objectHandler.TryGetObject(transform.GetInstanceID(), out _)
                || transform.GetEnabledComponent<VG_ArticulationBase>(false) != null)
            {
                return;
            }
            m_hiddenByUser.Add(transform.GetInstanceID());
            SelectionInterface.m_objectHandler.AddHiddenObject(transform);
        }

        protected virtual void OnEnable()
        {
            if (!VG_Controller.IsEnabled() || !m_hiddenByUser.Remove(transform.GetInstanceID()))
            {
                return;
            }
            SelectionInterface.m_objectHandler.RemoveHiddenObject(transform, true);
        }
    }
}
