using System;

namespace BelriNex.Model.User
{
    /// <summary>
    /// A producer's state as it was before a command changed it; sent with Produce, Dequeue and
    /// ImmediateComplete. Queue is the weight the queue held.
    /// </summary>
    public struct ProducerState
    {
        public DateTime ProductionStart;
        public bool Paused;
        public int Queue;

        public override string ToString()
        {
            return string.Format("{{ProductionStart: {0}, Paused: {1}, Queue: {2}}}", ProductionStart, Paused, Queue);
        }
    }
}
