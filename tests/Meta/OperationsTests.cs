/*
 * Exercises the client's request methods against an in-process meta server. Each test logs in
 * through the boot, sets up a case by editing the server's account records directly, then sends
 * requests through Request, which runs engine frames until the callback's error flag arrives. A
 * refusal appears as an error string such as "ServerRefused:cost", read from ServerDataManager
 * after the failing request. Chests, card upgrades, deck saving, messages, store purchases and
 * profile edits go through ProfileManager and MetaPurchaseManager. Matchmaking adds a second
 * player who posts raw HTTP to the same server, and a last test drives APIConnector with its
 * signed user secret.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Data;
using LitJson;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Meta
{
	[Collection("Engine")]
	public class OperationsTests : IDisposable
	{
		readonly Server server = Server.Start(0);

		public OperationsTests()
		{
			// Only the data folder is set here; each LogIn resets the engine loop itself.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "meta-ops-tests-" + Guid.NewGuid().ToString("N"));
		}

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>
		/// Shorthand for the shared ServerDataManager singleton, whose error string and request
		/// queue the tests read after requests.
		/// </summary>
		static ServerDataManager ServerData
		{
			get { return MonoSingletonAuto<ServerDataManager>.Instance; }
		}

		/// <summary>
		/// A run of the boot's login, as the UID on file or a new guest.
		/// </summary>
		ProfileManager LogIn()
		{
			// This login does not call ResetBootFileGroups or register an error delegate, and it
			// waits only for Ended. A login that reports failure therefore fails the assertion
			// once the wait runs out.
			EngineLoop.Reset();
			ServerData.serverURL = server.Url;
			ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
			profileManager.SetBootFileGroups(new List<string> { "Boot1" });
			profileManager.StartCoroutine(profileManager.WaitForInit());
			Assert.True(EngineLoop.RunUntil(() => profileManager.logInStatus == ProfileManager.LogInStatus.Ended, 5000));
			return profileManager;
		}

		/// <summary>
		/// Makes a request and runs the frames until its callback; true when an error occurred.
		/// </summary>
		static bool Request(Action<Action<bool>> send)
		{
			// The flag stays null until the callback runs, so HasValue tells whether the reply
			// came in; no reply within the limit fails the assertion.
			bool? error = null;
			send(e => error = e);
			Assert.True(EngineLoop.RunUntil(() => error.HasValue, 2000));
			return error.Value;
		}

		/// <summary>
		/// This is the server's own record for the logged-in UID, so edits to it show up in the
		/// next reply the client receives.
		/// </summary>
		MetaServer.Account Account(ProfileManager profileManager)
		{
			return server.FindAccount((string)profileManager.GetUID());
		}

		static float CreepCount(ProfileManager profileManager)
		{
			// Sums VS over the creep cards; the tests compare this total before and after a grant
			// to count the creeps gained.
			return profileManager.GetCards("creep").Sum(c => c.VS);
		}

		static int RewardGold(ProfileManager profileManager)
		{
			// Takes the single "commodityGold:" entry from the last rewards and parses the number
			// after the colon, so "commodityGold:15" gives 15. Single throws if there is no such
			// entry or more than one.
			return int.Parse(profileManager.VeryRawRewards.FriendlyIDs.Single(r => r.StartsWith("commodityGold:")).Split(':')[1]);
		}

		[Fact]
		public void ChestsGrantCardsAndGoldAndRestartTheirTimersSpendTheirKeysOrUnlock()
		{
			ProfileManager profileManager = LogIn();
			float creeps = CreepCount(profileManager);

			// The free chest grants 10 to 20 gold on top of the starting 500, plus 3 creeps, and
			// restarts a timer of about four hours.
			Assert.False(Request(cb => profileManager.RequestPullFreeGacha("miscFreeGacha_0", cb)));
			Assert.InRange(RewardGold(profileManager), 10, 20);
			Assert.Equal(500 + RewardGold(profileManager), profileManager.Gold());
			Assert.Equal(creeps + 3, CreepCount(profileManager));
			// The time left is the card's LevelUpTime minus the server's clock, not the local one.
			TimeSpan timer = profileManager.CardByFriendlyID("misc", "miscFreeGacha_0").LevelUpTime.Time() - profileManager.GetServerTime();
			Assert.InRange(timer.TotalHours, 3.9, 4.0);
			// Pulling again while the timer runs is refused with "timer".
			Assert.True(Request(cb => profileManager.RequestPullFreeGacha("miscFreeGacha_0", cb)));
			Assert.Equal("ServerRefused:timer", ServerData.GetErrorString());

			// The keyed chest is refused for cost while the account holds no keys. With 12 keys
			// placed on the server, one pull spends 10 and leaves 2, and this chest starts no
			// timer afterward.
			Assert.True(Request(cb => profileManager.RequestPullFreeGacha("miscKeyedGacha_0", cb)));
			Assert.Equal("ServerRefused:cost", ServerData.GetErrorString());
			Account(profileManager).Cards.First(c => c.FID == "commodityKey").Value = 12;
			int gold = profileManager.Gold();
			creeps = CreepCount(profileManager);
			Assert.False(Request(cb => profileManager.RequestPullFreeGacha("miscKeyedGacha_0", cb)));
			Assert.Equal(2, profileManager.Commodity("commodityKey"));
			Assert.Equal(gold + RewardGold(profileManager), profileManager.Gold());
			Assert.Equal(creeps + 5, CreepCount(profileManager));
			Assert.Null(profileManager.CardByFriendlyID("misc", "miscKeyedGacha_0").LevelUpTime);

			var account = Account(profileManager);
			// The two silver chests are added on the server only, so RequestProfile must run
			// before the client can find chestA.
			account.Cards.Add(new MetaServer.Card { IID = "chestA", FID = "chestSilver_0" });
			account.Cards.Add(new MetaServer.Card { IID = "chestB", FID = "chestSilver_0" });
			Assert.False(Request(profileManager.RequestProfile));
			MetaCard first = profileManager.Card("chest", new MetaID("chestA"));
			// Unlocking without gems starts a timer of just under an hour on that chest.
			Assert.False(Request(cb => profileManager.RequestPullRegularGacha(first.IID, false, cb)));
			Assert.InRange((profileManager.Card("chest", first.IID).LevelUpTime.Time() - profileManager.GetServerTime()).TotalMinutes, 59, 60);
			// The chest being unlocked refuses another pull with "locked", and the second chest is
			// refused with "unlocking" while the first is still unlocking.
			Assert.True(Request(cb => profileManager.RequestPullRegularGacha(first.IID, false, cb)));
			Assert.Equal("ServerRefused:locked", ServerData.GetErrorString());
			Assert.True(Request(cb => profileManager.RequestPullRegularGacha(new MetaID("chestB"), false, cb)));
			Assert.Equal("ServerRefused:unlocking", ServerData.GetErrorString());

			// The other chest opens early for the gems of its whole hour: 6 at 10 minutes a gem.
			creeps = CreepCount(profileManager);
			Assert.False(Request(cb => profileManager.RequestPullRegularGacha(new MetaID("chestB"), true, cb)));
			// The starting 50 gems less the 6 for the hour leave 44; the opened chest is removed.
			Assert.Equal(44, profileManager.Gems());
			Assert.Null(profileManager.Card("chest", new MetaID("chestB")));
			Assert.Equal(creeps + 4, CreepCount(profileManager));

			// Moving chestA's unlock time one second into the past, then refreshing the profile,
			// makes it ready. The pull then opens it for 20 to 40 gold, spends no gems, and leaves
			// no chests.
			account.Cards.First(c => c.IID == "chestA").LevelUpTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
			Assert.False(Request(profileManager.RequestProfile));
			gold = profileManager.Gold();
			Assert.False(Request(cb => profileManager.RequestPullRegularGacha(first.IID, false, cb)));
			Assert.InRange(RewardGold(profileManager), 20, 40);
			Assert.Equal(gold + RewardGold(profileManager), profileManager.Gold());
			Assert.Empty(profileManager.GetCards("chest"));
			Assert.Equal(44, profileManager.Gems());
		}

		[Fact]
		public void UpgradingACardSpendsGoldAndCardsAndWithoutTheGoldChangesNothing()
		{
			ProfileManager profileManager = LogIn();
			MetaCard knight = profileManager.CardByFriendlyID("creep", "creepKnight_0");

			// A level-up of creepKnight_0 turns the same instance into creepKnight_1 with VS 1,
			// costs 50 of the 500 gold, and marks the card as modified.
			Assert.False(Request(cb => profileManager.RequestLevelUp(knight.IID, 1, false, cb)));
			knight = profileManager.Card("creep", knight.IID);
			Assert.Equal("creepKnight_1", knight.FID);
			Assert.Equal(1, knight.VS);
			Assert.Equal(450, profileManager.Gold());
			Assert.Contains(knight, profileManager.ModifiedCards);

			// With gold set to 150 on the server, the hero's level-up is refused for cost. After a
			// refresh the hero is still heroOrk_0 at VS 1 and gold is still 150, so the refusal
			// changed nothing.
			Account(profileManager).Cards.First(c => c.FID == "commodityGold").Value = 150;
			MetaCard hero = profileManager.GetActiveHeroCard();
			Assert.True(Request(cb => profileManager.RequestLevelUp(hero.IID, 1, false, cb)));
			Assert.Equal("ServerRefused:cost", ServerData.GetErrorString());
			Assert.False(Request(profileManager.RequestProfile));
			Assert.Equal("heroOrk_0", profileManager.GetActiveHeroCard().FID);
			Assert.Equal(1, profileManager.GetActiveHeroCard().VS);
			Assert.Equal(150, profileManager.Gold());
		}

		[Fact]
		public void ASavedDeckComesBackOnTheNextLoginInTheSamePlaces()
		{
			ProfileManager profileManager = LogIn();
			profileManager.SetActiveDeck(1);
			MetaCard hero = profileManager.GetActiveHeroCard();
			MetaCard front = profileManager.GetActiveFrontTower();
			MetaCard rear = profileManager.GetActiveRearTower();
			// The regular cards are reversed with one dropped, so a round trip must keep both this
			// order and the count.
			MetaCard[] regular = profileManager.GetActiveRegularCards().Reverse().Skip(1).ToArray();

			// Saved as the deck screen saves it: its second tower child is the front tower.
			profileManager.UpdateActiveDeck(hero, rear, front, regular);
			// SaveDecks only queues a request; an empty queue with no error type means the server
			// accepted it.
			profileManager.SaveDecks();
			Assert.True(EngineLoop.RunUntil(() => ServerData.RequestsInQueue() == 0, 2000));
			Assert.Equal(ServerDataManager.ServerErrorType.NONE, ServerData.GetErrorType());

			// A fresh login does not bring the decks; FetchDecks loads them, and the empty queue
			// shows the fetch finished.
			profileManager = LogIn();
			profileManager.FetchDecks(false);
			Assert.True(EngineLoop.RunUntil(() => ServerData.RequestsInQueue() == 0, 2000));
			profileManager.SetActiveDeck(1);
			Assert.Equal(hero.IID, profileManager.GetActiveHeroCard().IID);
			// The towers come back swapped because they were saved swapped: the rear card was
			// passed in the front position.
			Assert.Equal(rear.IID, profileManager.GetActiveFrontTower().IID);
			Assert.Equal(front.IID, profileManager.GetActiveRearTower().IID);
			Assert.Equal(regular.Select(c => c.IID), profileManager.GetActiveRegularCards().Select(c => c.IID));
			profileManager.SetActiveDeck(0);
			// Deck 0 was never saved, so its front tower is unchanged.
			Assert.Equal(front.IID, profileManager.GetActiveFrontTower().IID);

			// A creep can't lead a deck: the server refuses and keeps the saved one.
			profileManager.SetActiveDeck(1);
			profileManager.UpdateActiveDeck(regular[0], rear, front, regular.Skip(1).ToArray());
			profileManager.SaveDecks();
			Assert.True(EngineLoop.RunUntil(() => ServerData.RequestsInQueue() == 0, 2000));
			Assert.Equal("ServerRefused:deck", ServerData.GetErrorString());
			// The server's deck_1 record still holds the hero as its first assigned card.
			Assert.Equal(hero.IID.ToString(), server.FindAccount((string)profileManager.GetUID()).Cards.First(c => c.FID == "deck_1").AssignedIIDs[0]);
		}

		[Fact]
		public void ClaimingAMessageGrantsItsRewardsOnceAndSellingArenaRewardsPaysForThem()
		{
			ProfileManager profileManager = LogIn();
			// The global posts and the personal post box are requested separately; together they
			// give exactly one reward message and one news message.
			Assert.False(Request(profileManager.RequestGlobalPost));
			Assert.False(Request(profileManager.RequestPostBox));
			MetaMessage gift = profileManager.GetMessages(MetaMessage.InBoxGroup.Rewards).Single();
			Assert.True(gift.AutoAction);
			Assert.Equal(MetaMessageType.MsgTypeNewCard, gift.MsgType);
			MetaMessage news = profileManager.GetMessages(MetaMessage.InBoxGroup.News).Single();
			// The news image URL points at this test server, so LoadImage fetches it from there.
			Assert.StartsWith(server.Url, news.Strs[1]);
			NewsManager newsManager = MonoSingletonAuto<NewsManager>.Instance;
			newsManager.StartCoroutine(newsManager.SetupImageCache(0, 1));
			var image = new GameObject("news").AddComponent<UnityEngine.UI.RawImage>();
			newsManager.StartCoroutine(newsManager.LoadImage(image, news.Strs[1]));
			// The texture stays null until the image has loaded.
			Assert.True(EngineLoop.RunUntil(() => image.texture != null, 2000));
			Assert.True(newsManager.NewNewsWaiting());
			Assert.Equal(news.TimeStamp.Time(), newsManager.GetLatestNewsTime());

			// Claiming the gift adds 100 gold to 500, making 600, and 10 keys. It also replaces
			// the last rewards and clears the Rewards inbox.
			Assert.False(Request(cb => profileManager.RequestActionPost(new[] { gift.InternalID }, cb)));
			Assert.Equal(600, profileManager.Gold());
			Assert.Equal(10, profileManager.Commodity("commodityKey"));
			Assert.Equal(new[] { "commodityGold:100", "commodityKey:10" }, profileManager.VeryRawRewards.FriendlyIDs);
			Assert.Empty(profileManager.GetMessages(MetaMessage.InBoxGroup.Rewards));
			// A second claim of the same message fails, and reloading both mailboxes neither
			// restores the gift nor adds gold.
			Assert.True(Request(cb => profileManager.RequestActionPost(new[] { gift.InternalID }, cb)));
			Assert.False(Request(profileManager.RequestGlobalPost));
			Assert.False(Request(profileManager.RequestPostBox));
			Assert.Empty(profileManager.GetMessages(MetaMessage.InBoxGroup.Rewards));
			Assert.Equal(600, profileManager.Gold());

			// Selling the arena reward pays out a silver chest rather than gold. The chest is
			// flagged new, and the last rewards list only "chestSilver_0:1".
			Account(profileManager).Cards.Add(new MetaServer.Card { IID = "reward1", FID = "arenaRewardWin_1" });
			Assert.False(Request(profileManager.RequestProfile));
			MetaID[] rewards = profileManager.GetCards("arenaReward").Select(c => c.IID).ToArray();
			Assert.False(Request(cb => profileManager.RequestSellCards(rewards, cb)));
			Assert.Empty(profileManager.GetCards("arenaReward"));
			Assert.Equal(600, profileManager.Gold());
			Assert.Equal("chestSilver_0", profileManager.GetCards("chest").Single().FID);
			Assert.Contains(profileManager.GetCards("chest").Single(), profileManager.NewCards);
			Assert.Equal(new[] { "chestSilver_0:1" }, profileManager.VeryRawRewards.FriendlyIDs);
		}

		[Fact]
		public void AStorePurchaseTakesItsPriceAndGivesItsItemsUnaffordableIsRefusedAndTheBlackMarketFills()
		{
			ProfileManager profileManager = LogIn();
			var store = MonoSingletonAuto<MetaPurchaseManager>.Instance;
			Assert.Equal(10, store.GetPurchaseItem("purchaseGoldSmall").GemCost);

			// RequestPurchase returns true when it sends the request; the outer Request then waits
			// for the server's reply.
			Assert.False(Request(cb => Assert.True(store.RequestPurchase("purchaseGoldSmall", cb))));
			// 10 gems from 50 leave 40, and the item adds 100 gold to the starting 500.
			Assert.Equal(40, profileManager.Gems());
			Assert.Equal(600, profileManager.Gold());

			// With 40 gems the silver chest is unaffordable, so RequestPurchase returns false
			// without queuing a request or calling back, and the gems stay at 40.
			Assert.False(store.RequestPurchase("purchaseChestSilver", error => Assert.Fail("sent")));
			Assert.Equal(0, ServerData.RequestsInQueue());
			Assert.Equal(40, profileManager.Gems());

			bool? filled = null;
			// The black market entries have the form "friendly id:count". The common one offers 10
			// of a common creep, and the rare one a rare creep.
			DataStore.Instance.UpdateBlackMarketData(success => filled = success);
			Assert.True(EngineLoop.RunUntil(() => filled.HasValue, 2000));
			Assert.True(filled.Value);
			string[] common = DataStore.Instance.BlackMarketCommon.Split(':');
			Assert.Equal("10", common[1]);
			Assert.Equal("common", MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(common[0]).GetBaseCard().rarity);
			Assert.Equal("rare", MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(DataStore.Instance.BlackMarketRare.Split(':')[0]).GetBaseCard().rarity);

			MetaCard held = profileManager.CardLikeFriendlyID("creep", common[0]);
			// The player may not own that creep yet, so a missing card counts as 0.
			float before = held == null ? 0 : held.VS;
			// This purchase costs 100 gold, 600 down to 500, and adds exactly 10 to that creep's
			// VS.
			Assert.False(Request(cb => store.RequestPurchase("blackMarketCommon", cb)));
			Assert.Equal(500, profileManager.Gold());
			Assert.Equal(before + 10, profileManager.CardLikeFriendlyID("creep", common[0]).VS);
		}

		[Fact]
		public void RenameRegisterNotificationsAndFacebookAndPeekAtAnotherProfile()
		{
			// The first login creates one account. Deleting the UID file makes the next login
			// create a second guest, so there is another profile to peek at.
			ProfileManager other = LogIn();
			string otherID = other.AdminID();
			string otherName = other.GetName();
			ServerData.DeleteUIDFile();
			ProfileManager profileManager = LogIn();
			Assert.NotEqual(otherID, profileManager.AdminID());

			// Names of two and of fifteen characters are refused, and one of fourteen characters
			// is accepted.
			Assert.True(Request(cb => profileManager.RequestProfileRename("Al", cb)));
			Assert.Equal("ServerRefused:name", ServerData.GetErrorString());
			Assert.True(Request(cb => profileManager.RequestProfileRename("FifteenLetters!", cb)));
			Assert.False(Request(cb => profileManager.RequestProfileRename("Fourteen chars", cb)));
			Assert.Equal("Fourteen chars", profileManager.GetName());

			Assert.False(Request(cb => profileManager.RequestRegisterNotifications(1, cb)));
			Assert.Equal(1, profileManager.GetProfile().PushNotifs);
			Assert.False(Request(cb => profileManager.RequestProfileRegisterFB("fb-1234", cb)));
			Assert.Equal("fb-1234", profileManager.GetFacebookID());
			// Registering an empty Facebook ID succeeds and clears the stored one.
			Assert.False(Request(cb => profileManager.RequestProfileRegisterFB(string.Empty, cb)));
			Assert.Equal(string.Empty, profileManager.GetFacebookID());

			// Peeking goes by the other player's admin ID. The peek lists 11 card friendly IDs,
			// starting with the hero and two towers, and carries stats; an unknown ID returns an
			// error.
			Assert.False(Request(cb => profileManager.RequestPeekProfile(new MetaID(otherID), cb)));
			Assert.Equal(otherName, profileManager.ProfilePeek.Name);
			Assert.Equal(new[] { "heroOrk_0", "towerBarracks_0", "towerBow_0" }, profileManager.ProfilePeek.Cards.Take(3));
			Assert.Equal(11, profileManager.ProfilePeek.Cards.Count());
			Assert.NotNull(profileManager.ProfilePeek.Stats);
			Assert.True(Request(cb => profileManager.RequestPeekProfile(new MetaID("nobody"), cb)));
		}

		/// <summary>
		/// Another device's player, talking to the server directly.
		/// </summary>
		class OtherPlayer
		{
			readonly HttpClient client = new HttpClient();
			readonly string url;
			readonly string uid;
			/// <summary>
			/// Increments before each post that carries a UID, so the first one sends nonce 1.
			/// </summary>
			int nonce;

			public OtherPlayer(string url)
			{
				this.url = url;
				// uid is still null during this call, so the login body is sent exactly as written
				// here.
				uid = (string)Post("Login", "{\"DeviceID\":\"other\",\"ClientVersion\":\"1.0\"}")["UID"];
			}

			public JsonData Post(string operation, string args)
			{
				if (uid != null)
				{
					// Drops the caller's opening brace and puts the identity fields in front, so
					// {"Wager":1} becomes {"UID":"…","DeviceID":"other","Nonce":1,"Wager":1}. args
					// must therefore begin with '{'.
					args = "{\"UID\":\"" + uid + "\",\"DeviceID\":\"other\",\"Nonce\":" + (++nonce) + "," + args.Substring(1);
				}
				var body = new StringContent(args, Encoding.UTF8, "application/json");
				// Blocks on the HTTP task and parses the whole reply body as JSON.
				return JsonMapper.ToObject(client.PostAsync(url + "/" + operation, body).Result.Content.ReadAsStringAsync().Result);
			}
		}

		static JsonData Find(ProfileManager profileManager)
		{
			JsonData reply = null;
			// Asks for a match with wager 1. The reply's DataObject is itself a JSON string, so it
			// is parsed a second time.
			Assert.False(Request(cb => profileManager.RequestFindMatch(1, cb, data => reply = data)));
			return JsonMapper.ToObject((string)reply["DataObject"]);
		}

		[Fact]
		public void AMatchIsFoundWithTheRealtimeServerOnThisMachineAndCancelledOnlyBeforeItIsMade()
		{
			// Set before login; the match reply returns this port together with a localhost
			// hostname.
			server.RealtimePort = 4567;
			ProfileManager profileManager = LogIn();
			var other = new OtherPlayer(server.Url);

			// Alone in the queue, the client is told to retry, and cancelling then succeeds. The
			// other player, now alone, is also told to retry.
			Assert.True((int)Find(profileManager)["retry"] > 0);
			Assert.False(Request(profileManager.RequestCancelMatch));
			Assert.True((int)JsonMapper.ToObject((string)other.Post("FindMatch", "{\"Wager\":1}")["DataObject"])["retry"] > 0);

			// With the other player waiting, the client's next search makes the match. Each side
			// gets its own auth key, and the other side sees the client's name as its opponent.
			JsonData match = Find(profileManager);
			Assert.Equal(0, (int)match["retry"]);
			Assert.False((bool)match["failure"]);
			Assert.Equal("127.0.0.1", (string)match["hostname"]);
			Assert.Equal(4567, (int)match["port"]);
			Assert.False(string.IsNullOrEmpty((string)match["authkey"]));
			JsonData otherMatch = JsonMapper.ToObject((string)other.Post("FindMatch", "{\"Wager\":1}")["DataObject"]);
			Assert.Equal(profileManager.GetName(), (string)otherMatch["opponentName"]);
			Assert.NotEqual((string)match["authkey"], (string)otherMatch["authkey"]);

			// Once a match is made, cancelling is refused with "matched".
			Assert.True(Request(profileManager.RequestCancelMatch));
			Assert.Equal("ServerRefused:matched", ServerData.GetErrorString());
		}

		[Fact]
		public void APIConnectorCreatesFetchesUpdatesTheDeckAndUpgradesACardOfAUser()
		{
			EngineLoop.Reset();
			// APIConnector is a separate client that takes its server URL directly and needs Setup
			// before any call.
			var api = new APIConnector { serverURL = server.Url };
			api.Setup();
			WyrmTale.JSON player = null;
			Exception failure = null;
			Func<WyrmTale.JSON> next = () =>
			{
				// Waits for a reply or a failure, requires no failure, and clears player so the
				// next call waits for a fresh reply.
				Assert.True(EngineLoop.RunUntil(() => player != null || failure != null, 2000));
				Assert.Null(failure);
				WyrmTale.JSON result = player;
				player = null;
				return result;
			};

			string secret = null;
			// CreateUser returns the new player and a secret. SetUser then uses both, and the
			// later calls are checked against them.
			api.CreateUser((p, s) => { player = p; secret = s; }, e => failure = e);
			string userid = next().ToString("userid");
			Assert.False(string.IsNullOrEmpty(secret));
			api.SetUser(userid, secret);

			api.FetchUser(p => player = p, e => failure = e);
			WyrmTale.JSON fetched = next();
			Assert.Equal(500, fetched.ToInt("gold"));
			int[] deck = fetched.ToArray<int>("deck");
			int[] library = fetched.ToArray<int>("library");
			Assert.Equal(8, deck.Length);

			// Moves the deck's first card to the library; the returned deck must be the remaining
			// seven in their order.
			api.UpdateDeck(deck.Skip(1).ToArray(), library.Concat(deck.Take(1)).ToArray(), p => player = p, e => failure = e);
			Assert.Equal(deck.Skip(1), next().ToArray<int>("deck"));

			// Upgrading card 1 costs 50 of the 500 gold, and the server's account then holds one
			// creepKnight_1.
			api.UpgradeCard(1, p => player = p, e => failure = e);
			WyrmTale.JSON upgraded = next();
			Assert.Equal(450, upgraded.ToInt("gold"));
			Assert.Equal(1, server.FindAccount(userid).Cards.Count(c => c.FID == "creepKnight_1"));

			// With the wrong secret the fetch fails, and the failure's message mentions the
			// signature.
			api.SetUser(userid, "wrong");
			api.FetchUser(p => player = p, e => failure = e);
			Assert.True(EngineLoop.RunUntil(() => failure != null, 2000));
			Assert.Contains("signature", failure.Message);
		}
	}
}
