using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Boot;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZendeskSDK;
using Server = MetaServer.Server;

namespace Zeus.Tests.Start
{
	[Collection("Engine")]
	public class BootTests : IDisposable
	{
		readonly Server server = Server.Start(0);
		readonly TextWriter console = Console.Out;
		readonly StringWriter log = new StringWriter();

		public BootTests()
		{
			EngineLoop.Reset();
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
			Console.SetOut(TextWriter.Synchronized(log));
		}

		public void Dispose()
		{
			Console.SetOut(console);
			EngineLoop.FrameDeltaTime = 1f / 30f;
			server.Stop();
		}

		/// <summary>
		/// What the player does for the Boot scene: its objects, with BootManager, at the start of a run.
		/// </summary>
		void StartBoot()
		{
			EngineLoop.Reset();
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<ScheduleNotificationHelper>();
			eps.AddComponent<EPSUnitySocialHelper>();
			new GameObject("Boot").AddComponent<BootManager>();
		}

		string[] EventsSince(int count)
		{
			return Amplitude.Instance.Events.Skip(count).Select(e => e.Key).ToArray();
		}

		[Fact]
		public void BootRunsEveryStepAndHandsOverToTheFrontendAsANewGuestThenToARejoinAsTheSameUID()
		{
			int events = Amplitude.Instance.Events.Count;
			StartBoot();
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(BootManager.InitialSceneName).isLoaded, 3000));

			Assert.Contains("Boot Loop Completed Successfully on Loop 0", log.ToString());
			ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
			string uid = (string)profile.GetUID();
			Assert.Equal(uid, File.ReadAllText(Path.Combine(Application.persistentDataPath, "UID")));
			Assert.Equal(1, profile.LoginCount());
			Assert.Equal(new[] { "awake", "post_login", "first_launch", "post_boot" }, EventsSince(events));
			Assert.Equal((string)profile.GetAnalID(), Amplitude.Instance.UserId);
			Assert.Contains(profile.AdminID(), ZDKConfig.Identity);
			Assert.Equal(ZeusAssetManifestManager.DownloadState.Complete, ZeusAssetManifestManager.Instance.CurrentState);
			Assert.True(MonoSingletonAuto<IAPManager>.Instance.InitialProductAddCompleted);
			Assert.Contains("Inititalize Local Notifications", log.ToString());

			// The next run, with the profile in a match, hands over to the game launcher to rejoin it.
			server.FindAccount(uid).Profile.IsInGame = true;
			events = Amplitude.Instance.Events.Count;
			StartBoot();
			// The DLC loading scene's screen, which reports the launch progress.
			var loadingScreen = new GameObject("DLCLoadingScreen").AddComponent<global::UI.Screens.LoadingUI>();
			loadingScreen.ProgressBarImage = new GameObject("Bar").AddComponent<UnityEngine.UI.Image>();
			loadingScreen.MessageText = new GameObject("Message").AddComponent<UnityEngine.UI.Text>();
			loadingScreen.PercentText = new GameObject("Percent").AddComponent<UnityEngine.UI.Text>();
			UnityEngine.Object.DontDestroyOnLoad(loadingScreen.gameObject);
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("GameLauncher").isLoaded, 3000));
			Assert.False(SceneManager.GetSceneByName(BootManager.InitialSceneName).isLoaded);
			Assert.Equal(uid, (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID());
			Assert.Equal(2, MonoSingletonAuto<ProfileManager>.Instance.LoginCount());
			Assert.Equal(new[] { "awake", "post_login", "session_account", "post_boot" }, EventsSince(events));
		}

		/// <summary>
		/// With no server, or with the profile held by another device, the login step fails, its error's popup
		/// is shown and the boot goes round again, until the 20-second budget has gone and the support request
		/// form is raised. Game time runs a second a frame, so the budget goes in a few frames.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AFailingLoginRetriesWithItsErrorPopupUntilTheBudgetGoesAndSupportIsAsked(bool serverRunning)
		{
			if (serverRunning)
			{
				var otherDevice = new StringContent("{\"DeviceID\":\"other\",\"ClientVersion\":\"1.0\"}", Encoding.UTF8, "application/json");
				string reply = new HttpClient().PostAsync(server.Url + "/Login", otherDevice).Result.Content.ReadAsStringAsync().Result;
				File.WriteAllText(Path.Combine(Application.persistentDataPath, "UID"), (string)JsonMapper.ToObject(reply)["UID"]);
			}
			else
			{
				server.Stop();
			}
			StartBoot();
			EngineLoop.FrameDeltaTime = 1f;
			Assert.True(EngineLoop.RunUntil(() => log.ToString().Contains("Zendesk: would show the request form 'Game persistently failed to load'"), 3000));

			Assert.Contains("Boot process timed out due to failure, presenting Zendesk", log.ToString());
			Assert.Contains("Starting Boot Loop: BootCount: 0 BootLoop: 1", log.ToString());
			Assert.Contains("Unexpected response from Log In attempt (ReportFailed), looping boot", log.ToString());
			Assert.DoesNotContain("Boot Loop Completed Successfully", log.ToString());
			AbstractPopupController popup = PopupManager.Instance.CurrentPopup;
			if (serverRunning)
			{
				Assert.Equal(ServerDataManager.ServerErrorType.MultipleActiveLogIns, ServerDataManager.Instance.GetErrorType());
				Assert.IsType<GenericPopup>(popup);
				string[] texts = popup.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
				Assert.Contains("Signed in elsewhere", texts);
				Assert.DoesNotContain(texts, t => Regex.IsMatch(t, @"^[A-Za-z]\w*(\.\w+)+$"));
			}
			else
			{
				Assert.Equal(ServerDataManager.ServerErrorType.NetworkError, ServerDataManager.Instance.GetErrorType());
				Assert.IsType<ConnectionErrorPopup>(popup);
			}
		}
	}
}
