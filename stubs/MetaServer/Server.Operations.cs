// The metagame server stand-in's operations on a profile: level ups, chests, selling, decks, the post box,
// purchases and the black market, renames and registrations, peeks, matchmaking with its stakes and the
// match results. Costs, timers and rewards come from the card definitions and the data files; random
// draws from the server's seeded Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MetaServer
{
	/// <summary>
	/// A post box message. A reward message lists its rewards in Strs[2] as "fid:N" entries joined by commas.
	/// </summary>
	public class Message
	{
		public string InternalID;
		public long TimeStamp;
		public long? OpenedDate;
		public long? ExpireDate;
		public long? ClaimDate;
		public string MsgType;
		public string[] Strs;
		public int Flags;
		public string Criteria;
	}

	public partial class Account
	{
		public List<Message> PostBox = new List<Message>();
		public HashSet<string> GlobalPostReceived = new HashSet<string>();
		/// <summary>The match made for this account, as its find-match reply, and the arena it is played in.</summary>
		public JsonObject Match;
		public JsonObject MatchArena;
	}

	public partial class Server
	{
		/// <summary>The realtime game server that matches are sent to; it runs on this machine.</summary>
		public string RealtimeHost = "127.0.0.1";
		public int RealtimePort = 9999;
		/// <summary>Messages every profile gets once, from GlobalPost.JSON and whatever an operator adds.</summary>
		public readonly List<Message> GlobalPost = new List<Message>();

		static readonly string[] blackMarketRarities = { "common", "rare", "epic" };

		readonly Dictionary<string, JsonObject> purchases = new Dictionary<string, JsonObject>();
		readonly Dictionary<int, Account> waiting = new Dictionary<int, Account>();
		readonly Dictionary<int, JsonObject> arenas = new Dictionary<int, JsonObject>();
		double minutesPerGem;
		long blackMarketDay = -1;
		Dictionary<string, string> blackMarket;

		void AddOperations()
		{
			minutesPerGem = (double)Load("Tweaks.JSON")["minutesPerGemConversion"];
			foreach (JsonObject item in Load("MetaPurchases.JSON")["purchaseItems"].AsArray())
			{
				purchases[(string)item["purchaseId"]] = item;
			}
			foreach (JsonObject arena in Load("Arenas.JSON")["arenaDefinitions"].AsArray())
			{
				arenas[(int)arena["index"]] = arena;
			}
			GlobalPost.AddRange(JsonSerializer.Deserialize<List<Message>>(Load("GlobalPost.JSON")["messages"], jsonOptions));
			operations["LevelUp"] = LevelUp;
			operations["PullFreeGacha"] = PullFreeGacha;
			operations["PullRegularGacha"] = PullRegularGacha;
			operations["SellCards"] = SellCards;
			operations["SaveDecks"] = SaveDecks;
			operations["GlobalPost"] = ReceiveGlobalPost;
			operations["PostBox"] = (account, args) => new JsonObject { ["Messages"] = JsonSerializer.SerializeToNode(account.PostBox.Where(m => !(m.ExpireDate < Now())), jsonOptions) };
			operations["ActionPost"] = ActionPost;
			operations["Purchase"] = Purchase;
			operations["BlackMarket"] = (account, args) => new JsonObject {
				["Common"] = BlackMarketItem("blackMarketCommon"), ["Rare"] = BlackMarketItem("blackMarketRare"), ["Epic"] = BlackMarketItem("blackMarketEpic") };
			operations["Rename"] = Rename;
			operations["RegisterFB"] = (account, args) => { account.Profile.FacebookID = (string)args["FacebookID"]; return new JsonObject(); };
			operations["RegisterNotifications"] = (account, args) => { account.Profile.PushNotifs = (int)args["PushNotifs"]; return new JsonObject(); };
			operations["PeekProfile"] = PeekProfile;
			operations["FindMatch"] = FindMatch;
			operations["CancelMatch"] = CancelMatch;
		}

		JsonNode Load(string file)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, file)));
		}

		static JsonObject Rewards(IEnumerable<string> rewards)
		{
			return new JsonObject { ["Rewards"] = new JsonArray(rewards.Select(r => (JsonNode)r).ToArray()) };
		}

		static IEnumerable<string> Strings(JsonNode list)
		{
			return list == null ? Enumerable.Empty<string>() : list.AsArray().Select(entry => (string)entry);
		}

		/// <summary>
		/// "fid:N" entries as FID and amount; an entry without an amount counts 1.
		/// </summary>
		static List<KeyValuePair<string, int>> Amounts(IEnumerable<string> entries)
		{
			return entries.Select(entry => entry.Split(':'))
				.Select(parts => new KeyValuePair<string, int>(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 1)).ToList();
		}

		string TypeOf(string fid)
		{
			return (string)cardDefinitions[fid]["cardType"];
		}

		string BaseOf(string fid)
		{
			string baseID = (string)cardDefinitions[fid]["baseID"];
			return string.IsNullOrEmpty(baseID) ? fid : baseID;
		}

		static Card Owned(Account account, JsonNode iid, string type, Func<string, string> typeOf, string refusal)
		{
			Card card = account.Cards.FirstOrDefault(c => c.IID == (string)iid && typeOf(c.FID) == type);
			if (card == null)
			{
				throw ServerError.Refused(refusal);
			}
			return card;
		}

		static int Held(Account account, string fid)
		{
			return account.Cards.Where(c => c.FID == fid).Sum(c => c.Value);
		}

		Card Commodity(Account account, string fid)
		{
			Card card = account.Cards.FirstOrDefault(c => c.FID == fid);
			if (card == null)
			{
				card = new Card { IID = NewID("C"), FID = fid };
				account.Cards.Add(card);
			}
			return card;
		}

		/// <summary>
		/// Pays the costs, all or nothing: a cost in the card's own FID takes from its count, any other from
		/// that commodity.
		/// </summary>
		void Pay(Account account, Card card, List<KeyValuePair<string, int>> costs)
		{
			if (costs.Any(cost => (card != null && cost.Key == card.FID ? card.VS : Held(account, cost.Key)) < cost.Value))
			{
				throw ServerError.Refused("cost");
			}
			foreach (KeyValuePair<string, int> cost in costs)
			{
				if (card != null && cost.Key == card.FID)
				{
					card.VS -= cost.Value;
				}
				else
				{
					Commodity(account, cost.Key).Value -= cost.Value;
				}
			}
		}

		/// <summary>
		/// Adds the rewards and returns them as "fid:N". A commodity or trophy adds to its amount, a game card
		/// to the count of the held card of the same base (or comes as a new card), anything else comes as
		/// that many new cards.
		/// </summary>
		List<string> Grant(Account account, List<KeyValuePair<string, int>> rewards)
		{
			foreach (KeyValuePair<string, int> reward in rewards)
			{
				string type = TypeOf(reward.Key);
				Card held = account.Cards.FirstOrDefault(c => BaseOf(c.FID) == BaseOf(reward.Key));
				if (type == "commodity" || type == "trophy")
				{
					Commodity(account, reward.Key).Value += reward.Value;
				}
				else if ((type == "creep" || type == "hero" || type == "tower") && held != null)
				{
					held.VS += reward.Value;
				}
				else if (type == "creep" || type == "hero" || type == "tower")
				{
					account.Cards.Add(new Card { IID = NewID("C"), FID = reward.Key, VS = reward.Value });
				}
				else
				{
					for (int i = 0; i < reward.Value; ++i)
					{
						account.Cards.Add(new Card { IID = NewID("C"), FID = reward.Key });
					}
				}
			}
			return rewards.Select(reward => reward.Key + ":" + reward.Value).ToList();
		}

		/// <summary>
		/// A random first-level creep of the rarity found by the arena, or of any rarity when there is none.
		/// </summary>
		string Draw(string rarity, int arena)
		{
			var pool = cardDefinitions.Values.Where(d => (string)d["cardType"] == "creep" && (string)d["baseID"] == "" &&
				(bool?)d["disabled"] != true && (int)d["discoveryArena"] <= arena).ToList();
			var ofRarity = pool.Where(d => (string)d["rarity"] == rarity).ToList();
			pool = ofRarity.Count > 0 ? ofRarity : pool;
			return (string)pool[random.Next(pool.Count)]["friendlyID"] + "_0";
		}

		/// <summary>
		/// Gold from minGold to maxGold and totalCards cards: the guaranteed mythics, epics and rares first (a
		/// fraction is the chance of one more), the rest common.
		/// </summary>
		List<KeyValuePair<string, int>> ChestContents(string fid)
		{
			JsonObject chest = cardDefinitions[fid];
			var contents = new List<string> { "commodityGold:" + random.Next((int)chest["minGold"], (int)chest["maxGold"] + 1) };
			var rarities = new List<string>();
			foreach (string rarity in new[] { "Mythic", "Epic", "Rare" })
			{
				double guaranteed = (double)chest["guaranteed" + rarity + "s"];
				int count = (int)guaranteed + (random.NextDouble() < guaranteed % 1 ? 1 : 0);
				rarities.AddRange(Enumerable.Repeat(rarity.ToLowerInvariant(), count));
			}
			rarities.AddRange(Enumerable.Repeat("common", Math.Max(0, (int)chest["totalCards"] - rarities.Count)));
			contents.AddRange(rarities.Take((int)chest["totalCards"]).Select(rarity => Draw(rarity, (int)chest["arena"])));
			return Amounts(contents).GroupBy(c => c.Key).Select(g => new KeyValuePair<string, int>(g.Key, g.Sum(c => c.Value))).ToList();
		}

		/// <summary>
		/// Each level costs the card's levelUpCost and makes it its levelUpID.
		/// </summary>
		JsonObject LevelUp(Account account, JsonObject args)
		{
			Card card = account.Cards.FirstOrDefault(c => c.IID == (string)args["IID"]);
			if (card == null)
			{
				throw ServerError.Refused("no card");
			}
			for (int i = 0; i < (int)args["Levels"]; ++i)
			{
				LevelUp(account, card);
			}
			return new JsonObject();
		}

		void LevelUp(Account account, Card card)
		{
			JsonObject definition = cardDefinitions[card.FID];
			if ((bool?)definition["canUpgrade"] != true || string.IsNullOrEmpty((string)definition["levelUpID"]))
			{
				throw ServerError.Refused("maxlevel");
			}
			Pay(account, card, Amounts(Strings(definition["levelUpCost"])));
			card.FID = (string)definition["levelUpID"];
		}

		/// <summary>
		/// A free or keyed gacha pays its levelUpCost once its timer is past, opens the chest its levelUpID
		/// names, and restarts its timer from that chest's levelUpTime.
		/// </summary>
		JsonObject PullFreeGacha(Account account, JsonObject args)
		{
			Card gacha = account.Cards.FirstOrDefault(c => c.FID == (string)args["FID"] && TypeOf(c.FID) == "misc");
			if (gacha == null || gacha.LevelUpTime > Now())
			{
				throw ServerError.Refused(gacha == null ? "no gacha" : "timer");
			}
			JsonObject definition = cardDefinitions[gacha.FID];
			Pay(account, null, Amounts(Strings(definition["levelUpCost"])));
			string chest = (string)definition["levelUpID"];
			int time = (int)cardDefinitions[chest]["levelUpTime"];
			gacha.LevelUpTime = time > 0 ? Now() + time : (long?)null;
			return Rewards(Grant(account, ChestContents(chest)));
		}

		/// <summary>
		/// A chest with a levelUpID starts its timer (one chest unlocks at a time), opens once the timer is
		/// past, or opens at once for a gem a started minutesPerGemConversion of the time left. A chest
		/// without one opens at once.
		/// </summary>
		JsonObject PullRegularGacha(Account account, JsonObject args)
		{
			Card chest = Owned(account, args["IID"], "chest", TypeOf, "no chest");
			string next = (string)cardDefinitions[chest.FID]["levelUpID"];
			if (!string.IsNullOrEmpty(next))
			{
				long left = chest.LevelUpTime.HasValue ? chest.LevelUpTime.Value - Now() : (int)cardDefinitions[chest.FID]["levelUpTime"];
				if ((bool)args["PayGems"])
				{
					int gems = (int)Math.Ceiling(Math.Max(0, left) / 60.0 / minutesPerGem);
					Pay(account, null, new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("commodityGem", gems) });
				}
				else if (chest.LevelUpTime == null)
				{
					if (account.Cards.Any(c => c.LevelUpTime > Now() && TypeOf(c.FID) == "chest"))
					{
						throw ServerError.Refused("unlocking");
					}
					chest.LevelUpTime = Now() + left;
					return Rewards(new string[0]);
				}
				else if (left > 0)
				{
					throw ServerError.Refused("locked");
				}
			}
			account.Cards.Remove(chest);
			return Rewards(Grant(account, ChestContents(string.IsNullOrEmpty(next) ? chest.FID : next)));
		}

		/// <summary>
		/// Arena rewards are sold for the rewards their definition lists.
		/// </summary>
		JsonObject SellCards(Account account, JsonObject args)
		{
			var sold = args["IIDs"].AsArray().Select(iid => Owned(account, iid, "arenaReward", TypeOf, "not for sale")).ToList();
			var rewards = new List<string>();
			foreach (Card card in sold)
			{
				account.Cards.Remove(card);
				rewards.AddRange(Grant(account, Amounts(Strings(cardDefinitions[card.FID]["rewards"]))));
			}
			return Rewards(rewards);
		}

		/// <summary>
		/// A deck holds a hero, the front and the rear tower, then creeps, each a different held card.
		/// </summary>
		JsonObject SaveDecks(Account account, JsonObject args)
		{
			var decks = args["Decks"].AsArray().Select(deck => new {
				Card = Owned(account, deck["IID"], "deck", TypeOf, "deck"),
				Assigned = Strings(deck["Assigned"]).ToArray() }).ToList();
			foreach (var deck in decks)
			{
				string[] types = deck.Assigned.Select(iid => account.Cards.FirstOrDefault(c => c.IID == iid))
					.Select(card => card == null ? null : TypeOf(card.FID)).ToArray();
				if (deck.Assigned.Distinct().Count() != types.Length || types.Length < 3 || types[0] != "hero" || types[1] != "tower" ||
					types[2] != "tower" || types.Skip(3).Any(type => type != "creep"))
				{
					throw ServerError.Refused("deck");
				}
			}
			foreach (var deck in decks)
			{
				deck.Card.AssignedIIDs = deck.Assigned;
			}
			return new JsonObject();
		}

		JsonObject ReceiveGlobalPost(Account account, JsonObject args)
		{
			foreach (Message message in GlobalPost.Where(m => !(m.ExpireDate < Now()) && account.GlobalPostReceived.Add(m.InternalID)))
			{
				// A message may name this server as {ServerURL}, as the news images do.
				account.PostBox.Add(JsonSerializer.Deserialize<Message>(JsonSerializer.Serialize(message, jsonOptions).Replace("{ServerURL}", Url), jsonOptions));
			}
			return new JsonObject();
		}

		/// <summary>
		/// Actioning a message grants its rewards and takes it out of the post box.
		/// </summary>
		JsonObject ActionPost(Account account, JsonObject args)
		{
			var messages = Strings(args["IDs"]).Select(id => account.PostBox.FirstOrDefault(m => m.InternalID == id)).ToList();
			if (messages.Contains(null))
			{
				throw ServerError.Refused("no message");
			}
			var rewards = new List<string>();
			foreach (Message message in messages)
			{
				account.PostBox.Remove(message);
				if (message.Strs.Length > 2 && message.Strs[2] != "")
				{
					rewards.AddRange(Grant(account, Amounts(message.Strs[2].Split(','))));
				}
			}
			return Rewards(rewards);
		}

		/// <summary>
		/// A purchase is paid in gold when it can be and the gold is there, else in gems; a black market
		/// item's rarity stands for that rarity's card of the day.
		/// </summary>
		JsonObject Purchase(Account account, JsonObject args)
		{
			JsonObject item;
			if (!purchases.TryGetValue((string)args["PurchaseID"], out item))
			{
				throw ServerError.Refused("no purchase");
			}
			bool gold = (bool?)item["CanBuyWithGold"] == true && ((bool?)item["CanBuyWithGems"] != true || Held(account, "commodityGold") >= (int)item["GoldCost"]);
			if (!gold && (bool?)item["CanBuyWithGems"] != true)
			{
				throw ServerError.Refused("no price");
			}
			Pay(account, null, new List<KeyValuePair<string, int>> {
				gold ? new KeyValuePair<string, int>("commodityGold", (int)item["GoldCost"]) : new KeyValuePair<string, int>("commodityGem", (int)item["GemCost"]) });
			return Rewards(Grant(account, Amounts(Strings(item["items"]).Select(BlackMarketCard))));
		}

		string BlackMarketItem(string purchaseId)
		{
			return BlackMarketCard((string)purchases[purchaseId]["items"][0]);
		}

		/// <summary>
		/// Each server day draws one creep of each black market rarity.
		/// </summary>
		string BlackMarketCard(string entry)
		{
			if (blackMarketDay != Now() / 86400)
			{
				blackMarketDay = Now() / 86400;
				blackMarket = blackMarketRarities.ToDictionary(rarity => rarity, rarity => Draw(rarity, int.MaxValue));
			}
			string[] parts = entry.Split(':');
			return blackMarket.ContainsKey(parts[0]) ? blackMarket[parts[0]] + entry.Substring(parts[0].Length) : entry;
		}

		JsonObject Rename(Account account, JsonObject args)
		{
			string name = ((string)args["Name"] ?? "").Trim();
			if (name.Length < 3 || name.Length > 14)
			{
				throw ServerError.Refused("name");
			}
			account.Profile.Name = name;
			return new JsonObject();
		}

		/// <summary>
		/// Another profile by its AdminID: its name, rank, trophies, stats and the cards of its first deck.
		/// </summary>
		JsonObject PeekProfile(Account account, JsonObject args)
		{
			Account other = accounts.Values.FirstOrDefault(a => a.Profile.AdminID == (string)args["ProfileID"]);
			if (other == null)
			{
				throw ServerError.Refused("no profile");
			}
			string deck = other.Cards.First(c => TypeOf(c.FID) == "player").AssignedIIDs[0];
			return new JsonObject { ["Peek"] = new JsonObject {
				["Name"] = other.Profile.Name,
				["CartelName"] = "",
				["PlayerRank"] = other.Profile.PlayerRank,
				["TrophyCount"] = other.Cards.Where(c => TypeOf(c.FID) == "trophy").Sum(c => c.Value),
				["Cards"] = new JsonArray(other.Cards.First(c => c.IID == deck).AssignedIIDs
					.Select(iid => (JsonNode)other.Cards.First(c => c.IID == iid).FID).ToArray()),
				["Stats"] = JsonSerializer.SerializeToNode(other.Profile.Stats, jsonOptions),
			} };
		}

		/// <summary>
		/// Two profiles asking for the same arena (the request's wager level) are matched, and each pays the
		/// arena's stake; until then the reply says when to ask again. The match stays the profile's, and is
		/// handed back to each request, until its result comes. The reply's DataObject is the reply text.
		/// </summary>
		JsonObject FindMatch(Account account, JsonObject args)
		{
			int wager = (int)args["Wager"];
			Account other;
			if (account.Match == null)
			{
				JsonObject arena;
				if (!arenas.TryGetValue(wager, out arena) || Held(account, "commodityGold") < (int)arena["wager"])
				{
					throw ServerError.Refused(arena == null ? "arena" : "cost");
				}
				if (waiting.TryGetValue(wager, out other) && other != account)
				{
					waiting.Remove(wager);
					other.Match = MatchWith(account);
					account.Match = MatchWith(other);
					Stake(other, arena);
					Stake(account, arena);
				}
				else
				{
					StopWaiting(account);
					waiting[wager] = account;
				}
			}
			JsonObject reply = account.Match ?? new JsonObject { ["failure"] = false, ["retry"] = 1, ["averageWait"] = 1, ["inProgress"] = true };
			return new JsonObject { ["DataObject"] = reply.ToJsonString() };
		}

		/// <summary>
		/// The stake is taken whole, as the results screen counts it: the arena's trophyCost from its trophy
		/// card, which may go below nothing, and its wager in gold. The profile is in game until the result.
		/// </summary>
		void Stake(Account account, JsonObject arena)
		{
			Commodity(account, "trophyArena" + arena["index"]).Value -= (int)arena["trophyCost"];
			Commodity(account, "commodityGold").Value -= (int)arena["wager"];
			account.MatchArena = arena;
			account.Profile.IsInGame = true;
		}

		/// <summary>
		/// The realtime game server's result for the seat of an auth key ("Win", "Loss" or "Draw"), applied
		/// as the results screen shows it: the trophy change, from the count before the stake and kept
		/// between 0 and the trophy card's maxHeld, is the arena's trophyReward on a win, nothing on a draw,
		/// and the trophyCost lost otherwise. A win gets the pot (the arena's reward) and the arena's reward
		/// card (arenaRewardWin_ and its index) where there is one; a draw gets the wager back.
		/// </summary>
		JsonObject MatchResult(string body)
		{
			JsonObject args = JsonNode.Parse(body).AsObject();
			lock (gate)
			{
				Account account = accounts.Values.FirstOrDefault(a => a.Match != null && (string)a.Match["authkey"] == (string)args["AuthKey"]);
				if (account == null)
				{
					return new JsonObject { ["ErrorType"] = "ServerRefused", ["ErrorString"] = "ServerRefused:no match" };
				}
				JsonObject arena = account.MatchArena;
				string result = (string)args["Result"];
				Card trophies = Commodity(account, "trophyArena" + arena["index"]);
				int before = trophies.Value + (int)arena["trophyCost"];
				int change = result == "Win" ? (int)arena["trophyReward"] : result == "Draw" ? 0 : -(int)arena["trophyCost"];
				trophies.Value = before + Math.Max(-before, Math.Min(change, (int)cardDefinitions[trophies.FID]["maxHeld"] - before));
				var rewards = new List<KeyValuePair<string, int>>();
				if (result == "Win")
				{
					rewards.Add(new KeyValuePair<string, int>("commodityGold", (int)arena["reward"]));
					if (cardDefinitions.ContainsKey("arenaRewardWin_" + arena["index"]))
					{
						rewards.Add(new KeyValuePair<string, int>("arenaRewardWin_" + arena["index"], 1));
					}
				}
				else if (result == "Draw")
				{
					rewards.Add(new KeyValuePair<string, int>("commodityGold", (int)arena["wager"]));
				}
				account.Match = null;
				account.MatchArena = null;
				account.Profile.IsInGame = false;
				return Rewards(Grant(account, rewards));
			}
		}

		JsonObject MatchWith(Account opponent)
		{
			return new JsonObject {
				["failure"] = false, ["failureType"] = "", ["retry"] = 0, ["averageWait"] = 0, ["inProgress"] = false,
				["hostname"] = RealtimeHost, ["port"] = RealtimePort, ["authkey"] = NewID("K"),
				["opponentAvatar"] = opponent.Profile.AvatarName, ["opponentAnalID"] = opponent.AnalID, ["opponentName"] = opponent.Profile.Name,
				["opponentRank"] = opponent.Profile.PlayerRank, ["opponentTrophies"] = opponent.Cards.Where(c => TypeOf(c.FID) == "trophy").Sum(c => c.Value),
				["opponentGold"] = Held(opponent, "commodityGold"),
			};
		}

		void StopWaiting(Account account)
		{
			foreach (int wager in waiting.Where(entry => entry.Value == account).Select(entry => entry.Key).ToList())
			{
				waiting.Remove(wager);
			}
		}

		JsonObject CancelMatch(Account account, JsonObject args)
		{
			if (account.Match != null)
			{
				throw ServerError.Refused("matched");
			}
			StopWaiting(account);
			return new JsonObject();
		}
	}
}
