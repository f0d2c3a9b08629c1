/*
 * Shows frames per second in a UI Text by starting a coroutine that repeatedly counts frames over
 * one wait and divides by the real time that passed. For example, 15 frames over 0.25 s shows 60.
 */
namespace Assets.Scripts
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class FpsCounter1 : MonoBehaviour
    {
        public UnityEngine.UI.Text Label;
        public float Frequency = 0.25f;

        private YieldInstruction waitInstruction;
        private int fps;

        void Start()
        {
            if (Label == null)
            {
                Label = GetComponent<Text>();
            }
            // The wait is built once from Frequency, so changing Frequency after Start has no
            // effect.
            waitInstruction = new WaitForSeconds(Frequency);
            StartCoroutine(CalculateFps());
        }

        private IEnumerator CalculateFps()
        {
            while (enabled)
            {
                int frames = Time.frameCount;
                float time = Time.realtimeSinceStartup;
                yield return waitInstruction;
                float timeDelta = Time.realtimeSinceStartup - time;
                int frameDelta = Time.frameCount - frames;
                fps = Mathf.RoundToInt(frameDelta / timeDelta);
                Label.text = $"FPS: {fps}";
            }
        }
    }
}
