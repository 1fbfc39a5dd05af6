/*
 * Tests the boot login against an in-process meta server that each test instance starts and stops.
 * The LogIn helper resets the engine loop, points ServerDataManager at the server, starts
 * ProfileManager's init coroutine and steps frames until login ends or reports failure. Each test
 * then checks the profile, the Boot1 data the login loaded, or how a server error is reported.
 * Each instance uses its own temporary persistentDataPath, so two logins inside one test share
 * saved files but separate tests start empty. The "Engine" xUnit collection keeps these tests from
 * running in parallel with others in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Meta
{
	[Collection("Engine")]
	public class LoginTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own server, stopped in
		/// Dispose.
		/// </summary>
		readonly Server server = Server.Start(0);

		public LoginTests()
		{
			EngineLoop.Reset();
			// A GUID in "N" format, 32 hex digits with no hyphens, gives each test instance a
			// folder of its own under the temp directory.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));
		}

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>
		/// One run of the boot's login: a fresh ProfileManager logs in and loads the Boot1 files.
		/// </summary>
		ProfileManager LogIn(Action<ServerDataManager.ServerErrorType> onError = null)
		{
			// Resetting here as well lets a test call LogIn twice and have the second run start
			// from a reset loop.
			EngineLoop.Reset();
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
			// onError defaults to null and is registered as passed; the error test passes a list's
			// Add to collect every reported type.
			MonoSingletonAuto<ServerDataManager>.Instance.RegisterNetworkErrorDel(onError);
			ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
			// The group list is set before ResetBootFileGroups runs, so the reset works on Boot1
			// alone.
			profileManager.SetBootFileGroups(new List<string> { "Boot1" });
			profileManager.ResetBootFileGroups();
			// The coroutine only advances while EngineLoop runs frames, which RunUntil does below.
			profileManager.StartCoroutine(profileManager.WaitForInit());
			// Either end state stops the wait, so a failed login returns normally and callers
			// assert which state was reached; reaching neither within the limit fails here.
			Assert.True(EngineLoop.RunUntil(() => profileManager.logInStatus == ProfileManager.LogInStatus.Ended ||
				profileManager.logInStatus == ProfileManager.LogInStatus.ReportFailed, 5000));
			return profileManager;
		}

		[Fact]
		public void FirstRunMakesAGuestAndTheNextRunLogsInAsItWithTheBootFilesLoaded()
		{
			// With an empty data folder this first login creates a new guest account, which starts
			// with 500 gold and 50 gems.
			ProfileManager first = LogIn();
			Assert.Equal(ProfileManager.LogInStatus.Ended, first.logInStatus);
			string uid = (string)first.GetUID();
			string adminID = first.AdminID();
			string name = first.GetName();
			Assert.Equal(500, first.Gold());
			Assert.Equal(50, first.FetchCurrencyStats().Gems);

			// These checks confirm the Boot1 files filled each manager: meta constants, store
			// categories, card tables, maps, card definitions, arenas and analytics sample rates.
			Assert.Equal(10, MetaConstsManager.metaConsts.minutesPerGemConversion);
			Assert.Contains(MetaConstsManager.metaConsts.group.ToString(), new[] { "A", "B" });
			string[] categories = StoreContentManager.Instance.GetActiveCategories().Select(c => c.CategoryName).ToArray();
			Assert.Contains("Chests", categories);
			Assert.DoesNotContain("Gems", categories);
			Assert.Equal("Knight", DataStore.Instance.CardLookupTable[1].Name);
			Assert.NotEmpty(DataStore.Instance.GameData.AllMaps);
			var knight = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>("creepKnight_1");
			Assert.Equal(1, knight.GetBaseCard().id);
			Assert.Equal("creep", first.GetCards("creep").First().Type());
			Assert.Equal(new[] { 0, 1 }, ArenaController.Instance.GetArenas().Select(a => a.index));
			Assert.Equal(50, AnalyticsEvents.Standard._StoreInteraction.SampleRate);
			Assert.Equal(10, AnalyticsEvents.Gameplay.Values.Single(e => e.Name == "onboarding").SampleRate);

			// The second login shares this test's folder, so it comes back as the same account,
			// and the server counts it as login 2.
			ProfileManager next = LogIn();
			Assert.Equal(ProfileManager.LogInStatus.Ended, next.logInStatus);
			Assert.Equal(uid, (string)next.GetUID());
			Assert.Equal(adminID, next.AdminID());
			Assert.Equal(name, next.GetName());
			Assert.Equal(2, next.LoginCount());
		}

		/// <summary>
		/// The client passes the server's error on as it comes: its type, to the error delegate, and its text.
		/// </summary>
		[Fact]
		public void AServerErrorOnLoginReportsFailedWithItsTypeAndText()
		{
			// A maintenance window ending 30 minutes ahead makes the server refuse the login.
			server.MaintenanceEnd = DateTime.UtcNow.AddMinutes(30);

			var reported = new List<ServerDataManager.ServerErrorType>();
			ProfileManager profileManager = LogIn(reported.Add);
			ServerDataManager serverData = MonoSingletonAuto<ServerDataManager>.Instance;

			Assert.Equal(ProfileManager.LogInStatus.ReportFailed, profileManager.logInStatus);
			Assert.Equal(ServerDataManager.ServerErrorType.ServerMaintenance, serverData.GetErrorType());
			Assert.Equal(new[] { ServerDataManager.ServerErrorType.ServerMaintenance }, reported);
			// The number after '=' must lie between 1700 and 1800, which fits the seconds left
			// until MaintenanceEnd: 30 × 60 = 1800, less the few seconds the test has taken.
			Assert.InRange(int.Parse(serverData.GetErrorString().Split('=')[1]), 1700, 1800);
		}

		[Fact]
		public void RequestProfileRaisesProfileUpdatedWithTheServersState()
		{
			ProfileManager profileManager = LogIn();
			// Changing the server's account record directly means only a fresh profile request can
			// bring these values to the client.
			var account = server.FindAccount((string)profileManager.GetUID());
			account.Profile.Name = "Renamed";
			account.Cards.First(c => c.FID == "commodityGold").Value = 42;

			Profile updated = null;
			bool? errorOccurred = null;
			profileManager.ProfileUpdated += profile => updated = profile;
			profileManager.RequestProfile(error => errorOccurred = error);
			// The callback's flag is set only when the reply arrives; true means an error
			// occurred.
			Assert.True(EngineLoop.RunUntil(() => errorOccurred.HasValue, 2000));

			Assert.False(errorOccurred.Value);
			Assert.Equal("Renamed", updated.Name);
			// Assert.Same requires that the event handed out the very object the manager now keeps
			// as its profile.
			Assert.Same(updated, profileManager.GetProfile());
			Assert.Equal(42, profileManager.Gold());
		}
	}
}
