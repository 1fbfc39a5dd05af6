using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Data;
using JetBrains.Annotations;
using log4net;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuController : MonoBehaviour
{
    /// <summary>
    /// Each server in the UI is a key/value pair made up of the person's name, along with
    /// the server name that will be used as the realtime server address.
    /// </summary>
    // Each list is shown under its own header entry in the UI
    public static KeyValuePair<string, string>[] CodeAddresses = new[]
    {
        new KeyValuePair<string, string>("Code 1", "code-01.example"),
        new KeyValuePair<string, string>("Code 2", "code-02.example"),
        new KeyValuePair<string, string>("Code 3", "code-03.example"),
        new KeyValuePair<string, string>("Code 4", "code-04.example"),
        new KeyValuePair<string, string>("Code 5", "code-05.example"),
        new KeyValuePair<string, string>("Code 6", "shared-01.example"),
    };

    public static KeyValuePair<string, string>[] DesignAddresses = new[]
    {
        new KeyValuePair<string, string>("Design 1", "design-01.example"),
        new KeyValuePair<string, string>("Design 2", "design-02.example"),
    };

    public static KeyValuePair<string, string>[] ArtAddresses = new KeyValuePair<string, string>[]
    {
        new KeyValuePair<string, string>("Art 1", "art-01.example"),
        new KeyValuePair<string, string>("Art 2", "art-02.example"),
        new KeyValuePair<string, string>("Art 3", "art-03.example"),
    };
    
    public static KeyValuePair<string, string>[] QAAdresses = new KeyValuePair<string, string>[]
    {
        new KeyValuePair<string, string>("QA 1", "qa-01.example"),
        new KeyValuePair<string, string>("QA 2", "qa-02.example"),
        new KeyValuePair<string, string>("QA 3", "qa-03.example"),
        new KeyValuePair<string, string>("QA 4", "qa-04.example"),
    };

    public static KeyValuePair<string, string>[] OtherAddresses = new[]
    {
        new KeyValuePair<string, string>("Other 1", "other-01.example"),
        new KeyValuePair<string, string>("Other 2", "other-02.example"),
        new KeyValuePair<string, string>("Other 3", "other-03.example"),

        new KeyValuePair<string, string>("Matchmaking", string.Empty),
        new KeyValuePair<string, string>("Localhost", string.Empty),
    };

    [SerializeField] private Dropdown ipList;

    private bool menuIsOpened;
    private static readonly ILog logger = LogManager.GetLogger(typeof(DebugMenuController));

    [Header("Support")]
    public GameObject NotificationIcon;
    public Text NotificationValue;

    [Header("Info")]
    public InputField AdminID;
    public Text ConnectionQuality;
    public Text TrophyCount;
    public Text VersionNumber;

    // Use this for initialization
    private void Start()
    {
        if (!menuIsOpened)
        {
            CloseDebugMenu();
        }
    }
    
    // Returns a single server address option for the server at a particular index
    public static KeyValuePair<string, string> AddressForIndex(int index)
    {
        var startIndex = 0;

        // Since there are header entries at the start of each list
        // those entries need to be skipped.  Below calculate those positions.
        var designEmptyPos = CodeAddresses.Length + 1;
        var datEmptyPos = designEmptyPos + DesignAddresses.Length + 1;
        var qaEmptyPos = datEmptyPos + QAAdresses.Length + 1;
        var artEmptyPos = qaEmptyPos + ArtAddresses.Length + 1;

        // If it's skipping the entry, return headers
        int[] emptyEntries = { startIndex, designEmptyPos, datEmptyPos, qaEmptyPos, artEmptyPos };
        if (emptyEntries.Contains(index))
        {
            return new KeyValuePair<string, string>("Header", "Header");
        }

        // Select the actual entry
        if (index >= artEmptyPos)
        {
            return OtherAddresses[index - artEmptyPos - 1];
        }
        if (index >= qaEmptyPos)
        {
            return ArtAddresses[index - qaEmptyPos - 1];
        }
        if (index >= datEmptyPos)
        {
            return QAAdresses[index - datEmptyPos - 1];
        }
        if (index >= designEmptyPos)
        {
            return DesignAddresses[index - designEmptyPos - 1];
        }
        if (index >= startIndex)
        {
            // A negative index leaves the lookups above unmatched and reaches this one, where the
            // array index is negative.
            return CodeAddresses[index - startIndex - 1];
        }
        
        throw new ArgumentOutOfRangeException();

    }
    
    // Returns the index that matches the specified server address
    public static int IndexForAddress(string host)
    {
        var startIndex = 0;

        //Since there are header entries at the start of each list
        //those entries need to be accounted for
        var designEmptyPos = CodeAddresses.Length + 1;
        var datEmptyPos = designEmptyPos + DesignAddresses.Length + 1;
        var qaEmptyPos = datEmptyPos + QAAdresses.Length + 1;
        var artEmptyPos = qaEmptyPos + ArtAddresses.Length + 1;

        // Only OtherAddresses is searched, by display key. Any other host throws.
        var otherAddressIndex =
            Array.FindIndex(OtherAddresses, 0, kvp => kvp.Key == host);

        if (otherAddressIndex != -1)
        {
            otherAddressIndex += artEmptyPos;
            // The +1 skips the Others header. For example, "Localhost" maps to 19 + 4 + 1 = 24.
            return otherAddressIndex + 1;
        }

        throw new ArgumentOutOfRangeException();
    
    }

    /// <summary>
    /// Opens up the Debug Menu, and caches all the required varaibles
    /// </summary>
    [PublicAPI]
    public void OpenDebugMenu()
    {
        // mark that the menu has been opened
        menuIsOpened = true;
        
        // Make the menu visible
        gameObject.SetActive(true);
        
        // Populate the UI
        BuildServerMenu();
        
        // Hide the notification icon
        NotificationIcon.SetActive(false);

        // Update the zendesk icon state
        ZendeskSDK.ZDKRequestProvider.GetAllRequests(UpdateZendesk);
        // Started on every open. Nothing here stops it, and disabling the object in CloseDebugMenu
        // halts coroutines.
        StartCoroutine(PollZendesk());

        // Update the connection quality label
        ConnectionQuality.text = $"Connection:\n{MonoSingletonAuto<ServerDataManager>.Instance.metaConnectivityBestTime}";
        
        AdminID.text = $"{MonoSingletonAuto<ProfileManager>.Instance.AdminID()}";
        TrophyCount.text = $"Trophies:\n{MonoSingletonAuto<ProfileManager>.Instance.Trophies().ToString()}";

        string buildType = string.Empty;
        switch (EPS.EPSBuildSettings.BuildTypeIndex)
        {
            case 0:
                buildType = "L";
                break;
            case 1:
                buildType = "D";
                break;
            case 2:
                buildType = "I";
                break;
            case 3:
                buildType = "S";
                break;
            case 4:
                buildType = "P";
                break;
        }

        // Needs GlobalVersion.Version to be at least 8 characters long, or Substring throws.
        VersionNumber.text = $"Version:\n{GlobalVersion.Version.Substring(0, 8)}-{buildType}";
    }

    // Populates the server selection UI
    private void BuildServerMenu()
    {
        // Clear out the existing UI
        this.ipList.ClearOptions();
        
        // Placeholders need to be created for each team
        var code = new List<string>();
        code.Add("-- Code --");
        code.AddRange(this.AddOptions(CodeAddresses));
        code.Add("-- Design --");
        code.AddRange(this.AddOptions(DesignAddresses));
        code.Add("-- QA --");
        code.AddRange(this.AddOptions(QAAdresses));
        code.Add("-- Art --");
        code.AddRange(this.AddOptions(ArtAddresses));
        code.Add("-- Others --");
        code.AddRange(this.AddOptions(OtherAddresses));

        // Add the new UI
        ipList.AddOptions(code);

        // Select the previously selected server
        var currentIndex = UnityEngine.PlayerPrefs.GetInt("SelectedIP", 0);
        ipList.value = currentIndex;
    }
    
    // Takes an array of key/value servers and creates multiple UI articles
    IEnumerable<string> AddOptions(KeyValuePair<string, string>[] options)
    {
        // The capacity is only a starting hint. The list still grows to fit options.
        var buildOptions = new List<string>(CodeAddresses.Length);
        foreach (var kvp in options)
        {
            var entry = $"{kvp.Key} ({kvp.Value})";
            // Entries with an empty address get a fixed label instead of "Key ()".
            if (kvp.Key == "Matchmaking")
            {
                entry = "Matchmaking Server";
            }
            if (kvp.Key == "Localhost")
            {
                entry = "Localhost";
            }
            buildOptions.Add(entry);
        }

        return buildOptions;
    }

    // When debug menu pauses detect wether it is resuming or becoming active
    private void OnApplicationPause(bool pause)
    {
        if(!pause) // if returning
        {
            ZendeskSDK.ZDKRequestProvider.GetAllRequests(UpdateZendesk);
        }
    }

    // While the debug menu is open it continually polls for updates from zendesk
    IEnumerator PollZendesk()
    {
        while (true)
        {
            ZendeskSDK.ZDKRequestProvider.GetAllRequests(UpdateZendesk);
            yield return new WaitForSeconds(120f);
        }
    }
    
    
    /// <summary>
    /// Closes the debug menu, making it invisible.
    /// </summary>
    [PublicAPI]
    public void CloseDebugMenu()
    {
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Opens the player relation tool in the default browser
    /// </summary>
    [PublicAPI]
    public void OpenUserInDashboard()
    {
        Application.OpenURL(MonoSingletonAuto<ServerDataManager>.Instance.serverURL + "/Admin/ViewClientData/?AdminID=" + MonoSingletonAuto<ProfileManager>.Instance.AdminID());
    }
    
    /// <summary>
    /// Checks that Fabric is integrated correctly with the project by deliberately sending
    /// a non-fatal crash.
    /// </summary>
    [PublicAPI]
    public void SendCrashReport()
    {
        Fabric.Crashlytics.Crashlytics.ThrowNonFatal();
    }
    
    [PublicAPI]
    public void ToggleBattleDebugLabel(bool state)
    {
        // The label is enabled when the toggle is off.
        Zeus.UI.GameplayUI.EnableConnectionQualityLabel = !state;
    }

    [PublicAPI]
    public void LoginWithFacebook()
    {
        EPSFacebookManager.Login(() =>
        {
            if (EPSFacebookManager.IsLoggedIn())
            {
                // Compared before registering, so that the sign-up events fire only when the
                // profile first links to this Facebook ID.
                bool firstTime = MonoSingletonAuto<ProfileManager>.Instance.GetFacebookID() != EPSFacebookManager.UserId();
                MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRegisterFB(EPSFacebookManager.UserId(), delegate (bool errorOccured)
                {
                    if (!errorOccured)
                    {
                        UnityEngine.Debug.Log("Facebook Login Success");
                        if (firstTime)
                        {
                            string[] data = MonoSingletonAuto<CrashLog>.Instance.CrumbTrail.ToArray();
                            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.SignUp(data), null);
                            MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.SignUp);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Facebook login failure");
                    }
                });
            }
        });
    }
    
    // Handles the situation where an index is selected in the Dropdownd UI.
    // Changes the server value in the DataStore
    [PublicAPI]
    [LocalizableAttribute(false)]
    public void OnServerSelected(int index)
    {
        // Disable matchmaking server option.  The app will pick up this setting
        // and will automatically redirect to matchmaking where necessary.
        DataStore.Instance.DebugSettings.UseMatchmakingServer = false;

        var server = AddressForIndex(index);

        // Make sure a valid key is returned, or throw
        if (server.Key == string.Empty)
        {
            this.ipList.value = 0;
            throw new ArgumentOutOfRangeException();
        }
        
        // The value returned can either be matchmaking or an actual address.  The
        // header is skipped as it should never be selected, but you never know
        if (server.Value == "Header")
        {
            // Steps to the next entry. Setting the value re-triggers selection on that entry.
            this.ipList.value = this.ipList.value + 1;
            return;
        }

        // If the matchmaking address was selected, turn on the matchmaking setting
        if (server.Key == "Matchmaking")
        {
            DataStore.Instance.DebugSettings.UseMatchmakingServer = true;
        }
        // Localhost button selected
        else if (server.Key.Equals("Localhost"))
        {
            OnEndIPAddressEdit("localhost:4530");
        }
        // A full host name was given, only append the port
        else if (server.Value.Contains("."))
        {
            // A value with a dot is treated as a full host name. All targets use port 4530.
            OnEndIPAddressEdit(server.Value + ":4530");
        }
        else
        {
            // Otherwise select one of the Dravetor addresses, appending the URL to the end of the server name
            OnEndIPAddressEdit(server.Value + ".Dravetor.local:4530");
        }

        // Saved only after the address has been accepted. An invalid address throws before this
        // point, so the previous selection stays stored.
        UnityEngine.PlayerPrefs.SetInt("SelectedIP", index);
        UnityEngine.PlayerPrefs.Save();
    }
    
    private void OnEndIPAddressEdit(string text)
    {
        if (Uri.IsWellFormedUriString("tcp://" + text, UriKind.Absolute))
        {
            logger.DebugFormat("Server URL set to {0}", text);
            DataStore.Instance.DebugSettings.RealtimeServerAddress = text;
        }
        else
        {
            throw new ArgumentException("Server URL provided is not a valid URI");
        }
    }

    #region Zendesk
    private int zendeskUpdates;

    // When the value gets set, update the number
    private int ZendeskUpdates
    {
        get
        {
            return zendeskUpdates;
        }
        set
        {
            NotificationIcon.SetActive(value > 0);
            // The badge text is capped at "99+", while the count keeps rising.
            NotificationValue.text = (value > 99) ? "99+" : value.ToString();
            zendeskUpdates = value;
        }
    }

    [LocalizableAttribute(false)]
    private void UpdateZendesk(ArrayList requests, ZendeskSDK.ZDKError error)
    {
        // Reset
        ZendeskUpdates = 0;

        if (error != null)
        {
            // Quit if there is an error
            return;
        }

        // Get the last time checked
        DateTime lastChecked = DateTime.Parse(UnityEngine.PlayerPrefs.GetString("ZenDeskLastUpdate", "2016-12-16T12:33:00Z"));

        // Check if the requests are bewteen now and the last time the user checked
        foreach (Hashtable request in requests)
        {
            long updatedAt = (long)request["updatedAt"];
            // Zendesk gives times as milliseconds since the Unix epoch.
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(updatedAt);

            string status = (string)request["status"];

            // See if the pending status means that the last update was done by an agaent not the player
            bool updatePending = (status == "pending");

            // Updated requests fetch their comments asynchronously, and each newer comment adds to
            // the count later. Older pending requests count once at this point.
            if (date > lastChecked)
            {
                // If the request has been updated since the user last checked then check for the comments
                ZendeskSDK.ZDKRequestProvider.GetComments((string)request["id"], UpdateZendeskComments);
            }
            else if (updatePending)
            {
                // If the status show that the CS has written back, increment the icon
                ZendeskUpdates++;
            }

        }
    }

    private void UpdateZendeskComments(ArrayList comments, ZendeskSDK.ZDKError error)
    {
        // Get the last time checked
        DateTime lastChecked = DateTime.Parse(UnityEngine.PlayerPrefs.GetString("ZenDeskLastUpdate", "2016-12-16T12:33:00Z"));

        if (error != null)
        {
            // Quit if there is an error
            return;
        }

        // Check the comments to see if any of them are new
        foreach (Hashtable comment in comments)
        {
            long updatedAt = (long)comment["createdAt"];
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(updatedAt);
             
            if (date > lastChecked)
            {
                // If the comment has been updated since the user last checked then increment the icon
                ZendeskUpdates++;
            }
        }
    }

    [PublicAPI]
    public void SupportButtonPressed()
    {
        ZendeskSDK.ZDKHelpCenter.ShowHelpCenter();
        // Opening help marks everything up to now as seen for the next comparison.
        UnityEngine.PlayerPrefs.SetString("ZenDeskLastUpdate", System.DateTime.Now.ToString());
    }

    [PublicAPI]
    public void DeleteAccountButtonPressed()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.DeleteUIDFile();
    }

    [PublicAPI]
    public void MakeServerErrorButtonPressed()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.forceConnectionError = true;
    }
   #endregion

    #region Peek Profile
    [PublicAPI]
    public void FetchProfilePeek()
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile(new MetaID("|l1B*p0[$Z"), delegate (bool error)
        {
            if (error)
            {
                UnityEngine.Debug.LogError(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
            }
            else
            {
                PopupManager.LaunchPopup(PlayerProfileUIController.Create(false, MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek));
            }
        });
    }
    #endregion

    [PublicAPI]
    public void SkipTutorial()
    {
        Tutorial.TutorialController.Instance.SkipTutorial();
    }
}
