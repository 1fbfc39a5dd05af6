/*
 * An introduction step with no behaviour of its own: it sets its flags, and Execute yields for one
 * frame and then finishes.
 */
using System;
using System.Collections;

public class TutorialStepIntroduction : TutorialStep
{
	public TutorialStepIntroduction()
	{
		StateFlags = Tutorial.TutorialController.StateFlags.PreventFrontendLoad | Tutorial.TutorialController.StateFlags.HideGameUI;
	}

	public override string StepName
	{
		get
		{
			return "Introduction";
		}
	}

	public override IEnumerator Execute(Action earlyComplete)
	{
		yield return null;
	}
}
