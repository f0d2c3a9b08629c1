// Stand-in for the Unity engine's MonoBehaviour (script component: messages by name, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>
        /// Stored but never read here; in Unity, setting it to false lets the behaviour skip the
        /// GUI layout pass.
        /// </summary>
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        /// <summary>Starts the coroutine method of that name (with at most one argument).</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMessage(GetType(), methodName, value == null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in m_Coroutines.ToArray())
                if (c.m_Routine == routine) Engine.StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) Engine.StopCoroutine(routine);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray())
                if (c.m_MethodName == methodName) Engine.StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) Engine.StopCoroutine(c);
        }

        public static void print(object message) { Debug.Log(message); }
    }
}
