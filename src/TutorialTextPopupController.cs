using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Popup that shows tutorial text one line at a time, optionally beside a character; each tap
/// moves to the next line and the last tap closes it.
/// </summary>
public class TutorialTextPopupController : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/TutorialTextPopup";

    [SerializeField]
    private TextMeshProUGUI messageText;

    [SerializeField]
    private Image masonCharacter;

    private string[] messages;
    private int messageIndex;

    /// <summary>
    /// Loads the popup prefab from Resources; messages are localisation keys.
    /// </summary>
    public static TutorialTextPopupController Create(string[] messages, TutorialStep_PresentFrontendText.CharacterChoice character)
    {
        TutorialTextPopupController popup = Instantiate(Resources.Load<TutorialTextPopupController>(prefabPath));
        popup.messages = messages;
        popup.masonCharacter.gameObject.SetActive(character == TutorialStep_PresentFrontendText.CharacterChoice.Mason);
        popup.ShowMessage(0);
        return popup;
    }

    private void ShowMessage(int index)
    {
        messageIndex = index;
        messageText.text = LocalisationManager.Instance.LookupString(messages[index]);
    }

    void Update()
    {
        if (!Input.GetMouseButtonUp(0))
        {
            return;
        }

        if (messageIndex + 1 < messages.Length)
        {
            ShowMessage(messageIndex + 1);
        }
        else
        {
            CloseButtonPressed();
        }
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive)
    {

    }
}
