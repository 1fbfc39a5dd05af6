using System;
using System.Linq;
using Dravetor.DataModels.Meta;
using LitJson;

/// <summary>
/// The metagame operations on the profile. Each ends in its callback with whether an error occurred; the
/// error's type and text are then at the ServerDataManager.
/// </summary>
public partial class ProfileManager
{
	/// <summary>
	/// What a request gave, as "fid" or "fid:quantity" entries.
	/// </summary>
	public class RawRewards
	{
		public string[] FriendlyIDs;
	}

	/// <summary>
	/// The rewards of the last chest pull, sale, claimed message or purchase.
	/// </summary>
	public RawRewards VeryRawRewards;
	/// <summary>
	/// The profile RequestPeekProfile last fetched.
	/// </summary>
	public MetaProfilePeek ProfilePeek;

	private static JsonData Args(string key, JsonData value)
	{
		var args = new JsonData();
		args[key] = value;
		return args;
	}

	private void SendForRewards(string operation, JsonData args, Action<bool> callback)
	{
		Send(operation, args, reply => VeryRawRewards = new RawRewards { FriendlyIDs = JsonMapper.ToObject<string[]>(reply["Rewards"].ToJson()) }, callback);
	}

	/// <summary>
	/// The card pays its level up cost in gold and cards and becomes its next level, once per level.
	/// Levelling up is paid from gold and cards only.
	/// </summary>
	public void RequestLevelUp(MetaID iid, int levels, bool unused, Action<bool> callback)
	{
		JsonData args = Args("IID", iid.ToString());
		args["Levels"] = levels;
		Send("LevelUp", args, null, callback);
	}

	/// <summary>
	/// Opens the chest of a free or keyed gacha card, once its timer is past and its keys are paid.
	/// </summary>
	public void RequestPullFreeGacha(string fid, Action<bool> callback)
	{
		SendForRewards("PullFreeGacha", Args("FID", fid), callback);
	}

	/// <summary>
	/// Starts a chest's unlock timer, or opens it once unlocked; payGems opens it now for gems.
	/// </summary>
	public void RequestPullRegularGacha(MetaID iid, bool payGems, Action<bool> callback)
	{
		JsonData args = Args("IID", iid.ToString());
		args["PayGems"] = payGems;
		SendForRewards("PullRegularGacha", args, callback);
	}

	public void RequestSellCards(MetaID[] iids, Action<bool> callback)
	{
		SendForRewards("SellCards", Args("IIDs", IDs(iids)), callback);
	}

	internal void RequestPurchase(string purchaseId, Action<bool> callback)
	{
		SendForRewards("Purchase", Args("PurchaseID", purchaseId), callback);
	}

	public void RequestProfileRename(string name, Action<bool> callback)
	{
		Send("Rename", Args("Name", name), null, callback);
	}

	/// <summary>
	/// An empty id unlinks Facebook.
	/// </summary>
	public void RequestProfileRegisterFB(string facebookID, Action<bool> callback)
	{
		Send("RegisterFB", Args("FacebookID", facebookID), null, callback);
	}

	public void RequestRegisterNotifications(int pushNotifs, Action<bool> callback)
	{
		Send("RegisterNotifications", Args("PushNotifs", pushNotifs), null, callback);
	}

	public void RequestPeekProfile(MetaID profileID, Action<bool> callback)
	{
		Send("PeekProfile", Args("ProfileID", profileID.ToString()), reply => ProfilePeek = JsonMapper.ToObject<MetaProfilePeek>(reply["Peek"].ToJson()), callback);
	}

	/// <summary>
	/// Asks for a match at the wager level; onData gets the reply, whose DataObject is the matchmaking
	/// answer as JSON text.
	/// </summary>
	public void RequestFindMatch(int wagerLevel, Action<bool> callback, Action<JsonData> onData)
	{
		Send("FindMatch", Args("Wager", wagerLevel), onData, callback);
	}

	/// <summary>
	/// Once the match is made the server refuses with "ServerRefused:matched".
	/// </summary>
	public void RequestCancelMatch(Action<bool> callback)
	{
		Send("CancelMatch", new JsonData(), null, callback);
	}
}
