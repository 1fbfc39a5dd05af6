using TMPro;
using UnityEngine;

/// <summary>
/// The About page of the options: the build's version and environment.
/// </summary>
public class AboutUIPopupController : AbstractPopupController
{
	[SerializeField]
	private TextMeshProUGUI versionLabel;

	private const string prefabPath = "UIScreensTemp/Popup/AboutUI";

	public static AboutUIPopupController LaunchPopup()
	{
		return Instantiate(Resources.Load<AboutUIPopupController>(prefabPath));
	}

	private void Start()
	{
		CanExitWithNoResponse = true;
		versionLabel.text = EPS.EPSBuildSettings.getVersionString() + " " + EPS.EPSBuildSettings.getEnvString();
	}

	public override void Close()
	{
		Destroy(gameObject);
	}
}
