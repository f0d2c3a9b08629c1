// Stand-in for the Unity engine's coroutine yield instructions (YieldInstruction, Coroutine, WaitForSeconds, ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators are pushed on it).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Waiting;
        internal int m_YieldFrame;
        internal float m_ResumeTime;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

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
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>An operation finishing in the background; a coroutine yielding it resumes once isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public bool isDone { get { return IsDoneCore(); } }
        /// <summary>
        /// Unless ProgressCore is overridden, progress reads 0 until the operation is done and then
        /// 1, whereas Unity reports values in between while loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : ProgressCore(); } }
        /// <summary>
        /// priority and allowSceneActivation are only stored here and nothing reads them, whereas
        /// in Unity they steer loading and scene activation.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; }

        /// <summary>
        /// A handler added after Complete has run is never called here, whereas Unity calls a
        /// handler registered after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        public AsyncOperation() { allowSceneActivation = true; }

        protected virtual bool IsDoneCore() { return m_IsDone; }
        protected virtual float ProgressCore() { return 0f; }

        /// <summary>Marks the operation finished and raises completed.</summary>
        internal void MarkDone() { Complete(); }

        protected internal void Complete()
        {
            m_IsDone = true;
            var h = completed;
            if (h != null) h(this);
        }
    }
}
