using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LitJson;
using log4net;
using UnityEngine;
using Data;

/// <summary>
/// The player's state on the metagame server: logs in, loads the boot files, and keeps the profile and
/// cards that every reply of the server carries.
/// </summary>
public partial class ProfileManager : MonoSingletonAuto<ProfileManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(ProfileManager));

	public enum LogInStatus
	{
		NotStarted,
		InProgress,
		Complete,
		Ended,
		UserCancel,
		ReportFailed,
	}

	public class CurrencyStats
	{
		public int Gold;
		public int Gems;
	}

	/// <summary>
	/// The data files each boot file group loads, through each holder's LoadData.
	/// </summary>
	private static readonly Dictionary<string, Action[]> bootFileLoaders = new Dictionary<string, Action[]> {
		{ "Boot1", new Action[] {
			MetaConstsManager.LoadData,
			() => MonoSingletonAuto<CardDefinitionManager>.Instance.LoadData(),
			() => DataStore.Instance.LoadData(),
			() => StoreContentManager.Instance.LoadData(),
			() => ZeusAssetManifestManager.Instance.LoadData(),
			() => MonoSingletonAuto<MetaPurchaseManager>.Instance.LoadData(),
			() => MonoSingletonAuto<OfferManager>.Instance.LoadData(),
			() => ArenaController.Instance.LoadData(),
			() => MonoSingletonAuto<Analytics>.Instance.LoadData(),
		} },
	};

	static ProfileManager()
	{
		JsonMapper.RegisterImporter<string, MetaID>(id => new MetaID(id));
		JsonMapper.RegisterImporter<int, ServerTime>(seconds => new ServerTime(seconds));
		JsonMapper.RegisterImporter<long, ServerTime>(seconds => new ServerTime(seconds));
		JsonMapper.RegisterImporter<double, float>(value => (float)value);
	}

	public LogInStatus logInStatus = LogInStatus.NotStarted;
	/// <summary>
	/// Social sign-in does not log in to the server here, so no login is a first social one.
	/// </summary>
	public bool WasFirstSocialLogin;
	public event Action<Profile> ProfileUpdated;

	private List<string> bootFileGroups = new List<string>();
	private readonly List<string> loadedBootFileGroups = new List<string>();
	private Profile profile;
	private List<MetaCard> cards = new List<MetaCard>();
	private TimeSpan serverTimeOffset;
	private string analID;
	private int loginCount;
	private float roll;

	public void SetBootFileGroups(List<string> groups)
	{
		bootFileGroups = groups;
	}

	/// <summary>
	/// Marks every group unloaded, so the next WaitForInit loads them again.
	/// </summary>
	public void ResetBootFileGroups()
	{
		loadedBootFileGroups.Clear();
	}

	/// <summary>
	/// Logs in as the UID on file, or as a new guest whose UID is then stored (InProgress), loads the
	/// boot file groups not loaded yet and the post box (Complete), and ends at Ended; any server error
	/// ends it at ReportFailed.
	/// </summary>
	public IEnumerator WaitForInit()
	{
		ServerDataManager server = MonoSingletonAuto<ServerDataManager>.Instance;
		server.ClearServerError();
		logInStatus = LogInStatus.InProgress;

		bool done = false;
		bool failed = false;
		var args = new JsonData();
		args["ClientVersion"] = (string)GetClientVersion();
		Send("Login", args, reply =>
		{
			server.UID = (string)reply["UID"];
			analID = (string)reply["AnalID"];
			loginCount = (int)reply["LoginCount"];
			roll = float.Parse(reply["Roll"].ToJson(), CultureInfo.InvariantCulture);
		}, error =>
		{
			failed = error;
			done = true;
		});
		while (!done)
		{
			yield return null;
		}
		if (failed)
		{
			logInStatus = LogInStatus.ReportFailed;
			yield break;
		}
		Logger.InfoFormat("Logged in as {0}", server.UID);
		logInStatus = LogInStatus.Complete;

		foreach (string group in bootFileGroups.Except(loadedBootFileGroups).ToList())
		{
			foreach (Action load in bootFileLoaders[group])
			{
				load();
			}
			loadedBootFileGroups.Add(group);
		}
		// The post box, with the global post, so the boot finds the news.
		RequestGlobalPost(null);
		RequestPostBox(null);
		while (server.RequestsInQueue() > 0)
		{
			yield return null;
		}
		if (server.GetErrorType() != ServerDataManager.ServerErrorType.NONE)
		{
			logInStatus = LogInStatus.ReportFailed;
			yield break;
		}
		MetaConstsManager.ConcreteABTests();
		logInStatus = LogInStatus.Ended;
	}

	/// <summary>
	/// Sends an operation; a good reply replaces the profile, the cards and the server clock and raises
	/// ProfileUpdated before onReply and callback run.
	/// </summary>
	private void Send(string operation, JsonData args, Action<JsonData> onReply, Action<bool> callback)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.Request(operation, args, reply =>
		{
			serverTimeOffset = new ServerTime(long.Parse(reply["Time"].ToJson())).Time() - DateTime.UtcNow;
			profile = JsonMapper.ToObject<Profile>(reply["Profile"].ToJson());
			cards = TrackCards(cards, JsonMapper.ToObject<List<MetaCard>>(reply["Cards"].ToJson()));
			if (onReply != null)
			{
				onReply(reply);
			}
			if (ProfileUpdated != null)
			{
				ProfileUpdated(profile);
			}
		}, callback);
	}

	public void RequestProfile(Action<bool> callback)
	{
		Send("Profile", new JsonData(), null, callback);
	}

	/// <summary>
	/// Stores the tutorial stage the player has reached.
	/// </summary>
	public void RequestUpdateTutorialStage(int stage, Action<bool> callback)
	{
		var args = new JsonData();
		args["Stage"] = stage;
		Send("TutorialStage", args, null, callback);
	}

	public Profile GetProfile()
	{
		return profile;
	}

	public DateTime GetServerTime()
	{
		return DateTime.UtcNow + serverTimeOffset;
	}

	public List<MetaCard> GetCards(string type)
	{
		return cards.Where(card => card.Type() == type).ToList();
	}

	internal MetaCard CardByIID(MetaID iid)
	{
		return cards.FirstOrDefault(card => card.IID == iid);
	}

	/// <summary>
	/// The amount of a commodity the profile holds, 0 when it holds none.
	/// </summary>
	public int Commodity(string fid)
	{
		return cards.Where(card => card.FID == fid).Sum(card => card.Value);
	}

	public int Gold()
	{
		return Commodity("commodityGold");
	}

	public int Gems()
	{
		return Commodity("commodityGem");
	}

	/// <summary>
	/// The trophies of all arenas together.
	/// </summary>
	public int Trophies()
	{
		return GetCards("trophy").Sum(card => card.Value);
	}

	public int VIP()
	{
		return profile.VIP;
	}

	public CurrencyStats FetchCurrencyStats()
	{
		return new CurrencyStats { Gold = Gold(), Gems = Gems() };
	}

	public string GetName()
	{
		return profile.Name;
	}

	public string GetAvatarName()
	{
		return profile.AvatarName;
	}

	public string GetFacebookID()
	{
		return profile.FacebookID;
	}

	public string AdminID()
	{
		return profile.AdminID;
	}

	public object GetUID()
	{
		return MonoSingletonAuto<ServerDataManager>.Instance.UID;
	}

	public object GetAnalID()
	{
		return analID;
	}

	public int LoginCount()
	{
		return loginCount;
	}

	public bool GetSocialLinkChanged()
	{
		return false;
	}

	/// <summary>
	/// The profile's own roll, 0..100, drawn by the server when the profile was made.
	/// </summary>
	public float Random()
	{
		return roll;
	}

	public object GetClientVersion()
	{
		return Application.version;
	}

	public string CreateTweakFileName()
	{
		return "Tweaks.JSON";
	}

	/// <summary>
	/// Requests may be made once the login has ended.
	/// </summary>
	public bool SafeToRequest()
	{
		return logInStatus == LogInStatus.Ended;
	}
}
