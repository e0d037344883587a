using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// Per-object grasp behaviour: the interaction type and the throw scales sent with the object
    /// at registration, kept in step with the native side by the SDK's setters.
    /// </summary>
    public class VG_Interactable : MonoBehaviour
    {
        [Tooltip("How hands interact with this object.")]
        public VG_InteractionType m_interactionType = VG_InteractionType.TRIGGER_GRASP;

        [Tooltip("Throw velocity scale (higher = more powerful throw).")]
        public float m_throwVelocityScale = 2f;

        [Tooltip("Throw angular velocity scale (higher = more powerful throw).")]
        public float m_throwAngularVelocityScale = 1f;
    }
}
