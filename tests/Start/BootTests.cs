using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Boot;
using LitJson;
using TMPro;
using UI.Screens;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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
		AudioMixer mixer;
		LoadingUI loadingScreen;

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
		/// What the player does for the Boot scene: the objects the boot finds in the scenes, with BootManager and
		/// its audio mixer, at the start of a run.
		/// </summary>
		void StartBoot()
		{
			EngineLoop.Reset();
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<ScheduleNotificationHelper>();
			eps.AddComponent<EPSUnitySocialHelper>();
			var boot = new GameObject("Boot").AddComponent<BootManager>();
			mixer = new AudioMixer();
			typeof(BootManager).GetField("audioMixer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(boot, mixer);
			loadingScreen = new GameObject("DLCLoadingScreen").AddComponent<LoadingUI>();
			loadingScreen.ProgressBarImage = new GameObject("ProgressBar").AddComponent<Image>();
			loadingScreen.MessageText = new GameObject("Message").AddComponent<Text>();
			loadingScreen.PercentText = new GameObject("Percent").AddComponent<Text>();
			UnityEngine.Object.DontDestroyOnLoad(loadingScreen);
		}

		bool FrontendLoaded()
		{
			return SceneManager.GetSceneByName(BootManager.InitialSceneName).isLoaded;
		}

		string[] EventsSince(int count)
		{
			return Amplitude.Instance.Events.Skip(count).Select(e => e.Key).ToArray();
		}

		[Fact]
		public void BootRunsEveryStepAndHandsOverToTheFrontendAsANewGuestThenToARejoinAsTheSameUIDKeepingTheEPSServices()
		{
			int events = Amplitude.Instance.Events.Count;
			StartBoot();
			Assert.True(EngineLoop.RunUntil(FrontendLoaded, 3000));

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
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("GameLauncher").isLoaded, 3000));
			Assert.False(FrontendLoaded());
			Assert.Equal(uid, (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID());
			Assert.Equal(2, MonoSingletonAuto<ProfileManager>.Instance.LoginCount());
			Assert.Equal(new[] { "awake", "post_login", "session_account", "post_boot" }, EventsSince(events));
			// The launch unloads the Boot scene; the EPS services outlive it.
			Assert.True(EngineLoop.RunUntil(() => !SceneManager.GetSceneByName("Boot").isLoaded, 100));
			Assert.NotNull(MonoSingleton<EPSUnitySocialHelper>.Instance);
			Assert.NotNull(MonoSingleton<EPSNotificationManager>.Instance.GetComponent<ScheduleNotificationHelper>());
		}

		/// <summary>
		/// The server holds the login until the 3-second company splash has gone, so the boot shows the DLC
		/// loading screen, whose bar follows the steps from 0 to 1, before it hands over to the Frontend.
		/// </summary>
		[Fact]
		public void ABootOutlastingTheSplashShowsItsProgressOnTheDLCLoadingScreenThenHandsOverToTheFrontend()
		{
			var fills = new List<float>();
			object serverGate = typeof(Server).GetField("gate", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
			lock (serverGate)
			{
				StartBoot();
				Assert.True(EngineLoop.RunUntil(() => loadingScreen.PercentText.text == "0%", 5000));
				Assert.True(SceneManager.GetSceneByName("DLCLoadingScreen").isLoaded);
			}
			Assert.True(EngineLoop.RunUntil(() =>
			{
				fills.Add(loadingScreen.ProgressBarImage.fillAmount);
				return FrontendLoaded();
			}, 3000));

			Assert.Contains("Boot Loop Completed Successfully on Loop 0", log.ToString());
			Assert.Equal(0f, fills.First());
			Assert.Contains(0.2f, fills);
			Assert.Contains(0.9f, fills);
			Assert.Equal(fills.OrderBy(fill => fill), fills);
			Assert.Equal(1f, fills.Last());
			Assert.Equal("Load Complete", loadingScreen.MessageText.text);
			Assert.Equal("100%", loadingScreen.PercentText.text);
		}

		[Fact]
		public void WithTheMusicStoredOffTheBootSilencesTheMusicGroupOnTheMixer()
		{
			PlayerPrefs.SetInt("MusicPref", 0);
			PlayerPrefs.Save();
			StartBoot();
			Assert.True(EngineLoop.RunUntil(FrontendLoaded, 3000));

			var volumes = (Dictionary<string, float>)typeof(AudioMixer).GetField("parameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mixer);
			Assert.Equal(new Dictionary<string, float> { { "musicVol", -80f } }, volumes);
		}

		/// <summary>
		/// The login brings in the news of the global post, so the boot's news step caches each post's image
		/// (still there once the server has gone) and sets the news waiting.
		/// </summary>
		[Fact]
		public void ANewGuestsBootCachesTheImagesOfTheNewsOnTheServerAndSetsTheNewsWaiting()
		{
			MetaServer.Message launch = server.GlobalPost.Single(message => message.InternalID == "newsLaunch");
			string image = launch.Strs[1] + "?second";
			server.GlobalPost.Add(new MetaServer.Message { InternalID = "newsSecond", TimeStamp = launch.TimeStamp + 60, MsgType = launch.MsgType,
				Flags = launch.Flags, Strs = new[] { launch.Strs[0], image, image, launch.Strs[3], launch.Strs[4] } });
			StartBoot();
			Assert.True(EngineLoop.RunUntil(FrontendLoaded, 3000));

			Assert.True(NewsManager.Instance.NewNewsWaiting());
			server.Stop();
			var images = new Texture2D[2];
			NewsManager.Instance.StartCoroutine(NewsManager.Instance.LoadImageCache(new RawImage[0], images));
			Assert.True(EngineLoop.RunUntil(() => images.All(texture => texture != null), 30));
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
