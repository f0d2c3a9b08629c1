// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T...>, UnityAction...): listeners called in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Holds the listeners; a listener added or removed during Invoke takes effect from the next call.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Holds runtime listeners only; Unity's UnityEvent also calls persistent listeners set in
        /// the Inspector.
        /// </summary>
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate listener)
        {
            if (listener != null)
                _listeners.Add(listener);
        }

        protected void Remove(Delegate listener)
        {
            // Removes only the first equal entry when a listener was added twice; Unity removes
            // every match.
            _listeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        protected Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }

        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Snapshot())
                ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}
