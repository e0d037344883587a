// Stand-in for the Unity engine (Transform), written for this program: the hierarchy with local
// position/rotation/scale and the world values computed through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        bool m_hasChanged = true;

        internal Transform() { }

        /// <summary>Set by the engine on every pose or parent write of this transform or an ancestor.</summary>
        public bool hasChanged { get => m_hasChanged; set => m_hasChanged = value; }

        void Changed()
        {
            m_hasChanged = true;
            foreach (Transform c in m_children) c.Changed();
        }

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
                if (t == parent) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Re-parents; with worldPositionStays the world pose (and scale, as far as it can) is kept.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) ? m_parent is null : p == m_parent) return;
            if (!ReferenceEquals(p, null) && p.IsChildOf(this))
            {
                Debug.LogError($"Cannot make {p.name} the parent of {name}: it is a child of it");
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                m_localPosition = p == null ? pos : p.InverseTransformPoint(pos);
                m_localRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Changed();
            if (m_gameObject != null) EngineHost.Refresh(m_gameObject);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localScale
        {
            get => m_localScale;
            set { m_localScale = value; Changed(); }
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition);
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); Changed(); }
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set
            {
                m_localRotation = Quaternion.Normalize(m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value);
                Changed();
            }
        }

        /// <summary>World scale: the scales along the parent chain multiplied.</summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            m_localPosition = localPosition;
            m_localRotation = Quaternion.Normalize(localRotation);
            Changed();
        }

        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

    }
}
