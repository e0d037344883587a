// Stand-in for the Unity engine's player loop (Time, coroutines, Invoke, Destroy, script messages),
// written for this program. EngineHost is the host's side: it steps frames and delivers what
// Unity's physics would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static bool s_inFixedStep;
        internal static double s_time, s_unscaledTime, s_fixedTime;
        internal static float s_deltaTime;
        internal static int s_frameCount;

        /// <summary>Scaled time at the start of the frame (the fixed step's time inside FixedUpdate).</summary>
        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        /// <summary>Scaled frame time (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>Unscaled time of the stepped clock (the host's frames are the only clock).</summary>
        public static float realtimeSinceStartup => (float)s_unscaledTime;
    }

    /// <summary>Base of the objects a coroutine can yield.</summary>
    public partial class YieldInstruction
    {
    }

    /// <summary>Waits the given scaled time.</summary>
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>A yield that waits while keepWaiting is true (checked once a frame).</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits the given unscaled time.</summary>
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal IEnumerator m_routine;
        internal object m_wait;
        internal double m_resumeAt;
        internal int m_yieldFrame;
        internal bool m_done;

        internal Coroutine() { }
    }

    /// <summary>Progress of an asynchronous operation (a scene load).</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        public bool isDone => m_done;
    }

    public static partial class EngineHost
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, double at)> s_destroyQueue = new List<(Object, double)>();
        static readonly List<(GameObject target, string message, object arg)> s_physicsMessages = new List<(GameObject, string, object)>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods = new Dictionary<(Type, string, Type), MethodInfo>();
        static int s_loading;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
        }

        /// <summary>Length of one Frame() in unscaled seconds.</summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>Where the stand-in prints (Debug.Log, sounds, scene loads).</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Called after a scene load with the new scene's name, so the host can build that scene's objects (cleared by Reset).</summary>
        public static Action<string> SceneBuilder;

        internal static void Print(string line) => Output?.Invoke(line);

        /// <summary>Destroys every object as a scene unload would, clears coroutines and invokes, and resets Time; the active scene is then the one named.</summary>
        public static void Reset(string sceneName)
        {
            s_loading = 0;
            UnloadAll();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            s_physicsMessages.Clear();
            Time.s_time = Time.s_unscaledTime = Time.s_fixedTime = 0;
            Time.s_deltaTime = 0f;
            Time.s_frameCount = 0;
            Time.s_inFixedStep = false;
            Time.fixedDeltaTime = 0.02f;
            SceneManagement.SceneManager.ResetScenes(sceneName);
            SceneBuilder = null;
            ResetPackages();
        }

        /// <summary>Destroys the current scene's objects (a scene switch).</summary>
        internal static void UnloadScene()
        {
            UnloadAll();
            s_physicsMessages.Clear();
            s_destroyQueue.Clear();
        }

        /// <summary>Hook for the other stand-in files to clear their own state on Reset.</summary>
        static partial void ResetPackages();

        static void UnloadAll()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null) DestroyNow(go);
            s_gameObjects.Clear();
        }

        /// <summary>
        /// Runs build with the activation messages held back, then sends Awake/OnEnable to everything
        /// that is active, as Unity does once a scene's objects and references are all in place.
        /// </summary>
        public static void BuildScene(Action build)
        {
            s_loading++;
            try { build(); }
            finally { s_loading--; }
            if (s_loading == 0)
                foreach (GameObject go in s_gameObjects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null) Refresh(go);
        }

        /// <summary>One frame of FrameTime, in Unity's order.</summary>
        public static void Frame()
        {
            Time.s_frameCount++;
            Time.s_deltaTime = FrameTime;
            Time.s_unscaledTime += FrameTime;
            Time.s_time += Time.s_deltaTime;

            // Start comes before a script's first FixedUpdate or Update.
            RunStarts();
            // Fixed steps that are due, each followed by the physics messages.
            while (Time.fixedDeltaTime > 0f && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    foreach (Behaviour b in LiveBehaviours())
                        if (b.m_started && b.isActiveAndEnabled) SendMessage(b, "FixedUpdate");
                    DeliverPhysicsMessages();
                }
                finally { Time.s_inFixedStep = false; }
            }
            DeliverPhysicsMessages();

            RunStarts();
            foreach (Behaviour b in LiveBehaviours())
                if (b.m_started && b.isActiveAndEnabled) SendMessage(b, "Update");

            ResumeCoroutines();
            RunInvokes();

            foreach (Behaviour b in LiveBehaviours())
                if (b.m_started && b.isActiveAndEnabled) SendMessage(b, "LateUpdate");

            ProcessDestroyQueue();
            SceneManagement.SceneManager.ApplyPendingLoad();
        }

        static void RunStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
                if (!b.m_started && b.m_awoken && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    if (SendMessage(b, "Start") is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
        }

        /// <summary>Frame() repeatedly until that much scaled time has passed.</summary>
        public static void Step(float seconds)
        {
            double start = Time.s_time;
            while (Time.s_time - start < seconds - 1e-6)
                Frame();
        }

        /// <summary>The target's scripts get OnTriggerEnter(other) at the next physics step.</summary>
        public static void TriggerEnter(GameObject target, Collider other) => s_physicsMessages.Add((target, "OnTriggerEnter", other));

        static void DeliverPhysicsMessages()
        {
            while (s_physicsMessages.Count > 0)
            {
                var (target, message, arg) = s_physicsMessages[0];
                s_physicsMessages.RemoveAt(0);
                // Sent to disabled scripts too, as Unity does, but not to inactive objects.
                if (!target || !target.activeInHierarchy) continue;
                foreach (Component c in target.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken) SendMessage(mb, message, arg);
            }
        }

        static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed)
                    foreach (Component c in go.m_components)
                        if (c is Behaviour b && !b.m_destroyed) list.Add(b);
            return list;
        }

        // ---- script messages ----

        /// <summary>Calls the named message method (any accessibility, most-derived) if the object's type has one; returns its result.</summary>
        internal static object SendMessage(Object target, string message, object arg = null)
        {
            Type argType = arg?.GetType();
            MethodInfo m = FindMethod(target.GetType(), message, argType);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType)))
                    {
                        // Prefer the overload that takes the argument.
                        if (found == null || ps.Length == 1) found = m;
                    }
                }
            s_methods[key] = found;
            return found;
        }

        // ---- activation ----

        /// <summary>Brings every component of the object and its descendants in line with its active/enabled state.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform.m_children.ToArray()) Refresh(child.m_gameObject);
        }

        /// <summary>Awake on first activation, then OnEnable/OnDisable as active-and-enabled changes.</summary>
        internal static void Refresh(Component c)
        {
            if (s_loading > 0 || c.m_destroyed || !(c is Behaviour b)) return;
            bool active = c.m_gameObject.activeInHierarchy;
            if (active && !b.m_awoken)
            {
                b.m_awoken = true;
                SendMessage(b, "Awake");
                if (b.m_destroyed) return;
                active = c.m_gameObject.activeInHierarchy;
            }
            bool want = active && b.enabled && b.m_awoken;
            if (want && !b.m_onEnableCalled)
            {
                b.m_onEnableCalled = true;
                SendMessage(b, "OnEnable");
            }
            else if (!want && b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                SendMessage(b, "OnDisable");
            }
            // Coroutines stop when the object is deactivated (not when the script is disabled).
            if (!active && b is MonoBehaviour mb) StopCoroutines(mb);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj) => s_destroyQueue.Add((obj, Time.s_time));

        static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = s_destroyQueue.Where(d => d.at <= Time.s_time + 1e-6).ToList();
                if (due.Count == 0) return;
                s_destroyQueue.RemoveAll(d => d.at <= Time.s_time + 1e-6);
                foreach (var d in due) if (d.obj) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                // OnDisable for what was enabled, then OnDestroy for what had woken, then gone.
                bool wasActive = go.m_activeSelf;
                go.m_activeSelf = false;
                Refresh(go);
                go.m_activeSelf = wasActive;
                DestroyTree(go);
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.m_onEnableCalled)
                {
                    b.m_onEnableCalled = false;
                    SendMessage(b, "OnDisable");
                }
                if (c is Behaviour b2 && b2.m_awoken) SendMessage(b2, "OnDestroy");
                Forget(c);
                c.m_gameObject?.m_components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    SendMessage(obj, "OnDisable");
                    SendMessage(obj, "OnDestroy");
                }
                obj.m_destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is Behaviour b && b.m_awoken && !c.m_destroyed) SendMessage(b, "OnDestroy");
            foreach (Transform child in go.transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
            foreach (Component c in go.m_components) Forget(c);
            go.m_destroyed = true;
            s_gameObjects.Remove(go);
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                s_invokes.RemoveAll(i => i.owner == mb);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = owner, m_routine = routine };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.m_done = true;
            co.m_stack.Clear();
            s_coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (co.m_owner == (object)owner) StopCoroutine(co);
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_done && co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    StopCoroutine(co);
                    return;
                }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction ci)
                {
                    if (ci.keepWaiting) { Wait(co, y); return; }
                    continue;
                }
                if (y is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                Wait(co, y);
                return;
            }
            if (co.m_stack.Count == 0) StopCoroutine(co);
        }

        static void Wait(Coroutine co, object y)
        {
            co.m_wait = y;
            co.m_yieldFrame = Time.s_frameCount;
            co.m_resumeAt = y is WaitForSeconds w ? Time.s_time + w.m_Seconds : 0;
        }

        static bool Ready(Coroutine co)
        {
            if (Time.s_frameCount <= co.m_yieldFrame) return false;
            switch (co.m_wait)
            {
                case WaitForSeconds _: return Time.s_time >= co.m_resumeAt - 1e-6;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || !s_coroutines.Contains(co) || !Ready(co)) continue;
                co.m_wait = null;
                Advance(co);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            if (FindMethod(owner.GetType(), method, null) == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called.");
                return;
            }
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.s_time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_invokes.RemoveAll(i => i.owner == owner && i.method == method);

        static void RunInvokes()
        {
            foreach (InvokeEntry i in s_invokes.OrderBy(i => i.at).ToArray())
            {
                if (!s_invokes.Contains(i) || i.at > Time.s_time + 1e-6) continue;
                s_invokes.Remove(i);
                if (i.owner) SendMessage(i.owner, i.method);
            }
        }
    }
}
