/*
 * Fades every Image under this object along an alpha curve, then deactivates the object. OnEnable
 * gathers the images once, records each one's colour and sets its alpha to the curve's starting
 * value. Play records the colours again, resets the timer and starts the fade. Update then writes
 * the curve's alpha over the recorded colours each frame until the curve's last key time has
 * passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadingImageOnCurve : MonoBehaviour
{
    [SerializeField] private AnimationCurve alphaOverTime;
    private float duration;
    private Image[] images;

    private Color intendedColour;
    private Color[] intendedColours;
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
            // Cached on the first enable only, so images added under this object later are not
            // faded.
            images = GetComponentsInChildren<Image>();
            intendedColours = new Color[images.Length];
        }

        timer = 0f;
        // The fade lasts until the time of the curve's last key, so the curve needs at least one
        // key.
        duration = alphaOverTime.keys[alphaOverTime.keys.Length - 1].time;

        for (int i = 0; i < images.Length; i++)
        {
            var image = images[i];
            // Each image keeps its own colour, which Update later fades.
            this.intendedColour = image.color;
            intendedColours[i] = intendedColour;
            Color colour = intendedColour;
            colour.a = alphaOverTime.Evaluate(0f);
            image.color = colour;
        }
    }

    public void Play()
    {
        this.animating = true;
        this.timer = 0f;

        for (int i = 0; i < images.Length; i++)
        {
            var image = images[i];
            // Captured after OnEnable has already changed the alpha, but only the RGB matters
            // because Update replaces the alpha.
            this.intendedColour = image.color;
            intendedColours[i] = intendedColour;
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

            // Once past the last key the object is switched off, which also stops Update until the
            // object is enabled again.
            if (timer > duration)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Clamped because curve tangents can overshoot 0–1 between keys.
                float alpha = Mathf.Clamp01(alphaOverTime.Evaluate(timer));

                for (int i = 0; i < images.Length; i++)
                {
                    Color colour = intendedColours[i];
                    colour.a = alpha;
                    images[i].color = colour;
                }
            }
        }
    }
}
