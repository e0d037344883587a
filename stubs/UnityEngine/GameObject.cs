// Stand-in for the Unity engine (GameObject, Component, Behaviour, MonoBehaviour), written for this
// program: components, active/enabled flags driving Awake/OnEnable/OnDisable, [RequireComponent],
// component queries, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineHost.s_gameObjects.Add(this);
        }

        public Transform transform => m_transform;
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        /// <summary>False when this object or any ancestor is inactive.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                return p == null || p.m_gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>Sets activeSelf; components below get Awake/OnEnable or OnDisable as the hierarchy's state changes.</summary>
        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component (and the ones its [RequireComponent] asks for); Awake/OnEnable run at once on an active object.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"Cannot add component of type {componentType.Name} to {name}");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null)
                {
                    if (req.m_Type0.IsAbstract)
                        Debug.LogError($"{componentType.Name} requires a {req.m_Type0.Name} on {name}, which is abstract and cannot be added");
                    else AddComponent(req.m_Type0);
                }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineHost.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t && !c.m_destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>This object and its descendants, depth first; objects inactive in the hierarchy only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(m_transform, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.m_gameObject.activeInHierarchy) return;
            found.AddRange(t.m_gameObject.GetComponents<T>());
            foreach (Transform child in t.m_children.ToArray()) CollectInChildren(child, includeInactive, found);
        }
    }

    public partial class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>First T on this object or an ancestor (active ones only).</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_parent)
                if (t.m_gameObject.activeInHierarchy && t.m_gameObject.TryGetComponent(out T found)) return found;
            return default;
        }
    }

    /// <summary>A component that can be enabled; scripts get OnEnable/OnDisable and Update only while enabled and active.</summary>
    public partial class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool m_awoken;
        internal bool m_onEnableCalled;
        internal bool m_started;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!m_destroyed && m_gameObject != null) EngineHost.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    /// <summary>Base of the program's scripts.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then resumes it from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine);
        }

        /// <summary>Calls the named method (any accessibility, no parameters) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);

        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);

    }
}
