/*
 * Holds the game's tuning constants, loads them from a server tweak file, and provides helpers
 * that read them. LoadData asks ServerDataManager for the tweak file and, in the callback,
 * deserializes it into the shared MetaConstsManager.metaConsts. It then logs a warning for each
 * public field with no matching key. ConcreteABTests and the conversion helpers, such as
 * TimeToHard, read that same static, so they depend on the callback having run first. MetaMessage
 * is one inbox message whose Strs slots mean different things per MsgType, and InboxStore files
 * these messages into one list per inbox group, keyed by InternalID.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using LitJson;
/// <summary>
/// Field names double as the top-level JSON keys of the tweak file: LoadData compares this type's
/// public instance field names with those keys, and ConcreteABTests walks the same fields by
/// reflection to resolve every MetaABTest value or array.
/// </summary>
public class MetaConsts
{
	public int tweakVersion;
	/// <summary>
	/// Like every MetaABTest field here, this value is passed to Init by ConcreteABTests, using the
	/// single random number drawn for that call.
	/// </summary>
	public MetaABTestString group;
	public EData.Efloat crew1XPPercentage;
	public EData.Efloat crew2XPPercentage;
	public int languageTextEntryMaxWordLength;
	public string[] languageSortedAvailableList;
	public float uiElementGenericFadeInDuration;
	public int totalMaxCommonCards;
	public int totalMaxRareCards;
	public int totalMaxEpicCards;
	public int totalMaxMythicCards;
	public int minutesPerGemConversion;
	public float bragBlockerDuration_Gacha;
	public float bragBlockerDuration_Generic;
	public float bragBlockerDuration_Mission;
	public float bragBlockerDuration_Property;
	public float bragBlockerDuration_PVP;
	public float bragBlockerDuration_Volcano;
	public float bragBlockerDuration_DailyLogin;
	public float bragBlockerDuration_Quest;
	public float bragBlockerDuration_InboxGift;
	public float bragBlockerDuration_PVPDailyStars;
	//  Cartels
	public int cartelMaxMembers;
	public bool[] cartelLeaderPermit;
	public bool[] cartelElderPermit;
	public bool[] cartelMemberPermit;
	public int cartelMaxNameLength;
	public int cartelMaxMottoLength;
	public int cartelMaxSearchLength;
	public string cartelCostToCreate2;
	public int cartelCreateMinPlayerTrophy;
	public int cartelCreateMaxPlayerTrophy;
	// this value is absolute number of trophies, if total has any gap above this then we want suggestions all below
	public int cartelCreateMinTrophyStep;
	public int cartelMinHeroLevel;
	public int cartelNumIcons;
	public int chatCartelMessagesRefresh_IntervalMin;
	public int chatCartelMessagesRefresh_IntervalMax;
	public int chatCartelMessagesRefresh_IntervalDelta;
	public int chatCartelMaxMessageCount;
	public int chatGlobalMessagesRefresh_IntervalMin;
	public int chatGlobalMessagesRefresh_IntervalMax;
	public int chatGlobalMessagesRefresh_IntervalDelta;
	public int chatGlobalMaxMessageCount;
	public int chatMaxMessageLength;
	public int chatNewPostCheck_IntervalMin;
	public int chatNewPostCheck_IntervalMax;
	public int chatNewPostCheck_IntervalDelta;
	public int chatLifetimeBanMinDays;
	public float chatCartelDelayBetweenHelpRequests;
	public float chatMaximumMessageTextHeight;
	public int inboxNewPostCheck_IntervalMin;
	public int inboxNewPostCheck_IntervalMax;
	public int inboxNewPostCheck_IntervalDelta;
	public float inboxUnreadMessageLifetime;
	public float inboxReadMessageLifetime;
	public bool inboxClientCheckMsgCriteria;
	public int inboxCartelLegacyInviteExpireHours;
	public float newsTimeLimitedMissionDuration;
	public int[] abilityCardMasteryColours;
	public int playerMaxNameLength;
	//  Player purchase of XP via IAP
	public string[] playerXPPurchaseItems;
	//  Player purchase of XP via Ad reward
	public string[] advertXPReward;
	public string watchAdvertReward;
	// Fuse zone
	public string fuseZone_exitLevel;
	public string[] shieldCostTime;
	public bool purchaseCloseNow;
	public int purchaseCleanupAfter;
	/// <summary>
	/// Breakpoint table read as flat pairs (input, output, input, output...). PieceWiseLinear takes
	/// the first input greater than the value, so inputs are expected to ascend. For TimeToHard and
	/// CoolTimeToHard the inputs are seconds, and for the next four tables they are commodity
	/// amounts.
	/// </summary>
	public int[] timeToHard;
	public int[] coolTimeToHard;
	public int[] goldToHard;
	public int[] oilToHard;
	public int[] elixirToHard;
	public int[] medalToHard;
	/// <summary>
	/// In seconds: TimeToHard returns 0 for any duration that, rounded up to whole seconds, falls
	/// below this, without consulting timeToHard.
	/// </summary>
	public int freeUpgradeTime;
	public int buttonMostPopular;
	public int buttonBestValue;
	public string[] defaultDestructionDecks;
	public string[] filterRewardCards;
	public string[] filterRewardCards_ForceIn;
	public string[] filterRewardCards_ForceOut;
	public string[] filterRewardCards_includeMissionRewards;
	public bool syncOneSignalLang;
	public bool enableSdkAdjust;
	public string[] comebackNotifText;
	public float[] comebackNotifDays;
	public string[] serverNotifsText;
	public int serverNotifsEnabled;
	public int[] serverNotifsUIOrder;
	public int defaultNotifFlags;
	public float rewardBargeNotifHours;
	public int pendingEventNotifCount;
	public int enableEventEndedNotif;
	public float pvpShieldNotifWarnSeconds;
	public bool savePopupsEnabled;
	public bool savePopupAfterPurchase;
	public bool savePopupAfterLevelUp;
	public int[] savePopupAtLevelUps;
	public int savePopupLevelIncrement;
	public float savePopupInitialDelay;
	public float savePopupMainMenuDelay;
	public float savePopupIntervalHours;
	public string appUpdateURL;
	public string appRateURL_iOS;
	public string optionsURL_Facebook;
	public string optionsURL_FAQ;
	public string optionsURL_Forums;
	public string optionsURL_Instagram;
	public string optionsURL_Mobcrush;
	public string optionsURL_PrivacyPolicy;
	public string optionsURL_TermsOfService;
	public string optionsURL_Twitch;
	public string optionsURL_Twitter;
	public string optionsURL_Updates;
	public string optionsURL_YouTube;
	public string options_FacebookApp;
	public string options_ReportEmail;
	public string optionsURL_ZenDeskReport;
	public int optionsHAS_VisibilityMask;
	public float optionsSSDuration;
	public int raidSyncFrequency;
	public string tutorialMissionUID;
	public int doMarmitePromptAtLevel;
	public string[] devCapsOverride;
	public int devCapsMemDefaultYearMin;
	public int devCapsMemDefaultYearMid;
	public int devCapsMemDefaultLevelMin;
	public int devCapsMemDefaultLevelMid;
	public int devCapsMemDefaultLevelMax;
	public int devCapsPerfDefaultYearMin;
	public int devCapsPerfDefaultYearMid;
	public int devCapsPerfDefaultLevelMin;
	public int devCapsPerfDefaultLevelMid;
	public int devCapsPerfDefaultLevelMax;
	public int deviceSettings_LowMemFSDivisor;
	public string[] deviceSettings_gameLODBiasLevels;
	public bool dumpCardIcons_512;
	public bool dumpCardIcons_1Gb;
	public float uiSpinnerVisDelay;
	public float commodityCycleDelay;
	public int minLevelForLevelAnimationOptions;
	public int minLevelForSquadMode;
	public int minLevelForGachaMode;
	public bool gameCenterAppPrompt;
	public float gameCenterPostScoreTimeout;
	public bool allowGoogleSignOut;
	public int GPGCacheEnable;
	public int amazonLoginStrategy;
	public float amazonToastTimeout;
	public float amazonSignInTimeout;
	public bool showProfileStatusDialogToConnect;
	public bool showProfileStatusDialogToDisconnect;
	public string[] socialAchievements;
	public string[] socialLeaderboards;
	public string loadPolicy;
	// The AssetManager strives to not use a WWW loader method at runtime, so we yell if it needs to fall back
	public bool assetManagerThrowOnNullBundle_FILE;
	public bool assetManagerfallbackToWWWLoader;
	public string[] assetFallbacks;
	public float uiSortIndex;
	public bool enableTimeModificationCheck;
	public bool enableTimeModificationCheck_PVP;
	public float timeModificationThresholdSeconds;
	public int pvpChooseAttackTime;
	public int pvpAttackTime;
	public int pvpHeartbeatTime;
	public int pvpGraceTime;
	public string[] pvpNewEnemyShuffleCost2;
	public float pvpProduceMult;
	public float pvpHQShare2;
	public int pvpShieldTimeUITolerance;
	public bool pvpEnemyCostFromLeague;
	public int pveAttackTime;
	public int pvpShieldWarningPromptTime;
	public int pvpSpinsPerUnload;
	// Client version of mission has to match with server version for that mission otherwise it will not be available to play same server and client version of mission always use 1
	// this is a list of all mission versions that should not be treated as valid
	public string[] excludeClientMissionVersions;
	public bool processConnectivity;
	public float retryConnectivityDelay;
	public string[] rewardForRedeem;
	public string[] rewardForInvite;
	public int inviteRewardAtLevel;
	public int inviteCodeLength;
	public float inviteMediaWaitTimeout;
	public int inviteEnabledSocialPlatformsMask;
	public string inviteAppLink;
	public string inviteFBPostImage;
	public int routeGenerationVersion = 1;
	public bool routeDataResetOnFormatError = true;
	public float followRouteMinTime = 1.0f;
	public float followRouteMaxTime = 2.0f;
	public float buildingFocusBlendInTime = 2.0f;
	public float buildingFocusBlendOutTime = 1.0f;
	public float commodityProductionInterval = 60.0f;
	// Client only tunings
	public int poslInd0;
	public string rlogIp;
	public int rlogPort;
	public string[] rlogIds;
	public float rlogThreshold;
	public string[] rlogInclude;
	public string[] rlogExclude;
	public int rlogFlags;
	public int rlogQSize;
	public int rlogQDrain;
	public string[] rlogTestAdrs;
	public bool enableVideoAd;
	public bool enableVideoAd_512;
	public bool dumpResourcesVideoAd_1Gb;
	public bool dumpResourcesVideoAd_512;
	public bool enableOneSignal;
	public string[] loadingScreenMap;
	public EData.Eint inactivityTimeOutSeconds;
	public EData.Ebool inactivityTouchFirst;
	public string offerContentURL;
	public float leaderboardsValidDuration_Leaderboard;
	public float leaderboardsValidDuration_League;
	public string[] leaderboardsContentList;
	public string[] leaderboardsHOF_Content;
	public int leaderboardsNotifyVersion_HallOfFame;
	public string[] leaderboardsCartelTrophyRewards;
	public int leaderboardsCartelTrophyNumber;
	public int leaderboardsMinPlayerVisibilityLevel;
	public MetaABTestString offerIAP_Trigger;
	public MetaABTestInt offerIAP_DurationInMinutes;
	public MetaABTestString offerIAP_ProductID;
	public MetaABTestString[] offerIAP_DailyRewards;
	public MetaABTestString offerIAP_FinalReward;
	public MetaABTestInt offerIAP_CostSavingPercentage;
	public bool enableNewOfferSystem;
	public bool enableInterstitials;
	public bool enableInterstitialSpotFreeChest;
	public bool enableInterstitialSpotPVPBoat;
	public bool enableInterstitialSpotExitLevel;
	public List<string> liveOffers;
	public string interstitialProxyAd;
	public string interstitialProxyAd_ExitLevel;
	public bool showPrintFactory_iOS;
	public bool showPrintFactory_Android;
	public float dailyLoginMinHours;
	public float dailyLoginMinProgression;
	public float dailyLoginSwipeIncrement;
	public float dailyLoginSwipeDecrement;
	public float dailyLoginSwipeDistanceInches;
	/// <summary>
	/// Same flat input/output pair layout as timeToHard, but as floats; AbilityWeaponScalingRemap
	/// returns the interpolated value without rounding.
	/// </summary>
	public float[] abilityWeaponScalingRemap;
	public bool constantRewardsActive;
	public string[] constantRewardsVisibilityCriteria;
	public int rbaseSpinFrequency;
	public MetaABTestFloat damagePlayerScale;
	public MetaABTestFloat damageEnemyScale;
	public EData.Estring[] damageElementNames;
	public EData.Eint[] damageRedFactors;
	public EData.Eint[] damageBlueFactors;
	public EData.Eint[] damageGreenFactors;
	public EData.Eint[] damagePurpleFactors;
	public EData.Eint[] damageYellowFactors;
	public EData.Efloat goldSquadAttackBoost;
	public EData.Efloat goldSquadHPBoost;
	public EData.Eint[] damageToStars;
	public string missionUID_pvpBaseTest;
	public string missionUID_remoteBaseTest;
	public string missionUID_pvpEnemy;
	public string missionUID_rBaseEnemy;
	public string missionUID_rBaseTest;
	public string[] missionUID_FreeShufflePath;
	public string[] missionUID_NoAdResourceBoost;
	public List<string> missionUID_excludeFilter;
	public List<string> missionUID_VIP; // Has to be null by default so JSON usage is apparent
	// Gacha data is retrieved from a static serveside CDN via GachaManager
	public string[] gachaPackTypes_Premium;
	public string[] gachaPackTypes_Free;
	public string gachaContentURL;
	public string questEventContentURL;
	public bool profTransferEnabled;
	public bool profTransferMakeBackup;
	public int profTransferSourceRoleMinLevel;
	public int profTransferSourceRoleMaxLevel;
	public int profTransferTargetRoleMinLevel;
	public int profTransferTargetRoleMaxLevel;
	public string[] profTransferPeekList;
	public string[] squadGroupList;
	public string[] squadGroupListSortFields;
	public int[] squadFullCard_ForcePose0;
	public int[] squadFullCard_ForcePose1;
	public int[] squadFullCard_ForcePose2;
	public int[] squadFullCard_ForceReducedScale;
	public int[] squadFullCard_ForceRotation;
	public float squadHPScalePerPrestige;
	public float squadAPScalePerPrestige;
	public string[] squadGeneralSpinBuffCost;
	public int advertCoolReduction;
	public int maxGeneralBuffs;
	public float squadEnableDragDelay;
	public string squadVisibleCardIndices;
	public string[] skillTreeReclaimCost;
	public int troopMaxRequestMessageLength;
	public string[] donateTroopRewards;
	public int donateTroopLimit;
	public string[] troopDonateList;
	public int troopDelayBetweenServerChecks;
	public string[] troopForcePose;
	public string[] warFactroyResearchList;
	public string[] confirmationCommoditySpend;
	public int confirmationArchUnlockHexPrompt;
	public float swipeMinDragDistance;
	public float swipeMinSwipeDistance;
	public float swipeMinSwipeSpeed;
	public bool screenCaptureEnabled;
	public bool screenBroadcastEnabled;
	public bool oskEnablePreload;
	public int homeBaseMaxPossibleATK;
	public int homeBaseMaxPossibleHP;
	public int buildingGlobalMaxLimit;
	public string[] buildingTypeFilters;
	public int buildingOverloadTime;
	public string buildingInfoBoosterColour;
	public string buildingInfoAttributeColour;
	public int advertTimeReduction;
	public float[] turretRangeColour;
	public string[] rewardHUDFilterResource;
	public string[] rewardHUDFilterLootTypes;
	public string[] rewardHUDAtlasMapping;
	public string[] routeGenerationSettings;
	public bool routeDataNewFormat = false;
	public bool routeForcedShuffleAnalyticsEvent = false;
	public bool alwaysUseRestrictedBuildingSet = false;
	public float routeShuffleFlushInterval = 5.0f;
	public float landscapingFlushInterval = 5.0f;
	public int landscapingFlushMaxRequests = 10;
	public float commodityCollectionFlushInterval = 1f;
	public string[] hitPointsToMedals;
	public MetaABTestString[] dailyLoginRewards;
	public MetaABTestString[] dailyLoginRewardHints;
	public float advertPvEResourceBoost;
	public float advertPvPResourceBoost;
	public MetaABTestBool enablePushLoginRewards;
	public int pushLoginRewardRepeatHours;
	public MetaABTestInt pushLoginRewardNotifyMissedCycles;
	public MetaABTestInt pushLoginRewardNumNotifications;
	public MetaABTestInt retentionPullRewardNumNotifications;
	public int dailyStarsNeeded;
	public int freeGemsDurationInMinutes;
	public int freeGemsMissionWinsRequired;
	public int bargeMax;
	public long eventInhibitMask;
	public long eventThrottleMask;	// bit 32 is the regular event mask, the other bits are the event type enumerations (bit 2 == 1 is wwwpost type ..)
	public float eventThrottle;
	public bool eventCpTutOnly;
	public int feedbackLen;
	public string[] themeNames;
	public string[] themeKeys;
	public string defaultTheme;
	public string defaultThemePVP;
	public string defaultThemePVE;
	public List<string> validThemesPVP;
	public List<string> validThemesPVE;
	public List<string> themeAttributes;
	public List<string> weatherAttributeMap;
	//  Layouteditor stuff
	public bool layoutEditorEnabled;
	public int layoutEditorUnlockLevel;
	// misc
	public string actiIndStr;
	public string[] onboardingDefaultSkins;
	public string[] onboardingSquadSelection;
	public float onboardingPickSquadMaxHP;
	public float onboardingPickSquadMaxATK;
	public int minSquadLevelNagInterval;
	public int minSquadPromoteNagInterval;
	public int minHeroPointsNagInterval;
	public int minGachaNagInterval;
	public int minGoldNagInterval;
	public int minEmptyPathNagInterval;
	public int minInboxNagInterval;
	public int minAnyNagInterval;
	public int disableNagsHeroLevel;
	public string[] missionTutorials;
	public string[] cdnRootURLArray;
	public int cdnSwitchRetryCount;
	public string[] appIDPatchVersionMap;
	public float carrierDataCheckLimitMb;
	public MetaABTestString[] abMsgKeys;
	public float aimAboveOff;
	public float aimAboveOn;
	public float minimumCollapseDropRate;
	public float collapseDropTime;
	public string[] splashHintKeys; //  These are the only 100% guaranteed loaded keys for loading hint text
	public int splashHintDelay;
	// Fabric (Digits + Answers)
	public bool fabricLogs;
	public bool fabricKeys;
	/// <summary>
	/// Field names that LoadData leaves out of its missing-field warning; the list itself comes
	/// from the tweak data, so it applies only after that data is deserialized.
	/// </summary>
	public string[] tweakWarnIgnoreFields;
	public string[] extraSnapshotFilters;
}
/// <summary>
/// Static access point for the loaded constants, plus piecewise-linear conversions that turn
/// durations or commodity amounts into a hard-currency cost.
/// </summary>
public static class MetaConstsManager
{
	/// <summary>
	/// Stays unset until the LoadData callback assigns it, and each completed load replaces the
	/// whole object. Every other member of this class dereferences it.
	/// </summary>
	public static MetaConsts	metaConsts;

	public static int EnumerateData()
	{
		return 1;
	}
	
	public static void LoadData()
	{
		// Combines the current UTC tick count with a random int from 1 up to int.MaxValue by XOR,
		// and hands the result to EData.ECtrl before the tweak file is requested.
		EData.ECtrl.SetData(DateTime.UtcNow.Ticks ^ new System.Random().Next(1, int.MaxValue));
		// metaConsts is assigned only inside this callback, so code that reads it must run after
		// RequestDataFile has delivered the data.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(MonoSingletonAuto<ProfileManager>.Instance.CreateTweakFileName(), delegate(string data)
		{
			metaConsts = EPSJson.ToObject<MetaConsts>(data, EPSJson.JsonLib.LitJson);
			// The text is parsed a second time as a raw JsonData tree, because the typed object
			// cannot show which keys were actually present.
			var jd = JsonMapper.ToObject(data);
			// LitJson's JsonData implements IDictionary, so its Keys are the top-level key names
			// of the tweak object.
			ICollection<string> jsonTweakNames = (ICollection<string>)((System.Collections.IDictionary)jd).Keys;
			List<string> metaTweakNames = typeof(MetaConsts).GetFields(BindingFlags.Public | BindingFlags.Instance).Select(x => x.Name).ToList();
			// Field names with no matching key, sorted by name. Keys present in the JSON but
			// absent from MetaConsts are not reported. Example: if both bargeMax and aimAboveOn
			// are absent, the warnings come out as aimAboveOn, then bargeMax.
			List<string> diffOtherEmptyInJson = metaTweakNames.Except(jsonTweakNames).OrderBy(x => x).ToList();

			foreach (string diff in diffOtherEmptyInJson)
			{
				if (!metaConsts.tweakWarnIgnoreFields.Contains(diff))
				{
					UnityEngine.Debug.LogWarning($"MetaConst field {diff} is missing in Tweaksheet!");
				}
			}
		});
	}
	
	/// <summary>
	/// Resolves every A/B-tested constant against one random number drawn once per call. Fields of
	/// type MetaABTest get Init directly; fields holding an array of MetaABTest get Init on each
	/// element. Other fields are left alone. Requires metaConsts to be loaded.
	/// </summary>
	public static void ConcreteABTests()
	{
		// A single draw is shared by all fields, so the tests are resolved together from one
		// value.
		float randomNum = MonoSingletonAuto<ProfileManager>.Instance.Random();
		foreach (FieldInfo field in typeof(MetaConsts).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			MetaABTest abField = (field.GetValue(metaConsts) as MetaABTest);
			if (abField != null)
			{
				abField.Init(randomNum);
			}
			else
			{
				// Array fields such as dailyLoginRewards, offerIAP_DailyRewards and abMsgKeys are
				// reached here, because the single-object cast above yields null for them.
				MetaABTest[] abFieldArray = (field.GetValue(metaConsts) as MetaABTest[]);
				if (abFieldArray != null)
				{
					foreach (var el in abFieldArray)
					{
						el.Init(randomNum);
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps value linearly from the valMin→valMax span onto numMin→numMax. Swapping both ends
	/// together gives the same result, which is why PieceWiseLinear can pass the upper breakpoint
	/// as valMin.
	/// </summary>
	private static float Lerp(float valMin, float valMax, float numMin, float numMax, float value)
	{
		float diff = valMax - valMin;
		float result = ((value - valMin) / diff);
		return ((numMax - numMin) * result) + numMin;
	}

	/// <summary>
	/// Scans the pairs for the first input greater than value and interpolates between it and the
	/// previous pair. Example: ranges {0,0, 60,1, 3600,20} and value 1800 stop at 3600; Lerp(3600,
	/// 60, 20, 1, 1800) gives 20 + (1−20)·((1800−3600)/(60−3600)) ≈ 10.34. A value equal to a
	/// breakpoint input moves on to the next segment.
	/// </summary>
	private static float PieceWiseLinear(int value, int[] ranges)
	{
		for (int idx = 0; idx < ranges.Length; idx += 2)
		{
			if (ranges[idx] > value)
			{                
				return Lerp(ranges[idx], ranges[idx - 2], ranges[idx + 1], ranges[idx - 1], value);
			}
		}
		// Reached when no input exceeds value, that is, when value is at or beyond the last
		// breakpoint; callers that round with CeilToInt then get -1.
		return -1;
	}

	/// <summary>
	/// Float counterpart of the int overload, with the same pair layout and the same -1 result past
	/// the last breakpoint.
	/// </summary>
	private static float PieceWiseLinear(float value, float[] ranges)
	{
		for (int idx = 0; idx < ranges.Length; idx += 2)
		{
			if (ranges[idx] > value)
			{
				return Lerp(ranges[idx], ranges[idx - 2], ranges[idx + 1], ranges[idx - 1], value);
			}
		}
		return -1.0f;
	}

	/// <summary>
	/// Converts a remaining duration to a hard-currency cost. Seconds are rounded up first, so 90.2
	/// s counts as 91. Anything under freeUpgradeTime costs 0; otherwise the timeToHard curve is
	/// applied and rounded up, so 10.34 becomes 11.
	/// </summary>
	public static int TimeToHard(TimeSpan span)
	{
		int secs = UnityEngine.Mathf.CeilToInt((float)span.TotalSeconds);
		if (secs < metaConsts.freeUpgradeTime) { return 0; }
		float time = PieceWiseLinear(secs, metaConsts.timeToHard);
		return UnityEngine.Mathf.CeilToInt(time);
	}
	
	/// <summary>
	/// Same as TimeToHard but without the free threshold: every duration, however short, goes
	/// through coolTimeToHard.
	/// </summary>
	public static int CoolTimeToHard(TimeSpan span)
	{
		int secs = UnityEngine.Mathf.CeilToInt((float)span.TotalSeconds);
		float time = PieceWiseLinear(secs, metaConsts.coolTimeToHard);
		return UnityEngine.Mathf.CeilToInt(time);
	}
	
	/// <summary>
	/// Interpolated cost is rounded up, so any fractional cost charges a whole extra unit.
	/// GoldToHard, OilToHard, ElixirToHard and MedalToHard differ only in the table they read.
	/// </summary>
	public static int GoldToHard(int value)
	{
		return UnityEngine.Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.goldToHard));
	}
	
	public static int OilToHard(int value)
	{
		return UnityEngine.Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.oilToHard));
	}
	
	public static int ElixirToHard(int value)
	{
		return UnityEngine.Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.elixirToHard));
	}

	public static int MedalToHard(int value)
	{
		return UnityEngine.Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.medalToHard));
	}

	/// <summary>
	/// Chooses the conversion table by commodity key. All five medal colours share medalToHard. Any
	/// other key logs an error and returns 0.
	/// </summary>
	public static int CommodityToHard(string commodity, int value)
	{
		switch (commodity)
		{
		case "commodityGold":
			return GoldToHard(value);
		case "commodityOil":
			return OilToHard(value);
		case "commodityElixir":
			return ElixirToHard(value);
		case "commodityMedalRed":
		case "commodityMedalGreen":
		case "commodityMedalBlue":
		case "commodityMedalYellow":
		case "commodityMedalPurple":
			return MedalToHard(value);
		default:
			DebugLog.Error("Missing handling of commodity in switch statement : " + commodity);
			break;
		}
		return 0;
	}
	
	public static float AbilityWeaponScalingRemap(float mult)
	{
		return PieceWiseLinear(mult, metaConsts.abilityWeaponScalingRemap);
	}
}
/// <summary>
/// One inbox message as held on the client. The meaning of each Strs slot depends on MsgType, and
/// Flags packs both the inbox group and an auto-action bit.
/// </summary>
public class MetaMessage
{
	public MetaID			InternalID;
	public ServerTime		TimeStamp;
	public ServerTime		OpenedDate;
	public ServerTime		ExpireDate;
	public ServerTime		ClaimDate;
	public MetaMessageType	MsgType;
	/// <summary>
	/// Slot layout by type: for cartel invite, accept and deny, [0] is the cartel name and [2] the
	/// profile ID. For requested and advert cards, [0] is the card. For a private chat invite, [0]
	/// is the name and [1] the profile ID. For a lost RBase, slots [0]..[2] are used.
	/// </summary>
	public MetaUTF8String[]	Strs;
	/// <summary>
	/// Low four bits hold the inbox group and bit 4 holds the auto-action flag. Example: Flags 18
	/// (binary 10010) gives InboxGroup 2 (News) and AutoAction true.
	/// </summary>
	public int				Flags;
	public MetaUTF8String	Criteria;

	/// <summary>
	/// AutoActionBit reuses the value of InboxGroupNumBits, so the auto-action flag sits directly
	/// above the four group bits and AutoActionMask equals 16.
	/// </summary>
	enum Flag
	{
		InboxGroupNumBits	= 4,
		AutoActionBit		= InboxGroupNumBits,
		InboxGroupMask		= (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3),
		AutoActionMask		= (1 << AutoActionBit),
	}

	public enum InBoxGroup
	{
		Default,
		Rewards,
		News,
		TotalGroups,
	}

	/// <summary>
	/// Returns the profile ID from the slot used by this message type. Any type not listed throws
	/// NotImplementedException, so callers must check MsgType first.
	/// </summary>
	public MetaID ProfileID()
	{
		switch(MsgType)
		{
		case MetaMessageType.MsgTypeCartelJoinAccept:
		case MetaMessageType.MsgTypeCartelJoinDeny:
			return new MetaID((string)Strs[2]);
		case MetaMessageType.MsgTypePrivateChatInvite:
			return new MetaID((string)Strs[1]);
		default:
			throw new NotImplementedException(MsgType+" does not have a profileID");
		}
	}

	/// <summary>
	/// Valid only for the three cartel message types; any other type throws.
	/// </summary>
	public string CartelName()
	{
		switch(MsgType)
		{
		case MetaMessageType.MsgTypeCartelInvite:
		case MetaMessageType.MsgTypeCartelJoinAccept:
		case MetaMessageType.MsgTypeCartelJoinDeny:
			return Strs[0].text;
		default:
			throw new NotImplementedException(MsgType+" does not have a cartel name");
		}
	}

	/// <summary>
	/// Valid only for requested-card and advert-card messages; any other type throws.
	/// </summary>
	public string Card()
	{
		switch(MsgType)
		{
		case MetaMessageType.MsgTypeRequestedCard:
		case MetaMessageType.MsgTypeAdvertCard:
			return Strs[0].text;
		default:
			throw new NotImplementedException(MsgType+" does not have a card");
		}
	}

	/// <summary>
	/// Valid only for private chat invites; any other type throws.
	/// </summary>
	public string ProfileName()
	{
		switch(MsgType)
		{
		case MetaMessageType.MsgTypePrivateChatInvite:
			return Strs[0].text;
		default:
			throw new NotImplementedException(MsgType+" does not have a name");
		}
	}

	/// <summary>
	/// A message with no ExpireDate never expires.
	/// </summary>
	public bool HasExpired()
	{
		if(ExpireDate == null)
		{
			return false;
		}
		return ExpireDate.IsInThePast();
	}

	public bool AutoAction
	{
		get { return ((Flags & (int)Flag.AutoActionMask) != 0); }
	}

	/// <summary>
	/// Can yield any value from 0 to 15, although InBoxGroup defines only three groups; InboxStore
	/// files out-of-range values under Default.
	/// </summary>
	public int InboxGroup
	{
		get { return (Flags & (int)Flag.InboxGroupMask); }
	}

	/// <summary>
	/// Builds a multi-line text dump of the message. The type-specific part calls the throwing
	/// accessors only for the types those accessors accept, so it does not throw for those types.
	/// NewCard and NewText print every Strs entry.
	/// </summary>
	public override string ToString()
	{
		string res = string.Empty;
		switch(MsgType)
		{
		case MetaMessageType.MsgTypeCartelInvite:
			res += "Invite to join a cartel\n";
			break;
		case MetaMessageType.MsgTypePrivateChatInvite:
			res += "Invite to private chat\n";
			break;
		}
	
		res += ("Date\n" + TimeStamp + "\n");
		res += ("Opened date\n" + OpenedDate + "\n");
		if(ExpireDate != null)
		{
			// An expired message shows only "<EXPIRED>"; the expiry date itself is printed only
			// while it is still in the future.
			res += (HasExpired()?"<EXPIRED>\n":"Expire date\n" + ExpireDate + "\n");
		}
		if(ClaimDate != null)
		{
			res += "Claim date\n" + ClaimDate + "\n";
		}
		if(Criteria != null)
		{ 
			res += "Criteria\n" + (string)Criteria + "\n";
		}
		res += MsgType + "\n";
		res += "Group " + InboxGroup + "\n";
		switch(MsgType)
		{
		case MetaMessageType.MsgTypeCartelInvite:
			res += string.Format("Please join my cartel\n{0}",CartelName());
			break;
		case MetaMessageType.MsgTypeCartelJoinAccept:
			res += string.Format("Accepted into cartel\n{0}\nBy\n{1}",CartelName(),ProfileID());
			break;
		case MetaMessageType.MsgTypeCartelJoinDeny:
			res += string.Format("Denied from cartel\n{0}\nBy\n{1}",CartelName(),ProfileID());
			break;
		case MetaMessageType.MsgTypeRequestedCard:
			res += string.Format("Got a requested card\n{0}",Card());
			break;
		case MetaMessageType.MsgTypeAdvertCard:
			res += string.Format("Reward for watching advert\n{0}",Card());
			break;
		case MetaMessageType.MsgTypeNewCard:
		case MetaMessageType.MsgTypeNewText:
			res += "Auto Action " + AutoAction + "\n";
			foreach(MetaUTF8String str in Strs)
			{
				res += (string)str + "\n";
			}
			break;
		case MetaMessageType.MsgTypePrivateChatInvite:
			res += string.Format("Please chat with me\n{0}\n{1}",ProfileName(),ProfileID().ToString());
			break;
		case MetaMessageType.MsgTypeRBaseTakeOver:
			res += string.Format("Rbase {0} has new owner\n",Strs[0].text);
			res += "Auto Action " + AutoAction + "\n";
			break;
		case MetaMessageType.MsgTypeLostRBase:
			res += string.Format("Lost Rbase {0} to {1} of {2}\n",Strs[0].text,Strs[1].text,Strs[2].text);
			break;
		}
		return res;
	}
}
/// <summary>
/// Keeps messages in one list per InBoxGroup, with lookups done by a linear scan comparing
/// InternalID.
/// </summary>
public sealed class InboxStore
{
	/// <summary>
	/// Indexed by group number and sized to TotalGroups; each slot is filled with its own list in
	/// the constructor.
	/// </summary>
	List<MetaMessage>[] inboxes;
	/// <summary>
	/// A single instance is handed out for every out-of-range group request.
	/// </summary>
	List<MetaMessage> emptyList = new List<MetaMessage>();

	public InboxStore()
	{
		inboxes = new List<MetaMessage>[(int)MetaMessage.InBoxGroup.TotalGroups];
		for(int idx = 0; idx < inboxes.Length; ++idx)
		{
			inboxes[idx] = new List<MetaMessage>();
		}
	}

	/// <summary>
	/// Returns the store's live list, not a copy, so changes a caller makes to it change the inbox.
	/// Group numbers at or past TotalGroups get the shared empty list.
	/// </summary>
	public List<MetaMessage> GetMessages(int group)
	{
		if(group >= inboxes.Length)
		{
			return GetEmptyList();
		}
		return inboxes[group];
	}

	/// <summary>
	/// Adding a message whose InternalID is already in the target group replaces it in place,
	/// keeping its position. An out-of-range group is redirected to Default before the lookup.
	/// </summary>
	public void AddMessage(MetaMessage msg)
	{
		int group = msg.InboxGroup;
		if(group >= inboxes.Length)
		{
			group = (int)MetaMessage.InBoxGroup.Default;
		}
		int index;
		// The duplicate check looks only at the target group, so a message with the same ID
		// already in another group is left there as well.
		if(FindMessageIndex(msg.InternalID,group,out index))
		{
			inboxes[group][index] = msg;
		}
		else
		{
			inboxes[group].Add(msg);
		}
	}

	/// <summary>
	/// Removes only the first match found, checking groups in index order; an unknown ID is
	/// ignored.
	/// </summary>
	public void RemoveMessage(MetaID uid)
	{
		int group;
		int index;
		if(FindMessageGroupIndex(uid,out group, out index))
		{
			inboxes[group].RemoveAt(index);
		}
	}

	/// <summary>
	/// Returns null when no group holds the ID.
	/// </summary>
	public MetaMessage FindMessage(MetaID uid)
	{
		int group;
		int index;
		if(FindMessageGroupIndex(uid,out group, out index))
		{
			return inboxes[group][index];
		}
		return null;
	}

	/// <summary>
	/// Checks groups in order from 0 and stops at the first hit. Both outputs stay -1 when nothing
	/// matches.
	/// </summary>
	bool FindMessageGroupIndex(MetaID uid,out int group,out int index)
	{
		group = -1;
		index = -1;
		for(int grp = 0; grp < inboxes.Length; ++grp)
		{
			if(FindMessageIndex(uid,grp,out index))
			{
				group = grp;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Compares IDs with ==, so the match follows whatever equality MetaID's operator provides.
	/// </summary>
	bool FindMessageIndex(MetaID uid,int group,out int index)
	{
		index = -1;
		var msgs = inboxes[group];
		for(int idx = 0; idx < msgs.Count; ++idx)
		{
			if(msgs[idx].InternalID == uid)
			{
				index = idx;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clears the shared list if a caller added items to it earlier, so each out-of-range request
	/// starts out empty.
	/// </summary>
	List<MetaMessage> GetEmptyList()
	{
		if(emptyList.Count > 0)
		{
			emptyList.Clear();
		}
		return emptyList;
	}
}
