/*
 * Tests for the engine patterns: the coroutine manager singleton, a singleton's recreation after
 * its object is destroyed, and a lazily filled object pool. Each test resets EngineLoop first and
 * advances frames to let coroutines, deferred destruction and delayed returns take effect. The
 * pool tests check by identity that a returned object is deactivated, handed out again, and that
 * objects from outside the pool are destroyed.
 */
using System.Collections;
using Dravetor;
using Dravetor.Patterns;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Engine
{
    [Collection("Engine")]
    public class PatternsTests
    {
        public PatternsTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Counts how many times CountFrames has resumed: it adds one and then yields until the
        /// next frame.
        /// </summary>
        int ticks;

        IEnumerator CountFrames()
        {
            while (true)
            {
                ticks++;
                yield return null;
            }
        }

        [Fact]
        public void CoroutineManagerIsOneInstanceWhoseCoroutinesRunOverFrames()
        {
            CoroutineManager manager = CoroutineManager.Instance;
            Assert.Same(manager, CoroutineManager.Instance);
            Assert.Single(Object.FindObjectsOfType<CoroutineManager>());

            Coroutine routine = manager.BeginCoroutine(CountFrames());
            // BeginCoroutine runs the first step at once, so ticks is 1 before any frame; three
            // frames bring it to 4.
            Assert.Equal(1, ticks);
            EngineLoop.RunFrames(3);
            Assert.Equal(4, ticks);

            // Once stopped, three more frames leave the count at 4.
            manager.StopCorountine(routine);
            EngineLoop.RunFrames(3);
            Assert.Equal(4, ticks);
        }

        [Fact]
        public void SingletonIsCreatedAgainAfterItsObjectIsDestroyed()
        {
            CoroutineManager first = CoroutineManager.Instance;
            Object.Destroy(first.gameObject);
            // Destroy takes effect at the end of a frame, so a frame must run before the old
            // instance equals null.
            EngineLoop.RunFrame();

            Assert.True(first == null);
            CoroutineManager second = CoroutineManager.Instance;
            Assert.True(second != null);
            Assert.NotSame(first, second);
        }

        [Fact]
        public void PooledInstanceReturnedToThePoolIsHandedOutAgain()
        {
            var prefab = new GameObject("Bullet");
            LazyAssetPoolManager pool = UnitySingleton<LazyAssetPoolManager>.Instance;

            GameObject first = pool.Instantiate(prefab);
            Assert.NotSame(prefab, first);
            // Returning to the pool deactivates the object instead of destroying it, so it is
            // still alive after the frame.
            first.PoolDestroyAndReturn();
            EngineLoop.RunFrame();
            Assert.True(first != null);
            Assert.False(first.activeSelf);

            var position = new Vector3(1f, 2f, 3f);
            GameObject again = pool.Instantiate(prefab, position, Quaternion.identity);
            // The same instance comes back active, placed at the requested position.
            Assert.Same(first, again);
            Assert.True(again.activeSelf);
            Assert.Equal(position, again.transform.position);

            // While the pooled instance is in use, another request creates a new object.
            GameObject other = pool.Instantiate(prefab);
            Assert.NotSame(first, other);
        }

        [Fact]
        public void PoolReturnsAfterTheDelayAndDestroysObjectsItDidNotMake()
        {
            var prefab = new GameObject("Spark");
            LazyAssetPoolManager pool = UnitySingleton<LazyAssetPoolManager>.Instance;
            GameObject spark = pool.Instantiate(prefab);

            pool.Destroy(spark, 0.5f);
            // Ten frames is about 0.33 s, before the 0.5 s delay; twenty is about 0.67 s, after
            // it, by which time the spark has been deactivated and can be handed out again.
            EngineLoop.RunFrames(10);
            Assert.True(spark.activeSelf);
            EngineLoop.RunFrames(10);
            Assert.False(spark.activeSelf);
            Assert.Same(spark, pool.Instantiate(prefab));

            var stranger = new GameObject("Stranger");
            // An object the pool did not make is destroyed outright rather than kept.
            stranger.PoolDestroyAndReturn();
            EngineLoop.RunFrame();
            Assert.True(stranger == null);
        }
    }
}
