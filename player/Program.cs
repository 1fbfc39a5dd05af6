// The start: does the Unity player's part for the Boot scene and no more. It makes the objects the boot finds
// in the scenes (BootManager with its audio mixer, the EPS services, the DLC loading scene's screen) and runs
// the engine's frames in real time until the boot loads the next scene, which is not part of this build.
// dotnet run --project player -- [--server URL]; the metagame server may also be given in META_SERVER_URL.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Boot;
using Tutorial;
using UI.Screens;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string url = Environment.GetEnvironmentVariable("META_SERVER_URL");
			for (int i = 0; i < args.Length; i += 2)
			{
				if (args[i] != "--server" || i + 1 == args.Length)
				{
					Console.Error.WriteLine("usage: Player [--server URL]");
					return 2;
				}
				url = args[i + 1];
			}
			if (url != null)
			{
				MonoSingletonAuto<ServerDataManager>.Instance.serverURL = url;
			}

			SceneManager.sceneLoaded += (scene, mode) =>
			{
				string next = NextScene(scene.name);
				if (next != null)
				{
					Console.WriteLine("Boot hands over to " + next + " (scene " + scene.name + "); scenes are not part of this build.");
					// The run ends here; what the boot put in the preferences is kept, as a player's quit keeps it.
					PlayerPrefs.Save();
					Environment.Exit(0);
				}
			};

			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<ScheduleNotificationHelper>();
			eps.AddComponent<EPSUnitySocialHelper>();
			var boot = new GameObject("Boot").AddComponent<BootManager>();
			// The scene's reference to the game's audio mixer, an engine asset: a blank one.
			typeof(BootManager).GetField("audioMixer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(boot, new AudioMixer());

			// The DLC loading scene's screen, which the boot looks up to report its progress. It is kept across
			// the scene changes, as the launch of a game looks it up also after a boot that ended within the splash.
			var loadingScreen = new GameObject("DLCLoadingScreen").AddComponent<LoadingUI>();
			loadingScreen.ProgressBarImage = Child<Image>(loadingScreen, "ProgressBar");
			loadingScreen.MessageText = Child<Text>(loadingScreen, "Message");
			loadingScreen.PercentText = Child<Text>(loadingScreen, "Percent");
			Object.DontDestroyOnLoad(loadingScreen);

			var clock = Stopwatch.StartNew();
			int frame = 0;
			EngineLoop.RunUntil(() =>
			{
				// Frames keep to real time, so the game's timers run at their own pace.
				int wait = (int)(++frame * EngineLoop.FrameDeltaTime * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					Thread.Sleep(wait);
				}
				return false;
			}, int.MaxValue);
			Console.WriteLine("The boot quit before handing over to the next scene.");
			return 1;
		}

		static T Child<T>(Component parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform);
			return child.AddComponent<T>();
		}

		/// <summary>
		/// What the boot hands over to when it loads this scene, as BootManager.LoadUI chooses; null for
		/// the boot's own screens.
		/// </summary>
		static string NextScene(string scene)
		{
			if (scene == BootManager.InitialSceneName)
			{
				return "the Frontend";
			}
			if (scene == "GameLauncher")
			{
				return TutorialController.Instance != null && TutorialController.Instance.CheckFlags(TutorialController.StateFlags.PreventFrontendLoad)
					? "the tutorial game" : "a rejoin of the game in progress";
			}
			return null;
		}
	}
}
