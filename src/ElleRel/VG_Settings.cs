/*
 * Holds the SDK's serialized settings and the data they carry: marker attributes, assets that
 * store raw byte content, and Inspector-facing classes for selection, debugging, grasp
 * interaction, sensors, avatars and affordances. Only VG_SelectionSettings acts on its values; its
 * Init pushes them to the native selection side through VG_SelectionInterface. VG_Avatar takes its
 * ID from its skeletal mesh, and VG_Affordances packs its flags into the int bit mask the SDK
 * passes around.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ElleRel
{
    /// <summary>
    /// These three attributes carry no members; they only tag classes or members.
    /// </summary>
    class LIBELLEREL_UNITY_API : Attribute
    {
    };

    public class LIBELLEREL_UNITY_SCRIPT : Attribute
    {
    };

    class LIBELLEREL_UNITY_EVENT : Attribute
    {
    };

    /// <summary>
    /// The recording is kept as an opaque byte array; this asset stores it and does not parse it.
    /// </summary>
    [Serializable]
    public class VG_Recording : ScriptableObject
    {
        [HideInInspector]
        public byte[] m_content;
    }

    [Serializable]
    public class VG_GraspDB : ScriptableObject
    {
        [HideInInspector]
        public byte[] m_content;
    }

    [Serializable]
    internal class VG_SelectionSettings
    {
        /// <summary>
        /// Position share of the grasp-selection score; Init sends 1 - m_posWeight as the rotation
        /// share, so 0.3 gives weights 0.3 and 0.7 and the pair always sums to 1.
        /// </summary>
        [Range(0, 1)]
        public float m_posWeight = 0.5f;

        [Tooltip("This factor represents the allowed rotation difference between the hand and a grasp to allow interaction, as an approximate factor of 180 degree.")]
        public float m_graspRotDistThreshold = 0.5f;

        [Tooltip("This factor represents the allowed distance between the hand and a grasp to allow interaction, as a factor of hand maximum opening.")]
        public float m_graspPosDistThreshold = 1f;

        public VG_GraspSelectionMethod m_graspSelectionMethod;

        /// <summary>
        /// Sends the selection method first, with no check. Each threshold outside its range is
        /// logged and not sent, so the native side keeps whatever value it already had. The last
        /// three calls always run.
        /// </summary>
        public void Init()
        {
            VG_SelectionInterface.DLLvgsSetStaticGraspSelectionMethod(m_graspSelectionMethod);

            // Accepts 0 to 1 inclusive, read as a fraction of 180 degrees: 0.5 allows about 90
            // degrees of rotation difference.
            if (m_graspRotDistThreshold < 0 || m_graspRotDistThreshold > 1)
            {
                VG_Debug.LogError("SetGraspAngleThreshold needs to be between 0 (0 deg) and 1 (180 deg).");
            }
            else
            {
                VG_SelectionInterface.DLLvgsSetStaticGraspRotationThreshold(m_graspRotDistThreshold);
            }

            // Only negative values are refused. The value scales the hand's maximum opening, so 1
            // allows one full opening of distance.
            if (m_graspPosDistThreshold < 0)
            {
                VG_Debug.LogError("SetGraspDistanceThreshold needs to be > 0 (a factor of the hand maximum opening).");
            }
            else
            {
                VG_SelectionInterface.DLLvgsSetStaticGraspPositionThreshold(m_graspPosDistThreshold);
            }

            VG_SelectionInterface.DLLvgsSetStaticGraspPositionRotationWeights(m_posWeight, 1 - m_posWeight);
            // A push angle of 150 degrees, converted to radians: 150 * π / 180 ≈ 2.618.
            VG_SelectionInterface.DLLvgsSetPushAngleThresh(150f * Mathf.PI / 180);
            VG_SelectionInterface.DLLvgsSetGestureDuration(0.1f);
        }
    }

    [Serializable]
    public class VG_DebugSettings
    {
        [Tooltip("Enable this if you want DebugDraw for ExternalController data.")]
        public bool m_externalControllerDebugDraw = false;
        [Tooltip("Enable this if you need VG to save some debug files.")]
        public bool m_saveDebugFiles = false;
    }

    [Serializable]
    public class VG_GraspInteractionSettings
    {
        [Tooltip("Which button to use for triggering an interaction (VR only).")]
        public VG_VrButton m_graspButton;

        [Tooltip("Choose between different grasp interaction types.")]
        public VG_InteractionType m_interactionType;
        [HideInInspector]
        [Tooltip("Grasp delay in seconds.")]
        internal float m_graspDelay = 0;

        [HideInInspector]
        [Tooltip("Release delay in seconds.")]
        internal float m_releaseDelay = 0;

        /// <summary>
        /// The lower bound of 0.01 keeps the transition duration above zero.
        /// </summary>
        [Tooltip("Transition duration controls the snappiness of grasp motion (lower value = faster grasp).")]
        [Range(0.01f, 1)]
        public float m_graspAnimationSpeed = 0.05f;

        [Tooltip("Transition duration controls the snappiness of release motion (lower value = faster release).")]
        [Range(0.01f, 1)]
        public float m_releaseAnimationSpeed = 0.1f;

        [Tooltip("Throw velocity scale (higher = more powerful throw).")]
        public float m_throwVelocityScale = 2f;

        [Tooltip("Throw angular velocity scale (higher = more powerful throw).")]
        public float m_throwAngularVelocityScale = 1f;

        [HideInInspector]
        [Tooltip("Switch between pushing by trigger (True) and pushing by motion (False).")]
        internal bool m_pushByGrabStrength = true;

        [HideInInspector]
        [Tooltip("Translation threshold for manipulation triggering.")]
        internal float m_translationThreshold = 120f;
    }

    // VG sensor setup struct
    [Serializable]
    public class VG_SensorSetup
    {
        [Tooltip("Assign a controller profile here.")]
        [NonReorderable]
        public VG_ControllerProfile m_profile;
        [Tooltip("Override the origin of the sensor profile. If left empty, above controller profile will try to find it by name.")]
        public Transform m_origin;
    };

    // VG hand avatar struct
    [Serializable]
    public class VG_Avatar
    {
        [Tooltip("The hand model type of this hand.")]
        internal VG_UrdfType m_urdf;
        [Tooltip("Avatar ID.")]
        [HideInInspector]
        public int m_avatarID = -1;
        [Tooltip("Assign the skeletal mesh renderer of the hand model to use.")]
        public SkinnedMeshRenderer m_skeletalMesh;
        [Tooltip("Assign the primary sensor setup.")]
        public VG_SensorSetup m_primarySensorSetup;
        [Tooltip("If avatar is controlled by two sensors, assign secondary sensor setup.")]
        public VG_SensorSetup m_secondarySensorSetup;
        [Tooltip("Assign the hand profile of this hand model.")]
        public VG_HandProfile m_handProfile;
        [Tooltip("Assign the TCP of the hand model to use.")]
        public Transform m_robotTCP;
        [Tooltip("If this avatar / hand shall be processed as a 'replay' hand (see StartReplay(), for example).")]
        public bool m_isReplay = false;
        [Tooltip("If this avatar / hand shall be processed as a 'remote' hand (multiplayer).")]
        public bool m_isRemote = false;
        [Tooltip("If this avatar / hand shall be setup as a physical hand.")]
        public bool m_isPhysical = false;
        [Tooltip("If sensors control the mirrored hand side.")]
        public bool m_isMirror = false;

        /// <summary>
        /// The ID is the mesh's Unity instance ID, so avatars that share one mesh get the same ID.
        /// With no mesh set, it throws and leaves m_avatarID unchanged.
        /// </summary>
        public void ExtractIDFromSkeletalMesh()
        {
            if (m_skeletalMesh == null)
                throw new NullReferenceException("Avatar skeletal mesh is not set");

            m_avatarID = m_skeletalMesh.GetInstanceID();
        }
    };

    [Serializable]
    public class VG_Affordances
    {
        /// <summary>Affordance of an object that is only grasped and moved freely (graspable).</summary>
        internal const int VG_AFFORD_TRANSLATE = 1;
        [Tooltip("Set this object as graspable.")]
        public bool m_graspable = true;
        [Tooltip("Set this object as pushable by index finger.")]
        public bool m_indexPushable = false;
        [Tooltip("Set this object as pushable by palm.")]
        public bool m_palmPushable = false;
        [Tooltip("Set this object to bounce back to min discrete state.")]
        public bool m_bounces = false;
        [Tooltip("Set this object to alternatively bounce to min or max discrete state.")]
        public bool m_bounces_two_state = false;
        [Tooltip("Set this object as snapping to closest discrete state.")]
        public bool m_snaps = false;

        /// <summary>
        /// Packs the flags into bits: graspable 1, index-pushable 2, palm-pushable 4, bounces 8,
        /// two-state bounce 16, snaps 32. For example, graspable plus palm-pushable gives 1 + 4 =
        /// 5.
        /// </summary>
        internal int GetAffordances()
        {
            int affordances = 0;
            if (m_graspable == true) { affordances += 1; }
            if (m_indexPushable == true) { affordances += 2; }
            if (m_palmPushable == true) { affordances += 4; }
            if (m_bounces == true) { affordances += 8; }
            if (m_bounces_two_state == true) { affordances += 16; }
            if (m_snaps == true) { affordances += 32; }
            return affordances;
        }

        /// <summary>
        /// Inverse of GetAffordances. Every flag is overwritten and bits above 32 are ignored, so 5
        /// sets graspable and palm-pushable and clears the rest.
        /// </summary>
        public void SetAffordances(int affordance)
        {
            m_graspable = (affordance & 1) > 0;
            m_indexPushable = (affordance & 2) > 0;
            m_palmPushable = (affordance & 4) > 0;
            m_bounces = (affordance & 8) > 0;
            m_bounces_two_state = (affordance & 16) > 0;
            m_snaps = (affordance & 32) > 0;
        }

        /// <summary>
        /// True if either the index finger or the palm can push the object.
        /// </summary>
        public bool IsPushable()
        {
            return m_indexPushable || m_palmPushable;
        }

        public bool IsGraspable()
        {
            return m_graspable;
        }
    }
}
