/*
 * Shows loading progress as a filled bar, a message and a whole-number percentage.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    public class LoadingUI : MonoBehaviour
    {
        public Image ProgressBarImage;
        public Text MessageText;
        public Text PercentText;

        [PublicAPI]
        public void UpdateProgress(float progress, string message)
        {
            ProgressBarImage.fillAmount = progress;
            MessageText.text = message;
            // For example, 0.456 rounds to 46, while 1.2 gives 120, which the clamp shows as 100%.
            var percent = Mathf.Round(progress * 100);
            PercentText.text = Mathf.Clamp(percent, 0, 100) + "%";
        }
    }
}
