/*
 * Keeps one scene-wide component as a static singleton and passes its Unity lifecycle events to
 * the static VG_Controller: enable, disable, each physics step, and release when the registered
 * instance is destroyed. Awake registers the first instance and removes any later ones.
 * GetEditorInstance can find and register an instance when none is set yet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElleRel
{
    [System.Serializable]
    [HelpURL("https://docs.vendor.example/unity_component_myellerel1.7.0.html")]
    public abstract class VG_MainScript : MonoBehaviour
    {
        private static VG_MainScript m_instance;
        /// <summary>
        /// Returns the cached instance if one is set. Otherwise it searches all loaded components
        /// of this type and keeps the last one in the returned array, which the reverse moves to
        /// index 0. It immediately destroys every other one, so at most one remains. Returns null
        /// when none exist.
        /// </summary>
        public static VG_MainScript GetEditorInstance()
        {
            if (m_instance != null)
            {
                return m_instance;
            }

            var scripts = FindObjectsByType<VG_MainScript>(FindObjectsSortMode.None);
            if (scripts.Length == 0)
            {
                return null;
            }

            System.Array.Reverse(scripts);
            m_instance = scripts[0];

            for (int i = 1; i < scripts.Length; i++)
            {
                if (scripts[i] != m_instance)
                {
                    DestroyImmediate(scripts[i]);
                }
            }

            return m_instance;
        }

        [Tooltip("Set your grasp database here.")]
        public VG_GraspDB m_graspDB;
        [NonReorderable]
        [Tooltip("Change specific avatar/sensor setups here.")]
        public List<VG_Avatar> m_avatars = new List<VG_Avatar>();
        [Tooltip("Change general grasp settings here.")]
        public VG_GraspInteractionSettings m_globalGraspInteractionSettings =
            new VG_GraspInteractionSettings();
        [HideInInspector]
        [Tooltip("These are parameters for VG object selection and VG grasp selection.")]
        internal VG_SelectionSettings m_selectionSettings = new VG_SelectionSettings();
        [Tooltip("Settings to enable various debug options.")]
        public VG_DebugSettings m_debugSettings = new VG_DebugSettings();

        public static VG_MainScript Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// A second instance destroys only this component, not its GameObject, and leaves the first
        /// registered instance in place.
        /// </summary>
        public virtual void Awake()
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }

        public virtual void Update()
        {

        }

        public virtual void FixedUpdate()
        {
            VG_Controller.FixedUpdate();
        }

        void OnEnable()
        {
            VG_Controller.Enable();
        }

        void OnDisable()
        {
            VG_Controller.Disable();
        }

        /// <summary>
        /// Only the registered instance releases the controller and clears the static field, so
        /// destroying a duplicate leaves the singleton working.
        /// </summary>
        void OnDestroy()
        {
            if (m_instance != null)
            {
                if (m_instance == this)
                {
                    VG_Controller.Release();
                    m_instance = null;
                }
            }
        }
    }
}
