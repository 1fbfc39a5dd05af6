using TMPro;
using UnityEngine;
using Zeus.Localisation;

public class GameCenterAlertPopup : AbstractPopupController
{
    public LocalisedTextMeshPro BodyText;
    
    public TextMeshProUGUI Title;

    private const string prefabPath = "UIScreensTemp/Popup/GameCenterAlertPopup";

    public delegate void OnButtonClickDel();

    public event OnButtonClickDel OnPositiveButtonClickSignal;
    public event OnButtonClickDel OnNegativeButtonClickSignal;

    public static GameCenterAlertPopup Launch()
    {
        return Instantiate(Resources.Load<GameCenterAlertPopup>(prefabPath));
    }

    void Start()
    {
        //Get name for localised body
        if (BodyText != null) {
			BodyText.Localise (ProfileManager.Instance.GetProfile ().Name);
		}

        if (Title != null)
        {
            string titleLocalisationString = string.Empty;

#if UNITY_IOS
			titleLocalisationString = "tutorial.merge.popup.title.ios";
#else 
			titleLocalisationString = "tutorial.merge.popup.title.gplay";
#endif

            Title.text = LocalisationManager.Instance.LookupString(titleLocalisationString);
        }

        CanExitWithNoResponse = false;
    }

    //Receivers from UnityEditor

    public void OnPositiveButtonClick()
    {
        if (OnPositiveButtonClickSignal != null)
            OnPositiveButtonClickSignal();

        CloseButtonPressed();
    }

    public void OnNegativeButtonClick()
    {
        if (OnNegativeButtonClickSignal != null)
            OnNegativeButtonClickSignal();

        CloseButtonPressed();
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive)
    {
        //Do nothing
    }
}
