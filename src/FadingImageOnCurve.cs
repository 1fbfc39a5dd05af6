using UnityEngine;
using UnityEngine.UI;

public class FadingImageOnCurve : MonoBehaviour
{
    [SerializeField] private AnimationCurve alphaOverTime;
    private float duration;
    private Image[] images;

    private Color intendedColour;
    private float timer;

    /// <summary>
    /// This boolean prevents the image running its animation before it is enabled, as this component
    /// will typically be attached to a prefab
    /// </summary>
    private bool animating = false;

    void OnEnable()
    {
        if (images == null)
        {
            images = GetComponentsInChildren<Image>();
        }

        timer = 0f;
        // The run length is the time of the curve's last key. A curve with no keys makes this
        // index throw.
        duration = alphaOverTime.keys[alphaOverTime.keys.Length - 1].time;

        foreach (var image in images)
        {
            // Each pass overwrites intendedColour, so only the last image's colour survives.
            // Update later paints every image with that one colour.
            this.intendedColour = image.color;
            Color colour = intendedColour;
            colour.a = alphaOverTime.Evaluate(0f);
            image.color = colour;
        }
    }

    public void Play()
    {
        // Until Play is called, the images stay at the curve's starting alpha.
        this.animating = true;
        this.timer = 0f;

        foreach (var image in images)
        {
            this.intendedColour = image.color;
            Color colour = intendedColour;
            colour.a = alphaOverTime.Evaluate(0f);
            image.color = colour;
        }
    }

    private void Update()
    {
        if (animating)
        {
            timer += Time.deltaTime;

            // After the last key the object deactivates itself. Re-enabling resets the timer and
            // alpha in OnEnable, but animating stays true, so the fade restarts without another
            // Play.
            if (timer > duration)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Color colour = intendedColour;
                colour.a = Mathf.Clamp01(alphaOverTime.Evaluate(timer));

                foreach(var image in images)
                {
                    image.color = colour;
                }
            }
        }
    }
}
