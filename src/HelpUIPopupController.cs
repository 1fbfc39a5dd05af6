/*
 * Help popup created from a Resources prefab. Its buttons open the forum in a browser or the
 * Zendesk help center, saving the local visit time to PlayerPrefs. Close destroys the popup.
 */
using UnityEngine;

public class HelpUIPopupController : AbstractPopupController {

    private const string prefabPath = "UIScreensTemp/Popup/HelpUI";

    public static HelpUIPopupController LaunchPopup() {
        return Instantiate(Resources.Load<HelpUIPopupController>(prefabPath));
    }

    public void ForumButtonPressed() {
        Application.OpenURL("https://forum.dravetor.example");
    }

    public void ZendeskButtonPressed() {
        ZendeskSDK.ZDKHelpCenter.ShowHelpCenter();

        // DateTime.ToString uses the current culture, so the stored format varies by device.
        PlayerPrefs.SetString("ZenDeskLastUpdate", System.DateTime.Now.ToString());
    }

    public override void Close() {
        Destroy(gameObject);
    }
}
