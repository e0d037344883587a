/*
 * Estimates an object's release velocity from how its transform moved between frames, and can
 * apply that velocity to its physics body. Start records a baseline pose and clears a ten-slot
 * ring of linear and angular samples. Each Update adds one sample from the change since the
 * previous pose, and Stop halts sampling. GetVelocities averages the filled slots.
 * AddObjectVelocity scales that average by per-object throw factors read from native code and
 * writes it to a Rigidbody or ArticulationBody.
 */
using UnityEngine;
using ElleRel.Core;

namespace ElleRel
{
    internal class VG_VelocityTracker
    {
        /// <summary>
        /// Only ComputeSmoothedVelocity reads this; it stops walking back once a sample is older
        /// than this many seconds.
        /// </summary>
        readonly private float m_duration = 0.25f; // high durations will subside velocities for too long
        readonly private int m_maxFrames = 10;
        /// <summary>
        /// A zero timestamp marks a slot not written since Start, and both averaging methods rely
        /// on that.
        /// </summary>
        private float[] m_times;

        private bool m_isRunning;
        /// <summary>
        /// Index of the next ring slot to write. Start does not reset it, but Start clears every
        /// slot, so the averages are unaffected.
        /// </summary>
        private int m_counter;
        private Vector3[] m_velocities;
        private Vector3[] m_angularVelocities;
        private Vector3 m_position;
        private Quaternion m_rotation;
        private bool m_isRemote;

        public VG_VelocityTracker(bool isRemote)
        {
            m_isRemote = isRemote;    
            // velocity smoothing
            System.Array.Resize(ref m_times, m_maxFrames);
            System.Array.Resize(ref m_velocities, m_maxFrames);
            System.Array.Resize(ref m_angularVelocities, m_maxFrames);
        }

        public void Start(Transform obj)
        {
            m_isRunning = true;
            // The first velocity is measured from where the object is now.
            m_position = obj.position;
            m_rotation = obj.rotation;
            System.Array.Clear(m_times, 0, m_maxFrames);
            System.Array.Clear(m_velocities, 0, m_maxFrames);
            System.Array.Clear(m_angularVelocities, 0, m_maxFrames);
        }

        public void Update(Transform obj)
        {
            if (!m_isRunning || obj == null)
            {
                return;
            }

            m_times[m_counter] = Time.time;
            // The first Update after Start measures from the pose that Start stored.
            m_velocities[m_counter] = (obj.position- m_position) / Time.deltaTime;

            // dq is the world-space rotation since the last sample. eulerAngles lie in [0, 360),
            // and DeltaAngle(0, a) maps them to (-180, 180], so a reading of 350° counts as -10°.
            // A 2° yaw over 0.02 s gives 100°/s, which is about 1.745 rad/s.
            Quaternion dq = obj.rotation * Quaternion.Inverse(m_rotation);
            m_angularVelocities[m_counter] = new Vector3(
                Mathf.DeltaAngle(0, dq.eulerAngles.x),
                Mathf.DeltaAngle(0, dq.eulerAngles.y),
                Mathf.DeltaAngle(0, dq.eulerAngles.z))
                / Time.deltaTime * Mathf.Deg2Rad;

            // Wraps from slot 9 back to 0, so newer samples overwrite the oldest ones.
            m_counter = (m_counter + 1) % m_maxFrames;
            m_position = obj.position;
            m_rotation = obj.rotation;
        }

        /// <summary>
        /// Averages the slots written since Start (a zero timestamp marks an empty one), so 3
        /// samples of 9 m/s give 9 m/s.
        /// </summary>
        public void GetVelocities(out Vector3 velocity, out Vector3 angularVelocity)
        {
            Vector3 v = Vector3.zero;
            Vector3 av = Vector3.zero;
            int samples = 0;
            for (int i = 0; i < m_maxFrames; ++i)
            {
                // Empty slots hold zero vectors, so summing all ten adds only real samples.
                v += m_velocities[i];
                av += m_angularVelocities[i];
                if (m_times[i] != 0f) ++samples;
            }
            // Max(samples, 1) returns zero vectors, instead of dividing by zero, when nothing has
            // been sampled.
            velocity = v / System.Math.Max(samples, 1);
            angularVelocity = av / System.Math.Max(samples, 1);
        }

        internal Vector3 ComputeSmoothedVelocity(Vector3[] velocityFrames)
        {
            Vector3 velocity = new Vector3();
            float totalWeight = 0f;

            for (int i = 0; i < m_maxFrames; ++i)
            {
                // C#'s % keeps the sign of a negative left operand, so adding m_maxFrames and
                // applying % again keeps the index in 0..9. For example, with m_counter 0 and i 0,
                // (-1 % 10 + 10) % 10 = 9, which is the newest sample.
                int index = ((m_counter - i - 1) % m_maxFrames + m_maxFrames) % m_maxFrames;
                if (m_times[index] == 0f)
                {
                    break;
                }
                // All weights are 1, so the result is a plain mean of the visited samples. The age
                // check comes after accumulating, so the first sample older than m_duration is
                // still included before the walk stops.
                float weight = 1;  // uniform weight;
                velocity += velocityFrames[index] * weight;
                totalWeight += weight;

                // We don't need to update the entire history for timestamps older than the last frames willingly registered as such.
                if (Time.time - m_times[index] > m_duration) { break; }
            }

            if (totalWeight > 0f)
            {
                return velocity / totalWeight;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public void Stop()
        {
            m_isRunning = false;
        }

        public void AddObjectVelocity(Transform obj)
        {
            if (obj == null)
            {
                return;
            }
            Rigidbody rb = null;
            ArticulationBody ab = null;
            // && short-circuits, so once a Rigidbody is found the ArticulationBody lookup never
            // runs, and the Rigidbody takes priority. With neither component, the method returns
            // without querying native code.
            if (!obj.gameObject.TryGetComponent(out rb) && !obj.gameObject.TryGetComponent(out ab))
            {
                return;
            }

            // Each average is multiplied by the object's native throw scale; with a scale of 2, an
            // average of 1.5 m/s is written as 3 m/s.
            GetVelocities(out Vector3 velocity, out Vector3 angularVelocity);
            float throwScale = VG_SelectionInterface.DLLvgsGetThrowVelocityScaleForObject(obj.GetInstanceID());
            float throwAngularScale = VG_SelectionInterface.DLLvgsGetThrowAngularVelocityScaleForObject(obj.GetInstanceID());

            if (rb != null)
            {
                rb.linearVelocity = velocity * throwScale;
                rb.angularVelocity = angularVelocity * throwAngularScale;
            } else if (ab != null)
            {
                ab.linearVelocity = velocity * throwScale;
                ab.angularVelocity = angularVelocity * throwAngularScale;
            }
        }
    }
}
