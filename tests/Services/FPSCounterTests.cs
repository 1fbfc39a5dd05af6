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
            foreach (int ms in new[] { 250, 120, 2 })
            {
                Thread.Sleep(ms);
                counter.NotifyFrame();
            }

            // Buckets: over 200, 66, 40, 28, 22, 18 ms, then the rest.
            float third = 100f / 3;
            Assert.Equal(new float[] { third, third, 0, 0, 0, 0, third }, counter.getFPSClasses(), (a, b) => System.Math.Abs(a - b) < 0.01f);
            Assert.InRange(counter.getFPS(), 6f, 3000f / 372f);
        }
    }
}
