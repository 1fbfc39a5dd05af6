/*
 * Tests for the UI effect components, driven one frame at a time through EngineLoop. The
 * assertions take each frame as a thirtieth of a second: 15 frames put a curve that rises linearly
 * from 0 to 1 over one second at 0.5. Each curve is set by reflection before the object is
 * activated, so the component starts with it. The tests check what each effect changes, what it
 * leaves alone, and that it deactivates its object once the curve ends.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zeus.Views;

namespace Zeus.Tests.Engine
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so they can share the static engine
    /// loop that each test resets.
    /// </summary>
    [Collection("Engine")]
    public class UIEffectsTests
    {
        public UIEffectsTests()
        {
            // Clears frames, objects and timers left by an earlier test, so the frame counts below
            // start from zero.
            EngineLoop.Reset();
        }

        /// <summary>Sets a serialized field as the inspector would, before the object is activated.</summary>
        static void SetCurve(Component component, params Keyframe[] keys)
        {
            // GetField looks only at fields declared on the component's runtime type. It returns
            // null when there is no such field, and the SetValue call then throws.
            component.GetType().GetField("alphaOverTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(component, new AnimationCurve(keys));
        }

        [Fact]
        public void FadingUITextFadesTextAndImagesOnTheCurveThenDeactivates()
        {
            var panel = new GameObject("Panel", typeof(RectTransform));
            Image panelImage = panel.AddComponent<Image>();
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(panel.transform);
            label.SetActive(false);
            var icon = new GameObject("Icon", typeof(RectTransform));
            icon.transform.SetParent(label.transform);
            Image iconImage = icon.AddComponent<Image>();
            iconImage.color = new Color(1f, 0f, 0f, 1f);
            // The label is given no text component directly. The test relies on adding
            // FadingUIText to bring a TextMeshProUGUI along, or text would be null.
            FadingUIText fading = label.AddComponent<FadingUIText>();
            TextMeshProUGUI text = label.GetComponent<TextMeshProUGUI>();
            text.color = new Color(0.2f, 0.4f, 0.6f, 1f);
            SetCurve(fading, new Keyframe(0f, 0f), new Keyframe(1f, 1f), new Keyframe(1.5f, 0f));

            // Activation starts the fade. The curve is 0 at t = 0, so the label's text, the child
            // icon's image and even the parent panel's image all go fully transparent.
            label.SetActive(true);
            Assert.Equal(0f, text.color.a);
            Assert.Equal(0f, iconImage.color.a);
            Assert.Equal(0f, panelImage.color.a);

            // 15 frames is t = 0.5, where the curve is 0.5. Only alpha is driven: the text keeps
            // its blue of 0.6 and the icon keeps its red of 1.
            EngineLoop.RunFrames(15);
            Assert.Equal(0.5f, text.color.a, 2);
            Assert.Equal(0.6f, text.color.b, 3);
            Assert.Equal(0.5f, iconImage.color.a, 2);
            Assert.Equal(1f, iconImage.color.r);
            Assert.Equal(0.5f, panelImage.color.a, 2);

            EngineLoop.RunFrames(15);
            Assert.Equal(1f, text.color.a, 2);

            // The curve's last key is at 1.5 s, which is 45 frames. After 44 frames in total the
            // label is still active. Two more frames pass the end, and the label deactivates
            // itself.
            EngineLoop.RunFrames(14);
            Assert.True(label.activeSelf);
            EngineLoop.RunFrames(2);
            Assert.False(label.activeSelf);
        }

        [Fact]
        public void FadingImageOnCurveHoldsUntilPlayThenFadesAndDeactivates()
        {
            var go = new GameObject("Flash", typeof(RectTransform));
            go.SetActive(false);
            Image image = go.AddComponent<Image>();
            var child = new GameObject("Glow", typeof(RectTransform));
            child.transform.SetParent(go.transform);
            Image childImage = child.AddComponent<Image>();
            FadingImageOnCurve fading = go.AddComponent<FadingImageOnCurve>();
            SetCurve(fading, new Keyframe(0f, 1f), new Keyframe(1f, 0f));

            // Enabling FadingImageOnCurve starts nothing. An alpha set by hand stays at 0.25
            // through ten frames until Play is called.
            go.SetActive(true);
            image.color = new Color(1f, 1f, 1f, 0.25f);
            EngineLoop.RunFrames(10);
            Assert.Equal(0.25f, image.color.a);

            // Play applies the curve's value at t = 0, which is 1, at once and before any frame
            // runs.
            fading.Play();
            Assert.Equal(1f, image.color.a);
            EngineLoop.RunFrames(15);
            Assert.Equal(0.5f, image.color.a, 2);
            Assert.Equal(0.5f, childImage.color.a, 2);

            // This curve ends at 1 s, so the object is still active at frame 29 and deactivated by
            // frame 31.
            EngineLoop.RunFrames(14);
            Assert.True(go.activeSelf);
            EngineLoop.RunFrames(2);
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void AnimatingEllipsisCyclesItsDotsEveryThreeTenthsOfASecond()
        {
            var go = new GameObject("Waiting", typeof(RectTransform));
            go.AddComponent<AnimatingEllipsis>();
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();

            var seen = new string[5];
            // The dots change every 0.3 s, which is 9 frames. Sampling after 3 frames and then
            // every 9 frames puts each reading mid-step, clear of the frame where the text
            // changes.
            EngineLoop.RunFrames(3);
            seen[0] = text.text;
            for (int i = 1; i < seen.Length; i++)
            {
                EngineLoop.RunFrames(9);
                seen[i] = text.text;
            }
            // The cycle starts on three dots and then runs empty, one, two, three. The fifth
            // sample, at 1.3 s, shows the wrap back to three dots.
            Assert.Equal(new[] { "...", "", ".", "..", "..." }, seen);
        }

        [Fact]
        public void AnimatedCoinWaitsForItsDelayThenArcsToTheTarget()
        {
            var from = new GameObject("From");
            var to = new GameObject("To");
            to.transform.position = new Vector3(10f, 0f, 0f);
            var coin = new GameObject("Coin", typeof(RectTransform));
            AnimatedCoin animated = coin.AddComponent<AnimatedCoin>();
            int started = 0, completed = 0;

            // The coin flies from the origin to x = 10. Neither callback may fire while the coin
            // waits.
            animated.AnimateTo(from.transform, to.transform, 1f, 0.5f, 0.5f, 2f, () => started++, () => completed++);
            EngineLoop.RunFrames(10);
            Assert.False(coin.activeSelf);
            Assert.Equal(0, started);

            // By frame 30 the coin is visible, has started once and sits strictly between the two
            // ends. Its height above 0.5 shows the path arcs upward rather than running straight
            // along y = 0.
            EngineLoop.RunFrames(20);
            Assert.True(coin.activeSelf);
            Assert.Equal(1, started);
            Assert.InRange(coin.transform.position.x, 0.1f, 9.9f);
            Assert.True(coin.transform.position.y > 0.5f);

            // By frame 50 the coin has landed exactly on the target at scale 1. The extra five
            // frames show that neither callback fires a second time.
            EngineLoop.RunFrames(20);
            Assert.Equal(1, completed);
            Assert.Equal(10f, coin.transform.position.x, 3);
            Assert.Equal(1f, coin.transform.localScale.x, 3);
            Assert.Equal(0f, coin.transform.position.y, 3);
            EngineLoop.RunFrames(5);
            Assert.Equal(1, started);
            Assert.Equal(1, completed);
        }
    }
}
