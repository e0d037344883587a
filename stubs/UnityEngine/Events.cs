// Stand-in for the Unity engine (UnityEngine.Events), written for this program: events that call
// their runtime listeners in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Listener list shared by the event arities; removal is by delegate equality.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        readonly List<Delegate> m_listeners = new List<Delegate>();

        internal void Add(Delegate d)
        {
            if (d != null) m_listeners.Add(d);
        }

        internal void Remove(Delegate d)
        {
            int i = m_listeners.FindIndex(x => x.Equals(d));
            if (i >= 0) m_listeners.RemoveAt(i);
        }

        /// <summary>A copy, so listeners added or removed during the call take effect on the next one.</summary>
        internal Delegate[] Listeners => m_listeners.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Listeners) ((UnityAction)d)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public virtual void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public virtual void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Listeners) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);

        public virtual void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Listeners) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
