/*
 * Estimates frames per second from a ring buffer of 1024 timestamps. Each Tick stores the current
 * real time at the head and advances the tail past entries a second or more old. It then divides
 * the number of intervals left by the time they span, returning "None" when that span is near
 * zero.
 */
namespace Unity.GameEngine
{
    using UnityEngine;

    /// <summary>
    /// Slow FPS counter. Only for tests.
    /// </summary>
    public class FpsCounter
    {
        private int _head;
        private int _tail;

        private readonly float[] _times = new float[1024];

        public string Tick()
        {
            var time = Time.realtimeSinceStartup;
            _head = (_head + 1) % _times.Length;
            _times[_head] = time;
            while (time - _times[_tail] >= 1f)
            {
                _tail = (_tail + 1) % _times.Length;
            }
            var delta = time - _times[_tail];
            return delta < 1e-5 ? "None" : $"{(_head - _tail + _times.Length) % _times.Length / delta:f1}";
        }
    }
}
