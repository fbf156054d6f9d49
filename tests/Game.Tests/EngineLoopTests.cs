using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The player loop driving a game component the way the host does: the frame counter
    // measures the frames the loop runs.
    [Collection("engine")]
    public class EngineLoopTests
    {
        [Fact]
        public void fpsCounterMeasuresTheFramesTheLoopRuns()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("fps");
            FpsCounter counter = go.AddComponent<FpsCounter>();
            counter.text = go.AddComponent<Text>();

            EngineLoop.Run(60);

            Assert.Equal(60f, counter.fps, 1);
            Assert.Equal("60.0 fps", counter.text.text);
        }
    }
}
