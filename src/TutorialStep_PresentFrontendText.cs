/*
 * Shows the configured Message lines with the chosen Character in a tutorial text popup. The step
 * ends when that popup object is destroyed, polling every waitTimer.
 */
using UnityEngine;
using System.Collections;
using Tutorial;

public class TutorialStep_PresentFrontendText : FrontendTutorialStep
{
    public enum CharacterChoice
    {
        None,
        Mason
    }

    public override string StepName
    {
        get { return "PresentFrontendText"; }
    }

    public string[] Message;

    public CharacterChoice Character;

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        yield return base.Execute(earlyComplete);

        var popup = TutorialTextPopupController.Create(Message, Character);

        PopupManager.LaunchPopup(popup);
        while(popup != null)
            yield return waitTimer;
    }
}
