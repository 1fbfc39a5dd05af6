/*
 * Finishes after the base step and the inherited WaitForScreen helper for screenName have both
 * completed.
 */
using System.Collections;
using Tutorial;
using UnityEngine.SceneManagement;

public class TutorialStep_WaitForScreen : FrontendTutorialStep
{
	public string screenName;

	public override string StepName
	{
		get { return "WaitForScreen"; }
	}

	public override IEnumerator Execute(System.Action earlyComplete)
	{
		yield return base.Execute(earlyComplete);
		yield return WaitForScreen(screenName);
	}
}
