// Stand-in for the Unity engine's player loop: the scene registry, life-cycle messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Plays the engine player's part. The host and the tests call <see cref="RunFrames"/>; each frame runs, in order:
    /// pending Start calls, OnApplicationFocus(true) in the first frame, Update, coroutines (null, WaitForSeconds, Coroutine, AsyncOperation), LateUpdate,
    /// WaitForEndOfFrame coroutines and the destruction of objects given to Object.Destroy. Time advances by
    /// <see cref="FrameDuration"/> seconds (times Time.timeScale for scaled time) at the start of each frame.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Seconds of unscaled time one frame lasts (default 1/60).</summary>
        public static float FrameDuration = 1f / 60f;

        /// <summary>True once Application.Quit was called; RunFrames then runs no more frames.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Runs n frames of the player loop.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !HasQuit; i++) RunFrame();
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to every active script, as the engine does when the app gains or loses focus.</summary>
        public static void SendApplicationFocus(bool hasFocus) { SendToAll("OnApplicationFocus", hasFocus); }

        /// <summary>Sends OnApplicationPause(paused) to every active script.</summary>
        public static void SendApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused); }

        /// <summary>Destroys every scene object (without the quit message) and resets time and input: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            HasQuit = false;
            Time.ResetClock();
            Input.ResetInjected();
        }

        internal static void Quit()
        {
            if (HasQuit) return;
            // Quit only sends OnApplicationQuit and stops the loop; scene objects stay alive and
            // get no OnDisable or OnDestroy, whereas Unity tears the scene down after quitting.
            SendToAll("OnApplicationQuit", null);
            HasQuit = true;
        }

        static void RunFrame()
        {
            Time.BeginFrame(FrameDuration);
            Input.BeginFrame();

            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var b in s_Behaviours.ToArray())
                {
                    if (b.m_Started || !b.m_Awoken || !b.EnabledField || b.m_Destroyed || !b.gameObject.m_Live) continue;
                    any = true;
                    b.m_Started = true;
                    var r = Send(b, "Start", null) as IEnumerator;
                    if (r != null && b.gameObject.m_Live && !b.m_Destroyed) StartCoroutine(b, r, "Start");
                }
                if (!any) break;
            }
            // The player has focus from its first frame on.
            if (Time.frameCount == 1) SendToAll("OnApplicationFocus", true);

            // Each frame this loop sends only Update and LateUpdate and no FixedUpdate, so scripts
            // that rely on FixedUpdate never step here, unlike in Unity.
            CallOnStarted("Update");
            RunCoroutines(false);
            CallOnStarted("LateUpdate");
            RunCoroutines(true);

            var due = new List<Object>();
            for (int i = s_PendingDestroy.Count - 1; i >= 0; i--)
            {
                if (s_PendingDestroy[i].Value <= Time.time)
                {
                    due.Insert(0, s_PendingDestroy[i].Key);
                    s_PendingDestroy.RemoveAt(i);
                }
            }
            foreach (var o in due) DestroyNow(o);

            Input.EndFrame();
        }

        static void CallOnStarted(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Started && b.EnabledField && !b.m_Destroyed && b.gameObject.m_Live) Send(b, message, null);
            }
        }

        // ---- messages ----

        /// <summary>The method of that name and argument count declared by the script class or its own bases (any access).</summary>
        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            Dictionary<string, MethodInfo> byName;
            lock (s_Messages)
            {
                if (!s_Messages.TryGetValue(type, out byName))
                {
                    byName = new Dictionary<string, MethodInfo>();
                    s_Messages[type] = byName;
                }
                string key = name + "/" + argCount;
                MethodInfo found;
                if (byName.TryGetValue(key, out found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length == argCount)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null) break;
                }
                byName[key] = found;
                return found;
            }
        }

        /// <summary>Calls the script's message method, if it has one; exceptions are logged, as the engine does.</summary>
        static object Send(MonoBehaviour b, string name, object arg)
        {
            var m = FindMessage(b.GetType(), name, arg == null ? 0 : 1);
            if (m == null && arg != null) m = FindMessage(b.GetType(), name, 0);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
                return null;
            }
        }

        static void SendToAll(string name, object arg)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (b.m_Awoken && !b.m_Destroyed && b.gameObject.m_Live) Send(b, name, arg);
        }

        internal static void SendToBehaviours(GameObject go, string name)
        {
            if (!go.m_Live) return;
            foreach (var c in go.m_Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b.m_Awoken && !b.m_Destroyed) Send(b, name, null);
            }
        }

        // ---- scene registry and active state ----

        internal static void AddToScene(GameObject go)
        {
            MarkInScene(go);
            RefreshLive(go);
        }

        static void MarkInScene(GameObject go)
        {
            if (!go.m_InScene)
            {
                go.m_InScene = true;
                s_Objects.Add(go);
                foreach (var c in go.m_Components)
                {
                    var b = c as MonoBehaviour;
                    if (b != null) s_Behaviours.Add(b);
                }
            }
            foreach (Transform child in go.transform) MarkInScene(child.gameObject);
        }

        internal static IEnumerable<GameObject> SceneObjects() { return s_Objects.ToArray(); }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (var o in s_Objects)
            {
                if (o == go) return i;
                if (o.transform.parent == null) i++;
            }
            return -1;
        }

        internal static IEnumerable<Object> FindLiveObjects(Type type)
        {
            foreach (var go in s_Objects.ToArray())
            {
                if (!go.m_Live) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void OnParentChanged(GameObject go)
        {
            var p = go.transform.parent;
            if (p != null && p.gameObject.m_InScene && !go.m_InScene) MarkInScene(go);
            RefreshLive(go);
        }

        /// <summary>Brings the object and its children to their current active state, sending Awake/OnEnable or OnDisable.</summary>
        internal static void RefreshLive(GameObject go)
        {
            bool live = go.m_InScene && !go.m_Destroyed && go.activeInHierarchy;
            if (live != go.m_Live)
            {
                go.m_Live = live;
                if (live) Activate(go);
                else Deactivate(go);
            }
            foreach (var child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject != null) RefreshLive(child.gameObject);
            }
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.m_Live) return;
                var b = c as MonoBehaviour;
                if (b != null && !b.m_Destroyed) WakeAndEnable(b);
            }
        }

        static void WakeAndEnable(MonoBehaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake", null);
            }
            if (b.EnabledField && !b.m_OnEnableCalled && !b.m_Destroyed && b.gameObject.m_Live)
            {
                b.m_OnEnableCalled = true;
                Send(b, "OnEnable", null);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null) continue;
                StopAllOf(b);
                if (b.m_OnEnableCalled)
                {
                    b.m_OnEnableCalled = false;
                    Send(b, "OnDisable", null);
                }
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            var go = c.gameObject;
            if (go.m_InScene) s_Behaviours.Add(b);
            if (go.m_Live) WakeAndEnable(b);
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            var b = behaviour as MonoBehaviour;
            if (b == null || b.m_Destroyed || b.gameObject == null || !b.gameObject.m_Live) return;
            if (b.EnabledField) WakeAndEnable(b);
            else if (b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Send(b, "OnDisable", null);
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (var g in all)
                {
                    if (g.m_Live)
                    {
                        g.m_Live = false;
                        Deactivate(g);
                    }
                }
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components.ToArray())
                    {
                        var b = c as MonoBehaviour;
                        if (b != null && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy", null);
                    }
                }
                if (go.transform.parent != null) go.transform.parent.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                        var b = c as MonoBehaviour;
                        if (b != null) s_Behaviours.Remove(b);
                    }
                    g.m_Destroyed = true;
                    s_Objects.Remove(g);
                }
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                var b = comp as MonoBehaviour;
                if (b != null)
                {
                    StopAllOf(b);
                    if (b.m_OnEnableCalled)
                    {
                        b.m_OnEnableCalled = false;
                        Send(b, "OnDisable", null);
                    }
                    if (b.m_Awoken) Send(b, "OnDestroy", null);
                    s_Behaviours.Remove(b);
                }
                if (comp.gameObject != null) comp.gameObject.m_Components.Remove(comp);
                comp.m_Destroyed = true;
                return;
            }
            obj.m_Destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.m_Children) CollectTree(child.gameObject, all);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.m_Live || owner.m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            owner.m_Coroutines.Add(co);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            Finish(co);
        }

        static void StopAllOf(MonoBehaviour b)
        {
            foreach (var co in b.m_Coroutines.ToArray()) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            co.m_Owner.m_Coroutines.Remove(co);
            s_Coroutines.Remove(co);
        }

        /// <summary>Runs the coroutine up to its next wait (nested enumerators run in place).</summary>
        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                var top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Waiting = y;
                co.m_YieldFrame = Time.frameCount;
                var wfs = y as WaitForSeconds;
                if (wfs != null) co.m_ResumeTime = Time.time + wfs.m_Seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.m_Live)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_Waiting;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (co.m_YieldFrame >= Time.frameCount) return false;
            var wfs = w as WaitForSeconds;
            if (wfs != null) return Time.time >= co.m_ResumeTime;
            var other = w as Coroutine;
            if (other != null) return other.m_Done;
            var op = w as AsyncOperation;
            if (op != null) return op.isDone;
            // A yielded WaitForFixedUpdate, like any other unrecognised value, resumes at the next
            // frame's coroutine pass after Update, whereas Unity resumes it after the next
            // FixedUpdate.
            return true;
        }
    }
}
