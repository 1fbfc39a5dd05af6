/*
 * Drives the in-match heads-up display: the card hand, mana bar, hero power charge, timer, scores,
 * taunts, spell reticles and in-world health bars. Each LateUpdate reads mana and hero charge from
 * the ClientState given to SetClientState and pushes them into the bars and card buttons, so that
 * state must be set before SetUnitSelectionButtons creates buttons. Card buttons report selection,
 * drags and cancels back here; this class tracks the one pressed button, raises its own events and
 * queues played buttons until AddDrawnCard refills them. Spell reticles move from a per-card
 * temporary map to a per-spell map once cast, and are destroyed on a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fabric;
using JetBrains.Annotations;
using Dravetor.Patterns;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Simulation.CardData;
using Zeus.Simulation.Data;
using Zeus.Views;

namespace Zeus.UI
{
	[RequireComponent(typeof (GameTimerUI))]
	public class GameplayUI : MonoBehaviour
	{
		/// <summary>
		/// Read only in Start, so changing it affects the lag label only for instances started
		/// afterwards.
		/// </summary>
		public static bool EnableConnectionQualityLabel = false;

		/// <summary>
		/// Counter colours for tower health bars: the first for the local player's towers, the
		/// second for the opponent's, chosen by InstantiateHealthBarInWorldForTowers.
		/// </summary>
		private static readonly Color FRIENDLY_FONT_COLOR = new Color(210f/255f, 247f/255f, 1f, 1f);
		private static readonly Color ENEMY_FONT_COLOR = new Color(1f, 212f/255f, 212f/255f, 1f);

		public IDesignDataLite DesignData { private get; set; }

		public ProgressBar cardCurrencyBar;
		public Image SpellTowerChargeFill;

		public GameObject unitSelectionTemplateButton;
		public UnitSelectionButton HeroCard;
		public string[] HeroCards;
		[SerializeField] private GameObject[] HeroPowerReadyPrefabs;

		public Text ElixirText;
		public Image HeroCardImage;
		public Image NextCard;
		public Outline heroPowerGlow;

		public GameObject FlashHolder;

		public Text DebugLagText;

		public GameObject TauntPopup;
		public GameObject EnemyTauntPopup;
		public Image EnemyTauntImage;
		public Sprite[] Taunts;

		public GameObject connectionIssuesRootObject;

		[SerializeField] private GameObject connectionSlowRootObject;

		[SerializeField] private GameObject CardHolder;
		[SerializeField] private GameObject HeroPower;
		[SerializeField] private GameObject ManaProgress;
		[SerializeField] private GameObject Timer;

		/// <summary>
		/// Raised from the private button handlers below, after this class has updated which button
		/// is pressed; subscribers receive the card id, not the button.
		/// </summary>
		public event Action<int> onCardSelected;
		public event Action<int> onCardDragBegun;
		public event Action<int> onInteractiveCardDragBegun;
		public event Action onCardDeselected;
		public event Action onCardCancelled;
		public event Action<int> onReturnCardToDeck;
		public event Action<int> onTauntTriggered;

		/// <summary>
		/// Loads the hero portrait by index into HeroCards and attaches a matching ready-particle
		/// prefab under it. When heroId is past the end of HeroCards, only the first sprite is
		/// loaded and no particles are created, so heroPowerReadyParticles stays as it was.
		/// </summary>
		internal void SetHero( int heroId )
		{
			if ( HeroCards.Length <= heroId )
			{
				logger.ErrorFormat( "Failed to load image for Hero {0}", heroId );

				UnitySingleton<AssetBundleManager>.Instance.GetAssetFromResources<Sprite>( HeroCards[ 0 ], true )
					.Done( (sp) => { HeroCardImage.sprite = sp; } );
			}
			else
			{
				UnitySingleton<AssetBundleManager>.Instance.GetAssetFromResources<Sprite>( HeroCards[ heroId ], true )
					.Done( (sp) => { HeroCardImage.sprite = sp; } );

				// The particle system is parented under the portrait and centred on it so it moves
				// with the hero card; UpdateHeroAbilityCharge plays and stops it.
				var particles = GameObject.Instantiate( HeroPowerReadyPrefabs[ heroId ] );
				var particleTransform = particles.transform;

				particleTransform.SetParent(HeroCardImage.gameObject.transform);
				particleTransform.localPosition = Vector3.zero;

				heroPowerReadyParticles = particles.GetComponent<ParticleSystem>();
			}
		}

		private float cameraSize;

		private void LateUpdate()
		{
			// Camera size is only recorded here; nothing else in this class reads cameraSize
			// except Reset.
			var camSize = Camera.main.orthographicSize;

			if ( Math.Abs( cameraSize - camSize ) > 0.1f )
			{
				// We no longer have the old cards but its possible to put a
				// camera scale event should that ever need to happen again.
				cameraSize = camSize;
			}

			// unitSelectionButtons is null until SetUnitSelectionButtons runs and again after
			// ClearUnitSelectionButtons, so all polling of networkState is skipped while no hand
			// exists.
			if ( unitSelectionButtons != null )
			{
				SetCardCurrency (networkState.GetCurrentCardCurrency(), networkState.GetMaxCardCurrency());
				// Passes a 0..1 ratio, e.g. charge 30 of max 60 gives 0.5; UpdateHeroAbilityCharge
				// logs an error if the ratio falls outside that range.
				UpdateHeroAbilityCharge(networkState.GetCurrentHeroCharge() / networkState.GetMaxHeroCharge());

				foreach ( var item in unitSelectionButtons )
				{
					item.UpdateReadiness(networkState.GetCurrentCardCurrency());
				}

				// Whole mana points are compared with the previous frame; any change, up or down,
				// starts a flash over the top value cells, e.g. going from 4 to 5 flashes the last
				// five cells.
				var value = Mathf.FloorToInt(networkState.GetCurrentCardCurrency());
				if (value > lastCardCurrencyValue) //gaining mana
				{
					StartCoroutine(FlashManaBar(value));
				}
				else if (value < lastCardCurrencyValue) //losing mana, also flash
				{
					StartCoroutine(FlashManaBar(value));
				}

				lastCardCurrencyValue = value;

				if ( DebugLagText.IsActive() )
				{
					DebugLagText.text = networkState.GetLagInfo();
				}
			}
		}

		/// <summary>
		/// Whole mana value seen in the previous LateUpdate; starts at 0, so the first frame with
		/// mana flashes.
		/// </summary>
		private int lastCardCurrencyValue;

		private void Start()
		{
			// Runs for the lifetime of this component, pulsing the hero power glow; it stops only
			// if the GameObject is deactivated or destroyed.
			StartCoroutine(FlashEnumerator());

			if ( unitSelectionTemplateButton )
			{
				unitSelectionTemplateButton.SetActive( false );
			}
			
			// FlashHolder is expected to have at least ten Image children, one per mana point;
			// they start fully transparent so FlashManaBar can fade them in and out.
			for ( int i = 0; i < 10; i++ )
			{
				FlashHolder.transform.GetChild( i ).GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0f);
			}

			if ( EnableConnectionQualityLabel )
			{
				DebugLagText.gameObject.SetActive( true );
			}

			TauntPopup.SetActive( false );
			EnemyTauntPopup.SetActive( false );
		}

		/// <summary>
		/// Returns a rect whose origin is the bottom-left world corner of rt and whose size is rt's
		/// local rect size multiplied by scale, so the size is not converted to world units.
		/// </summary>
		Rect GetWorldRect( RectTransform rt, Vector2 scale )
		{
			// Get the bottom left corner.
			var corners = new Vector3[ 4 ];
			rt.GetWorldCorners( corners );
			var position = corners[ 0 ];

			Vector2 newSize = new Vector2( scale.x * rt.rect.size.x, scale.y * rt.rect.size.y );
			return new Rect( position, newSize );
		}

		[PublicAPI]
		public void ShowEnemyTaunt( int index )
		{
			EnemyTauntImage.sprite = Taunts[ index ];
			StartCoroutine(ShowTaunt());
		}

		/// <summary>
		/// Each call starts its own coroutine, so a second taunt within three seconds is hidden
		/// when the first coroutine finishes.
		/// </summary>
		private IEnumerator ShowTaunt()
		{
			EnemyTauntPopup.SetActive( true );
			yield return new WaitForSeconds(3.0f);
			EnemyTauntPopup.SetActive( false );
		}

		[PublicAPI]
		public void OnTauntButtonPressed()
		{
			TauntPopup.SetActive( !TauntPopup.activeSelf );
		}

		[PublicAPI]
		public void OnTauntSelected( int index )
		{
			TauntPopup.SetActive( false );
			onTauntTriggered?.Invoke( index );
		}

		public void ShowConnectionIssuesOverlay()
		{
			if ( connectionIssuesRootObject != null )
			{
				connectionIssuesRootObject.SetActive( true );
			}
		}

		public void HideConnectionIssuesOverlay()
		{
			if ( connectionIssuesRootObject != null )
			{
				connectionIssuesRootObject.SetActive( false );
			}
		}

		public void ShowSlowConnection()
		{
			if ( connectionSlowRootObject != null )
			{
				connectionSlowRootObject.SetActive( true );
			}
		}

		public void HideSlowConnection()
		{
			if ( connectionSlowRootObject != null )
			{
				connectionSlowRootObject.SetActive( false );
			}
		}

		public void HideHand()
		{
			if ( CardHolder != null )
			{
				CardHolder.SetActive( false );
			}
		}

		public void HideManaProgress()
		{
			if ( ManaProgress != null )
			{
				ManaProgress.SetActive( false );
			}
		}

		public void HideHeroPower()
		{
			if ( HeroPower != null )
			{
				HeroPower.SetActive( false );
			}
		}

		/// <summary>
		/// Filling hero charge to maximum on the client state makes the power usable at once; the
		/// returned button is the first UnitSelectionButton under HeroPower, or null when HeroPower
		/// is not assigned.
		/// </summary>
		public UnitSelectionButton ShowHeroPower()
		{
			if ( networkState != null )
			{
				networkState.SetHeroChargeToMax();
			}

			if ( HeroPower != null )
			{
				HeroPower.SetActive( true );
				return HeroPower.GetComponentInChildren<UnitSelectionButton>();
			}

			return null;
		}

		/// <summary>
		/// Visibility is judged from the timer text component but the Timer object is what gets
		/// toggled, so both must refer to the same hierarchy.
		/// </summary>
		public void HideTimer()
		{
			if ( Timer != null && timer.isActiveAndEnabled )
			{
				Timer.SetActive( false );
			}
		}

		public void ShowTimer()
		{
			// Restarts the GameTimerUI clock only when the timer was hidden, so repeated calls do
			// not reset it; RequireComponent guarantees the component exists.
			if ( Timer != null && !timer.isActiveAndEnabled )
			{
				Timer.SetActive( true );
				var clock = GetComponent<GameTimerUI>();
				clock.ArbitraryStart();
			}
		}

		public void BringInTopPanel()
		{
			// Slides the top panel to y = 30 over 0.6 seconds, starting 3.25 seconds after the
			// call, keeping its current x.
			var off = new Vector2( topPanel.anchoredPosition.x, 30 );
			DOTween.To( () => topPanel.anchoredPosition, x => topPanel.anchoredPosition = x, off, 0.6f ).SetDelay( 3.25f );
		}

		private IEnumerator PlaySidePanelSoundEffect(float delay)
		{
			yield return new WaitForSeconds(delay);
			EventManager.Instance.PostEvent( "ui_sidebar_appear" );
		}

		/// <summary>
		/// The sound coroutine and the slide tween share the same delay, so the sidebar sound plays
		/// as the panel starts moving to its anchored origin.
		/// </summary>
		public void BringInSidePanel(float afterDelay)
		{
			StartCoroutine(PlaySidePanelSoundEffect(afterDelay));
			DOTween.To( () => leftPanel.anchoredPosition, x => leftPanel.anchoredPosition = x, Vector2.zero, 0.6f ).SetDelay( afterDelay );
		}

		/// <summary>
		/// isFriendly selects the enemy shield and vice versa, matching PunchShield, which bumps
		/// the opposite side's score for the same flag.
		/// </summary>
		public Vector3 GetWorldSpaceShieldTarget( bool isFriendly )
		{
			Rect rect = GetWorldRect( isFriendly ? enemyShield : friendShield, Vector2.one );
			return new Vector3( rect.x, rect.y, 0 );
		}

		private int cachedFriendlyScore;
		private int cachedEnemyScore;

		/// <summary>
		/// Stores the score in the cache that PunchShield increments, so later punches count up
		/// from this value.
		/// </summary>
		public void SetScore( bool isFriendly, int score )
		{
			if ( isFriendly )
			{
				cachedFriendlyScore = score;
				friendScore.text = score.ToString();
			}
			else
			{
				cachedEnemyScore = score;
				enemyScore.text = score.ToString();
			}
		}

		/// <summary>
		/// Increments the cached score of the side chosen by isFriendly (true means the enemy
		/// score) and punches that shield's scale; the label is only updated when the punch
		/// completes, e.g. cached enemy 2 becomes 3 and the text changes after delay plus 0.4
		/// seconds.
		/// </summary>
		public void PunchShield( bool isFriendly, float afterDelay )
		{
			RectTransform instance = isFriendly ? enemyShield : friendShield;

			int value = 0;
			if ( isFriendly )
			{
				cachedEnemyScore++;
				value = cachedEnemyScore;
			}
			else
			{
				cachedFriendlyScore++;
				value = cachedFriendlyScore;
			}

			TextMeshProUGUI score = isFriendly ? enemyScore : friendScore;
			DOTween.Punch( () => instance.localScale, x => instance.localScale = x, Vector3.one, 0.4f, 2, 1f ).SetDelay( afterDelay ).OnComplete( () => { score.text = value.ToString(); } );
		}

		[Space(10)]
		[Header("Gameplay Prefabs")]
		[SerializeField] private InWorldProgressBar friendlyInWorldProgressBarPrefab;
		[SerializeField] private InWorldProgressBar enemyInWorldProgressBarPrefab;

		[Space(10)]
		[SerializeField] private InWorldProgressBar friendlyInWorldTowerProgressBarPrefab;
		[SerializeField] private InWorldProgressBar enemyInWorldTowerProgressBarPrefab;

		[Space(10)]
		[SerializeField] private InWorldProgressBar friendlyInWorldProgressBarAmmoPrefab;
		[SerializeField] private InWorldProgressBar enemyInWorldProgressBarAmmoPrefab;

		[Space(10)]
		[SerializeField] private GameObject friendlyClockUnitSpawnPrefab;
		[SerializeField] private GameObject enemyClockUnitSpawnPrefab;

		[Space(10)]
		[Header("Shield/Score Setup")]
		[SerializeField] private RectTransform friendShield;
		[SerializeField] private RectTransform enemyShield;
		[SerializeField] private TextMeshProUGUI friendScore;
		[SerializeField] private TextMeshProUGUI enemyScore;

		[SerializeField] private TextMeshProUGUI timer;

		[Space(10)]
		[Header("Animate Panels")]
		[SerializeField] private RectTransform topPanel;
		[SerializeField] private RectTransform leftPanel;

		/// <summary>
		/// Spawns a pooled countdown clock on the canvas above a world position and starts it with
		/// the card cost and bring-in time.
		/// </summary>
		public void SpawnUnitClockCountdown(Vector3 worldPosition, bool isFriendly, float bringInTime, int elixerCost)
		{
			var clockUnit = UnitySingleton<LazyAssetPoolManager>.Instance.Instantiate(
				isFriendly ? friendlyClockUnitSpawnPrefab : enemyClockUnitSpawnPrefab);

			var clockRect = clockUnit.GetComponent<RectTransform>();

			var canvas = GetComponentInParent<Canvas>();
			var canvasRect = canvas.GetComponent<RectTransform>();

			clockRect.SetParent( canvas.transform );
			clockRect.localScale = Vector3.one;

			// Set clock's parent to canvas and position it over the world position
			var viewpos = Camera.main.WorldToViewportPoint( worldPosition );

			viewpos.x *= canvasRect.sizeDelta.x;
			viewpos.y *= canvasRect.sizeDelta.y;

			viewpos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
			viewpos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

			clockRect.anchoredPosition = viewpos;

			ClockTimerView clock = clockUnit.GetComponent<ClockTimerView>();
			clock.BringIn(elixerCost, bringInTime);

			EventManager.Instance.PostEvent( "ui_countdown" );
		}

		[SerializeField]
		private GameObject SpellCastUIPrefab;

		/// <summary>
		/// Reticles keyed by simulation spell id after casting; the second map holds at most one
		/// provisional reticle per card id while a card is being aimed.
		/// </summary>
		private Dictionary<int, GameObject> mapSpellIdsToUI = new Dictionary<int, GameObject>();
		private Dictionary<int, GameObject> mapCardIdsToTempUI = new Dictionary<int, GameObject>();

		/// <summary>
		/// Creates at most one provisional reticle per card id; later calls for the same id are
		/// ignored until it is cleared or promoted by ShowSpellCastUIForSpell.
		/// </summary>
		public void CreateTemporaryReticleForCardId( int cardId, GridVector spellRange, Vector3 worldPosition )
		{
			if ( SpellCastUIPrefab != null && !mapCardIdsToTempUI.ContainsKey( cardId ) )
			{
				GameObject spellCastUI = UnitySingleton<LazyAssetPoolManager>.Instance.Instantiate( SpellCastUIPrefab );

				var canvas = GetComponentInParent<Canvas>();
				var canvasRect = canvas.GetComponent<RectTransform>();
				var spellCastUIRect = spellCastUI.GetComponent<RectTransform>();

				spellCastUIRect.SetParent( canvas.transform, false );
				// Unlike the cast path, this reticle is placed by setting its world position
				// directly rather than converting through the viewport.
				spellCastUIRect.position = worldPosition;

				// Ensure that the SpellUI is always rendered behind any existing troop spawners.
				spellCastUI.transform.SetAsFirstSibling();

				var spellUI = spellCastUI.GetComponent<SpellUI>();

				var cardData = DesignData.GetDatabaseEntry<CardData>( cardId );
				// Mana stays 0 when the card id has no design entry, so the reticle then shows no
				// cost.
				int mana = 0;
				if ( cardData != null )
				{
					mana = cardData.Cost;
				}

				// The grid range is converted to world dimensions for the reticle's size.
				var dimensions = MapHelper.GridToWorld( spellRange );
				spellUI.Init( canvas, mana, dimensions );

				mapCardIdsToTempUI.Add( cardId, spellCastUI );
			}
		}

		/// <summary>
		/// Destroys the provisional reticle for this card, if any; unknown ids are ignored.
		/// </summary>
		public void ClearTemporaryReticleForCardId( int cardId )
		{
			if ( mapCardIdsToTempUI.ContainsKey( cardId ) )
			{
				var castSpellUI = mapCardIdsToTempUI[ cardId ];

				mapCardIdsToTempUI.Remove( cardId );
				UnityEngine.Object.Destroy( castSpellUI );
			}
		}

		/// <summary>
		/// If a provisional reticle exists for the card, it is moved into the spell map and
		/// repositioned; otherwise a new reticle is created. Either way an id already in the spell
		/// map is left untouched.
		/// </summary>
		public void ShowSpellCastUIForSpell( int id, Vector3 worldPosition, Vector3 radius, int cardId, Faction faction)
		{
			if ( mapCardIdsToTempUI.ContainsKey( cardId ) && !mapSpellIdsToUI.ContainsKey( id ) )
			{
				var temp = mapCardIdsToTempUI[ cardId ];
				mapCardIdsToTempUI.Remove( cardId );
				mapSpellIdsToUI.Add( id, temp );

				var canvas = GetComponentInParent<Canvas>();
				var canvasRect = canvas.GetComponent<RectTransform>();
				var spellCastUIRect = temp.GetComponent<RectTransform>();

				// Same viewport-to-canvas conversion as SpawnUnitClockCountdown, giving the offset
				// from the canvas pivot.
				var viewpos = Camera.main.WorldToViewportPoint( worldPosition );

				viewpos.x *= canvasRect.sizeDelta.x;
				viewpos.y *= canvasRect.sizeDelta.y;

				viewpos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
				viewpos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

				spellCastUIRect.anchoredPosition = viewpos;

				// Let the SpellUI fade its ribbon text out after a fixed time.
				// This is its own logic, since there is no duration as there are with structures.
				SpellUI spellUI = temp.GetComponent<SpellUI>();
				spellUI.FadeOutText();
				spellUI.BringInElixer();
			}
			else if ( SpellCastUIPrefab != null && !mapSpellIdsToUI.ContainsKey( id ) )
			{
				GameObject spellCastUI = UnitySingleton<LazyAssetPoolManager>.Instance.Instantiate( SpellCastUIPrefab );

				var canvas = GetComponentInParent<Canvas>();
				var canvasRect = canvas.GetComponent<RectTransform>();
				var spellCastUIRect = spellCastUI.GetComponent<RectTransform>();

				spellCastUIRect.SetParent( canvas.transform, false );

				// Ensure that the SpellUI is always rendered behind any existing troop spawners.
				spellCastUI.transform.SetAsFirstSibling();

				var viewpos = Camera.main.WorldToViewportPoint( worldPosition );

				viewpos.x *= canvasRect.sizeDelta.x;
				viewpos.y *= canvasRect.sizeDelta.y;

				viewpos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
				viewpos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

				spellCastUIRect.anchoredPosition = viewpos;

				var spellUI = spellCastUI.GetComponent<SpellUI>();

				var cardData = DesignData.GetDatabaseEntry<CardData>( cardId );
				int mana = 0;
				// Cost is shown only for spells of the local player's faction; opponent spells get
				// mana 0.
				if ( cardData != null && ( faction == playerFaction ) )
				{
					mana = cardData.Cost;
				}

				spellUI.Init( canvas, mana, radius );
				spellUI.BringInElixer();

				// Let the SpellUI fade its ribbon text out after a fixed time.
				// This is its own logic, since there is no duration as there are with structures.
				spellUI.FadeOutText();

				mapSpellIdsToUI.Add( id, spellCastUI );
			}
		}

		/// <summary>
		/// Deactivates the object before destroying it so it disappears this frame, since Destroy
		/// takes effect at the end of the frame; ids already removed are ignored.
		/// </summary>
		private IEnumerator RemoveSpellUIForSpell( int id, float delay )
		{
			yield return new WaitForSeconds( delay );

			if ( mapSpellIdsToUI.ContainsKey( id ) )
			{
				var castSpellUI = mapSpellIdsToUI[ id ];
				castSpellUI.SetActive( false );

				UnityEngine.Object.Destroy( castSpellUI );

				mapSpellIdsToUI.Remove( id );
			}
		}

		/// <summary>
		/// Flashes the reticle red and removes it one second later, unless it is already fading
		/// out, in which case nothing is scheduled here.
		/// </summary>
		public void TriggerSpellCastUIForSpell( int id )
		{
			if ( mapSpellIdsToUI.ContainsKey( id ) )
			{
				var castSpellUI = mapSpellIdsToUI[ id ];
				if ( !castSpellUI.GetComponent<SpellUI>().IsFadingOut() )
				{
					castSpellUI.GetComponent<SpellUI>().FlashRed();
					StartCoroutine( RemoveSpellUIForSpell( id, 1.0f ) );
				}
			}
		}

		/// <summary>
		/// Switches the reticle into its enemy or friendly duration display, then removes it after
		/// one and a half times the duration, e.g. a 4 second spell is removed after 6 seconds.
		/// </summary>
		public void TriggerDurationForSpell( int id, bool isEnemySpell, float duration )
		{
			if ( mapSpellIdsToUI.ContainsKey( id ) )
			{
				if ( isEnemySpell )
				{
					mapSpellIdsToUI[ id ].GetComponent<SpellUI>().GoToEnemyDuration( duration );
				}
				else
				{
					mapSpellIdsToUI[ id ].GetComponent<SpellUI>().GoToFriendlyDuration( duration );
				}

				// There is a slight desync between UI and Simulation Spell speds. DisplaySpellSpeed already tweens to 0,
				// so we'll delay a bit longer to help UX.
				StartCoroutine( RemoveSpellUIForSpell( id, duration * 1.5f ) );
			}
		}

		public UnitSelectionButton GetSelectedButton()
		{
			return currentlyDepressedButton;
		}

		private readonly Dictionary<int, ProgressBar> healthBars = new Dictionary<int, ProgressBar>();
		/// <summary>
		/// Buttons whose card was played, in play order; AddDrawnCard refills the oldest first.
		/// </summary>
		private readonly Queue<UnitSelectionButton> waitingCardQueue = new Queue<UnitSelectionButton>();

		[CanBeNull] private ClientState networkState;

		[SerializeField] public GameOverUIController gameOverUi;
		private UnitSelectionButton currentlyDepressedButton;
		private UnitSelectionButton[] unitSelectionButtons;
		public VerticalLayoutGroup cardContainer;

		/// <summary>
		/// Starts true so the first charge below 0.98 stops the particles and records the power as
		/// not ready.
		/// </summary>
		private bool wasHeroSpellActive = true;

		private ParticleSystem heroPowerReadyParticles;

		/// <summary>
		/// Each draw fills the oldest waiting button with the card that was shown as next, and the
		/// drawn card becomes the new preview, e.g. with preview A and draw B the button gets A and
		/// B is previewed. With no waiting button the drawn card is ignored.
		/// </summary>
		public void AddDrawnCard(CardData newCard, int cardLevel)
		{
			if (waitingCardQueue.Count > 0)
			{
				var waitingCard = waitingCardQueue.Dequeue();
				waitingCard.SetForm( UnitSelectionButton.InformationForm.Icon );
				waitingCard.SetCardInfo( NextCardData, NextCardLevel, true );

				NextCardData = newCard;
				NextCardLevel = cardLevel;
				UpdateNextCard();
			}
		}

		public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition arenaDefinition)
		{
			gameOverUi.SetOpponentDetails(opponent, arenaDefinition);
		}

		public void SetClientState( [CanBeNull] ClientState state )
		{
			networkState = state;
		}

		/// <summary>
		/// Deactivating this GameObject stops its coroutines, including the glow and mana flash
		/// loops; GetComponent still works on the inactive object, so the clock is notified
		/// afterwards.
		/// </summary>
		public void OpenGameOverUI()
		{
			gameOverUi.gameObject.SetActive( true );
			gameOverUi.ShowContent(networkState);

			gameObject.SetActive( false );

			var clock = GetComponent<GameTimerUI>();
			clock.NotifyGameOver();
		}

		private CardData NextCardData;
		private int NextCardLevel = 0;

		/// <summary>
		/// Builds a Resources path from the card name with spaces turned into underscores, e.g.
		/// "Stone Golem" loads "Cards/Stone_Golem", and falls back to Cards/CardFallback when no
		/// sprite is found.
		/// </summary>
		private void UpdateNextCard()
		{
			Sprite nextSprite = null;
			nextSprite = Resources.Load<Sprite>("Cards/" + NextCardData.Name.Replace( ' ', '_' ));
			if ( nextSprite == null )
			{
				nextSprite = Resources.Load<Sprite>( "Cards/CardFallback");
			}

			NextCard.sprite = nextSprite;
		}

		public Faction playerFaction;

		/// <summary>
		/// Rebuilds the hand: clears waiting cards, destroys old buttons, clones the hidden
		/// template once per card under the template's parent, and wires each clone's events to
		/// this class. A clone without a UnitSelectionButton is destroyed and its slot holds null.
		/// The future card becomes the next-card preview.
		/// </summary>
		public void SetUnitSelectionButtons( CardReference[] units, CardReference futureCard, Faction playerFaction )
		{
			waitingCardQueue.Clear();

			if ( unitSelectionTemplateButton )
			{
				if ( unitSelectionButtons != null )
				{
					ClearUnitSelectionButtons();
				}

				unitSelectionButtons = new UnitSelectionButton[ units.Length ];

				GameObject go = null;
				UnitSelectionButton button = null;

				for ( int i = 0; i < units.Length; i++ )
				{
					go = Instantiate( unitSelectionTemplateButton );
					go.transform.localPosition = Vector3.zero;

					var dragHandler = go.GetComponent<CardDragHandler>();
					if ( dragHandler != null )
					{
						// The drag handler needs the client state and this UI, so SetClientState
						// should come before this call.
						dragHandler.Init( networkState, this );
					}

					button = go.GetComponent<UnitSelectionButton>();
					if ( button )
					{
						button.Init(DesignData);
						button.transform.SetParent( unitSelectionTemplateButton.transform.parent, false );

						button.onCardSelected += OnCardSelected;
						button.onCardDragBegun += OnCardDragBegun;
						button.onCardCancelled += OnCardCancelled;
						button.onCardDeselected += OnCardDeselected;

						// Faction is set before SetCardInfo so the button has it when showing the
						// card.
						button.PlayerFaction = playerFaction;
						button.SetCardInfo( units[ i ].data, units[ i ].Level, true );
						button.SetForm( UnitSelectionButton.InformationForm.Icon );

						go.SetActive( true );
					}
					else
					{
						Destroy( go );
					}

					unitSelectionButtons[ i ] = button;
				}

				if ( cardContainer )
				{
					// Forces the layout group to recompute immediately so the new buttons are
					// positioned this frame.
					cardContainer.SetLayoutVertical();
				}
			}

			NextCardData = futureCard.data;
			NextCardLevel = futureCard.Level;

			UpdateNextCard();
		}

		public void CleanUpHealthBars()
		{
			this.CleanUpIndexedDictionary( healthBars );
		}

		public void CleanUpSpawnMarkers()
		{
			for ( int i = 0; i < unitSelectionButtons.Length; i++ )
			{
				this.unitSelectionButtons[i].CleanUp();
			}

			this.HeroCard.CleanUp();
		}

		/// <summary>
		/// Destroys each value's GameObject by iterating a copied key array, then clears the
		/// dictionary; an empty dictionary just gets cleared.
		/// </summary>
		private void CleanUpIndexedDictionary<T>( Dictionary<int, T> dictionary ) where T : Component
		{
			var keyCollection = dictionary.Keys;

			var keys = new int[ keyCollection.Count ];
			keyCollection.CopyTo( keys, 0 );
			int count = keyCollection.Count;
			for ( int i = 0; i < count; ++i )
			{
				UnityEngine.Object.Destroy( dictionary[ keys[ i ] ].gameObject );
			}
			dictionary.Clear();
		}

		/// <summary>
		/// Updates every button holding the card id, since a card id can appear on more than one
		/// button.
		/// </summary>
		public void SetCardReadyRatio( int typeId, float ratio )
		{
			for ( int i = 0; i < unitSelectionButtons.Length; i++ )
			{
				if ( unitSelectionButtons[ i ].CardId == typeId )
				{
					unitSelectionButtons[ i ].SetReadiness( ratio );
				}
			}
		}

		/// <summary>
		/// Clears the pressed button and camera size, and re-initialises the hero card's drag
		/// handler and adds its event handlers when a hero card is registered.
		/// </summary>
		public void Reset()
		{
			cameraSize = -1;

			if ( currentlyDepressedButton != null )
			{
				currentlyDepressedButton = null;
			}

			if ( interactiveCards != null )
			{
				var dragHandler = interactiveCards.button.GetComponent<CardDragHandler>();
				if ( dragHandler != null )
				{
					dragHandler.Init( networkState, this );
				}

				var button = interactiveCards.button.GetComponent<UnitSelectionButton>();
				button.onCardSelected += OnInteractiveCardSelected;
				button.onCardDragBegun += OnInteractiveCardDragBegun;
				button.onCardCancelled += OnCardCancelled;
				button.onCardDeselected += OnCardDeselected;
			}
		}

		/// <summary>
		/// Wraps the one hero card button registered through OnInteractiveCardSpawned; null when
		/// none is registered.
		/// </summary>
		private class InteractiveCardDetails
		{
			public UnitSelectionButton button;
		}

		private InteractiveCardDetails interactiveCards;

		/// <summary>
		/// While hero charge fill is at least 0.95 the glow alpha moves by 0.5 per second between 0
		/// and 0.5, so a full in-out cycle takes about two seconds; below that the glow is hidden.
		/// </summary>
		public IEnumerator FlashEnumerator()
		{
			bool heroSpellFadeIn = true;
			Color heroPowerColor = new Color(1f, 1f, 1f, 0f);

			while (true)
			{
				if (SpellTowerChargeFill.fillAmount >= 0.95f) //if hero power is ready
				{
					float fadeValue;

					fadeValue = heroSpellFadeIn ? 0.5f : -0.5f;
					heroPowerColor.a += fadeValue*Time.deltaTime;

					heroPowerGlow.effectColor = heroPowerColor;

					if (heroPowerColor.a >= 0.5f)
					{
						heroSpellFadeIn = false;
					}
					else if (heroPowerColor.a <= 0)
					{
						heroSpellFadeIn = true;
					}
				}
				else
				{
					heroPowerColor.a = 0;
				}

				heroPowerGlow.effectColor = heroPowerColor;

				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Particles use 0.98 rather than the glow's 0.95, and the flag makes Play and Stop happen
		/// once per crossing instead of every frame.
		/// </summary>
		private void UpdateHeroAbilityCharge( float spellCharge )
		{
			if (Mathf.Clamp01(spellCharge) != spellCharge)
			{
				Debug.LogErrorFormat("Spell Charge was outside valid bounds: {0}", spellCharge);
			}

			// the UI spell tower ended up become out of sync with the simulation state spell tower.
			// The simulation will state explicitly tell the client to release cards, and will control quantity of cards released.
			// Let's just let the UI fill bar reflect the simulation state correctly here, but still keep track of the summon ready state
			// in case this hero cards is selected and held over the battle area, in order to enable or disable the green glow on drag.
			this.SpellTowerChargeFill.fillAmount = spellCharge;

			// Play or stop particle system.
			if(wasHeroSpellActive == false && spellCharge >= 0.98f)
			{
				if(heroPowerReadyParticles != null && heroPowerReadyParticles.isPlaying == false)
					heroPowerReadyParticles.Play();

				wasHeroSpellActive = true;
			}
			else if(wasHeroSpellActive == true && spellCharge < 0.98f)
			{
				if(heroPowerReadyParticles != null && heroPowerReadyParticles.isPlaying == true)
					heroPowerReadyParticles.Stop(true);

				wasHeroSpellActive = false;
			}
		}

		/// <summary>
		/// Pulses the top level cells of the ten-cell flash strip: all = true lights cells 10-level
		/// to 9, all = false only cell 10-level. Alpha rises from 0 to 0.5 over the first 0.25
		/// seconds and falls back by 0.5 seconds, e.g. at 0.125 seconds alpha is 0.25; the cells
		/// end transparent. Level 0 or below does nothing.
		/// </summary>
		public IEnumerator FlashManaBar(int level, bool all = true)
		{
			if (level <= 0)
			{
				yield break;
			}

			float starttime = Time.time;
			const float duration = .5f;
			List<Image> children = new List<Image>(all ? level : 1);

			if (all)
			{
				for (int i = 10 - level; i < 10; i++)
						children.Add(FlashHolder.transform.GetChild(i).GetComponent<Image>());
			}
			else
			{
				children.Add(FlashHolder.transform.GetChild(10-level).GetComponent<Image>());
			}

			while (Time.time < starttime + duration)
			{
				// t runs 0..2 across the duration; the next line folds it into a triangle peaking
				// at t = 1.
				float t = (Time.time - starttime)/duration*2;

				float alpha = (t > 1f ? 1f - (t - 1.0f) : t)*0.5f;

				Color color = new Color(1.0f, 1.0f, 1.0f, alpha);

				for (int i = 0; i < children.Count; i++)
				{
					children[i].color = color;
				}

				yield return new WaitForEndOfFrame();
			}

			Color finalColor = new Color(1.0f, 1.0f, 1.0f, 0f);

			for (int i = 0; i < children.Count; i++)
			{
				children[i].color = finalColor;
			}
		}

		/// <summary>
		/// Reuses the existing HeroCard object rather than instantiating one. A second spawn logs
		/// an error and unregisters the first card's handlers before registering new ones, so
		/// handlers are not added twice.
		/// </summary>
		public void OnInteractiveCardSpawned( Faction combatantFaction, CardData cardData, int level )
		{
			//  Clean up any card already associated with this interaction owner
			if ( interactiveCards != null )
			{
				logger.ErrorFormat( "Attempted to spawn second Hero card when only one such card (and tower) should exist." );
				OnInteractiveCardDestroyed();
			}

			GameObject go = null;
			UnitSelectionButton button = null;

			go = HeroCard.gameObject;

			var dragHandler = go.GetComponent<CardDragHandler>();
			if ( dragHandler != null )
			{
				dragHandler.Init( networkState, this );
			}

			button = go.GetComponent<UnitSelectionButton>();
			if ( button )
			{
				button.Init(DesignData);
				button.onCardSelected += OnInteractiveCardSelected;
				button.onCardDragBegun += OnInteractiveCardDragBegun;
				button.onCardCancelled += OnCardCancelled;
				button.onCardDeselected += OnCardDeselected;

				button.PlayerFaction = combatantFaction;
				// The third argument is false here, whereas hand cards pass true.
				button.SetCardInfo( cardData, level, false );

				interactiveCards = new InteractiveCardDetails();
				interactiveCards.button = button;
			}
			else
			{
				Destroy( go );
			}
		}

		/// <summary>
		/// Removes the handlers added in OnInteractiveCardSpawned and forgets the card; when none
		/// is registered it logs an analytics no-op event and returns.
		/// </summary>
		public void OnInteractiveCardDestroyed()
		{
			if ( interactiveCards == null )
			{
				Amplitude.Instance.logEvent("Simulation.UI.NoOp",
					new Dictionary<string, object>()
					{
						{ "operation", "Destroy Interactive Card" }
					}
				);
				return;
			}

			var button = interactiveCards.button.GetComponent<UnitSelectionButton>();
			button.onCardSelected -= OnInteractiveCardSelected;
			button.onCardDragBegun -= OnInteractiveCardDragBegun;
			button.onCardCancelled -= OnCardCancelled;
			button.onCardDeselected -= OnCardDeselected;

			interactiveCards = null;
		}

		/// <summary>
		/// Creates a unit health bar under the locator, replacing the dictionary entry for id. The
		/// locator's own rotation is reset so the bar is upright.
		/// </summary>
		public void InstantiateHealthBarInWorld( bool friendly, int id, Transform locator, bool makeVisibleOnFill, int level, bool shielded )
		{
			InWorldProgressBar go = Instantiate( friendly ? friendlyInWorldProgressBarPrefab : enemyInWorldProgressBarPrefab );
			go.MakeVisibleOnFill = makeVisibleOnFill;
			healthBars[ id ] = go;
			go.Init( level, shielded );

			go.transform.SetParent( locator );

			// Health bar's rotation should match the target's rotation to ensure it
			// is drawn right-side-up regardless of rotation.
			locator.localRotation = Quaternion.identity;

			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
		}

		public void InstantiateHealthBarInWorldForTowers( bool friendly, int id, Transform locator, bool makeVisibleOnFill, bool isMine, int inititalHealth )
		{
			InWorldProgressBar go = Instantiate( friendly ? friendlyInWorldTowerProgressBarPrefab : enemyInWorldTowerProgressBarPrefab );

			var inWorldProgressBar = go.GetComponent<InWorldProgressBar>();
			if ( inWorldProgressBar != null )
			{
				inWorldProgressBar.MakeVisibleOnFill = makeVisibleOnFill;
			}

			healthBars[ id ] = go;
			// Tower bars pass level -1 and no shield, and show a numeric health counter coloured
			// by whether the tower belongs to the local player.
			go.Init( -1, false );
			go.SetCounter( inititalHealth);
			if ( isMine )
			{
				go.SetCounterColour( FRIENDLY_FONT_COLOR );
			}
			else
			{
				go.SetCounterColour( ENEMY_FONT_COLOR );
			}
			
			go.transform.SetParent( locator );

			// Health bar's rotation should match the target's rotation to ensure it
			// is drawn right-side-up regardless of rotation.
			locator.localRotation = Quaternion.identity;

			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
		}

		public void RemoveAllHealthBars()
		{
			// Destroys every bar's GameObject, then empties the map so ids can be reused.
			foreach ( KeyValuePair<int, ProgressBar> kvPair in healthBars )
			{
				Destroy( kvPair.Value.gameObject );
			}

			healthBars.Clear();
		}

		public void RemoveHealthBar( int id )
		{
			if ( this.healthBars == null )
			{
				logger.ErrorFormat( "RemoveHealthBars() called for id: {0}, but the healthbars dictionary is null", id );
				return;
			}

			if ( !healthBars.ContainsKey( id ) )
			{
				Debug.Log( "Cannot remove health bar with id: " + id );
				return;
			}

			// Unity's overloaded null check also catches bars whose object was already destroyed
			// elsewhere, e.g. with its locator.
			if ( healthBars[ id ].gameObject != null )
			{
				Destroy( healthBars[ id ].gameObject );
			}

			healthBars.Remove( id );
		}

		/// <summary>
		/// Unknown ids are logged and ignored; only in-world bars also get the numeric health
		/// counter.
		/// </summary>
		public void UpdateHealthBar( int id, float fillRatio, int health )
		{
			if ( !healthBars.ContainsKey( id ) )
			{
				Debug.Log( "Cannot update health bar with id: " + id );
				return;
			}

			healthBars[ id ].SetFill( fillRatio );

			var inWorldHealthBar = healthBars[ id ] as InWorldProgressBar;
			if ( inWorldHealthBar != null )
			{
				inWorldHealthBar.SetCounter( health );
			}
		}

		public void UpdateAvailableCards(int cardId)
		{
			ReturnCurrentCardToDeck(cardId);
		}

		[Obsolete("Card Currency Bar is transitioning to polling ClientState instead of receiving updates")]
		public void SetCardCurrencyValue( int value, int max )
		{
			if ( !cardCurrencyBar )
			{
				return;
			}

			if ( max == 0 )
			{
				return;
			}

			// Shows whole tenths of the bar, e.g. value 5 of max 10 shows "5"; max 0 is skipped to
			// avoid dividing by zero.
			float ratio = (float)value / (float)max;
			cardCurrencyBar.SetFill( ratio );
			ElixirText.text = Mathf.FloorToInt( (float)value / max * 10 ).ToString();
		}

		private void SetCardCurrency(float value, float max)
		{
			if ( !cardCurrencyBar )
			{
				return;
			}

			if ( max <= 0 )
			{
				return;
			}

			// Same display as SetCardCurrencyValue but with float values polled each frame, e.g.
			// 7.5 of 10 fills to 0.75 and shows "7"; a max of zero or less is ignored.
			float ratio = value / max;
			cardCurrencyBar.SetFill( ratio );
			ElixirText.text = Mathf.FloorToInt( ratio * 10 ).ToString();
		}

		public void UpdateTime( int minutes, int seconds )
		{
			logger.Debug("Timer passed: " + ( (minutes*60) + seconds ) );

			if ( timer )
			{
				// Seconds are zero-padded, minutes are not, e.g. 2 minutes 5 seconds shows "2:05".
				timer.text = String.Empty + minutes.ToString( "0" ) + ":" + seconds.ToString( "00" );
			}
		}

		/// <summary>
		/// Collapses the hero card to its icon if it matches; otherwise collapses each hand button
		/// with that id that is showing full detail.
		/// </summary>
		public void ReleaseCard( int cardId )
		{
			if ( HeroCard.CardId == cardId )
			{
				HeroCard.SetForm( UnitSelectionButton.InformationForm.Icon );
			}
			else
			{
				for ( int i = 0; i < unitSelectionButtons.Length; ++i )
				{
					var button = unitSelectionButtons[ i ];

					if ( button.CardId == cardId &&
						button.Form == UnitSelectionButton.InformationForm.FullDetail )
					{
						button.SetForm( UnitSelectionButton.InformationForm.Icon );
					}
				}
			}
		}

		/// <summary>
		/// Only one button is pressed at a time: the previous one collapses to its icon before the
		/// new one expands.
		/// </summary>
		private void OnCardSelected( int cardId, UnitSelectionButton button )
		{
			if ( currentlyDepressedButton != null )
			{
				currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.Icon );
			}

			currentlyDepressedButton = button;
			currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.FullDetail );

			if ( onCardSelected != null )
			{
				onCardSelected( cardId );
			}
		}

		private void OnInteractiveCardSelected( int cardId, UnitSelectionButton button )
		{
			// Hero card selection is ignored while the client state says the hero ability cannot
			// be used, leaving the pressed button unchanged.
			if (!networkState.CanUseHeroAbility())
			{
				return;
			}

			if ( currentlyDepressedButton != null )
			{
				currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.Icon );
			}

			currentlyDepressedButton = button;
			currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.FullDetail );

			if ( onCardSelected != null )
			{
				onCardSelected( cardId );
			}
		}

		/// <summary>
		/// Dragging a card cancels any pressed selection first, raising onCardDeselected, then
		/// raises onCardDragBegun and expands the dragged button.
		/// </summary>
		private void OnCardDragBegun( int cardId, UnitSelectionButton button )
		{
			if ( currentlyDepressedButton != null )
			{
				currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.Icon );
				if ( onCardDeselected != null )
				{
					onCardDeselected();
				}

				currentlyDepressedButton = null;
			}

			if ( onCardDragBegun != null )
			{
				onCardDragBegun( cardId );
			}

			button.SetForm( UnitSelectionButton.InformationForm.FullDetail );
		}

		/// <summary>
		/// Same as OnCardDragBegun but raises onInteractiveCardDragBegun so listeners can treat
		/// hero power drags separately.
		/// </summary>
		private void OnInteractiveCardDragBegun( int cardId, UnitSelectionButton button )
		{
			if ( currentlyDepressedButton != null )
			{
				currentlyDepressedButton.SetForm( UnitSelectionButton.InformationForm.Icon );
				if ( onCardDeselected != null )
				{
					onCardDeselected();
				}

				currentlyDepressedButton = null;
			}

			if ( onInteractiveCardDragBegun != null )
			{
				onInteractiveCardDragBegun( cardId );
			}

			button.SetForm( UnitSelectionButton.InformationForm.FullDetail );
		}

		/// <summary>
		/// A cancelled card returns to the deck first, so onReturnCardToDeck fires before
		/// onCardCancelled.
		/// </summary>
		private void OnCardCancelled( int cardId )
		{
			ReturnCurrentCardToDeck( cardId );

			if ( onCardCancelled != null )
			{
				onCardCancelled();
			}
		}

		private void OnCardDeselected( UnitSelectionButton button )
		{
			button.SetForm( UnitSelectionButton.InformationForm.Icon );

			if ( onCardDeselected != null )
			{
				onCardDeselected();
			}
		}

		/// <summary>
		/// Finds the last hand button with this card id in full detail, raises onReturnCardToDeck,
		/// then queues that button for the next draw and shows it as recharging. The pressed button
		/// is cleared even when no match is found.
		/// </summary>
		private void ReturnCurrentCardToDeck( int cardId )
		{
			UnitSelectionButton button = null;

			if ( button == null )
			{
				for ( int i = 0; i < unitSelectionButtons.Length; ++i )
				{
					var candidateButton = unitSelectionButtons[ i ];

					if ( candidateButton.CardId == cardId &&
						candidateButton.Form == UnitSelectionButton.InformationForm.FullDetail )
					{
						button = candidateButton;
					}
				}
			}

			if ( onReturnCardToDeck != null )
			{
				onReturnCardToDeck( cardId );
			}

			// Often called after a drag, so the button has already been block highlighted
			// We update its state here to ensure the right highlight is set, after
			// the player has completed their drag.
			if ( button != null )
			{
				waitingCardQueue.Enqueue(button);
				button.SetForm( UnitSelectionButton.InformationForm.Recharge );
			}

			currentlyDepressedButton = null;
		}

		/// <summary>
		/// Destroys every hand button and clears the preview card; SetUnitSelectionButtons sets a
		/// new preview after calling this.
		/// </summary>
		private void ClearUnitSelectionButtons()
		{
			currentlyDepressedButton = null;

			for ( int i = 0; i < unitSelectionButtons.Length; ++i )
			{
				Destroy( unitSelectionButtons[ i ].gameObject );
				unitSelectionButtons[ i ] = null;
			}
			unitSelectionButtons = null;
			NextCardData = null;
		}

		/// <summary>
		/// Shows the hand and mana bar and slides the side panel in with no delay.
		/// </summary>
		public void RevealHand()
		{
			CardHolder.SetActive( true );
			ManaProgress.SetActive( true );

			BringInSidePanel(0.0f);
		}

		/// <summary>
		/// Drops the hero card's provisional reticle when a hero power request is rejected, unless
		/// a cast reticle already uses that id in the spell map.
		/// </summary>
		public void NotifyInvalidHeroPowerRequest()
		{
			if ( mapCardIdsToTempUI.ContainsKey( HeroCard.CardId ) && !mapSpellIdsToUI.ContainsKey( HeroCard.CardId ) )
			{
				var temp = mapCardIdsToTempUI[ HeroCard.CardId ];
				mapCardIdsToTempUI.Remove( HeroCard.CardId );

				Destroy( temp.gameObject );
			}
		}

		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger( typeof (GameplayUI) );
	}
}
