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
            foreach (int ms in new[] { 250, 100, 50, 5 })
            {
                Thread.Sleep(ms);
                counter.NotifyFrame();
            }

            // Buckets: over 200, 66, 40, 28, 22, 18 ms, then the rest.
            Assert.Equal(new float[] { 25, 25, 25, 0, 0, 0, 25 }, counter.getFPSClasses());
            Assert.InRange(counter.getFPS(), 8f, 1000f / 101f);
        }
    }
}
