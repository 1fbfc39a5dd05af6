/// <summary>
/// Wraps the com.adjust.sdk Adjust library behind the game's own types: UserAcquisition adds and
/// configures the Adjust component and forwards static calls, UserAcquisitionAttribution mirrors an
/// AdjustAttribution's fields, and UserAcquisitionEvent builds the AdjustEvent for each tracked
/// action. Init must run first so the component exists and the Google ad id request is issued;
/// getGoogleAdId() returns an empty string until that request's callback arrives. Events reach
/// trackEvent through an implicit conversion to AdjustEvent, so callers never handle Adjust types
/// directly.
/// </summary>
public class UserAcquisition : MonoSingletonAuto<UserAcquisition>
{
	private static string GoogleAdId = string.Empty;

	public void Init()
	{
		// Skipped when the component is already attached, so repeated Init calls only re-request
		// the ad id.
		if (gameObject.GetComponent<com.adjust.sdk.Adjust>() == null)
		{
			bool active = gameObject.activeSelf;
			// Deactivating first means the added component's Awake waits until reactivation, after
			// its fields are set.
			gameObject.SetActive(false);
			com.adjust.sdk.Adjust adjust = gameObject.AddComponent<com.adjust.sdk.Adjust>();
			adjust.startManually = false;
			adjust.appToken = "YOUR_ADJUST_APP_TOKEN";
			// Production or sandbox environment follows the analytics build setting.
			adjust.environment = (EPS.EPSBuildSettings.AnalyticsProduction ? com.adjust.sdk.AdjustEnvironment.Production : com.adjust.sdk.AdjustEnvironment.Sandbox);
			// Restores the earlier active state; an object that was inactive stays inactive.
			gameObject.SetActive(active);
		}

		getGoogleAdId(OnDeviceIdsRead);
	}

	public void trackEvent(UserAcquisitionEvent userAcquisitionEvent)
	{
		// The event goes through the implicit operator below, which hands over its wrapped
		// AdjustEvent.
		com.adjust.sdk.Adjust.trackEvent(userAcquisitionEvent);
	}
		
	/// <summary>
	/// These static members forward directly to Adjust and need no instance.
	/// </summary>
	public static void setEnabled(bool enabled)
	{
		com.adjust.sdk.Adjust.setEnabled(enabled);
	}

	public static bool isEnabled()
	{
		return com.adjust.sdk.Adjust.isEnabled();
	}

	public static void setOfflineMode(bool enabled)
	{
		com.adjust.sdk.Adjust.setOfflineMode(enabled);
	}

	public static void sendFirstPackages()
	{
		com.adjust.sdk.Adjust.sendFirstPackages();
	}
	public static void addSessionPartnerParameter(string key, string value)
	{
		com.adjust.sdk.Adjust.addSessionPartnerParameter(key, value);
	}

	public static void addSessionCallbackParameter(string key, string value)
	{
		com.adjust.sdk.Adjust.addSessionCallbackParameter(key, value);
	}

	public static void removeSessionPartnerParameter(string key)
	{
		com.adjust.sdk.Adjust.removeSessionPartnerParameter(key);
	}

	public static void removeSessionCallbackParameter(string key)
	{
		com.adjust.sdk.Adjust.removeSessionCallbackParameter(key);
	}

	public static void resetSessionPartnerParameters()
	{
		com.adjust.sdk.Adjust.resetSessionPartnerParameters();
	}

	public static void resetSessionCallbackParameters()
	{
		com.adjust.sdk.Adjust.resetSessionCallbackParameters();
	}

	public static string getAdid()
	{
		return com.adjust.sdk.Adjust.getAdid();
	}

	public static UserAcquisitionAttribution getAttribution()
	{
		com.adjust.sdk.AdjustAttribution tempAttribution = com.adjust.sdk.Adjust.getAttribution();
		// Returns null when Adjust has no attribution yet, rather than a wrapper around null.
		return tempAttribution != null ? new UserAcquisitionAttribution(tempAttribution) : null;
	}

	public static void setDeviceToken(string deviceToken)
	{
		com.adjust.sdk.Adjust.setDeviceToken(deviceToken);
	}

	public static string getIdfa()
	{
		return com.adjust.sdk.Adjust.getIdfa();
	}

	public static void setReferrer(string referrer)
	{
		com.adjust.sdk.Adjust.setReferrer(referrer);
	}

	public static string getGoogleAdId()
	{
		// Cached value set by OnDeviceIdsRead; empty before that callback.
		return GoogleAdId;
	}

	/// <summary>
	/// Overload taking a callback: asks Adjust for the id and hands it to onDeviceIdsRead.
	/// </summary>
	public static void getGoogleAdId(System.Action<string> onDeviceIdsRead)
	{
		com.adjust.sdk.Adjust.getGoogleAdId(onDeviceIdsRead);
	}
	private static void OnDeviceIdsRead(string id)
	{
		GoogleAdId = id;
	}
}

public class UserAcquisitionAttribution
{
	/// <summary>
	/// Every property below reads and writes straight through to this object.
	/// </summary>
	private com.adjust.sdk.AdjustAttribution adjustAttribution;

	/// <summary>
	/// The constructors differ only in how the wrapped AdjustAttribution is created: passed in,
	/// empty, from JSON, or from a dictionary.
	/// </summary>
	public UserAcquisitionAttribution(com.adjust.sdk.AdjustAttribution adjustAttrib)
	{
		adjustAttribution = adjustAttrib;
	}
	public UserAcquisitionAttribution()
	{
		adjustAttribution = new com.adjust.sdk.AdjustAttribution();
	}
	public UserAcquisitionAttribution(string jsonString)
	{
		adjustAttribution = new com.adjust.sdk.AdjustAttribution(jsonString);
	}

	public UserAcquisitionAttribution(System.Collections.Generic.Dictionary<string, string> dicAttributionData)
	{
		adjustAttribution = new com.adjust.sdk.AdjustAttribution(dicAttributionData);
	}

	public string adid
	{
		get { return adjustAttribution.adid; }
		set { adjustAttribution.adid = value; }
	}

	public string network
	{
		get { return adjustAttribution.network; }
		set { adjustAttribution.network = value; }
	}

	public string adgroup
	{
		get { return adjustAttribution.adgroup; }
		set { adjustAttribution.adgroup = value; }
	}

	public string campaign
	{
		get { return adjustAttribution.campaign; }
		set { adjustAttribution.campaign = value; }
	}

	public string creative
	{
		get { return adjustAttribution.creative; }
		set { adjustAttribution.creative = value; }
	}

	public string clickLabel
	{
		get { return adjustAttribution.clickLabel; }
		set { adjustAttribution.clickLabel = value; }
	}

	public string trackerName
	{
		get { return adjustAttribution.trackerName; }
		set { adjustAttribution.trackerName = value; }
	}

	public string trackerToken
	{
		get { return adjustAttribution.trackerToken; }
		set { adjustAttribution.trackerToken = value; }
	}
}

public class UserAcquisitionEvent
{
	private com.adjust.sdk.AdjustEvent adjustEvent;


	public UserAcquisitionEvent(string iOSToken, string GPToken, string amazonToken)
	{
		// The wrapped AdjustEvent is built from GPToken.
		adjustEvent = new com.adjust.sdk.AdjustEvent(GPToken);
	}

	/// <summary>
	/// Each property getter builds a fresh event, so parameters added to one instance do not carry
	/// over to the next read.
	/// </summary>
	public static UserAcquisitionEvent CurrencySpent
	{
		get { return new UserAcquisitionEvent("IOS_CURRENCY_SPENT_TOKEN", "GP_CURRENCY_SPENT_TOKEN", "AMAZON_CURRENCY_SPENT_TOKEN"); }
	}

	public static UserAcquisitionEvent GemPack1
	{
		get { return new UserAcquisitionEvent("IOS_GEM_PACK_1_TOKEN", "GP_GEM_PACK_1_TOKEN", "AMAZON_GEM_PACK_1_TOKEN"); }
	}

	public static UserAcquisitionEvent GemPack2
	{
		get { return new UserAcquisitionEvent("IOS_GEM_PACK_2_TOKEN", "GP_GEM_PACK_2_TOKEN", "AMAZON_GEM_PACK_2_TOKEN"); }
	}

	public static UserAcquisitionEvent GemPack3
	{
		get { return new UserAcquisitionEvent("IOS_GEM_PACK_3_TOKEN", "GP_GEM_PACK_3_TOKEN", "AMAZON_GEM_PACK_3_TOKEN"); }
	}

	public static UserAcquisitionEvent GemPack4
	{
		get { return new UserAcquisitionEvent("IOS_GEM_PACK_4_TOKEN", "GP_GEM_PACK_4_TOKEN", "AMAZON_GEM_PACK_4_TOKEN"); }
	}

	public static UserAcquisitionEvent GemPack5
	{
		get { return new UserAcquisitionEvent("IOS_GEM_PACK_5_TOKEN", "GP_GEM_PACK_5_TOKEN", "AMAZON_GEM_PACK_5_TOKEN"); }
	}

	public static UserAcquisitionEvent MatchEnded
	{
		get { return new UserAcquisitionEvent("IOS_MATCH_ENDED_TOKEN", "GP_MATCH_ENDED_TOKEN", "AMAZON_MATCH_ENDED_TOKEN"); }
	}

	public static UserAcquisitionEvent MatchStarted
	{
		get { return new UserAcquisitionEvent("IOS_MATCH_STARTED_TOKEN", "GP_MATCH_STARTED_TOKEN", "AMAZON_MATCH_STARTED_TOKEN"); }
	}

	public static UserAcquisitionEvent SignUp
	{
		get { return new UserAcquisitionEvent("IOS_SIGN_UP_TOKEN", "GP_SIGN_UP_TOKEN", "AMAZON_SIGN_UP_TOKEN"); }
	}

	public static UserAcquisitionEvent SocialInviteSent
	{
		get { return new UserAcquisitionEvent("IOS_SOCIAL_INVITE_SENT_TOKEN", "GP_SOCIAL_INVITE_SENT_TOKEN", "AMAZON_SOCIAL_INVITE_SENT_TOKEN"); }
	}

	public static UserAcquisitionEvent TutorialComplete
	{
		get { return new UserAcquisitionEvent("IOS_TUTORIAL_COMPLETE_TOKEN", "GP_TUTORIAL_COMPLETE_TOKEN", "AMAZON_TUTORIAL_COMPLETE_TOKEN"); }
	}

	public static UserAcquisitionEvent TutorialProgress
	{
		get { return new UserAcquisitionEvent("IOS_TUTORIAL_PROGRESS_TOKEN", "GP_TUTORIAL_PROGRESS_TOKEN", "AMAZON_TUTORIAL_PROGRESS_TOKEN"); }
	}

	/// <summary>
	/// Looks up the offer by product id and maps its IAP id to one of the five gem pack events; any
	/// other id returns null.
	/// </summary>
	public static UserAcquisitionEvent GetGemPack(string productId)
	{
		UserAcquisitionEvent eventToLog = null;
		OfferManager.OfferData offerData = MonoSingletonAuto<OfferManager>.Instance.GetOfferByIAP(productId);
		switch (offerData.iapID)
		{
			case "ttbgems01":
				eventToLog = GemPack1;
				break;
			case "ttbgems02":
				eventToLog = GemPack2;
				break;
			case "ttbgems03":
				eventToLog = GemPack3;
				break;
			case "ttbgems04":
				eventToLog = GemPack4;
				break;
			case "ttbgems05":
				eventToLog = GemPack5;
				break;
			default:
				break;
		}

		return eventToLog;
	}

	/// <summary>
	/// Returns the wrapped object itself, so revenue and parameters set through the methods below
	/// are on the event that gets tracked.
	/// </summary>
	public static implicit operator com.adjust.sdk.AdjustEvent(UserAcquisitionEvent value)
	{
		return value.adjustEvent;
	}

	/// <summary>
	/// Each setter forwards to the wrapped event and has no effect of its own.
	/// </summary>
	public void setRevenue(double amount, string currency)
	{
		adjustEvent.setRevenue(amount, currency);
	}

	public void addCallbackParameter(string key, string value)
	{
		adjustEvent.addCallbackParameter(key, value);
	}

	public void addPartnerParameter(string key, string value)
	{
		adjustEvent.addPartnerParameter(key, value);
	}

	public void setTransactionId(string transactionId)
	{
		adjustEvent.setTransactionId(transactionId);
	}
}
