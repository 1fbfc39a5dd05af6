/*
 * Shows tutorial progress as a fill bar and a step label, animates it forward by one step, then
 * closes itself. Start reads InformedStep and NumSteps from TutorialController, sets the first
 * fill and keeps the label's own text as the format string. Animate waits, grows the fill,
 * increments InformedStep on the controller, waits again and calls CloseButtonPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using TMPro;

public class TutorialProgressPopup : AbstractPopupController
{
    public Image ProgressFill;
    public TextMeshProUGUI StepIndicator;
    private float ProgressDelta;
    private float Progress;

    public float PreAnimateTime = 1.0f;
    public float ProgressAnimateTime = 1.0f;
    public float PostAnimateTime = 1.0f;

    private string IndicatorFormat = string.Empty;

    void Start()
    {
        // The float cast avoids integer division. Example: step 2 of 5 gives Progress 0.4 and a
        // ProgressDelta of 0.2.
        Progress = ((float)Tutorial.TutorialController.Instance.InformedStep / Tutorial.TutorialController.Instance.NumSteps);
        ProgressDelta = 1.0f / Tutorial.TutorialController.Instance.NumSteps;

        if(ProgressFill != null)
        {
            ProgressFill.fillAmount = Progress;
        }

        if(StepIndicator != null)
        {
            // The label's designer text is kept as the format: {0} takes the step and {1} the
            // total.
            IndicatorFormat = StepIndicator.text;
            StepIndicator.text = string.Format(IndicatorFormat, Tutorial.TutorialController.Instance.InformedStep, Tutorial.TutorialController.Instance.NumSteps);
        }

        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        yield return new WaitForSeconds(PreAnimateTime);

        float time = ProgressAnimateTime;

        while(time > 0)
        {
            time -= Time.deltaTime;

            // The fill grows by ProgressDelta per second, so a ProgressAnimateTime of 1 adds about
            // one step. The last frame can overshoot slightly.
            Progress += ProgressDelta * Time.deltaTime;

            if (ProgressFill != null)
            {
                ProgressFill.fillAmount = Progress;
            }

            if (StepIndicator != null)
            {
                // While time stays between 0 and 1 the label shows the current step. It moves to
                // the next step only on the frame where time drops to 0 or below.
                StepIndicator.text = string.Format(IndicatorFormat, (int)(Tutorial.TutorialController.Instance.InformedStep + (1.0f - time)), Tutorial.TutorialController.Instance.NumSteps);
            }

            yield return new WaitForEndOfFrame();
        }

        if (StepIndicator != null)
        {
            // The pre-increment writes the new step back to the controller, so later progress
            // displays start from it.
            StepIndicator.text = string.Format(IndicatorFormat, ++Tutorial.TutorialController.Instance.InformedStep, Tutorial.TutorialController.Instance.NumSteps);
        }

        yield return new WaitForSeconds(PostAnimateTime);

        CloseButtonPressed();
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive)
    {

    }
}
