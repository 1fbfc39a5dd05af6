using Fabric;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Drives the spell area indicator: sizing, info text fade, elixir icon pop, and the area colour
/// and fade.
/// </summary>
public class SpellUI : MonoBehaviour
{

    [SerializeField] private float textFadeDelay = 1.0f;

    [SerializeField] private Transform infoLabel;
    [SerializeField] private Transform areaImage;
    [SerializeField] private Transform elixerLabel;
    [SerializeField] private Transform elixerIcon;

    [SerializeField] private Color FlashRedColor;
    [SerializeField] private Color FriendlyDurationColor;
    [SerializeField] private Color EnemyDurationColor;

    private bool shouldFadeText = false;
    private bool shouldFadeOut = false;
    private int elixerCost;

    private float fadeOutDelay;

    private bool colourSet = false;

    // Handles the UI for spells (area, duration etc)
    // Also handles changing the visual of the spell on the ground
    private static readonly ILog logger = LogManager.GetLogger(typeof(SpellUI));

    public Transform InfoLabel { get { return infoLabel; } }

    public Transform AreaImage { get { return areaImage; } }

    public Transform ElixerLabel { get { return elixerLabel; } }

    public Transform ElixerIcon { get { return elixerIcon; } }

    /// <summary>
    /// The label shows the cost as "-N". The area image is resized so it spans 2 * spellRange world
    /// units on each axis.
    /// </summary>
    public void Init(Canvas canvas, int elixerCost, Vector3 spellRange)
    {
        elixerIcon.localScale = Vector3.zero; // start the icon hideen, we tween it in later
        elixerLabel.GetComponent<TextMeshProUGUI>().SetText("-" + elixerCost.ToString());

        this.elixerCost = elixerCost;

        infoLabel.GetComponent<TextMeshProUGUI>().SetText(string.Empty);
        areaImage.GetComponent<Image>().SetNativeSize();

        // we want to make sure the circle is the same size as the deployment area, which we know in world space
        // unfortunately, we can't use camera.WorldToScreenPoint because it is offset which screws up the calculations
        // a little more in depth; here's what we're doing:
        // get the sizeDelta of the currently active rect (ever the native size)
        // from this - calculate the world space size of this sizeDelta (done by using Camera.ScreenToWorldPoint)

        RectTransform rectTrans = areaImage.GetComponent<RectTransform>();
        // World size covered by the image's native sizeDelta, taken as the difference of two
        // converted points and scaled by the canvas scale factor.
        Vector3 newWorldSize = canvas.scaleFactor * (Camera.main.ScreenToWorldPoint(rectTrans.sizeDelta) - Camera.main.ScreenToWorldPoint(Vector3.zero));

        // now normalize the new sizeDelta by the ratio of our intended target size to our current calculated world space size
        float xResult = rectTrans.sizeDelta.x * ((2 * spellRange.x) / newWorldSize.x);
        float yResult = rectTrans.sizeDelta.y * ((2 * spellRange.y) / newWorldSize.y);

        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xResult);
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, yResult);
    }

    public void FadeOutText()
    {
        shouldFadeText = true;
    }

    /// <summary>
    /// True while the area fade runs or while a duration countdown is still pending.
    /// </summary>
    public bool IsFadingOut()
    {
        return shouldFadeOut || fadeOutDelay > 0;
    }

    void Update()
    {
        // Waits textFadeDelay seconds, then drops alpha by 0.05 per frame, which is about 20
        // frames from full. The delay field is used up in place rather than restored.
        if (shouldFadeText && infoLabel.GetComponent<TextMeshProUGUI>().alpha > 0) {
            if (textFadeDelay > 0)
            {
                textFadeDelay -= Time.deltaTime;
            }
            else
            {
                var text = infoLabel.GetComponent<TextMeshProUGUI>();
                text.alpha -= 0.05f;
                if (text.alpha <= 0)
                {
                    shouldFadeText = false;
                }
            }
        }

        if (shouldFadeOut)
        {
            Color col = areaImage.GetComponent<Image>().color;
            // Drops 0.01 alpha per frame, about 100 frames from full, so the speed depends on
            // frame rate.
            col.a -= 0.01f;
            areaImage.GetComponent<Image>().color = col;
        }

        if (fadeOutDelay > 0)
        {
            fadeOutDelay -= Time.deltaTime;

            // When the duration countdown crosses zero, the area fade starts.
            if (fadeOutDelay <= 0)
            {
                shouldFadeOut = true;
            }
        }
    }

    public void BringInElixer()
    {
        // A zero cost never shows the icon, which stays at the zero scale set in Init.
        if (elixerCost > 0)
        {
            // animate the icon into the indicated size
            DOTween.To(() => elixerIcon.localScale, x => elixerIcon.localScale = x, Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() => {

                // and then back out again
                DOTween.To(() => elixerIcon.localScale, x => elixerIcon.localScale = x, Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() => {
                    // After growing and shrinking (0.5s each), the icon is deactivated.
                    elixerIcon.gameObject.SetActive(false);
                });
            });
        }
    }

    public void FlashRed()
    {
        // Only the first of FlashRed, GoToFriendlyDuration and GoToEnemyDuration takes effect.
        // Later calls are ignored.
        if (!colourSet)
        {
            areaImage.GetComponent<Image>().color = FlashRedColor;
            // Unlike the duration colours, the red flash starts fading immediately.
            shouldFadeOut = true;
            colourSet = true;
        }
    }

    public void GoToFriendlyDuration(float duration)
    {
        if (!colourSet)
        {
            areaImage.GetComponent<Image>().color = FriendlyDurationColor;
            fadeOutDelay = duration;
            colourSet = true;
        }
    }

    public void GoToEnemyDuration (float duration)
    {
        if (!colourSet)
        {
            areaImage.GetComponent<Image>().color = EnemyDurationColor;
            fadeOutDelay = duration;
            colourSet = true;
        }
    }
}
