/*
 * Wraps one hand bone: its transform, index and side, optional physics bodies, and a native
 * transform data handle built from the rig. MoveTo places the bone at a pose given as a matrix.
 */
using System;
using ElleRel.Helpers;
using UnityEngine;


namespace ElleRel {
	// VG_Bone for normal hand bones
	internal class VG_Bone
	{
		public int m_index;
		public Transform m_transform;
		public IntPtr m_transformData;
		public Rigidbody m_rigidBody;
		public ArticulationBody m_articulationBody;
		public Rigidbody m_sensorBody;
		public VG_HandSide m_side;
        internal VG_Bone(Transform obj, int index)
        {
            m_index = index;
            m_transform = obj;
            m_transformData = VG_TransformDataHelper.CreateTransformDataFromRig(obj, 0);
        }
        /// <summary>
        /// Gives name(side|instance ID|index): followed by the helper's text for the transform
        /// data.
        /// </summary>
        internal string ToString ()
		{
			return m_transform.name + "(" + m_side.ToString() + "|" + m_transform.GetInstanceID().ToString() + "|" + m_index.ToString() + "): " + VG_TransformDataHelper.ToString(m_transformData); 
		}

		public void MoveTo(Matrix4x4 m)
		{
            // A rigidbody takes priority, then the sensor body, and the transform is set directly
            // only when neither exists. Velocities are zeroed so the body does not keep drifting
            // after the move.
            if (m_rigidBody != null)
            {
                m_rigidBody.MovePosition(m.ToPosition());
                m_rigidBody.MoveRotation(m.ToQuaternion());
                m_rigidBody.linearVelocity = Vector3.zero;
                m_rigidBody.angularVelocity = Vector3.zero;
                return;
            } 
            else if(m_sensorBody != null)
            {
                // The sensor body is stopped before it moves, and any articulation body is stopped
                // too, but the articulation body itself is not moved here.
                m_sensorBody.linearVelocity = Vector3.zero;
                m_sensorBody.angularVelocity = Vector3.zero;
                m_sensorBody.MovePosition(m.ToPosition());
                m_sensorBody.MoveRotation(m.ToQuaternion());
                if (m_articulationBody != null)
                {
                    m_articulationBody.linearVelocity = Vector3.zero;
                    m_articulationBody.angularVelocity = Vector3.zero;
                }
                return;
            }
			m_transform.SetPositionAndRotation(m.ToPosition(), m.ToQuaternion());
		}
	}
}
