// Stand-in for the Unity engine (UnityEngine.Object and its enums), written for this program:
// instance ids, Unity's "destroyed objects equal null" comparison, Destroy/DestroyImmediate and
// the Find queries over the live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideInInspector = 2,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1,
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1,
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3,
    }

    /// <summary>Base of every engine object.</summary>
    public partial class Object
    {
        static int s_nextId;

        readonly int m_instanceId;
        string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
        }

        /// <summary>On a component this is the name of its GameObject.</summary>
        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
            set
            {
                if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value ?? "";
                else m_name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>Unique for the object's lifetime; positive, never 0 or -1.</summary>
        public int GetInstanceID() => m_instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_destroyed);
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj);
        }

        /// <summary>Destroys the object at once: OnDisable/OnDestroy run now and it equals null from here on.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            EngineHost.DestroyNow(obj);
        }

        /// <summary>First T on an active GameObject, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            FindAll(typeof(T), includeInactive).OfType<T>().FirstOrDefault();

        /// <summary>Every T on active GameObjects (sorted by instance id when asked).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).OfType<T>();
            if (sortMode == FindObjectsSortMode.InstanceID) found = found.OrderBy(o => o.GetInstanceID());
            return found.ToArray();
        }

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in EngineHost.s_gameObjects.ToArray())
            {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
