namespace Unity.GameEngine
{
    using UnityEngine.UI;

    /// <summary>
    /// Slow FPS counter. Only for tests.
    /// </summary>
    public class FpsLayer : UnityEngine.MonoBehaviour
    {
        public Text FpsText;
        
        private readonly FpsCounter _fpsCounter = new FpsCounter();
        
        public void Update()
        {
            // Ticks once per frame. FpsText must be assigned, or this throws every frame.
            FpsText.text = _fpsCounter.Tick();
        }
    }
}
