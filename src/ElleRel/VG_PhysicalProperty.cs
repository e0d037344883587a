/*
 * Snapshots the physics settings of a Rigidbody or ArticulationBody so they can be written back
 * later onto the same component or a new one. Each snapshot records which kind of body it came
 * from. The Recover methods apply the stored values, adding the component if it is missing, and
 * then Reset the snapshot to defaults, so each capture serves one restore.
 */
using UnityEngine;

namespace ElleRel
{
    internal class VG_PhysicalProperty
    {
        /// <summary>
        /// Records which kind of body was captured; NotPhysical marks an empty snapshot, such as
        /// one just after Reset.
        /// </summary>
        public VG_PhysicalBy m_isPhysicalBy = VG_PhysicalBy.NotPhysical;
        public float m_mass = -1.0f; // recover from RigidBody.mass
        public float m_drag = 0.0f;
        public float m_angularDrag = 0.05f;
        public bool m_useGravity = true;
        public bool m_isKinematic = false;
        public RigidbodyInterpolation m_interpolation = RigidbodyInterpolation.None;
        public CollisionDetectionMode m_collisionDetectionMode = CollisionDetectionMode.Discrete;
        public RigidbodyConstraints m_constraints = RigidbodyConstraints.None;
        internal VG_PhysicalProperty() { }

        /// <summary>
        /// Restores the same defaults as the field initializers, so a field added later needs its
        /// default set in both places.
        /// </summary>
        internal void Reset()
        {
            m_isPhysicalBy = VG_PhysicalBy.NotPhysical;
            m_mass = -1.0f;
            m_drag = 0.0f;
            m_angularDrag = 0.05f;
            m_useGravity = true;
            m_isKinematic = false;
            m_interpolation = RigidbodyInterpolation.None;
            m_collisionDetectionMode = CollisionDetectionMode.Discrete;
            m_constraints = RigidbodyConstraints.None;
        }

        /// <summary>
        /// Copies field by field; every member is a value type or enum, so the copy shares no state
        /// with other.
        /// </summary>
        internal VG_PhysicalProperty(VG_PhysicalProperty other)
        {
            m_isPhysicalBy = other.m_isPhysicalBy;
            m_mass = other.m_mass;
            m_drag = other.m_drag;
            m_angularDrag = other.m_angularDrag;
            m_useGravity = other.m_useGravity;
            m_isKinematic = other.m_isKinematic;
            m_interpolation = other.m_interpolation;
            m_collisionDetectionMode = other.m_collisionDetectionMode;
            m_constraints = other.m_constraints;
        }

        internal VG_PhysicalProperty(Rigidbody rigidBody)
        {
            m_isPhysicalBy = VG_PhysicalBy.RigidBody;
            m_mass = rigidBody.mass;
            m_drag = rigidBody.linearDamping;
            m_angularDrag = rigidBody.angularDamping;
            m_useGravity = rigidBody.useGravity;
            m_isKinematic = rigidBody.isKinematic;
            m_interpolation = rigidBody.interpolation;
            m_collisionDetectionMode = rigidBody.collisionDetectionMode;
            m_constraints = rigidBody.constraints;
        }

        /// <summary>
        /// Captures only mass, gravity, damping and collision mode; isKinematic, interpolation and
        /// constraints keep their default values.
        /// </summary>
        internal VG_PhysicalProperty(ArticulationBody articulationBody)
        {
            m_isPhysicalBy = VG_PhysicalBy.ArticulationBody;
            m_mass = articulationBody.mass;
            m_useGravity = articulationBody.useGravity;
            m_drag = articulationBody.linearDamping;
            m_angularDrag = articulationBody.angularDamping;
            m_collisionDetectionMode = articulationBody.collisionDetectionMode;
        }

        /// <summary>
        /// Writes the stored values onto the existing Rigidbody, or onto one added when none
        /// exists, then clears this snapshot. Reset runs after all the assignments, so a second
        /// call applies the defaults instead of the captured values.
        /// </summary>
        internal Rigidbody RecoverRigidBody(Transform obj)
        {
            Rigidbody back;
            if (!obj.transform.TryGetComponent(out back))
            {
                back = obj.gameObject.AddComponent<Rigidbody>();
            }

            back.mass = m_mass;
            back.linearDamping = m_drag;
            back.angularDamping = m_angularDrag;
            back.useGravity = m_useGravity;
            back.isKinematic = m_isKinematic;
            back.interpolation = m_interpolation;
            back.collisionDetectionMode = m_collisionDetectionMode;
            back.constraints = m_constraints;
            Reset();
            return back;
        }

        /// <summary>
        /// Writes only the five fields that the ArticulationBody constructor captures, then clears
        /// the snapshot in the same way as RecoverRigidBody.
        /// </summary>
        internal ArticulationBody RecoverArticulationBody(Transform obj)
        {
            ArticulationBody back;
            if (!obj.transform.TryGetComponent(out back))
            {
                back = obj.gameObject.AddComponent<ArticulationBody>();
            }

            back.mass = m_mass;
            back.useGravity = m_useGravity;
            back.linearDamping = m_drag;
            back.angularDamping = m_angularDrag;
            back.collisionDetectionMode = m_collisionDetectionMode;
            Reset();
            return back;
        }
    }
}
