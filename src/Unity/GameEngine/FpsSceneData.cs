/*
 * Tracks one scene's frame timing. Update turns the gap since its previous call into a smoothed
 * FPS and counts gaps over 1, 0.5 and 0.2 seconds. Pause clears the stored time so the next Update
 * only restarts timing. The Lag values are counts per second of measured time.
 */
namespace Unity.GameEngine
{
    using UnityEngine;
    using System;

    public class FpsSceneData
    {
        private float _lastTime;
        public float Fps { get; private set; }

        private int _lags1S;
        /// <summary>
        /// The 0.1 floor keeps the rate finite before any time has been measured.
        /// </summary>
        public float Lag1s => _lags1S / Math.Max(0.1f, _totalTime);

        private int _lags05S;
        public float Lag05s => _lags05S / Math.Max(0.1f, _totalTime);

        private int _lags02S;
        public float Lag02s => _lags02S / Math.Max(0.1f, _totalTime);

        private int _pauses;
        private int _frames;
        public int Frames => _frames;
        private float _totalTime;

        internal void Update()
        {
            if (_lastTime != 0)
            {
                var delta = Math.Max(0.001f, Time.time - _lastTime);
                // The first measured gap seeds Fps directly, counts no lag and adds nothing to
                // _totalTime.
                if (Fps == 0)
                {
                    Fps = 1f / delta;
                }
                else
                {
                    if (delta > 1f)
                    {
                        _lags1S++;
                    }
                    if (delta > 0.5f)
                    {
                        _lags05S++;
                    }
                    if (delta > 0.2f)
                    {
                        _lags02S++;
                    }
                    // Exponential average, for example Fps 60 with a 0.05 s gap gives 57 + 1 = 58.
                    Fps = Fps * 0.95f + 0.05f / delta;
                    _totalTime += delta;
                }
            }
            _lastTime = Time.time;
            _frames++;
        }

        public void Pause()
        {
            _pauses++;
            _lastTime = 0;
        }
    }
}
