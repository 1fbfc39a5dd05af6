/*
 * Fades a TextMeshPro text along an alpha curve, starting as soon as the object is enabled, and
 * deactivates the object once the curve's last key time has passed. It can also fade the Images
 * under the text and the nearest Image at or above it. The text keeps the RGB it had when enabled.
 * The images keep their current RGB, and each frame their alpha is set to the same value as the
 * text's.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class FadingUIText : MonoBehaviour
{
    [SerializeField] private AnimationCurve alphaOverTime;

    [SerializeField] private bool applyToChildImages = true;
    [SerializeField] private bool applyToParentImage = true;

    private float duration;
    private TextMeshProUGUI text;


    private Color intendedColour;
    private float timer;

    private Image[] childImages;
    private Image parentImage;

    void OnEnable()
    {
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        timer = 0f;
        // The duration is the time of the curve's last key, so the curve needs at least one key.
        duration = alphaOverTime.keys[alphaOverTime.keys.Length - 1].time;

        intendedColour = text.color;
        Color colour = intendedColour;
        colour.a = alphaOverTime.Evaluate(0f);
        text.color = colour;
        
        if (applyToChildImages)
        {
            // Collected again on each enable, so images added since the last enable are included.
            childImages = GetComponentsInChildren<Image>();

            if (childImages != null)
            {
                foreach (var image in childImages)
                {
                    var iColor = image.color;
                    iColor.a = colour.a;
                    image.color = iColor;
                }
            }
        }

        if (applyToParentImage)
        {
            // GetComponentInParent checks this object first and then its ancestors, so the first
            // Image found going upward is used.
            parentImage = GetComponentInParent<Image>();

            if (parentImage != null)
            {
                var iColor = parentImage.color;
                iColor.a = colour.a;
                parentImage.color = iColor;
            }

        }
    }
    
    /// <summary>
    /// There is no Play gate here, so the fade runs from the first frame after the object is
    /// enabled.
    /// </summary>
    void Update()
    {
        timer += Time.deltaTime;

        if (timer > duration)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Color colour = intendedColour;
            // Clamped because the curve can go outside 0–1 between keys.
            colour.a = Mathf.Clamp01(alphaOverTime.Evaluate(timer));
            text.color = colour;

            if (childImages != null)
            {
                foreach (var image in childImages)
                {
                    var iColor = image.color;
                    iColor.a = colour.a;
                    image.color = iColor;
                }
            }

            if (parentImage != null)
            {
                var iColor = parentImage.color;
                iColor.a = colour.a;
                parentImage.color = iColor;
            }
        }
    }
}
