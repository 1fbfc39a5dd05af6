/*
 * Turns simulation events into on-screen views for one match: troops, towers, obstacles, castle
 * heroes, spell projectiles, ground effects, missiles and freeze effects, each tied to the integer
 * id that the simulation uses. Every spawned view is stored in a per-type registry keyed by that
 * id. Later calls such as damage, death, attack, spell and missile calls look views up again by
 * id, so ids must be registered before events that refer to them arrive. A match runs in this
 * order: SetupBackground builds hidden layers and backgrounds, the Spawn methods parent towers and
 * castles into those layers, and BringInIntro slides everything in and starts the music.
 * DismissWithOutro plays the result, and CleanUpRemainingViews destroys what is left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fabric;
using log4net;
using Dravetor.Patterns;
using Dravetor.Simulation;
using UnityEngine;
using UnityEngine.EventSystems;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;
using Zeus.Simulation.Data;
using Zeus.Gameplay;
using Zeus.Particles;
using Zeus.UI;
using Zeus.Views;

namespace Zeus
{
	/// <summary>
	/// A MonoBehaviour that holds every view for the current match and the background layers they
	/// are parented to. Callers reach views only through the id-based methods below.
	/// </summary>
	public class ViewManager : MonoBehaviour
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(ViewManager));

		/// <summary>
		/// Chooses how much CleanUpRemainingViews removes. Both values destroy the registered views
		/// and the tracked emitters and release pooled assets. Only All also destroys the root,
		/// left and right background layers.
		/// </summary>
		public enum ViewCleanupOption
		{
			All = 0,
			SimulatedElementsOnly,
		}

		#region Views

		/// <summary>
		/// Folder prefix under Resources for missile prefabs. InstanciateMissile appends the
		/// missile name to it, so "Arrow" becomes "Missiles/Arrow".
		/// </summary>
		private const string
			MISSILE_ASSET_PATH = "Missiles/";

		#endregion
		#region Constants

		/// <summary>
		/// Uniform scale applied to a castle's SimCastleView.Size in SpawnObstacle, so 0.01 on
		/// every axis.
		/// </summary>
		public const float DEPTH_SCALE = .01f;

		#endregion

		#region Debug
		/// <summary>
		/// When set, Update draws the simulation grid as red debug lines, but only while running in
		/// the editor.
		/// </summary>
		[Header("Debug")]
		[SerializeField] private bool showGrid;
		#endregion

		#region UI Things
		[Space(10)]
		[Header("UI Things")]
		[SerializeField] GameObject shieldPrefab;
		[SerializeField] Animator overtimeAnimator;
		[SerializeField] GameObject bridgeViewPrefab;
		[SerializeField] GameObject bridgeAtRejoinViewPrefab;
		[SerializeField] GameObject islandClashFX;
		#endregion

		#region Visual FX (Magic Particles)
		[Header("Visual FX (Magic Particles)")]
		public GameObject emitterFreezeHit;
		public GameObject emitterFreezeArea;
		public GameObject emitterFreezeShard;
		#endregion

		#region Materials
		[Header("Materials")]
		public Material
			defaultUnitSpriteMaterial;
		#endregion

		#region Visual FX (Other)
		[Space(10)]
		[Header("Visual FX (Other)")]
		public Lane inputLane;
		public GameObject FireballSpellEffectPrefab;
		public GameObject FireArrowsSpellEffectPrefab;
		public GameObject FireArrowsGroundEffectPrefab;
		public GameObject SmartBombEffectPrefab;
		public GameObject PayloadSpellEffectPrefab;
		public GameObject AssassinPayloadSpellEffectPrefab;
		public GameObject PosisonGroundEffectPrefab;
		public GameObject HealSpellGroundEffectPrefab;
		public GameObject BoostSpellGroundEffectPrefab;
		public GameObject SummonSpellEffectPrefab;
		public GameObject BoomerangEffectPrefab;
		public UnplayableArea UnspawnableArea;
		/// <summary>
		/// Source of preloaded model prefabs, looked up by asset path in SpawnTroop, SpawnTower and
		/// SpawnObstacle. It must be assigned through ViewPreloader before any of those calls, or
		/// they fail with a null reference.
		/// </summary>
		private MatchViewPreloader viewPreloader;
		public MatchViewPreloader ViewPreloader { set { viewPreloader = value; } }
		#endregion
		#region Background Layers
		/// <summary>
		/// Castle hero views captured in SpawnObstacle from each castle's IsSecondPlayer flag.
		/// GetCastleHero and GetHero read them, and both stay null until the castles have been
		/// spawned.
		/// </summary>
		private GameObject currentBackground;

		private BridgeView bridgeView;

		private ICastleHero
			friendlyCastleHero,
			enemyCastleHero;
		#endregion

		#region Assets
		private GameObject fireArrowBone;
		#endregion

		#region Intro Animation
		/// <summary>
		/// Timings and offsets for BringInIntro, in seconds and world units. The camera offset is
		/// tweened to cameraOffsetX after cameraMoveDelay, and the zoom goes from cameraZoomFrom to
		/// 0 after cameraZoomDelay.
		/// </summary>
		[Space(10)]
		[Header("Intro Animation")]
		[SerializeField] private float offscreenPositionX = 5f;
		[SerializeField] private float totalAnimationTime = 1.6f;
		[SerializeField] private Ease animationInEase = Ease.OutQuad;
		[SerializeField] private float backgroundOffsetX = .18f;
		[SerializeField] private float cameraOffsetX = -1.12f;
		[SerializeField] private float cameraMoveTime = .4f;
		[SerializeField] private float cameraMoveDelay = 3f;
		[SerializeField] private float cameraZoomFrom = -1f;
		[SerializeField] private float cameraZoomDelay = 1f;
		[SerializeField] private float cameraZoomTime = 1f;
		[SerializeField] public float bringInBridgesDelay = 1f;
		[SerializeField] private float islandClashFXDelay = .9f;
		#endregion

		#region Cached View References
		/// <summary>
		/// Root holds the left and right layers. The left layer carries the first player's
		/// background, towers and castle, and the right layer carries the second player's, so the
		/// intro can slide each side as one transform.
		/// </summary>
		private Transform rootLayer, leftLayer, rightLayer;
		private GameObject leftBG;
		private GameObject rightBG;
		private ArenaView leftArenaView;
		#endregion

		#region Variables For SFX Playback
		/// <summary>
		/// Live troop counts per side, raised in SpawnTroop and lowered in TroopDies. When a side
		/// drops to zero, that side's hero goes idle and plays its idle audio.
		/// </summary>
		int heroTroopsAlive;
		int enemyTroopsAlive;
		#endregion

		#region Dictionaries and Lists
		/// <summary>
		/// View registry keyed first by the static type used in AddView and then by simulation id.
		/// Only the six types created in Awake can be stored. AddView for any other type does
		/// nothing, and GetView for it returns null.
		/// </summary>
		Dictionary<System.Type, Dictionary<int, Component>> views = new Dictionary<System.Type, Dictionary<int, Component>>();
		/// <summary>
		/// Emitters spawned with a non-positive lifetime. The pool never destroys them on a timer,
		/// so CleanUpRemainingViews destroys them instead.
		/// </summary>
		List<GameObject> destroyOnCleanup = new List<GameObject>();

		/// <summary>
		/// Towers still standing on each side. TowerDies removes a tower when it falls,
		/// DismissWithOutro destroys whatever remains on the losing side, and Clear empties both
		/// lists.
		/// </summary>
		List<SimTowerView> friendlyTowers = new List<SimTowerView>();
		List<SimTowerView> enemyTowers = new List<SimTowerView>();

		/// <summary>
		/// Troops not yet dead, so the outro can call GameOver on each one.
		/// </summary>
		List<SimTroopView> allAliveTroopViews = new List<SimTroopView>();

		/// <summary>
		/// Missile prefabs already loaded, keyed by full resource path, so Resources.Load runs once
		/// per missile name.
		/// </summary>
		Dictionary<string /* Missile Name */, GameObject /* Loaded Prefab */> missilePrefabCache = new Dictionary<string, GameObject>();
		#endregion

		#region MonoBehaviour
		/// <summary>
		/// The registries must exist before any Spawn or Get call. Creating them here also sets
		/// which view types the manager accepts.
		/// </summary>
		private void Awake()
		{
			views[typeof(SimTroopView)] = new Dictionary<int, Component>();
			views[typeof(SimTowerView)] = new Dictionary<int, Component>();
			views[typeof(SimPlotView)] = new Dictionary<int, Component>();
			views[typeof(TargetedSpellView)] = new Dictionary<int, Component>();
			views[typeof(SimObstacleView)] = new Dictionary<int, Component>();
			views[typeof(SummonSpellView)] = new Dictionary<int, Component>();
		}

		/// <summary>
		/// The unspawnable-area overlay stays hidden until VisualiseValidSpawnArea shows it.
		/// </summary>
		private void Start()
		{
			UnspawnableArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Empties only the tower lists. Registered views and troop lists are left as they are.
		/// </summary>
		private void Clear()
		{
			enemyTowers.Clear();
			friendlyTowers.Clear();
		}

		/// <summary>
		/// Draws the grid each frame as Debug lines, which show only in the Scene view.
		/// </summary>
		public void Update()
		{
			if (Application.isEditor)
			{
				if (showGrid)
				{
					// Horizontal lines at grid y 0, 20, … 480 (25 lines), each running from grid x
					// 50 to 950.
					for (int i = 0; i <= 480; i += 20)
					{
						Vector3 start = MapHelper.GridToWorldPosition(new GridVector(50, i), false);
						Vector3 end = MapHelper.GridToWorldPosition(new GridVector(950, i), false);

						Debug.DrawLine(start, end, Color.red);
					}

					// Vertical lines at grid x 50, 75, … 950 (37 lines), each running from grid y
					// 0 to 480.
					for (int i = 50; i <= 950; i += 25)
					{
						Vector3 start = MapHelper.GridToWorldPosition(new GridVector(i, 0), false);
						Vector3 end = MapHelper.GridToWorldPosition(new GridVector(i, 480), false);

						Debug.DrawLine(start, end, Color.red);
					}
				}
			}
		}
		#endregion
		#region PVP Version Match Management
		/// <summary>
		/// Hides the enemy hero when the faction to hide differs from the local player's faction,
		/// and the friendly hero otherwise. The selected hero view must exist.
		/// </summary>
		public void HideHero(Faction playerHeroToHide, Faction playersFaction)
		{
			SimCastleView heroView = GetHero(playerHeroToHide != playersFaction);
			heroView.Hero.gameObject.SetActive(false);
		}
		#endregion
		#region Background Pane Fixing
		/// <summary>
		/// Returns null if that side's hero has not been spawned yet or is not a SimCastleView.
		/// </summary>
		public SimCastleView GetHero(bool isEnemy)
		{
			return GetCastleHero(isEnemy) as SimCastleView;
		}

		/// <summary>
		/// Builds the root, left and right layers, loads "Backgrounds/Hero-&lt;id&gt;-Left" and
		/// "Backgrounds/Hero-&lt;id&gt;-Right", and leaves both backgrounds and the bridge
		/// inactive. BringInIntro, called later, activates and animates them. It also pushes the
		/// camera offset to 100 so nothing shows in the meantime.
		/// </summary>
		public void SetupBackground(int leftHeroId, int rightHeroId, bool isRejoining)
		{
			// Destroying the old root also destroys the left and right layers parented under it.
			// Destroy is deferred to the end of the frame, so those references are cleared here
			// and recreated below.
			if (rootLayer != null)
			{
				Destroy(rootLayer.gameObject);
				rootLayer = null;
				leftLayer = null;
				rightLayer = null;
			}

			if (rootLayer == null)
			{
				GameObject newLayer = new GameObject("View Layer: Root");
				rootLayer = newLayer.transform;
			}

			if (leftLayer == null)
			{
				GameObject newLayer = new GameObject("View Layer: Left");
				leftLayer = newLayer.transform;
			}


			if (rightLayer == null)
			{
				GameObject newLayer = new GameObject("View Layer: Right");
				rightLayer = newLayer.transform;
			}

			leftLayer.SetParent(rootLayer);
			rightLayer.SetParent(rootLayer);

			// The left background always uses the left hero's art and the right background the
			// right hero's. For example, ids 3 and 5 give "Backgrounds/Hero-3-Left" and
			// "Backgrounds/Hero-5-Right".
			string leftPath = "Backgrounds/Hero-" + leftHeroId + "-Left";
			string rightPath = "Backgrounds/Hero-" + rightHeroId + "-Right";


			// Both background resources must exist. A missing path makes Instantiate fail before
			// any layer is filled.
			leftBG = Instantiate(Resources.Load<GameObject>(leftPath));
			rightBG = Instantiate(Resources.Load<GameObject>(rightPath));
			leftArenaView = leftBG.GetComponent<Zeus.Views.ArenaView>();

			//These backgrounds are huge (considering mobile is 480x320) and we can afford to wait a tick's (33ms) delay for swap-at-end behaviour on matchtie
			//Therefore always render backgrounds with a really low sorting order, as it's not expensive and doesn't need swap-ats.
			SpriteRenderer leftSprite = leftBG.GetComponentInChildren<SpriteRenderer>();
			leftSprite.sortingOrder = MapHelper.BACKGROUND_LAYER_SORTING_ORDER;

			SpriteRenderer rightSprite = rightBG.GetComponentInChildren<SpriteRenderer>();
			rightSprite.sortingOrder = MapHelper.BACKGROUND_LAYER_SORTING_ORDER;

			leftBG.transform.SetParent(leftLayer);
			rightBG.transform.SetParent(rightLayer);

			// The backgrounds sit offset towards each other by backgroundOffsetX. The left one
			// uses z 19.9 and the right one 20, so the two never share an exact depth.
			leftBG.transform.localPosition = new Vector3(backgroundOffsetX, 0, 19.9f);
			rightBG.transform.localPosition = new Vector3(-backgroundOffsetX, 0, 20f);

			// Kept inactive until BringInIntro, so the backgrounds do not appear before the intro
			// slide.
			leftBG.SetActive(false);
			rightBG.SetActive(false);


			// On rejoin the rejoin bridge is added and bridgeView is not assigned. BringInIntro
			// null-checks bridgeView, so it then skips the bridge animation unless an earlier call
			// set it.
			if (isRejoining)
			{
				GameObject bridgeRejoinInstance = Instantiate(bridgeAtRejoinViewPrefab);
				bridgeRejoinInstance.transform.SetParent(rootLayer);
			}
			else
			{
				GameObject bridgeObj = Instantiate(bridgeViewPrefab);
				bridgeObj.transform.SetParent(rootLayer);
				bridgeView = bridgeObj.GetComponent<BridgeView>();

				bridgeView.gameObject.SetActive(false);
			}

			// Camera.main must carry a ScaleWithCamera component. BringInIntro resets this offset
			// to 0 before tweening it.
			ScaleWithCamera swc = Camera.main.GetComponent<ScaleWithCamera>();
			swc.CameraOffsetX = 100f;//so that we can't see the backgrounds during setup

		}

		/// <summary>
		/// Pauses the menu music, then starts the gameplay base track and each hero's music after
		/// the delay, which BringInIntro sets to match the island clash effect.
		/// </summary>
		private IEnumerator StartGameAudio(float delay)
		{
			yield return new WaitForSeconds(delay);

			EventManager.Instance.PostEvent("mus_menu", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_gameplay_base");

			// The first key is the enemy hero's music and the second is the friendly hero's.
			string hero1Audio = GetHero(true).MusicKey;
			string hero2Audio = GetHero(false).MusicKey;

			EventManager.Instance.PostEvent(hero1Audio);

			// When both sides use the same hero, their keys match and the track is posted only
			// once, so it does not play twice over itself.
			if (hero1Audio != hero2Audio)
			{
				EventManager.Instance.PostEvent(hero2Audio);
			}

		}

		/// <summary>
		/// Activates the hidden setup from SetupBackground and slides both layers in from off
		/// screen while the camera zooms and pans. SetupBackground must have run first, because
		/// leftBG, rightBG and the layers are used without null checks.
		/// </summary>
		[ContextMenu("BringInIntro")]
		public void BringInIntro()
		{

			leftBG.SetActive(true);
			rightBG.SetActive(true);
			if (bridgeView != null)
			{
				bridgeView.gameObject.SetActive(true);
			}

			// The layers start at -5 and +5 on x with the default offset, then tween to 0 over 1.6
			// s with an OutQuad ease.
			leftLayer.localPosition = new Vector3(-offscreenPositionX, 0, 0);
			rightLayer.localPosition = new Vector3(offscreenPositionX, 0, 0);

			// DOMoveX tweens world x, so the layers meet at world x 0.
			leftLayer.DOMoveX(0, totalAnimationTime).SetEase(animationInEase);
			rightLayer.DOMoveX(0, totalAnimationTime).SetEase(animationInEase);

			ScaleWithCamera scaleWithCamera = Camera.main.GetComponent<ScaleWithCamera>();
			// The zoom is set to cameraZoomFrom (-1) right away, and the offset drops from the
			// setup value 100 to 0, which brings the backgrounds into view.
			scaleWithCamera.ZoomFactor = cameraZoomFrom;
			scaleWithCamera.CameraOffsetX = 0f;

			// After a 1 s delay the zoom eases from -1 back to 0 over 1 s.
			DOTween.To(() => scaleWithCamera.ZoomFactor, x => scaleWithCamera.ZoomFactor = x, 0f, cameraZoomTime).SetDelay(cameraZoomDelay);
			// After a 3 s delay the camera pans from offset 0 to cameraOffsetX (-1.12) over 0.4 s.
			// DismissWithOutro tweens it back to 0.
			DOTween.To(() => scaleWithCamera.CameraOffsetX, x => scaleWithCamera.CameraOffsetX = x, cameraOffsetX, cameraMoveTime).SetDelay(cameraMoveDelay);

			if (bridgeView != null)
			{
				bridgeView.BringIn(bringInBridgesDelay);
			}

			if (leftArenaView != null)
			{
				leftArenaView.BringIn();
				// The clash effect and the game music share islandClashFXDelay (0.9 s), so the
				// music starts together with the effect.
				StartCoroutine(leftArenaView.PlayIslandClashVFX(islandClashFX, islandClashFXDelay));
			}

			StartCoroutine(StartGameAudio(islandClashFXDelay));
		}
		#endregion
		#region Teardown & Outro
		/// <summary>
		/// Ends the match on screen. It stops the gameplay and hero music tracks, pans the camera
		/// back to offset 0, puts every live troop into its game-over state, and plays each hero's
		/// win or lose animation and the result music. On a win or loss that was not a timeout,
		/// every tower left on the losing side is destroyed. The tower lists are cleared at the
		/// end.
		/// </summary>
		public void DismissWithOutro(GameOverUI.Content outcome, bool wasTimeout)
		{
			UnspawnableArea.gameObject.SetActive(false);
			EventManager.Instance.PostEvent("mus_gameplay_base", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_gameplay_overtime", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_cryptLord", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_fireElf", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_humanWarrior", EventAction.PauseSound);
			EventManager.Instance.PostEvent("mus_mountainOrc", EventAction.PauseSound);

			ScaleWithCamera scaleWithCamera = Camera.main.GetComponent<ScaleWithCamera>();

			// Tweens back from the intro's cameraOffsetX to 0 in the same cameraMoveTime.
			DOTween.To(() => scaleWithCamera.CameraOffsetX, x => scaleWithCamera.CameraOffsetX = x, 0f, cameraMoveTime);

			// Runs before the heroes react, so troops stop while the result is shown. Troops are
			// not removed from allAliveTroopViews here.
			TriggerTroopsGameOver();

			// Draw plays the win animation on both heroes. Any other value of outcome changes
			// neither the heroes nor the music.
			switch (outcome)
			{
				case GameOverUI.Content.Draw:
					friendlyCastleHero.Win();
					enemyCastleHero.Win();

					EventManager.Instance.PostEvent("mus_postgame_draw");
					break;

				case GameOverUI.Content.Win:
					friendlyCastleHero.Win();
					enemyCastleHero.Lose();
					EventManager.Instance.PostEvent("mus_postgame_victory");
					// A timeout ends with towers still standing, so they are destroyed only when
					// the match ended by destruction.
					if(!wasTimeout)
					{
						TriggerAllTowerDestruction(enemyTowers);
					}
					break;

				case GameOverUI.Content.Loss:
					friendlyCastleHero.Lose();
					enemyCastleHero.Win();
					EventManager.Instance.PostEvent("mus_postgame_lose");
					if (!wasTimeout)
					{
						TriggerAllTowerDestruction(friendlyTowers);
					}
					break;
			}

			// Runs after the tower destruction, so a second call has no towers left to destroy.
			Clear();
		}

		/// <summary>
		/// Walks allAliveTroopViews, which TroopDies keeps free of dead troops.
		/// </summary>
		void TriggerTroopsGameOver()
		{
			for(int i = 0; i < allAliveTroopViews.Count; i++)
			{
				allAliveTroopViews[i].GameOver();
			}
		}

		/// <summary>
		/// Passing -1 as the health fraction shows the fully destroyed look before Die runs its
		/// death handling. TowerDies and ObstacleDestroyed use the same value.
		/// </summary>
		void TriggerAllTowerDestruction(List<SimTowerView> remainingTowers)
		{
			for(int i = 0; i < remainingTowers.Count; i++)
			{
				remainingTowers[i].UpdateViewBasedOnHealth(-1f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				remainingTowers[i].Die();
			}
		}
		#endregion
		//helper function to simplify the parenting of these objects for 3d camera work
		private void AddToBackgroundLayer(Transform child, bool isSecondPlayer)
		{
			// Second-player objects go under the right layer and the rest under the left. The
			// child then follows that layer's intro slide.
			Transform targetLayer = isSecondPlayer ? rightLayer : leftLayer;
			child.SetParent(targetLayer);
		}

		/// <summary>
		/// Applies a health update to whichever view holds this id, trying the tower registry, then
		/// troops, then obstacles, and returns the fraction that the view's UpdateHealth computed.
		/// Towers and obstacles also refresh their damaged look, and troops only update health. The
		/// method returns 0 when no view has the id.
		/// </summary>
		public float CombatantTakesDamage(int id, bool isDamage, int health)
		{
			// Ids are looked up in each registry in turn. If two registries held the same id, the
			// tower would win.
			SimTowerView towerView = GetView<SimTowerView>(id);
			if (towerView)
			{
				towerView.Hit();
				float healthPercentage = towerView.UpdateHealth(health);
				towerView.UpdateViewBasedOnHealth(healthPercentage, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				return healthPercentage;
			}


			SimTroopView troopView = GetView<SimTroopView>(id);
			if (troopView)
			{
				// Troops have no UpdateViewBasedOnHealth step, so their damaged look is left to
				// UpdateHealth.
				troopView.Hit();
				float healthPercentage = troopView.UpdateHealth(health);
				return healthPercentage;
			}

			SimObstacleView obstacleView = GetView<SimObstacleView>(id);
			if (obstacleView)
			{
				obstacleView.Hit();
				float healthPercentage = obstacleView.UpdateHealth(health);
				obstacleView.UpdateViewBasedOnHealth(healthPercentage, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				return healthPercentage;
			}

			//no combatant found, perhaps it was a wall as there are no wall views.
			return 0f;
		}
		//spawns a magic effect
		private GameObject SpawnHitByEmitter(GameObject prefab, Vector3 position, float destroyAfter = 3.3f)
		{
			//instantiate things
			GameObject newEmitter = LazyAssetPoolManager.Instance.Instantiate(prefab);
			// Takes an emitter from the pool, places it, and stretches every child particle system
			// so it lasts destroyAfter seconds instead of the 3.3 s the prefab is built for. A
			// positive lifetime returns the emitter to the pool after that time. Zero or less
			// leaves it alive until CleanUpRemainingViews.
			newEmitter.transform.position = position;

			ParticleSystem[] systems = newEmitter.GetComponentsInChildren<ParticleSystem>();

			foreach (ParticleSystem system in systems)
			{
				//start and stop to reset
				system.Stop();

				// Each system is stopped before its main module changes, because Unity only
				// accepts a new duration on a stopped system. It plays again afterwards.
				ParticleSystem.MainModule main = system.main;

				// Lifetime and duration shift by (destroyAfter - 3.3). For example, a
				// startLifetime of 2 s with destroyAfter 5 becomes 3.7 s. Only the constant part
				// of startLifetime is kept, so a curve or random range is replaced by one value.
				main.startLifetime = main.startLifetime.constant - 3.3f + destroyAfter;
				main.duration = main.duration - 3.3f + destroyAfter;

				system.Play();
			}

			// ShowFreezeSpell passes the freeze time here. A zero-tick freeze gives 0 s and lands
			// in destroyOnCleanup.
			if (destroyAfter > 0)
			{
				LazyAssetPoolManager.Instance.Destroy(newEmitter, destroyAfter);
			}
			else
			{
				destroyOnCleanup.Add(newEmitter);
			}

			return newEmitter;
		}

		#region Combatant Management
		/// <summary>
		/// Handles a troop's death. It lowers its side's live count, idles that side's hero when
		/// the count reaches zero, plays the death effect, and lets Die remove the registry entry
		/// through its callback. An unknown id only logs.
		/// </summary>
		public void TroopDies(int troopId)
		{
			SimTroopView troopView = GetView<SimTroopView>(troopId);

			if (troopView == null)
			{
				Debug.Log("Tower view is null, not updating tower");
				return;
			}

			// IsOwnedByPlayer decides which counter drops. SpawnTroop raised the same counter, so
			// each troop should die once to keep the count at zero or above.
			if (troopView.IsOwnedByPlayer)
			{
				heroTroopsAlive--;
				if (heroTroopsAlive == 0)
				{
					// For the player's troops !IsOwnedByPlayer is false, so the friendly hero goes
					// idle. In the else branch it is true, so the enemy hero does.
					SimCastleView heroView = GetHero(!troopView.IsOwnedByPlayer);

					if(heroView != null)
					{
						heroView.Idle();
						EventManager.Instance.PostEvent(heroView.IdleAudioKey);
					}
				}
			}
			else
			{
				enemyTroopsAlive--;
				if (enemyTroopsAlive == 0)
				{
					SimCastleView heroView = GetHero(!troopView.IsOwnedByPlayer);

					if (heroView != null)
					{
						heroView.Idle();
						EventManager.Instance.PostEvent(heroView.IdleAudioKey);
					}
				}
			}

			// The effect plays before Die starts.
			troopView.PlayDeathEffect();
			// The id stays registered until Die invokes this callback, so lookups during the death
			// animation still find the view.
			troopView.Die(() => RemoveView<SimTroopView>(troopId));
			// The troop is taken out of the outro list right away, so DismissWithOutro does not
			// call GameOver on a dying troop.
			allAliveTroopViews.Remove(troopView);
		}

		/// <summary>
		/// Plays a tower's fall. The tower leaves its side's list, the opposing hero celebrates and
		/// the owner's hero grieves, each with audio. A shield flies from the tower to
		/// shieldTargetPosition, and the tower shows as destroyed and dies.
		/// </summary>
		public void TowerDies(int towerId, int plotId, Faction playerFaction, Vector3 shieldTargetPosition)
		{
			//this is the point at which we want to do the win/loss animation inside tower bones.
			bool isSecondPlayer = true;//default value for a tower is for the second tower
			SimTowerView towerView = GetView<SimTowerView>(towerId);

			if (towerView == null)
			{
				logger.Error(string.Format("Tower {0} view is null, not updating tower", towerId));
				return;
			}

			towerView.PlayDeathEffect();

			//remove the building from the list of places we will spawn things.
			bool ally = towerView.IsOwnedByPlayer;
			// Removing the tower here keeps DismissWithOutro from destroying it a second time.
			if (towerView.IsOwnedByPlayer) friendlyTowers.Remove(towerView); else enemyTowers.Remove(towerView);

			// isSecondPlayer is always true, so this is GetHero(ally). When the player's tower
			// falls the enemy hero celebrates, and when an enemy tower falls GetHero(false) makes
			// the friendly hero celebrate.
			SimCastleView heroView = GetHero(ally == isSecondPlayer);

			if (heroView != null)
			{
				heroView.Celebrate();
				EventManager.Instance.PostEvent(heroView.DestoryTowerAudioKey);
			}

			// The owner's hero grieves: GetHero(false) for the player's own tower, GetHero(true)
			// for an enemy tower.
			SimCastleView loserHeroView = GetHero(!ally);

			if(loserHeroView != null)
			{
				loserHeroView.Grief();
				EventManager.Instance.PostEvent(loserHeroView.LoseTowerAudioKey);
			}

			// Runs while the tower is still at its place, so the shield starts from the tower's
			// current position.
			ShieldCollection(towerView.transform.position, ally, shieldTargetPosition);

			//finally update the tower
			towerView.UpdateViewBasedOnHealth(-1f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
			// Die follows the -1 health update in the same order that TriggerAllTowerDestruction
			// uses.
			towerView.Die();
		}

		/// <summary>
		/// Takes a pooled shield at the fallen tower's position at unit scale and sends it towards
		/// the target position through ShieldCollectionView.BringIn. The shield prefab must carry
		/// that component.
		/// </summary>
		void ShieldCollection(Vector3 towerWorldPosition, bool isOwnedByPlayer, Vector3 shieldTargetPosition)
		{
			GameObject shieldObj = LazyAssetPoolManager.Instance.Instantiate(shieldPrefab);
			shieldObj.transform.position = towerWorldPosition;
			shieldObj.transform.localScale = Vector3.one;
			ShieldCollectionView shieldView = shieldObj.GetComponent<ShieldCollectionView>();

			shieldView.BringIn(shieldTargetPosition);
		}

		/// <summary>
		/// Returns the registered plot's world position. When no plot has this id it returns a
		/// vector of NaN, which callers can test with float.IsNaN.
		/// </summary>
		public Vector3 GetPlotPosition(int id)
		{
			SimPlotView plotView = GetView<SimPlotView>(id);
			if (plotView == null)
			{
				Debug.Log("Cannot find plot view for id: " + id);
				return new Vector3(float.NaN, float.NaN, float.NaN);
			}

			return plotView.transform.position;
		}
		#endregion

		#region Cleanup
		/// <summary>Switch off spawning gestures to prevent the setup from spawning towers etc.</summary>
		public void SwitchOffSpawning()
		{
			// inputLane must be assigned in the inspector. Disabling its collider stops lane
			// touches.
			inputLane.DisableCollider();
			// The plot ids are copied into an array first, so the loop reads a fixed snapshot of
			// ids.
			Dictionary<int, Component>.KeyCollection plotKeys = views[typeof(SimPlotView)].Keys;
			int[] plotIds = new int[plotKeys.Count];
			plotKeys.CopyTo(plotIds, 0);
			// Every registered plot entry is assumed to be non-null. GetView returns the plot, and
			// a null entry would fail at DisableCollider.
			for (int i = 0; i < plotKeys.Count; i++)
			{
				int id = plotIds[i];
				GetView<SimPlotView>(id).DisableCollider();
			}
			UnspawnableArea.gameObject.SetActive(false);
		}

		/// <summary>Deletes the views which were instantiated during the match. Should be called after teardown to prevent that the instances block loading assetbundles.</summary>
		public void CleanUpRemainingViews(ViewCleanupOption cleanupOption)
		{
			// Both options clear every registry. The type keys are copied into an array first, and
			// the generic overload removes entries from each inner dictionary while the outer one
			// is walked.
			if (cleanupOption == ViewCleanupOption.All || cleanupOption == ViewCleanupOption.SimulatedElementsOnly)
			{
				Dictionary<System.Type, Dictionary<int, Component>>.KeyCollection viewKeys = views.Keys;
				System.Type[] viewValues = new System.Type[viewKeys.Count];
				viewKeys.CopyTo(viewValues, 0);
				for (int i = 0; i < viewValues.Length; i++)
				{
					// Empties each inner dictionary but keeps it registered, so AddView works in a
					// later match without Awake running again.
					CleanUpRemainingViews(views[viewValues[i]]);
				}
			}

			// Destroying the root would already take the layers parented under it. The layers are
			// destroyed one by one as well, and then all three references are nulled so
			// SetupBackground builds new ones.
			if (cleanupOption == ViewCleanupOption.All)
			{
				if (rootLayer != null && rootLayer.gameObject != null)
					Destroy(rootLayer.gameObject);

				if (leftLayer != null && leftLayer.gameObject != null)
					Destroy(leftLayer.gameObject);

				if (rightLayer != null && rightLayer.gameObject != null)
					Destroy(rightLayer.gameObject);

				rootLayer = null;
				leftLayer = null;
				rightLayer = null;
			}

			// Emitters that had no timed lifetime are destroyed here. Then every particle system
			// run by ParticleManager is stopped and the whole pool is released, so pooled troops,
			// towers and emitters go as well.
			if (cleanupOption == ViewCleanupOption.All || cleanupOption == ViewCleanupOption.SimulatedElementsOnly)
			{
				// destroyOnCleanup is not emptied, so destroyed entries stay in the list. The null
				// check skips them on later calls, because a destroyed Unity object compares equal
				// to null.
				foreach (GameObject obj in destroyOnCleanup)
				{
					if (obj != null)
					{
						Destroy(obj);
					}
				}

				// Stop all ParticleSystems
				if (UnitySingleton<ParticleManager>.Instance != null)
				{
					UnitySingleton<ParticleManager>.Instance.StopAll();
				}

				LazyAssetPoolManager pool = UnitySingleton<LazyAssetPoolManager>.Instance;
				if (pool != null)
				{
					// Release all assets immediately
					pool.ReleaseAll();
				}
			}
		}
		#endregion
		public void TroopAttackEnded(int troopId)
		{
			SimTroopView troopView = GetView<SimTroopView>(troopId);
			if (troopView == null)
			{
				Debug.Log("Cannot find troop view for id: " + troopId);
				return;
			}
		}

		/// <summary>
		/// Starts a troop's attack on an obstacle. Both views must be registered; if either is
		/// missing, the method logs and does nothing.
		/// </summary>
		public void OnTroopAttacksObstacleStarted(SimTroop troop, SimObstacle obstacle)
		{
			SimTroopView troopView = GetView<SimTroopView>(troop.id);
			if (troopView == null)
			{
				Debug.Log("Cannot find troop view for id: " + troop.id);
				return;
			}
			AssertManager.Assert(troopView, "ViewManager::OnTroopAttacksObstacleStarted: Couldn't find troop view with id " + troop.id + ".");

			SimObstacleView obstacleView = GetView<SimObstacleView>(obstacle.id);

			if (obstacleView == null)
			{
				Debug.Log("Cannot find obstacle view for id: " + obstacle.id);
				return;
			}
			AssertManager.Assert(obstacleView, "ViewManager::OnTroopAttacksObstacleStarted: Couldn't find target obstacle view with id " + obstacle.id + ".");

			// DidAttackLastTick is reset to false and only becomes true when the Attack animation
			// calls back.
			troopView.troop.IsAttacking = true;
			troopView.troop.DidAttackLastTick = false;
			troopView.Attack(() => troopView.troop.DidAttackLastTick = true);

			//attack effect
			Vector3 userPos = new Vector3();
			// The troop's position comes back with a found flag that PlayAttackEffect receives.
			// The target position is read the same way, and a zero vector is used if the target is
			// not found.
			bool loadedUserPos = GetWorldPositionForID(troop.id, ref userPos);

			Vector3 targetPos = new Vector3();
			GetWorldPositionForID(obstacle.id, ref targetPos);
			// The first argument is true because the target is an obstacle and not a troop.
			troopView.PlayAttackEffect(true, loadedUserPos, userPos, targetPos, troop.unitData.Radius);
		}

		#region Hurt and Die
		/// <summary>
		/// Shows the obstacle as fully destroyed with a health fraction of -1. The view stays
		/// registered and is not destroyed here.
		/// </summary>
		public void ObstacleDestroyed(int obstacleId)
		{
			SimObstacleView obstacleView = GetView<SimObstacleView>(obstacleId);
			if (obstacleView == null)
			{
				Debug.Log("Cannot find obstacle view for id: " + obstacleId);
				return;
			}
			obstacleView.UpdateViewBasedOnHealth(-1f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
		}
		#endregion
		#region Attacks
		/// <summary>
		/// Starts a troop-versus-target attack. The attack animation and effect play only when the
		/// victim's world position can be found in any registry.
		/// </summary>
		public void OnTroopAttackStarted(int troopId, int victimId, SimTroopLite troop)
		{
			SimTroopView troopView = GetView<SimTroopView>(troopId);
            if (troopView == null)
            {
                Debug.Log("Cannot find troop view for id: " + troopId);
                return;
            }
            AssertManager.Assert(troopView, "ViewManager::OnTroopAttacksTroopStarted: Couldn't find troop view with id " + troopId + ".");

			Vector3 victimPos = new Vector3();
			Vector3 troopPos = new Vector3();
			// The attacker's position comes back with a found flag, and the flag goes on to
			// PlayAttackEffect.
			bool loadedUserPos = GetWorldPositionForID(troopId, ref troopPos);

			// GetWorldPositionForID searches troops, towers and obstacles, so the victim may be
			// any of these.
			if (GetWorldPositionForID(victimId, ref victimPos))
			{
				troopView.troop.IsAttacking = true;
				troopView.troop.DidAttackLastTick = false;
				troopView.Attack(() => troopView.troop.DidAttackLastTick = true);
				SimTroopView victimView = GetView<SimTroopView>(victimId);

				// The victim was found in one of the three registries. A null troop view therefore
				// means the victim is a tower or obstacle, and the effect gets true for a
				// structure target.
				troopView.PlayAttackEffect(victimView == null, loadedUserPos, troopPos, victimPos, troop.unitData.Radius);
			}
			else
			{
                AssertManager.Assert(troopView, "ViewManager::OnTroopAttacksTroopStarted: Couldn't find troop victim view with id " + victimId + ".");

			}
		}

		#endregion
		#region Destroying
		/// <summary>
		/// The entry is removed before Destroy because Destroy is deferred to the end of the frame.
		/// Without that order, GetView could return the dying view during the same frame. An
		/// unknown id is ignored.
		/// </summary>
		public void RemoveAndDestroyView<T>(int id) where T : Component
		{
			T view = GetView<T>(id);
			if (view == null) return;

			RemoveView<T>(id);

			Destroy(view.gameObject);
		}

		/// <summary>
		/// The troop must be registered, because the view is used without a null check. Move is
		/// called again so the run animation restarts alongside the boost effect.
		/// </summary>
		public void ShowSpeedBoostEffect(int troopId)
		{
			var troopView = GetView<SimTroopView>(troopId);
			troopView.ShowSpeedBoostEffect();

			troopView.Move(true, false);
		}

		/// <summary>
		/// Same precondition as ShowSpeedBoostEffect. Move is called again only if the troop is
		/// still moving.
		/// </summary>
		public void DisabeSpeedBoostEffect(int troopId)
		{
			var troopView = GetView<SimTroopView>(troopId);
			troopView.DisableSpeedBoostEffect();

			//If we're still moving, then we need to loop the run animation again
			if(troopView.IsMoving())
			{
				troopView.Move(true, false);
			}
		}

		public void ShowDamageBoostEffect(int troopId)
		{
			var troopView = GetView<SimTroopView>(troopId);
			troopView.ShowDamageBoostEffect();
		}

		public void DisableDamageBoostEffect(int troopId)
		{
			var troopView = GetView<SimTroopView>(troopId);
			troopView.DisableDamageBoostEffect();
		}

		#endregion

		#region Complicated Tower Management
		#endregion
		/// <summary>
		/// The overlay object is activated before Show so the area is visible while the rule,
		/// faction and spawn rules are applied.
		/// </summary>
		public void VisualiseValidSpawnArea(SpawnRulesData.PlacementType placementRule, Faction playerFaction, SpawnRules spawnRules)
		{
			UnspawnableArea.gameObject.SetActive(true);

			UnspawnableArea.Show(placementRule, playerFaction, spawnRules);
		}

		/// <summary>
		/// Each call adds the handlers with +=, so calling it more than once makes each lane event
		/// fire every added handler.
		/// </summary>
		public void SetUpLane(System.Action<Vector3> onLaneSelected, System.Action<Vector3, int, UnitSelectionButton.AbilityType> onLaneDraggedOnto, System.Action<Lane, PointerEventData> onLaneInitialTouch)
		{
			AssertManager.Assert(inputLane, "ViewManager::SetOnLaneSelected: The view manager required the Input Lane to be assigned in the inspector.");
			inputLane.onSelected += onLaneSelected;
			inputLane.onDraggedOnto += onLaneDraggedOnto;
			inputLane.onLaneInitialTouch += onLaneInitialTouch;
		}

		#region Combatant spawning
		/// <summary>
		/// Creates a troop view from "UnitPrefabs/&lt;Name&gt;", places it on the grid mirrored for
		/// Player2, attaches the coloured model from the preloader, starts its intro or move,
		/// registers it, links it to its spawning tower, points the owner's hero at its row, and
		/// counts it as alive. The registered view is returned.
		/// </summary>
		public SimTroopView SpawnTroop(int id, SimTroopLite troop, Faction playerFaction, bool mine, GridVector position, UnitData troopData, int level, int sourceId)
		{
			// The Resources prefab must exist and carry SimTroopView. Otherwise Instantiate or
			// Init fails.
			string prefabPath = "UnitPrefabs/" + troopData.Name;

			GameObject loadedPrefab = Resources.Load<GameObject>(prefabPath);

			GameObject obj = LazyAssetPoolManager.Instance.Instantiate(loadedPrefab);

			SimTroopView view = obj.GetComponent<SimTroopView>();

			// The flag comes from the faction, not from mine, so the position is mirrored when
			// Player2's troop is placed.
			Vector3 worldPos = MapHelper.GridToWorldPosition(position, (playerFaction == Faction.Player2));

			view.Init(troopData, troop, level, worldPos, mine);

			// Try and load the model for this unit
			if (!string.IsNullOrEmpty(troopData.ViewPrefab))
			{
				// The model path depends on quality and owner. Mine gives "Blue" and the other
				// side "Red", for example "Assets/Art/Units/HD/Prefabs/Blue-<ViewPrefab>.prefab".
				string qualityPath = UnitySingleton<QualityManager>.Instance.IsHD ? "HD" : "SD";
				string filePath = "Assets/Art/Units/" + qualityPath + "/Prefabs/" + (mine ? "Blue" : "Red") + "-" + troopData.ViewPrefab + ".prefab";

				// Only preloaded models are used. A path that was not preloaded logs an error and
				// the troop keeps its base prefab.
				GameObject loadedModel = viewPreloader.GetLoadedPrefab(filePath);
				if (loadedModel != null)
				{
					GameObject charPart = LazyAssetPoolManager.Instance.Instantiate(loadedModel);
					view.AttachView(charPart.transform, defaultUnitSpriteMaterial);
				}
				else
				{
					logger.ErrorFormat("Failed to load asset at path: {0}", filePath);
				}
			}
			else if (view.set != SimTroopView.ModelSet.CastleCreeps)
			{
				logger.Error(troopData.Name + " does not have a view.");
			}

			// Passes !mine, so the enemy's troops get the other setting.
			view.UpdateView(!mine);

			// With a custom intro, movement starts in the intro's completion callback, so the
			// troop does not run while the intro plays.
			if (view.troop.HasCustomIntroAnimation)
			{
				view.PlayCustomAnimation(view.troop.unitData.IntroAnimation, () =>
				{
					if (troopData.SpawnAction == UnitData.ActionType.Move)
					{
						view.Move(false, true);
					}
				});
			}
			else if (troopData.SpawnAction == UnitData.ActionType.Move)
			{
				view.Move(false, true);
			}

			logger.DebugFormat("Added Troop {0} with ID {1}", name, id);
			AddView(id, view);

			// InitialTimeDelay is in milliseconds, so 1500 becomes a 1.5 s tower spawn animation.
			float spawnDuration = troopData.InitialTimeDelay / 1000f;

			SetTroopSpawnSource(view, sourceId, spawnDuration);

			// GetHero(!mine) picks the friendly hero for the local player's troops and the enemy
			// hero for the other side's.
			SimCastleView heroView = GetHero(!mine);

			// The hero points at the troop's row only while no summon spell view is registered, so
			// troops spawned by a summon do not make the hero point.
			if (heroView != null && views[typeof(SummonSpellView)].Count == 0)
			{
				heroView.Point(position.y);
				EventManager.Instance.PostEvent(heroView.PlaceUnitKey);
			}

			//update number of troops spawned
			if (view.IsOwnedByPlayer)
			{
				// Paired with the decrement in TroopDies, which idles the hero at zero.
				heroTroopsAlive++;
			}
			else
			{
				enemyTroopsAlive++;
			}

			// Added so DismissWithOutro can reach the troop. TroopDies removes it again.
			allAliveTroopViews.Add(view);

			return view;
		}

		/// <summary>
		/// A source id of 0 means a normal spawn, which plays the spawn effect at the troop.
		/// Otherwise the troop comes out of that tower and animates from its spawn root for
		/// spawnDuration seconds. If that tower view is not registered, neither effect plays.
		/// </summary>
		void SetTroopSpawnSource(SimTroopView view, int sourceId, float spawnDuration)
		{
			if (sourceId == 0)
			{
				view.PlaySpawnEffect();
			}
			else
			{
				SimTowerView source = GetView<SimTowerView>(sourceId);
				if (source != null)
				{
					source.RegisterSpawnTroop(view);

					view.SpawnSource = source.TroopSpawnRoot;

					view.BeginSpawnAnimation(spawnDuration);
				}
			}
		}

		/// <summary>
		/// Creates a tower from "TowerPrefabs/&lt;skin&gt;", assigns its side's list and faction,
		/// places and mirrors it, attaches the optional 3D model, builds it, registers it under
		/// towerId, parents it to its side's layer and sets its sort order from its height.
		/// </summary>
		public SimTowerView SpawnTower(Faction towerFaction, GridVector towerPosition, int towerId, int plotId, TowerData towerData, int level, bool isTowerOwnedByPlayer, bool isSecondPlayer, string skin)
		{
			bool is3DModel = !string.IsNullOrEmpty(towerData.ViewPrefab3D);

			string prefabPath = "TowerPrefabs/" + skin;

			GameObject loadedPrefab = Resources.Load<GameObject>(prefabPath);
			GameObject obj = LazyAssetPoolManager.Instance.Instantiate(loadedPrefab);

			SimTowerView view = obj.GetComponent<SimTowerView>();

			view.TowerId = towerId;
			view.IsOwnedByPlayer = isTowerOwnedByPlayer;
			// The side lists decide which towers TowerDies and DismissWithOutro handle.
			if (view.IsOwnedByPlayer) friendlyTowers.Add(view); else enemyTowers.Add(view);

			view.Faction = towerFaction;

			Vector3 worldPos = MapHelper.GridToWorldPosition(towerPosition, isSecondPlayer);
			obj.transform.position = worldPos;

			// This vector's x is +1 for the player's tower and -1 for the enemy's, so Init can
			// face them towards each other. The y and z copy the world position.
			Vector3 size = isTowerOwnedByPlayer ? new Vector3(1f, worldPos.y, worldPos.z) : new Vector3(-1f, worldPos.y, worldPos.z);
			view.Init(towerData, level, size);

			if (is3DModel)
			{
				string filePath = "Assets/Art/Realtime/Towers/Prefabs/" + towerData.ViewPrefab3D + ".prefab";

				// Try and find the model
				GameObject loadedModel = viewPreloader.GetLoadedPrefab(filePath);
				if (loadedModel != null)
				{
					GameObject part3D = LazyAssetPoolManager.Instance.Instantiate(loadedModel);
					view.AttachView3D(part3D.transform, isTowerOwnedByPlayer);
				}
				else
				{
					logger.Error(filePath + " is not in the prefab cache.");
				}
			}

			view.BuildTowerView(isTowerOwnedByPlayer, defaultUnitSpriteMaterial);

			AddView(towerId, view);
			// The layer follows ownership: enemy towers go under the right layer no matter what
			// isSecondPlayer says.
			AddToBackgroundLayer(view.transform, !isTowerOwnedByPlayer);

			// Only renderers left at the default order 0 receive the height-based order, so orders
			// set on the prefab stay as they are.
			int sortOrder = MapHelper.GetSortOrderForHeight(view.transform.position.y);
			Renderer[] renderers = view.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i].sortingOrder == 0)
				{
					renderers[i].sortingOrder = sortOrder;
				}
			}

			return view;
		}
		#endregion
		/// <summary>
		/// effectDuration counts simulation ticks. Seconds are ticks × TimeDeltaMillis / 1000, so
		/// with a 33 ms tick, 90 ticks give 2.97 s.
		/// </summary>
		public void ShowGroundEffect(bool isOtherPlayer, GridVector position, GridVector radius, GroundEffectType effectName, int effectDuration)
		{
			// Draws the effect circle in the Scene view for the same time the effect lasts.
			DrawDebugCircle(isOtherPlayer, position, radius, Dravetor.Simulation.Simulation.TimeDeltaMillis * effectDuration / 1000f);

			GameObject effectPrefab = GetGroundEffectPrefab(effectName);

			if (effectPrefab != null)
			{
				Vector3 effectWorldPosition = MapHelper.GridToWorldPosition(position, isOtherPlayer);
				// z is forced to 19, just in front of the backgrounds at 19.9 and 20.
				effectWorldPosition.z = 19f;//hardcoding letting it drop into the map

				Vector3 effectWorldRadius = MapHelper.GridToWorld(radius);
				GroundEffectSpell groundEffect = effectPrefab.GetComponent<GroundEffectSpell>();

				ParticleSizerScript particleSizerScript = effectPrefab.GetComponent<ParticleSizerScript>();

				Vector3 radiusScale;

				if (particleSizerScript != null)
				{
					// With a sizer, the grid radius is divided by the sizer's width and height. A
					// radius of 60 on a sizer 30 wide scales x by 2.
					radiusScale = new Vector3(radius.x / particleSizerScript.Width, radius.y / particleSizerScript.Height, 1f);
				}
				else
				{
					logger.Error("Could not find particle sizer script on ground effect");
					// Without a sizer, the world radius is divided by 2.1 and 1.7 and multiplied
					// by the prefab's GroundEffectSpell.ScaleFactor.
					radiusScale = new Vector3(effectWorldRadius.x / 2.1f * groundEffect.ScaleFactor, effectWorldRadius.y / 1.7f * groundEffect.ScaleFactor, 1f);
				}

                // The sizer and spell scripts are read from the prefab asset, not from this
                // instance.
                ParticleSystemGroup instance = ParticleManager.Instance.Instantiate(
					effectPrefab,
					null,
					effectWorldPosition,
					radiusScale);
				instance.SetSortingOrder(MapHelper.GROUND_FX_SORTING_ORDER);
				// The group is told to stop after the effect's duration in seconds, so it ends in
				// step with the simulation.
				instance.Stop((float)effectDuration * Dravetor.Simulation.Simulation.TimeDeltaMillis / 1000, true);
			}
		}

		/// <summary>
		/// Unlisted effect types map to null, and ShowGroundEffect then draws only the debug
		/// circle.
		/// </summary>
		GameObject GetGroundEffectPrefab(GroundEffectType effectName)
		{
			switch (effectName)
			{
				case GroundEffectType.FireArrows:
					return FireArrowsGroundEffectPrefab;
				case GroundEffectType.PoisonArea:
					return PosisonGroundEffectPrefab;
				case GroundEffectType.HealSpell:
					return HealSpellGroundEffectPrefab;
				case GroundEffectType.BoostSpell:
					return BoostSpellGroundEffectPrefab;
				default:
					return null;
			}
		}

		/// <summary>
		/// Creates a projectile spell view at the target. It links hero bones for fire arrows,
		/// boomerang and payload, copies the simulation timing, hooks its end to delayed removal,
		/// and registers it under spellId. An unmapped projectile type does nothing.
		/// </summary>
		public void CastTargetedSpell(int spellId, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, bool isSecondPlayer, SpellProjectileType projectileType, long timeToImpact, System.TimeSpan serverClientDelta, float chargeDuration, Faction playersFaction)
		{
			// This debug circle lasts a fixed 10 s, unlike the tick-based time in
			// ShowGroundEffect.
			DrawDebugCircle(isSecondPlayer, targetPosition, effectRadius, 10f);

			GameObject effectPrefab = GetProjectilePrefab(projectileType);

			if (effectPrefab != null)
			{
				Vector3 destinationPosition = MapHelper.GridToWorldPosition(targetPosition, isSecondPlayer);

				GameObject effectObj = GameObject.Instantiate(effectPrefab, destinationPosition, Quaternion.identity);
				TargetedSpellView spellView = null;

				// A caster of a faction other than the local player's is the enemy hero. Castles
				// must be spawned before any projectile that uses bones or audio.
				SimCastleView castle = GetHero(faction != playersFaction);

				if (projectileType == SpellProjectileType.FireArrows)
				{
					// Fire arrows and boomerang rely on fixed bone names in the hero rigs. A rig
					// without that bone makes GetBoneOnHero unable to supply it.
					spellView = effectObj.GetComponent<FireArrowSpellView>();
					(spellView as FireArrowSpellView).Bow = castle.GetBoneOnHero("FireElf_Rig_Bow_AuxSHJnt");

					EventManager.Instance.PostEvent(castle.AbilityAudioKey);
					castle.FromServer("Ability");
				}
				else if (projectileType == SpellProjectileType.Boomerang)
				{
					spellView = effectObj.GetComponent<BoomerangSpellView>();

					(spellView as BoomerangSpellView).Weapon = castle.GetBoneOnHero("Warrior_Rig_Weapon_AuxSHJnt").transform;

					EventManager.Instance.PostEvent(castle.AbilityAudioKey);
				}
				else
				{
					spellView = effectObj.GetComponent<TargetedSpellView>();
				}

				// The prefab must carry the matching component, or the property assignments below
				// fail.
				AssertManager.Assert(spellView, "The spell prefab " + effectObj.name + "requires a Fire(ball/Arrow) script attached.");

				spellView.Id = spellId;
				spellView.TargetSimulationPosition = targetPosition;
				spellView.OriginSimulationPosition = originPosition;
				spellView.TimeToImpactMillis = timeToImpact;
				// TriggerTime shifts the local UTC clock by the server-client delta so impact
				// timing lines up with the server.
				spellView.TriggerTime = System.DateTime.UtcNow + serverClientDelta;
				spellView.ServerClientDelta = serverClientDelta;

				Vector3 originWorldPosition = MapHelper.GridToWorldPosition(originPosition, isSecondPlayer);

				// A payload starts from the hero's effect bone instead of the grid origin, and the
				// hero plays its ability animation through TriggerHeroAnimation.
				if(projectileType == SpellProjectileType.Payload)
				{
					TriggerHeroAnimation(faction != playersFaction, "Ability");

					originWorldPosition = castle.GetBoneOnHero("OrcGeneral_Rig_VFX_01_SHJnt").transform.position;

					EventManager.Instance.PostEvent(castle.AbilityAudioKey);
				}

				spellView.OriginWorldPosition = originWorldPosition;
				spellView.DestinationPosition = MapHelper.GridToWorldPosition(targetPosition, isSecondPlayer);
				spellView.ImpactRadius = MapHelper.GridToWorld(effectRadius);
				spellView.ChargeDuration = chargeDuration;
				// When the effect ends, OnSpellEffectEnded waits the given seconds and then
				// removes and destroys the view by its id.
				spellView.onEffectEnded += OnSpellEffectEnded;
				spellView.Init();


				// T is taken from the declared type TargetedSpellView, so fire-arrow and boomerang
				// views also land in the TargetedSpellView registry where ApplyTargetedSpell finds
				// them.
				AddView(spellId, spellView);
			}
		}

		GameObject GetProjectilePrefab(SpellProjectileType projectileType)
		{
			switch (projectileType)
			{
				case SpellProjectileType.Fireball:
					return FireballSpellEffectPrefab;
				case SpellProjectileType.FireArrows:
					return FireArrowsSpellEffectPrefab;
				case SpellProjectileType.SmartBomb:
					return SmartBombEffectPrefab;
				case SpellProjectileType.Payload:
					return PayloadSpellEffectPrefab;
				case SpellProjectileType.AssassinPayload:
					return AssassinPayloadSpellEffectPrefab;
				case SpellProjectileType.Boomerang:
					return BoomerangEffectPrefab;
				default:
					return null;
			}
		}

		/// <summary>
		/// Triggers the impact on a registered spell view. An unknown id only logs, for example
		/// when the spell type had no prefab.
		/// </summary>
		public void ApplyTargetedSpell(int id)
		{
			TargetedSpellView spell = GetView<TargetedSpellView>(id);

			if (spell == null)
			{
				Debug.Log("unable to apply targeted spell because view was not found: " + id);
				return;
			}

			spell.TriggerEffect();
		}

		/// <summary>
		/// Full cleanup when this component is destroyed, which also destroys the layers and
		/// releases the pool.
		/// </summary>
		private void OnDestroy()
		{
			CleanUpRemainingViews(ViewCleanupOption.All);
		}

		/// <summary>
		/// Freezes each registered victim for the spell time with a hit emitter parented to it. It
		/// then covers the target area with a frost emitter and rings it with ice shards placed
		/// around an ellipse of the given radius, skipping the wall gap. Victims that are not
		/// registered are skipped.
		/// </summary>
		public void ShowFreezeSpell(bool isSecondPlayer, int[] victimIds, GridVector origin, GridVector destination, int freezeForTicks, float radius, SpawnRules spawnRules)
		{
			Vector3 originWorldPos = MapHelper.GridToWorldPosition(destination, isSecondPlayer);
			// Ticks convert to seconds. All emitters here use this as their lifetime, so they
			// vanish when the freeze ends.
			float freezeSeconds = Dravetor.Simulation.Simulation.TimeDeltaMillis * freezeForTicks / 1000f;

			for (int i = 0; i < victimIds.Length; i++)
			{
				SimTroopView troopView = GetView<SimTroopView>(victimIds[i]);
				if (troopView == null)
				{
					continue;
				}

				// Setting PausedForSeconds is how the troop view is held in place.
				troopView.PausedForSeconds = freezeSeconds;


				//this emitter should go in the centre of the troop
				GameObject emitterHit = SpawnHitByEmitter(emitterFreezeHit, troopView.transform.position, freezeSeconds);
				//parent it to the troop so it moves with it
				emitterHit.transform.SetParent(troopView.gameObject.transform);
				// Zero local position keeps the emitter at the troop's pivot once parented, so it
				// moves with the troop.
				emitterHit.transform.localPosition = new Vector3(0, 0, 0);
			}

			// The radius is converted to world units per axis, so the shard ring is an ellipse
			// when the grid-to-world scale differs on x and y.
			Vector3 effectRadius = MapHelper.GridToWorld(new Vector3(radius, radius));

			//this effect should make the whole area frosty
			SpawnHitByEmitter(emitterFreezeArea, originWorldPos, freezeSeconds);

			// The angle is measured from the +y axis, since x uses sin and y uses cos. Each placed
			// shard advances it by a total of 15°, about 24 shards per ring.
			int angle = 0;

            while (angle < 360)
            {
                // Random.Range with ints excludes the maximum, so the jitter is 10 to 14°. For
                // example, from 0 a delta of 12 places the shard at 12°, and the step below moves
                // the angle on to 15.
                int delta = Random.Range(10, 15);
                angle += delta;

                Vector3 direction = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad));
                direction.x *= effectRadius.x;
                direction.y *= effectRadius.y;

                // The world point is turned into a grid position and passed through the spawn
                // rules before the gap test.
                GridVector position = MapHelper.WorldToGridPosition(originWorldPos + direction, isSecondPlayer);
                position = spawnRules.CalculateGridPosition(position);

                //We don't want to put the ice crystals where the gap
                //in the wall is. Looks confusing even if intended.
                if (spawnRules.IsInGapRegion(position))
                    continue;

                SpawnHitByEmitter(emitterFreezeShard, originWorldPos + direction, freezeSeconds);
                // A shard skipped for the gap leaves this step out, so the next shard builds on
                // the jittered angle instead of the 15° grid.
                angle += (15 - delta);
            }
		}

		public void MissilePrelaunch(int combatantId, GridVector initialPosition, GridVector missileTargetPosition, int targetId, Faction playerFaction)
		{
		}

		/// <summary>
		/// Plays the spawn animation on a registered tower. An unknown id is ignored.
		/// </summary>
		public void OnTowerSpawnsTroops(int towerId)
		{
			var tower = GetView<SimTowerView>(towerId);

			if(tower != null)
			{
				tower.PlaySpawnTroop();
			}
		}

		/// <summary>
		/// Starts the attacker's wind-up, waits launchMillis, and then fires a missile from the
		/// attacker towards a hit position supplied by the target's view. The attacker may be a
		/// troop, tower or obstacle, and so may the target. If the attacker's view has gone during
		/// the wait, nothing is fired.
		/// </summary>
		IEnumerator SpawnMissileAfterDelay(string missileName, int combatantId, int targetId, float launchMillis, float impactMillis)
		{
			SimTroopView simTroopView = GetView<SimTroopView>(combatantId);
			SimTowerView simTowerView = GetView<SimTowerView>(combatantId);
			SimObstacleView simObstacleView = GetView<SimObstacleView>(combatantId);

			SimTowerView simTowerTargetView = GetView<SimTowerView>(targetId);
			SimTroopView simTroopTargetView = GetView<SimTroopView>(targetId);
			SimObstacleView simObstacleTargetView = GetView<SimObstacleView>(targetId);

			// Obstacles count as structures here, just like towers.
			bool targetIsTower = simTowerTargetView != null || simObstacleTargetView != null;

			Vector3 userPos = new Vector3();
			Vector3 targetPos = new Vector3();
			// Positions are read before the delay and reused for the attack effect after it.
			bool loadedUserPos = GetWorldPositionForID(combatantId, ref userPos);
			GetWorldPositionForID(targetId, ref targetPos);

			if (simTroopView != null)
			{
				simTroopView.StartAttackAnimation();
				if(simTroopView is OgreCannoneerTroopView)
				{
					(simTroopView as OgreCannoneerTroopView).PlayPreLaunchEffect();
				}
			}			
			else if (simTowerView != null)
			{
				simTowerView.StartAttackAnimation(targetId);
			}
			else if (simObstacleView != null)
			{
			}

			// Milliseconds to seconds, so 500 waits 0.5 s.
			yield return new WaitForSeconds(launchMillis / 1000);

			// The attacker is looked up again because it may have died and been removed from its
			// registry during the wait.
			simTroopView = GetView<SimTroopView>(combatantId);
			simTowerView = GetView<SimTowerView>(combatantId);
			simObstacleView = GetView<SimObstacleView>(combatantId);

			// The target views were captured before the wait, so the hit-position function comes
			// from the view as it was at launch request.
			if (simTroopView != null || simTowerView != null || simObstacleView != null)
			{
				System.Func<Vector3> getMissileHitPositionImpl;

				// Each GetMissileHitPosition returns a function, so the missile can follow the
				// target's position while in flight.
				if (simTowerTargetView != null)
				{
					getMissileHitPositionImpl = simTowerTargetView.GetMissileHitPosition();
				}
				else if(simTroopTargetView != null)
				{
					getMissileHitPositionImpl = simTroopTargetView.GetMissileHitPosition();
				}
				else if(simObstacleTargetView != null)
				{
					getMissileHitPositionImpl = simObstacleTargetView.GetMissileHitPosition();
				}
				else
				{
					// No target view means no missile. The attacker's wind-up has already played.
					logger.ErrorFormat("Failed to find view for target with ID: " + targetId);
					yield break;
				}

				Vector3 missileLaunchPosition = new Vector3();

				// Towers give their launch position without the target. Troops and obstacles
				// receive the current hit position to compute theirs.
				if (simTowerView != null)
				{
					simTowerView.PlayAttackEffect(targetIsTower, loadedUserPos, userPos, targetPos, new GridVector(0f, 0f));
					missileLaunchPosition = simTowerView.GetMissileLaunchPosition();
				}
				else if (simTroopView != null)
				{
					if(simTroopView is OgreCannoneerTroopView)
					{
						(simTroopView as OgreCannoneerTroopView).PlayLaunchEffect();
					}

					simTroopView.PlayAttackEffect(targetIsTower, loadedUserPos, userPos, targetPos, new GridVector(0f, 0f));
					missileLaunchPosition = simTroopView.GetMissileLaunchPosition(getMissileHitPositionImpl());
				}
				else if(simObstacleView != null)
				{
					simObstacleView.PlayAttackEffect(targetIsTower, loadedUserPos, userPos, targetPos, new GridVector(0f, 0f));
					missileLaunchPosition = simObstacleView.GetMissileLaunchPosition(getMissileHitPositionImpl());
				}

				// Returns null when the missile prefab cannot be loaded.
				SimMissileView missileView = InstanciateMissile(missileName);

				missileView.Init(missileLaunchPosition, targetIsTower, getMissileHitPositionImpl, impactMillis);
			}
		}
		
		/// <summary>
		/// The missile is fired from a coroutine on this component, so destroying the manager stops
		/// missiles still waiting to launch.
		/// </summary>
		public void SpawnMissile(string missileName, int combatantId, int targetId, float launchMillis, float impactMillis)
		{
			StartCoroutine(SpawnMissileAfterDelay(missileName, combatantId, targetId, launchMillis, impactMillis));
		}

		public void DrawLine(SimCombatant from, SimCombatant to)
		{
			Vector3 toPosition = new Vector3();
			if (!GetWorldPositionForID(to.id, ref toPosition))
			{
				//couldn't find an i.e troop or tower with id to.id
				return;
			}
		}

		/// <summary>
		/// Plays the cast animation on a registered troop. An unknown id is ignored.
		/// </summary>
		public void ShowFreezeSpellCast(int combatantId)
		{
			SimTroopView troopView = GetView<SimTroopView>(combatantId);
			if (troopView == null)
			{
				return;
			}

			// Cast gets a null callback because the freeze spell needs no follow-up.
			troopView.Cast(null);//there is no callback to trigger for freeze spells
		}

		#region Buildings/Decorations spawn
		/// <summary>
		/// Creates a level obstacle from "LevelParts/" plus the friend or enemy view path, or an
		/// empty GameObject when no path is set. A castle also gets its hero model, layer, build
		/// and sort order, and is stored as the friendly or enemy hero. Any SimObstacleView is
		/// registered under viewId, and the method returns the castle view or null.
		/// </summary>
		public SimObstacleView SpawnObstacle(int viewId, SimObstacleLite obstacle, Vector3 worldPosition, bool isSecondPlayer, ObstacleData data, int level, int myHero, int enemyHero, IDesignDataLite designData, bool isOwnedByPlayer)
		{
			//choose the string to decorate or reveal
			string partPath = isSecondPlayer ? data.EnemyView : data.FriendView;

			//if the design doesn't have a model to spawn, it's a non-displayable obstacle that all we care about is progress.
			GameObject instance = null;
			// An obstacle without a view path still gets a GameObject so it has a position, but it
			// carries no view components.
			if (string.IsNullOrEmpty(partPath))
			{
				instance = new GameObject("Non-view obstacle");
			}
			else
			{
				GameObject partAsset = Resources.Load<GameObject>("LevelParts/" + partPath);

				//spawn the tower
				instance = Instantiate(partAsset) as GameObject;
			}
			instance.transform.position = worldPosition;



			//manipulate the tower into the view we expect
			SimCastleView obstacleView = instance.GetComponent<SimCastleView>();

			// Only castles get DEPTH_SCALE, so their Size is 0.01 on every axis.
			if (obstacleView != null)
			{
				obstacleView.Init(data, obstacle, level);

				obstacleView.Size = new Vector3(DEPTH_SCALE, DEPTH_SCALE, DEPTH_SCALE);
			}

			//see if we can apply a hero model to it, also fixing the world position
			ICastleHero newHero = instance.GetComponent<ICastleHero>();

			// A GameObject with ICastleHero is assumed to carry SimCastleView too, because
			// obstacleView is used below without a null check.
			if (newHero != null)
			{
				//decide which faction's hero we're loading
				string color = "Blue";
				int heroToLoad = myHero;

				// The hero's own IsSecondPlayer flag decides the side. The second player's hero
				// becomes enemyCastleHero, uses the red model and loads the enemyHero id.
				if (newHero.IsSecondPlayer)
				{
					enemyCastleHero = newHero;
					color = "Red";
					heroToLoad = enemyHero;
				}
				else
				{
					friendlyCastleHero = newHero;
				}

				// The id picks the hero's prefab name, for example
				// "Assets/Art/Realtime/Heros/Prefabs/Red-<ViewPrefab>.prefab".
				HeroData heroData = designData.AllHeroes.FirstOrDefault(x => x.Id == heroToLoad);

				string filePath = "Assets/Art/Realtime/Heros/Prefabs/" + color + "-" + heroData.ViewPrefab + ".prefab";

				// Try and find the model
				GameObject loadedModel = viewPreloader.GetLoadedPrefab(filePath);
				if (loadedModel != null)
				{
					GameObject heroModel = LazyAssetPoolManager.Instance.Instantiate(loadedModel);

					obstacleView.AttachHeroView(heroModel);
				}
				else
				{
					logger.Error(filePath + " was not preloaded. Skipping view loading");
				}

				// Parenting into the side layer makes the castle slide in with that side during
				// the intro.
				AddToBackgroundLayer(obstacleView.transform, newHero.IsSecondPlayer);

				obstacleView.BuildTowerView(isOwnedByPlayer, defaultUnitSpriteMaterial);

				int sortOrder = MapHelper.GetSortOrderForHeight(obstacleView.transform.position.y);
				Renderer[] renderers = obstacleView.GetComponentsInChildren<Renderer>();
				// As in SpawnTower, only renderers still at order 0 receive the height-based
				// order.
				for (int i = 0; i < renderers.Length; i++)
				{
					if (renderers[i].sortingOrder == 0)
					{
						renderers[i].sortingOrder = sortOrder;
					}
				}
			}

			// Registration happens whether or not the obstacle is a castle.
			SimObstacleView simView = instance.GetComponent<SimObstacleView>();
			if (simView != null)
			{
				AddView(viewId, simView);
			}

			// Non-castle obstacles return null to the caller, though they stay registered if they
			// carry SimObstacleView.
			if (obstacleView == null)
			{
				//Not a Castle
				return null;
			}

			return obstacleView;
		}

		/// <summary>Plays an animation on hero view. This is usually triggered from the server or by the "FromServer" animator trigger.</summary>
		public void TriggerHeroAnimation(bool isEnemy, string animationId)
		{
			// The enemy hero is chosen when isEnemy is true. A missing hero only logs, so
			// animations sent before the castles spawn are dropped.
			ICastleHero heroView = GetCastleHero(isEnemy);

			if (heroView == null) {
				logger.ErrorFormat("failed to trigger hero animation (animation ID: {0}). Hero from GetCastleHero() was null.", animationId);
			} else
			{
				logger.Info("Playing animation: " + animationId);
				heroView.FromServer(animationId);
			}
		}
		#endregion

		/// <summary>
		/// Plays the hero's ability and creates the summon view with its hand and sceptre bones and
		/// its remaining time. The view is registered so SpawnTroop stops the hero pointing while
		/// it lasts, and it is removed when the effect ends.
		/// </summary>
		public void OnSummonSpellCast(int id, bool isPlayerCast, int ticks, GridVector position, bool isSecondPlayer)
		{
			SimCastleView hero = GetCastleHero(isPlayerCast) as SimCastleView;
			hero.FromServer("Ability");

			GameObject lordSceptre = hero.GetBoneOnHero("VFX_jnt");
			GameObject lordHand = hero.GetBoneOnHero("cLord_RIG_l_Arm_WristSHJnt");

			GameObject instance = GameObject.Instantiate(SummonSpellEffectPrefab);
			SummonSpellView spellView = instance.GetComponent<SummonSpellView>();
			spellView.Id = id;
			// Remaining seconds come from ticks × TimeDeltaMillis / 1000.
			spellView.TimeRemaining = ticks * Dravetor.Simulation.Simulation.TimeDeltaMillis / 1000f;
			spellView.Position = position;
			spellView.IsSecondPlayer = isSecondPlayer;
			spellView.HandBone = lordHand;
			spellView.SceptreBone = lordSceptre;
			// OnSummonSpellEnded removes and destroys the view by Id, which lets SpawnTroop's hero
			// pointing resume.
			spellView.onEffectEnded += OnSummonSpellEnded;
			spellView.Init();

			EventManager.Instance.PostEvent(hero.AbilityAudioKey);

			// An id that is already registered has its old GameObject destroyed first, as AddView
			// does for any duplicate.
			AddView(id, spellView);
		}

		#region Add/Remove/Get view
		/// <summary>
		/// Returns null when the type has no registry or the id is absent. The type is matched
		/// exactly, so a subclass stored under its base type is only found by asking for the base
		/// type.
		/// </summary>
		public T GetView<T>(int id) where T : Component
		{
			if (views.ContainsKey(typeof(T)))
			{
				Dictionary<int, Component> viewsById = views[typeof(T)];
				if (viewsById.ContainsKey(id))
				{
					return viewsById[id] as T;
				}
			}

			return default(T);
		}

		/// <summary>
		/// Stores the view under typeof(T), the static type at the call site, not the runtime type.
		/// A second view with the same id destroys the first view's GameObject and replaces it. A
		/// type not created in Awake is silently not stored.
		/// </summary>
		void AddView<T>(int id, T view) where T : Component
		{
			if (views.ContainsKey(typeof(T)))
			{
				if (views[typeof(T)].ContainsKey(id))
				{
					logger.Info("AddView(): not null, already added, id: " + id);
					Destroy(views[typeof(T)][id].gameObject);
				}

				views[typeof(T)][id] = view;
			}
		}

		/// <summary>
		/// Removes only the registry entry and leaves the GameObject to the caller. A missing id or
		/// type is ignored.
		/// </summary>
		void RemoveView<T>(int id) where T : Component
		{
			if (views.ContainsKey(typeof(T)))
			{
				views[typeof(T)].Remove(id);
			}
		}
		#endregion

		/// <summary>
		/// Both fields are null until SpawnObstacle has seen the castles.
		/// </summary>
		private ICastleHero GetCastleHero(bool isEnemy)
		{
			return isEnemy ? enemyCastleHero : friendlyCastleHero;
		}

		/// <summary>
		/// Destroys each view's GameObject and empties the dictionary. The keys are copied into an
		/// array so entries can be removed during the loop.
		/// </summary>
		void CleanUpRemainingViews<T>(Dictionary<int, T> p_views) where T : Component
		{
			Dictionary<int, T>.KeyCollection viewKeys = p_views.Keys;
			int[] viewValues = new int[viewKeys.Count];
			viewKeys.CopyTo(viewValues, 0);
			for (int i = 0; i < viewValues.Length; i++)
			{
				if (p_views[viewValues[i]] != null)
					if (p_views[viewValues[i]].gameObject != null)
						Destroy(p_views[viewValues[i]].gameObject);
				// Removed even when the view was already destroyed, so no stale entries are left.
				p_views.Remove(viewValues[i]);
			}
		}

		/// <summary>
		/// Returns the world point on the enemy wall column at row y, mirrored for the second
		/// player.
		/// </summary>
		Vector3 GetDefaultUnitFacingTarget(int y, bool isSecondPlayer, int enemyWallPosition)
		{
			return MapHelper.GridToWorldPosition(new GridVector(enemyWallPosition, y), isSecondPlayer);
		}

		/// <summary>
		/// Runs after the spell's own wait, then removes and destroys the view by the spell's Id.
		/// </summary>
		IEnumerator DestroyView(TargetedSpellView view, float waitTimeSeconds)
		{
			yield return new WaitForSeconds(waitTimeSeconds);

			RemoveAndDestroyView<TargetedSpellView>(view.Id);
		}

		/// <summary>
		/// Handler that CastTargetedSpell adds to each spell view's end event.
		/// </summary>
		void OnSpellEffectEnded(TargetedSpellView view, float waitTimeSeconds)
		{
			StartCoroutine(DestroyView(view, waitTimeSeconds));
		}

		/// <summary>
		/// Handler that OnSummonSpellCast adds to each summon view's end event.
		/// </summary>
		void OnSummonSpellEnded(SummonSpellView view)
		{
			RemoveAndDestroyView<SummonSpellView>(view.Id);
		}

		/// <summary>
		/// Draws an ellipse of black debug lines around the grid position that lasts the given
		/// seconds. It is used for the areas of spells and ground effects.
		/// </summary>
		void DrawDebugCircle(bool isOtherPlayer, GridVector simPos, GridVector simRadius, float effectDurationSeconds)
		{
			float angle = 0f;

			// The number of straight edges we want to approximate for the circle; the first is overlapped by the last
			// so we only need (points - 1) lines
			const int points = 101;

			Vector3 worldPos = MapHelper.GridToWorldPosition(simPos, isOtherPlayer);

			// Get the radius of the circle in world coordinates
			Vector3 worldRadius = MapHelper.GridToWorld(new Vector3(simRadius.x, simRadius.y));

			float prevX = worldRadius.x * Mathf.Cos(angle);
			float prevY = worldRadius.y * Mathf.Sin(angle);

			for (int i = 1; i < points; i++)
			{
				// 101 points give 100 segments of 2π/100, that is 3.6° each. The last point lands
				// back on the first and closes the shape.
				angle += 2 * Mathf.PI / (points - 1);

				// Calculate this point on the circle
				float newX = worldRadius.x * Mathf.Cos(angle);
				float newY = worldRadius.y * Mathf.Sin(angle);

				// Get the start and end point of this segment of the circle relative to the world position
				Vector3 newPos = new Vector3(newX + worldPos.x, newY + worldPos.y, 0);
				Vector3 oldPos = new Vector3(prevX + worldPos.x, prevY + worldPos.y, 0);

				Debug.DrawLine(newPos, oldPos, Color.black, effectDurationSeconds);

				// Save the point for the next interval
				prevX = newX;
				prevY = newY;
			}
		}

		/// <summary>
		/// Looks the id up in troops, then towers, then obstacles, and returns true at the first
		/// match. When nothing matches, it returns false and leaves the given position unchanged.
		/// </summary>
		bool GetWorldPositionForID(int id, ref Vector3 position)
		{
			SimTroopView troopView = GetView<SimTroopView>(id);
			if (troopView != null)
			{
				position = troopView.transform.position;
				return true;
			}

			SimTowerView towerView = GetView<SimTowerView>(id);
			if (towerView != null)
			{
				position = towerView.transform.position;
				return true;
			}

			SimObstacleView wallView = GetView<SimObstacleView>(id);
			if (wallView != null)
			{
				position = wallView.transform.position;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Loads the missile prefab once per name through the cache and instantiates it. It returns
		/// the SimMissileView, or null if the prefab cannot be loaded.
		/// </summary>
		SimMissileView InstanciateMissile(string missileName)
		{
			string resourceNamer = MISSILE_ASSET_PATH + missileName;
			GameObject missilePrefab = null;

			// Cache missile prefabs, as this method is called quite frequently
			if (!missilePrefabCache.TryGetValue(resourceNamer, out missilePrefab))
			{

				// A failed load is not cached, so every later call for that name tries
				// Resources.Load again.
				missilePrefab = Resources.Load<GameObject>(resourceNamer);

				if (missilePrefab == null)
				{
					logger.Error("Failed to load prefab for missiles: " + resourceNamer);
					return null;
				}

				missilePrefabCache[resourceNamer] = missilePrefab;
			}

			GameObject instance = Instantiate(missilePrefab);
			return instance.GetComponent<SimMissileView>();
		}
	}
}
