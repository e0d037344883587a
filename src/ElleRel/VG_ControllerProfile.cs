using UnityEngine;
using ElleRel.Helpers;

namespace ElleRel
{
    /// <summary>
    /// How a kind of input device drives an avatar: the sensor type, the external controller
    /// classes that read it, what it controls, its offset from the origin and the origin itself.
    /// Loaded from Resources/VG_ControllerProfiles.
    /// </summary>
    public class VG_ControllerProfile : ScriptableObject
    {
        [Tooltip("The sensor type of the device.")]
        public VG_SensorType m_sensor = VG_SensorType.EXTERNAL_CONTROLLER;
        [Tooltip("Class names of the external controllers reading the device, separated by ';'.")]
        public string m_controllerClasses = "";
        [Tooltip("What the sensor controls, and whether it gives haptic feedback.")]
        public VG_SensorControlFlags m_control = VG_SensorControlFlags.POSITION | VG_SensorControlFlags.ROTATION
                                                 | VG_SensorControlFlags.FINGER | VG_SensorControlFlags.GRASP;
        [Tooltip("Position offset of the hand from the sensor (m).")]
        public Vector3 m_offsetPosition = Vector3.zero;
        [Tooltip("Rotation offset of the hand from the sensor (Euler degrees).")]
        public Vector3 m_offsetRotation = Vector3.zero;
        [Tooltip("Name of the scene object the sensor values are relative to, used when a sensor setup gives no origin.")]
        public string m_originName = "";
        [Tooltip("Rotation (Euler degrees) turning the device's left wrist into the avatar's.")]
        public Vector3 m_leftWristRotation = Vector3.zero;
        [Tooltip("Rotation (Euler degrees) turning the device's right wrist into the avatar's.")]
        public Vector3 m_rightWristRotation = Vector3.zero;

        /// <summary>
        /// Applies the profile to an avatar: an empty origin is looked up by m_originName, and
        /// the native side learns what the sensor controls. Offsets are sent every step.
        /// </summary>
        public void Apply(int avatarID, ref Transform origin)
        {
            if (origin == null && !string.IsNullOrEmpty(m_originName))
            {
                foreach (GameObject go in UnityHelper.GetObjects())
                {
                    if (go.name == m_originName)
                    {
                        origin = go.transform;
                        break;
                    }
                }
                if (origin == null)
                {
                    VG_Debug.LogWarning("Controller profile " + name + " could not find origin " + m_originName + ".");
                }
            }
            VG_SelectionInterface.DLLvgsSetSensorControlProfile(avatarID, m_sensor,
                m_control.HasFlag(VG_SensorControlFlags.POSITION), m_control.HasFlag(VG_SensorControlFlags.ROTATION),
                m_control.HasFlag(VG_SensorControlFlags.FINGER), m_control.HasFlag(VG_SensorControlFlags.GRASP));
        }

        /// <summary>
        /// Turns a device pose into the avatar's convention: wrist poses get the side's wrist
        /// rotation in their own frame; other bones are unchanged.
        /// </summary>
        public Matrix4x4 ModifyPose(Matrix4x4 pose, VG_HandSide side, bool isWrist)
        {
            if (!isWrist)
            {
                return pose;
            }
            Vector3 euler = side == VG_HandSide.LEFT ? m_leftWristRotation : m_rightWristRotation;
            if (euler == Vector3.zero)
            {
                return pose;
            }
            return pose * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(euler), Vector3.one);
        }
    }
}
