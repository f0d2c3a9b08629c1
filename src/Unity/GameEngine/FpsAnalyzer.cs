/*
 * Keeps frame statistics per scene id. Each Frame call creates that scene's FpsSceneData if needed
 * and updates it. Pause calls break a scene's timing chain so the gap is not measured. InfoString
 * formats every scene into one bracketed list. While the global pause flag is set, Frame records
 * nothing.
 */
namespace Unity.GameEngine
{
    using System.Collections.Generic;
    
    using Common.Nexus;
    
    public class FpsAnalyzer
    {
        private bool _paused;

        public FpsAnalyzer(bool paused)
        {
            _paused = paused;
        }

        private readonly Dictionary<int, FpsSceneData> _data = new Dictionary<int, FpsSceneData>();

        public void Frame(int scene)
        {
            if (_paused)
            {
                return;
            }
            if (!_data.ContainsKey(scene))
            {
                _data[scene] = new FpsSceneData();
            }
            _data[scene].Update();
        }

        /// <summary>
        /// Unknown scenes are ignored and no entry is created.
        /// </summary>
        public void Pause(int scene)
        {
            if (_data.ContainsKey(scene))
            {
                _data[scene].Pause();
            }
        }

        /// <summary>
        /// Every scene is paused whether the flag turns on or off, so the first frame after
        /// resuming starts a fresh interval instead of measuring the whole paused span.
        /// </summary>
        public void GlobalPause(bool paused)
        {
            _paused = paused;
            foreach (var v in _data.Values)
            {
                v.Pause();
            }
        }

        public string InfoString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            var first = true;
            // Entries are comma separated, for example [[scene: 1, ...],[scene: 2, ...]], and an
            // empty analyzer gives [].
            foreach (var k in _data.Keys)
            {
                var data = _data[k];
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                sb.Append($"[scene: {k}, fps: {data.Fps}, lags 1s freq={data.Lag1s}, lags 0.5s freq={data.Lag05s}, lags 0.2s freq={data.Lag02s}]");
            }
            sb.Append(']');
            return sb.ToString();
        }

        public FpsSceneData Data(int scene)
        {
            return _data.GetOrDefault(scene, null);
        }
    }
}
