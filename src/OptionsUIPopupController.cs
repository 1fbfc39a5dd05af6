/*
 * Drives an options popup instantiated from a Resources prefab. Start reads the current
 * notification, sound, music, Facebook and social sign-in states plus build info and sets each
 * checkbox, label and button sprite to match. Each public toggle method flips one setting,
 * persists it and updates the same widget. Sound and music state lives in the PlayerPrefs keys
 * "AudioPref" and "MusicPref", read again on every access, while the notification and Facebook
 * widgets change only inside the callbacks of profile requests.
 */
using Facebook.Unity;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.UI;

public class OptionsUIPopupController : AbstractPopupController
{
    [Header("Checkboxes")]
    public GameObject NotificationsBox;
    [Header("State Buttons")]
    public Image FacebookButton;
    public TextMeshProUGUI FacebookBox;
    public Image SocialButton;
    public Image SocialIcon;
    public TextMeshProUGUI SocialBox;

    [Header("States")]
    public Sprite ConnectedState;
    public Sprite DisconnectedState;
    public Sprite DisabledSprite;
    public Sprite GooglePlayIcon;

    /// <summary>
    /// Mixer values written to the exposed sfxVol and musicVol parameters when a sound is switched
    /// on (maxVol) or off (minVol).
    /// </summary>
    [SerializeField]
    private int maxVol;
    [SerializeField]
    private int minVol = -80;
    [SerializeField]
    private AudioMixer audioMixer;
    [SerializeField]
    private GameObject SoundEffectsBox;
    [SerializeField]
    private GameObject MusicBox;
    [SerializeField]
    private Button DebugMenuButton;
    [SerializeField]
    private TextMeshProUGUI versionLabel;
    /// <summary>
    /// When false, Start shows the Facebook button as disabled and non-interactable whatever the
    /// login state.
    /// </summary>
    [SerializeField]
    private bool facebookEnabled = false;

    private const string prefabPath = "UIScreensTemp/Popup/OptionsUI";

    public static OptionsUIPopupController Create()
    {
        // Instantiates a copy of the prefab at prefabPath; the returned controller belongs to that
        // copy.
        return Instantiate(Resources.Load<OptionsUIPopupController>(prefabPath));
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    [PublicAPI]
    public void SupportButtonPressed()
    {
        PopupManager.LaunchPopup(HelpUIPopupController.LaunchPopup());
    }

    private bool IsNotificationsEnabled
    {
        get
        {
            // On only when the profile's PushNotifs is above zero and the notification manager
            // reports user permission; either check failing gives false.
            return MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs > 0 && MonoSingleton<EPSNotificationManager>.Instance.HasUserPermission();
        }
    }

    private bool IsSoundEffectsEnabled
    {
        get
        {
            // A missing key defaults to 1, so sound effects count as on until first toggled off.
            return PlayerPrefs.GetInt("AudioPref", 1) == 1;
        }
    }

    private bool IsMusicEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("MusicPref", 1) == 1;
        }
    }

    private void Start()
    {
        NotificationsBox.SetActive(IsNotificationsEnabled);
        CanExitWithNoResponse = true;

        // The Facebook button has three states: disabled by setting, connected, or offering
        // sign-in; only the first makes it non-interactable.
        if (!facebookEnabled)
        {
            FacebookBox.text = LocalisationManager.Instance.LookupString("options.button.disabled");
            FacebookButton.sprite = DisabledSprite;
            FacebookButton.gameObject.GetComponent<Button>().interactable = false;
        }
        else if (EPSFacebookManager.IsLoggedIn())
        {
            FacebookBox.text = LocalisationManager.Instance.LookupString("options.button.connected");
            FacebookButton.sprite = ConnectedState;
            FacebookButton.gameObject.GetComponent<Button>().interactable = true;
        }
        else
        {
            FacebookBox.text = LocalisationManager.Instance.LookupString("options.signIn");
            FacebookButton.sprite = DisconnectedState;
            FacebookButton.gameObject.GetComponent<Button>().interactable = true;
        }

        // Unlike the Facebook button, the social button's interactable flag is left as the prefab
        // has it.
        if (MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            SocialBox.text = LocalisationManager.Instance.LookupString("options.button.connected");
            SocialButton.sprite = ConnectedState;
        }
        else
        {
            SocialBox.text = LocalisationManager.Instance.LookupString("options.signIn");
            SocialButton.sprite = DisconnectedState;
        }

        SoundEffectsBox.SetActive(IsSoundEffectsEnabled);
        MusicBox.SetActive(IsMusicEnabled);

        // The debug button is hidden in production builds; the version label joins the version and
        // environment strings with a space.
        DebugMenuButton.gameObject.SetActive(!EPS.EPSBuildSettings.isProduction());
        versionLabel.text = EPS.EPSBuildSettings.getVersionString() + " " + EPS.EPSBuildSettings.getEnvString();

        // The icon is set to GooglePlayIcon in every case, signed in or not.
        SocialIcon.sprite = GooglePlayIcon;
    }

    public void ToggleNotifications()
    {
        // Branches on the combined state: when on, dispatch stops, scheduling is disabled and the
        // profile registers 0; otherwise dispatch resumes, scheduling is enabled and the profile
        // registers 1.
        if (IsNotificationsEnabled)
        {
            MonoSingleton<EPSNotificationManager>.Instance.StopNotificationDispatch(true);
            MonoSingleton<EPSNotificationManager>.Instance.EnableScheduling(false);
            MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(0, (error) =>
            {
                // The checkbox changes inside the callback whatever error value it receives, so it
                // updates only once the request answers.
                NotificationsBox.SetActive(false);
            }
            );
        }
        else
        {
            MonoSingleton<EPSNotificationManager>.Instance.ResumeNotificationDispatch();
            MonoSingleton<EPSNotificationManager>.Instance.EnableScheduling(true);
            MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(1, (error) =>
            {
                NotificationsBox.SetActive(true);
            }
            );
        }
    }

    public void ToggleSoundEffects()
    {
        // Mixer parameter and pref change together, then the checkbox is re-read from the pref so
        // it shows the stored value.
        if (IsSoundEffectsEnabled)
        {
            audioMixer.SetFloat("sfxVol", minVol);
            PlayerPrefs.SetInt("AudioPref", 0);
        }
        else
        {
            audioMixer.SetFloat("sfxVol", maxVol);
            PlayerPrefs.SetInt("AudioPref", 1);
        }
        SoundEffectsBox.SetActive(IsSoundEffectsEnabled);
    }

    public void ToggleMusic()
    {
        if (IsMusicEnabled)
        {
            audioMixer.SetFloat("musicVol", minVol);
            PlayerPrefs.SetInt("MusicPref", 0);
        }
        else
        {
            audioMixer.SetFloat("musicVol", maxVol);
            PlayerPrefs.SetInt("MusicPref", 1);
        }
        MusicBox.SetActive(IsMusicEnabled);
    }

    public void ToggleFacebookLogin()
    {
        // Login counts as successful only when not cancelled and with an empty error; the profile
        // then registers the user ID, and the button changes only if that request reports no
        // error.
        if (!EPSFacebookManager.IsLoggedIn())
        {
            EPSFacebookManager.Login(delegate (ILoginResult result)
            {
                if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRegisterFB(EPSFacebookManager.UserId(), delegate (bool error)
                    {
                        if (!error)
                        {
                            FacebookBox.text = LocalisationManager.Instance.LookupString("options.button.connected");
                            FacebookButton.sprite = ConnectedState;
                        }
                    });
                }
            });
        }
        else
        {
            // Logs out locally first, then clears the profile's link by registering an empty ID.
            EPSFacebookManager.Logout();
            MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRegisterFB(string.Empty, delegate (bool error)
            {
                if (!error)
                {
                    FacebookBox.text = LocalisationManager.Instance.LookupString("options.signIn");
                    FacebookButton.sprite = DisconnectedState;
                }
            });
        }
    }

    public void ToggleSocialLogin()
    {
        if (!MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            // On successful sign-in scene index 0 is reloaded and the popup closed; a failed
            // sign-in changes nothing here.
            MonoSingleton<EPSUnitySocialHelper>.Instance.SignIn(delegate (bool authenticated, bool timeout, string id)
            {
                if (authenticated)
                {
                    SceneManager.LoadScene(0);
                    CloseButtonPressed();
                }
            }, EPSUnitySocialHelper.InitCallbackStage.AfterInitComplete, false);
        }
        else
        {
            // Signing out deletes the UID file and saves firstLogin as 1 before scene 0 is
            // reloaded.
            MonoSingleton<EPSUnitySocialHelper>.Instance.SignOut(true);
            MonoSingletonAuto<ServerDataManager>.Instance.DeleteUIDFile();
            PlayerPrefs.SetInt("firstLogin", 1);
            PlayerPrefs.Save();
            SceneManager.LoadScene(0);
            CloseButtonPressed();
        }
    }

    public void AboutButtonPressed()
    {
        PopupManager.LaunchPopup(AboutUIPopupController.LaunchPopup());
    }

    public void OpenDebugMenu()
    {
        // The popup closes before the debug menu opens; FindObjectOfType uses the first UIManager
        // it finds.
        CloseButtonPressed();
        FindObjectOfType<UIManager>().OpenDebugMenu();
    }
}
