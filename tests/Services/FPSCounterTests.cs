/*
 * Feeds AnalyticsFPSCounter two timed frames and checks its bucket percentages and its average
 * frame rate.
 */
using System.Threading;
using Assets.Scripts.Analytics;
using Xunit;

namespace Zeus.Tests.Services
{
    public class FPSCounterTests
    {
        [Fact]
        public void FramesFallIntoTheBucketOfTheirDurationAndAverageToFPS()
        {
            var counter = new AnalyticsFPSCounter();
            counter.Init();
            foreach (int ms in new[] { 300, 120 })
            {
                Thread.Sleep(ms);
                counter.NotifyFrame();
            }

            // Buckets: over 200, 66, 40, 28, 22, 18 ms, then the rest.
            Assert.Equal(new float[] { 50, 50, 0, 0, 0, 0, 0 }, counter.getFPSClasses());
            // At least 420 ms pass over the two frames, so the rate is at most 2000/420, about
            // 4.76. Sleep may overrun, so no exact value is checked.
            Assert.InRange(counter.getFPS(), 1f, 2000f / 420f);
        }
    }
}
