using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;
using Zeus.Tests.GameServer;
using Zeus.Tests.Simulation;
using Zeus.UI;

namespace Zeus.Tests.MatchClient
{
	/// <summary>
	/// Both servers on this machine, a logged-in player and another device's, and the objects the
	/// Boot, Frontend, GameLauncher and Main scenes would hold: the EPS helpers, the global menu, the
	/// launch controller, a canvas, the main camera and the GameManager with its gameplay UI and its card
	/// template. Prefabs and scenes are engine assets, so each of these is a blank object with only the
	/// components the code reaches for.
	/// </summary>
	public class MatchHarness : IDisposable
	{
		public readonly MetaServer.Server Meta = MetaServer.Server.Start(0);
		public readonly global::GameServer.Server Game = StartGameServer();
		public ProfileManager Profile;
		public GameLaunchFlowController Launcher;
		public GameManager Manager;
		public GameplayUI GameplayUI;
		public Player Opponent;

		/// <summary>
		/// A game server whose matches start with the heroes charged and the card purse full.
		/// </summary>
		static global::GameServer.Server StartGameServer()
		{
			var json = ShippedData.Json();
			var game = json.ToArray<WyrmTale.JSON>("games")[0];
			game["heroPowerStartingPercent"] = 100;
			game["startingCardCurrency"] = 10;
			foreach (var castle in json.ToArray<WyrmTale.JSON>("obstacles").Where(o => o.ToString("obstacleType") == "Castle"))
			{
				castle.ToArray<WyrmTale.JSON>("levels")[0].ToJSON("hitpointsData")["hitpoints"] = 150;
			}
			return global::GameServer.Server.Start(0, ShippedData.Load(json));
		}

		public MatchHarness()
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "match-client-tests-" + Guid.NewGuid().ToString("N"));
			EngineLoop.Reset();
			Meta.RealtimePort = Game.Port;
			Game.MetaServerUrl = Meta.Url;
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = Meta.Url;
			Profile = MonoSingletonAuto<ProfileManager>.Instance;
			Profile.SetBootFileGroups(new List<string> { "Boot1" });
			Profile.StartCoroutine(Profile.WaitForInit());
			Assert.True(EngineLoop.RunUntil(() => Profile.logInStatus == ProfileManager.LogInStatus.Ended, 5000));
			// The boot's download of the asset bundles, which the match's views are loaded from.
			ZeusAssetManifestManager.Instance.StartDownloadingAssets();
			Assert.True(EngineLoop.RunUntil(() => ZeusAssetManifestManager.Instance.CurrentState == ZeusAssetManifestManager.DownloadState.Complete, 1000));
			opponentClient = new HttpClient();
			OpponentUid = (string)OpponentPost("Login", "{\"DeviceID\":\"other\",\"ClientVersion\":\"1.0\"}")["UID"];

			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<EPSUnitySocialHelper>();
			SceneObjects();
		}

		/// <summary>
		/// What the Frontend, GameLauncher and Main scenes would hold.
		/// </summary>
		public void SceneObjects()
		{
			Placeholders(new GameObject("GlobalMenu").AddComponent<GlobalMenuController>());
			Launcher = new GameObject("GameLauncher").AddComponent<GameLaunchFlowController>();
			new GameObject("Canvas").AddComponent<Canvas>();
			var camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<ScaleWithCamera>();
			var cardTemplate = new GameObject("UnitSelectionButton");
			cardTemplate.AddComponent<UnityEngine.UI.Image>();
			Placeholders(cardTemplate.AddComponent<UnitSelectionButton>());
			cardTemplate.AddComponent<CardDragHandler>();
			GameplayUI = new GameObject("GameplayUI").AddComponent<GameplayUI>();
			Wire(GameplayUI, "unitSelectionTemplateButton", cardTemplate);
			Wire(GameplayUI, "HeroCards", new[] { "HeroCards/Hero" });
			Wire(GameplayUI, "HeroPowerReadyPrefabs", new[] { new GameObject("HeroPowerReady") });
			// The results screen stays up when it hides the gameplay UI, so it is not one of its children.
			Wire(GameplayUI, "gameOverUi", new GameObject("GameOverUI").AddComponent<GameOverUIController>());
			Placeholders(GameplayUI);
			Placeholders(GameplayUI.gameOverUi);
			Manager = new GameObject("GameManager").AddComponent<GameManager>();
			ViewManager views = Placeholders(Manager.GetComponent<ViewManager>());
			Wire(views, "bridgeViewPrefab", Placeholders(new GameObject("Bridge").AddComponent<Zeus.Views.BridgeView>()).gameObject);
			Wire(Manager, "gameplayUI", GameplayUI);
			// The enemy's castle prefab carries the second player's hero.
			Wire(Resources.Load<SimCastleView>("LevelParts/Base - Enemy"), "isSecondPlayer", true);
		}

		public void Dispose()
		{
			Game.Stop();
			Meta.Stop();
		}

		/// <summary>
		/// Sets a serialized field as the scene would.
		/// </summary>
		public static void Wire(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		/// <summary>
		/// Gives each object or component field the scene left empty a blank object of its type, and a
		/// component field that names a prefab the engine's placeholder prefab. The frontend's UIManager
		/// is found by type, so no placeholder stands in for it.
		/// </summary>
		public static T Placeholders<T>(T component) where T : Component
		{
			for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					bool isObject = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract
						&& field.FieldType != typeof(UIManager);
					if (!isObject || field.GetValue(component) as UnityEngine.Object)
					{
						continue;
					}
					if (field.Name.EndsWith("Prefab") && field.FieldType != typeof(GameObject))
					{
						// A prefab the scene refers to, as the engine loads one: its parts are blank ones.
						field.SetValue(component, typeof(Resources).GetMethods().Single(m => m.Name == "Load" && m.IsGenericMethod).MakeGenericMethod(field.FieldType).Invoke(null, new object[] { field.Name }));
						continue;
					}
					var placeholder = new GameObject(field.Name);
					placeholder.transform.SetParent(component.transform);
					object value = placeholder;
					if (field.FieldType == typeof(Transform))
					{
						value = placeholder.transform;
					}
					else if (field.FieldType != typeof(GameObject))
					{
						value = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(field.FieldType).Invoke(placeholder, null);
					}
					field.SetValue(component, value);
				}
			}
			return component;
		}

		public static T Read<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		/// <summary>
		/// Runs frames until done, pumping the opponent's connection as its own device would, and
		/// leaving the game server a moment each frame.
		/// </summary>
		public bool Run(Func<bool> done, int maxFrames = 3000)
		{
			return EngineLoop.RunUntil(() =>
			{
				Thread.Sleep(1);
				if (Opponent != null)
				{
					Opponent.Connection.Update();
				}
				return done();
			}, maxFrames);
		}

		/// <summary>
		/// Launches a matchmade match in the arena through to synchronisation; the client's own preload
		/// tells the server when it is complete.
		/// </summary>
		public void StartMatch(int arena = 0)
		{
			OpponentAsksForAMatch(arena);
			Launcher.JoinMatchmaking(arena);
			Assert.True(Run(() => Read<bool>(Launcher, "matchMade")));
			OpponentTakesItsSeat(arena);
			Assert.True(Run(() => Opponent.Preload != null && Manager.CurrentFlowState == GameManager.FlowState.Preloading));
			Opponent.Connection.InformPreloadComplete();
			Assert.True(Run(() => Manager.CurrentFlowState == GameManager.FlowState.Synchronised && Opponent.Synchronised == 1));
		}

		readonly HttpClient opponentClient;
		public readonly string OpponentUid;
		int opponentNonce;

		JsonData OpponentPost(string operation, string args)
		{
			var body = new StringContent(args, Encoding.UTF8, "application/json");
			return JsonMapper.ToObject(opponentClient.PostAsync(Meta.Url + "/" + operation, body).Result.Content.ReadAsStringAsync().Result);
		}

		JsonData OpponentFindsMatch(int arena)
		{
			string args = "{\"UID\":\"" + OpponentUid + "\",\"DeviceID\":\"other\",\"Nonce\":" + (++opponentNonce) + ",\"Wager\":" + arena + "}";
			return JsonMapper.ToObject((string)OpponentPost("FindMatch", args)["DataObject"]);
		}

		/// <summary>
		/// Another device's player, logged in at the start, asks the metagame server for a match.
		/// </summary>
		public void OpponentAsksForAMatch(int arena)
		{
			Assert.True((int)OpponentFindsMatch(arena)["retry"] > 0);
		}

		/// <summary>
		/// Once paired, the opponent takes its seat at the game server with the key it was given.
		/// </summary>
		public void OpponentTakesItsSeat(int arena)
		{
			JsonData match = OpponentFindsMatch(arena);
			Assert.Equal(0, (int)match["retry"]);
			Opponent = new Player(Game.Port, (string)match["authkey"], 101);
		}
	}
}
