/*
 * Checks frame-rate measuring. FpsAnalyzer is fed one frame per engine frame for scene 1, and
 * FpsCounter2 writes the rate into the Text on its own object.
 */
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BelriNex.Tests.Engine
{
    [Collection("Engine")]
    public class FpsTests
    {
        public FpsTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void AnalyzerMeasuresTheFrameRate()
        {
            var analyzer = new FpsAnalyzer(false);
            for (var i = 0; i < 20; i++)
            {
                UnityEngine.Engine.RunFrames(1);
                analyzer.Frame(1);
            }

            // After twenty frames, scene 1 reads 60 within one decimal, while scene 2, which got
            // no frames, has no data at all.
            Assert.Equal(60f, analyzer.Data(1).Fps, 1);
            Assert.Null(analyzer.Data(2));
            Assert.StartsWith("[[scene: 1, fps: ", analyzer.InfoString());
        }

        [Fact]
        public void CounterShowsFramesPerSecond()
        {
            var obj = new GameObject("Fps");
            var text = obj.AddComponent<Text>();
            obj.AddComponent<FpsCounter2>();

            // After 31 engine frames the Text shows the rate with one decimal place.
            UnityEngine.Engine.RunFrames(31);

            Assert.Equal("60.0", text.text);
        }
    }
}
