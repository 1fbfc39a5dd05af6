/*
 * Accumulates frame intervals in milliseconds: Init must run first, NotifyFrame is then called
 * once per frame, and getFPS and getFPSClasses derive an average rate and a percentage histogram
 * from the totals.
 */
using System;

namespace Assets.Scripts.Analytics
{
    public class AnalyticsFPSCounter
    {
        private DateTime lastFrame;
        private long frameTimes;
        private long frames;

        private long[] frameClasses;
        private long[] frameClassCounter;
 
        public AnalyticsFPSCounter() {
        }

        public void Init()
        {
            lastFrame = DateTime.UtcNow;
            frameTimes = 0;
            frames = 0;
            frameClasses = new long[7];
            frameClassCounter = new long[7];
            // Thresholds are 100/(i+0.5) truncated: 200, 66, 40, 28, 22, 18; the last slot stays
            // 0.
            for (int i = 0; i < (frameClasses.Length - 1); i++)
            {
                frameClasses[i] = (long)(1f / (i + 0.5f) * 100f);
            }
        }
 
        public void NotifyFrame() {
            frames++;
            var now = DateTime.UtcNow;
            long time = (now - lastFrame).Ticks / TimeSpan.TicksPerMillisecond;
            lastFrame = now;
            frameTimes += time;

            // A frame goes in the first class it exceeds, so 50 ms lands in class 2 (over 40, not
            // over 66); 0 ms frames match none.
            for (int i = 0; i < frameClasses.Length; i++)
            {
                if (time > frameClasses[i])
                {
                    frameClassCounter[i]++;
                    break;
                }
            }
        }
 
        public float getFPS() {
            // NaN when no frames were counted.
            return 1000f / ((float) frameTimes / (float) frames);
        }
 
        public float[] getFPSClasses()
        {
            float[] matches = new float[frameClasses.Length];
            for (int i=0;i<frameClasses.Length;i++)
            {
                matches[i] = (float) frameClassCounter[i] / (float) frames * 100f;
            }
            return matches;
        }
    }
}
