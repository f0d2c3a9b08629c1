/*
 * Turns Time.time into a fixed-interval tick signal: callers poll UpdateCurentTick, which reports
 * at most one tick per call and sets CurrentTickProgress.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Common
{
    public class TickController
    {
        int _nextTick;

        public TickController(int tickMilliseconds)
        {
            RestartTicks(tickMilliseconds);
        }

        public float CurrentTickProgress { get; private set; }

        public int TickMilliseconds { get; private set; }

        public int SpeedUp { get; set; }

        public bool Pause { get; set; }

        public void RestartTicks(int tickMilliseconds)
        {
            TickMilliseconds = tickMilliseconds;
            _nextTick = (int)(Time.time * 1000);
            SpeedUp = 1;
        }

        public bool UpdateCurentTick()
        {
            var curTick = (int)(Time.time * 1000);
            bool tick = false;
            int tickMs = TickMilliseconds / SpeedUp;

            if (Pause)
            {
                // While paused the next tick follows the clock, so unpausing ticks at once with no
                // backlog.
                _nextTick = curTick;
            }
            else if (curTick >= _nextTick)
            {
                // Advancing from the scheduled time lets a lagging caller tick on consecutive
                // calls until caught up.
                _nextTick += tickMs;
                tick = true;
            }

            CurrentTickProgress = Mathf.Clamp01(1 - (_nextTick - curTick) / (float)tickMs);

            return tick;
        }
    }
}
