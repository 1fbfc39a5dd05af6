/*
 * Shows a pop-up clock that fills over a given time and then removes itself. BringIn resets
 * progress and shows or hides the elixir cost. It then chains DOTween steps: scale in, fill, a
 * tint flash with a punch, scale out, and return to the LazyAssetPoolManager. The CurrentProgress
 * and TintColour setters push their values onto the images, so the tweens drive the visuals by
 * writing these properties.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Dravetor.Patterns;

namespace Zeus.Views
{

    [ExecuteInEditMode]
    public class ClockTimerView : MonoBehaviour
    {
        /// <summary>
        /// *******************
        /// Clock Hand Setup
        /// *******************
        /// </summary>
        [SerializeField]
        private Image fillImage;   //This is filled according to the clock progress.
        [SerializeField]
        private RectTransform clockHand;
        private float progress = 0;
        public float CurrentProgress
        {
            get { return progress; }
            set
            {
                progress = value;

                if (fillImage != null) fillImage.fillAmount = this.progress;
                // Progress 0 to 1 fills the image and turns the hand clockwise through one full
                // turn; for example, 0.25 gives a quarter fill and a z angle of -90 degrees.
                if (clockHand != null) clockHand.localEulerAngles = new Vector3(0, 0, -360 * progress);
            }
        }


        /// <summary>
        /// *******************
        /// Tint Setup
        /// *******************
        /// </summary>
        [SerializeField]
        private Image[] tintImages;     //Anything here will follow the tint colour for the clock
        private Color tintColor = Color.white;
        public Color TintColour
        {
            get { return tintColor; }
            set {
                tintColor = value;

                for (int i = 0; i < tintImages.Length; i++)
                {
                    tintImages[i].color = tintColor;
                }
            }
        }

        /// <summary>
        /// *******************
        /// Elixer Label
        /// *******************
        /// </summary>
        [SerializeField]
        private Image elixerImage;
        [SerializeField]
        private TextMeshProUGUI elixerCostLabel;

        public void BringIn(int elixerCost, float duration = 1.0f)
        {
            //Set Progress At 0
            this.CurrentProgress = 0;

            //Start the scale at zero
            this.transform.localScale = Vector3.zero;

            //Set the cost label if required
            if (elixerCost > 0 && elixerCostLabel != null)
            {
                this.elixerImage.gameObject.SetActive(true);
                this.elixerCostLabel.gameObject.SetActive(true);
                this.elixerCostLabel.SetText("-"+elixerCost);
            }
            else
            {
                if(this.elixerImage != null) this.elixerImage.gameObject.SetActive(false);
                if (this.elixerCostLabel != null) this.elixerCostLabel.gameObject.SetActive(false);
            }

            //Set scaling
            float inOutDelay = 0.3f;
            // Timeline with duration 1: 0.3 s scale in, 1 s fill, 0.4 s tint and punch, then 0.3 s
            // scale out, so the clock is destroyed about 2 s after BringIn.
            DOTween.To(() => this.transform.localScale, x => this.transform.localScale = x, Vector3.one, inOutDelay).SetEase(Ease.OutBack).OnComplete(() =>
            {
                DOTween.To(() => this.CurrentProgress, x => this.CurrentProgress = x, 1, duration).OnComplete(() =>
                {
                    //Set White
                    this.TintColour = Color.white;

                    //Set Colour
                    DOTween.To(() => this.TintColour, x => this.TintColour = x, Color.black, 0.4f);
                    DOTween.Punch(() => this.transform.localScale, x => this.transform.localScale = x, Vector3.one, 0.4f, 2, 1f);

                    DOTween.To(() => this.transform.localScale, x => this.transform.localScale = x, Vector3.zero, inOutDelay).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
                    {
                        UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(this.gameObject);
                    });
                });
            });
        }
    }

}
