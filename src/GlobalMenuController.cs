/*
 * Drives the persistent menu chrome. It fills the currency and profile labels from the profile
 * manager, on start and whenever the UI state raises its backend-data event. It hides or disables
 * chosen elements while the tutorial flags ask for it. It slides the top bar and the navigation
 * bar on or off screen with DOTween during screen changes. The navigation bar is not serialized;
 * it is looked up in the scene before each use.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using Zeus.UI;
using Zeus.Localisation;
using Zenrilin.UI;


public class GlobalMenuController : MonoSingleton<GlobalMenuController> {
    [Header("General")]
    public TextMeshProUGUI GoldValue;
    public TextMeshProUGUI GemValue;

    [Header("Profile")]
    public TextMeshProUGUI PlayerName;
    public TextMeshProUGUI ClanName;
    public Image PlayerAvatar;
    public TextMeshProUGUI TrophyCount;

    public UIManager uiManager;

    [Space(10)]
    [Header("Screen Transition Animations")]
    [SerializeField]
    RectTransform topOptions;
    [SerializeField]
    float topOptionsOnscreenPosY;
    [SerializeField]
    float topOptionsOffscreenPosY = 200f;
    /// <summary>
    /// Not serialized, so it stays null until FindNavBar finds a NavbarController.
    /// </summary>
    RectTransform navBar;
    [SerializeField]
    float navBarOnscreenPosX = 50f;
    [SerializeField]
    float navBarOffscreenPosX = 350f;

    [Space(10)]
    [Header("Tutorial")]
    [SerializeField]
    private GameObject[] HiddenInTutorial;
    [SerializeField]
    private Button[] DisabledInTutorial;

    // Use this for initialization
    void Start() {

        UpdateBackendControlledData();

        if (Tutorial.TutorialController.Instance != null)
        {
            // Subscribed here and removed in OnDestroy, so the tutorial controller does not keep
            // calling a destroyed menu.
            Tutorial.TutorialController.Instance.OnFlagsChangeSignal += OnTutorialFlagsChange;

            // Applies the flags already set, so the menu matches the tutorial state without
            // waiting for a change.
            OnTutorialFlagsChange(Tutorial.TutorialController.Instance.GetFlags());
        }

        uiManager.state.AddHandler(Zeus.UI.UIState.EventKeys.UpdateBackendData, UpdateBackendControlledData);
    }

    void OnTutorialFlagsChange(Tutorial.TutorialController.StateFlags flags)
    {
        // Bit test that is true whenever the HideFrontEndUI flag is set, whatever other flags are
        // present.
        var hideStuff = (flags & Tutorial.TutorialController.StateFlags.HideFrontEndUI) == Tutorial.TutorialController.StateFlags.HideFrontEndUI;

        // Entries here are not null-checked, unlike the buttons below.
        foreach (var hidden in HiddenInTutorial)
            hidden.SetActive(!hideStuff);

        foreach (Button disabled in DisabledInTutorial)
            if (disabled != null)
            {
                disabled.interactable = !hideStuff;
            }
    }

    public void UpdateBackendControlledData()
    {
        var currency = MonoSingletonAuto<ProfileManager>.Instance.FetchCurrencyStats();
        // "##,##0" adds group separators and keeps at least one digit, so 12345 shows as "12,345"
        // and 0 as "0".
        GoldValue.text = currency.Gold.ToString("##,##0");
        GemValue.text = currency.Gems.ToString("##,##0");

        PlayerName.text = MonoSingletonAuto<ProfileManager>.Instance.GetName();
        // Resources.Load returns null when no sprite exists at that path, which leaves the avatar
        // without a sprite.
        PlayerAvatar.sprite = Resources.Load<Sprite>(MonoSingletonAuto<ProfileManager>.Instance.GetAvatarName());
        TrophyCount.text = MonoSingletonAuto<ProfileManager>.Instance.Trophies().ToString("##,##0");
    }

    public void OpenShop() {
        FindNavBar();
        // Requires a NavbarController in the scene; otherwise navBar is still null at this point.
        var navBarInit = ((Component)navBar).GetComponent<NavbarController>();
        navBarInit.Navigate("Store UI");
    }

    public void OpenProfile() {
        PopupManager.LaunchPopup(PlayerProfileUIController.Create(true, null));
    }

    public void OpenOptions() {
        PopupManager.LaunchPopup(OptionsUIPopupController.Create());
    }

    void OnDestroy()
    {
        if (Tutorial.TutorialController.Instance != null)
        {
            Tutorial.TutorialController.Instance.OnFlagsChangeSignal -= OnTutorialFlagsChange;
        }
    }

    void FindNavBar() {
        NavbarController navBarController = FindObjectOfType<NavbarController>();
        if (navBarController != null) {
            navBar = navBarController.transform as RectTransform;
        }
    }

    public void Dismiss(float transitionTime) {
        FindNavBar();

        // Only the top bar's Y changes, and it keeps its current X. InSine starts slow and speeds
        // up as the bars leave.
        DOTween.To(() => topOptions.anchoredPosition, x => topOptions.anchoredPosition = x, new Vector2(topOptions.anchoredPosition.x, topOptionsOffscreenPosY), transitionTime).SetEase(Ease.InSine);

        // The nav bar moves on X, with Y forced to 0.
        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOffscreenPosX, 0f), transitionTime).SetEase(Ease.InSine);
    }

    public void BringIn(float transitionTime) {
        FindNavBar();

        // OutSine slows down as the bars settle into place.
        DOTween.To(() => topOptions.anchoredPosition, x => topOptions.anchoredPosition = x, new Vector2(topOptions.anchoredPosition.x, topOptionsOnscreenPosY), transitionTime).SetEase(Ease.OutSine);

        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOnscreenPosX, 0), transitionTime).SetEase(Ease.OutSine);
    }
}
