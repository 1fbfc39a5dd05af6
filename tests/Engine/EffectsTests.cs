/*
 * Frame-stepped tests of four effect components: each test adds a component to a new object,
 * advances EngineLoop by a fixed number of frames, and checks a time-based result. The constructor
 * resets the loop so every test starts fresh. The shared "Engine" collection keeps these tests
 * from running in parallel with other tests that use the same loop.
 */
using Dravetor.Animation2D;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Engine
{
    [Collection("Engine")]
    public class EffectsTests
    {
        public EffectsTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void LifespanDestroysTheObjectAfterItsParticleDuration()
        {
            var go = new GameObject("Puff");
            ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
            main.duration = 1f;
            go.AddComponent<Lifespan>();

            // At 1/30 s per frame, 28 frames is about 0.93 s, short of the 1 s duration; three
            // more reach about 1.03 s. Comparing with null uses Unity's equality, under which a
            // destroyed object equals null.
            EngineLoop.RunFrames(28);
            Assert.True(go != null);
            EngineLoop.RunFrames(3);
            Assert.True(go == null);
        }

        [Fact]
        public void RotationTurnsAboutSixtyTicksASecondUntilSwitchedOff()
        {
            var go = new GameObject("Wheel");
            Rotation rotation = go.AddComponent<Rotation>();
            rotation.zRotation = 1f;

            // Thirty frames make one second, so about sixty ticks of 1 degree land between 59 and
            // 61 degrees.
            EngineLoop.RunFrames(30);
            float z = go.transform.localEulerAngles.z;
            Assert.InRange(z, 59f, 61f);

            rotation.clickOff();
            EngineLoop.RunFrames(10);
            // After clickOff the angle stays at the recorded value, to three decimal places.
            Assert.Equal(z, go.transform.localEulerAngles.z, 3);
        }

        [Fact]
        public void SpinnerTurnsAtItsDegreesPerSecond()
        {
            var go = new GameObject("Spinner", typeof(RectTransform));
            go.AddComponent<Spinner>().degreesPerSecond = 90f;

            // One second at 90 degrees per second gives about 90; the range allows for frame
            // timing.
            EngineLoop.RunFrames(30);
            Assert.InRange(go.transform.localEulerAngles.z, 88f, 92f);
        }

        [Fact]
        public void SpriteAnimatorAdvancesAtItsFrameRateAndLoops()
        {
            var go = new GameObject("Walker");
            SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
            SpriteAnimator animator = go.AddComponent<SpriteAnimator>();
            var frames = new[] { new Sprite(), new Sprite(), new Sprite() };
            animator.spriteRenderer = spriteRenderer;
            animator.animationClips = new[] { new SpriteAnimationClip { id = "walk", clips = frames, isLooping = true, frameRate = 12 } };
            animator.startClipId = "walk";
            int ended = 0;
            animator.OnEndCallback = () => ended++;

            // Each frame is 1/30 s and a sprite frame lasts 1/12 s: a tick every third frame.
            EngineLoop.RunFrame();
            Assert.Same(frames[0], spriteRenderer.sprite);
            EngineLoop.RunFrames(2);
            Assert.Same(frames[1], spriteRenderer.sprite);
            EngineLoop.RunFrames(3);
            Assert.Same(frames[2], spriteRenderer.sprite);
            // The third tick wraps back to the first sprite, and the end callback fires once for
            // the loop that just finished.
            EngineLoop.RunFrames(3);
            Assert.Same(frames[0], spriteRenderer.sprite);
            Assert.Equal(1, ended);
        }
    }
}
