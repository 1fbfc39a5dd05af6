/*
 * Runs the post-match results screen. It works out the outcome from the towers and castles still
 * standing, reveals shields, animates the trophy and gold changes, fetches and shows a reward
 * chest, plays fireworks and sounds, and returns to the launcher scene. SetOpponentDetails must
 * run before ShowContent, because it stores the names, avatar, baseline trophy counts and arena
 * definition that ShowContent reads. ShowContent sets the Animator parameters and starts
 * FetchCardRewards, which chooses the chest prefab once the profile calls report back. The other
 * public methods each advance the presentation by one step and share the shield counters, the
 * outcome flags, the pot stage and the trophy step counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Dravetor.Patterns;
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.Core;
using Zeus.Simulation;
using Zeus.Views;

using Zeus.Particles;


public class GameOverUIController : MonoBehaviour
{
  [Space(10f)]
  [Header( "Sound Effects" )]
  [SerializeField]
  private string postGameMainPanelAppearsSoundId;

  [SerializeField]
  private string postGameMainPanelDisappearsSoundId;

  [SerializeField]
  private string winnerBannerAppearsSoundId;

  /// <summary>
  /// Lower bound of the random delay before each firework spawns. FireworksCoroutine pairs it with
  /// randomDelayMax.
  /// </summary>
  public float randomDelayMin = .0f;

  [Header( "Animation Properties" )]
  public Animator animator;

  /// <summary>
  /// Flight duration passed to AnimateTo for both coins and trophies.
  /// </summary>
  public float coinFlyTime;

  /// <summary>
  /// Each spawned coin gets a random arc height between coinHeightFrom and coinHeightTo.
  /// </summary>
  public float coinHeightFrom = 500;

  public float coinHeightTo = 800;

  public float trophyFlyTime;

  public float trophyHeightFrom = 500;

  public float trophyHeightTo = 800;

  /// <summary>
  /// Number of coin intervals in StartGoldAnimation, which spawns totalCoins + 1 coins per rewarded
  /// side. It is halved in place whenever both sides are rewarded, and it must stay nonzero because
  /// it is an integer divisor there.
  /// </summary>
  public int totalCoins;

  public int totalTrophies;

  [Header( "Animation Triggers" )]
  public string DisplayWinnerInfo = "DisplayWinnerInfo";

  public string IsWinner = "IsWin";

  public string IsLoser = "IsLoss";

  public string IsDraw = "IsDraw";

  public string CoinValueChangedTrigger;

  public string CoinFlyFinishedTrigger = "CoinFlyFinished";

  public string TrophyValueChangedTrigger;

  public string TrophyFlyFinishedTrigger = "TrophyFlyFinished";

  public string ChestFetchedTrigger;

  public string WinnerInfoFinished = "WinnerInfoFinished";

  public string NoChestTrigger;

  public string TutorialSkipGold = "SkipGold";

  public string TutorialSkipTrophies = "SkipTrophies";

  [Header( "Scene References" )]
  public GameObject[] PlayerShields;

  public GameObject[] OpponentShields;

  public GameObject ChestAttachPoint;

  public Image PlayerTrophyCounter;

  public Image OpponentTrophyCounter;

  public Image PlayerAvatar;

  public Image OpponentAvatar;

  public GameObject GoldPot;

  /// <summary>
  /// activePotStage is the pot's fill level: stage N shows element N - 1, and stage 0 shows none.
  /// StartGoldAnimation resets it to 3, so the array needs at least three entries.
  /// </summary>
  public GameObject[] GoldPotStages;
  private int activePotStage = 2;

  public TextMeshProUGUI GoldPotLabel;

  public TextMeshProUGUI PlayerName;

  public TextMeshProUGUI OpponentName;

  public TextMeshProUGUI PlayerGold;

  public TextMeshProUGUI OpponentGold;

  public TextMeshProUGUI PlayerNewTrophies;
  public TextMeshProUGUI PlayerEndTrophies;

  public TextMeshProUGUI OpponentNewTrophies;
  public TextMeshProUGUI OpponentEndTrophies;

  /// <summary>
  /// Number of steps ChangeText takes to move the displayed trophies from the starting count to the
  /// full change.
  /// </summary>
  private int maxTrophyNumber = 6;

  public SceneMarker PlayerCoinStartPoint;

  public SceneMarker PlayerCoinEndPoint;

  public SceneMarker OpponentCoinStartPoint;

  public SceneMarker OpponentCoinEndPoint;

  #region Fireworks
  [Header( "Baby you are a firework" )]
  public GameObject fireworkPrefab;

  public Vector3 fireworkSmallScale = new Vector3(100, 100, 100);

  public Vector3 fireworkBigScale   = new Vector3(200, 200, 200);

  public float fireworkGenerationPeriodSec = 1.2f;

  public int particleSystemsCountPerRound = 4;

  public float randomDelayMax = 1.2f;

  public int fireworksTotalRounds = 3;
  #endregion

  [Header( "Prefabs" )]
  public AnimatedCoin animatedCoinPrefab;

  public AnimatedCoin animatedTrophyPrefab;

  // Private
  private int p1Shields;

  /// <summary>
  /// ShowContent sets p1Shields and p2Shields to each side's score out of five. ShowNextShield then
  /// counts them down as it reveals shields, and index is the next slot to reveal.
  /// </summary>
  private int p2Shields;

  private int index;

  private bool isWinner;

  private bool isDraw;

  /// <summary>
  /// Makes ContinueButtonPressed act only on its first call.
  /// </summary>
  private bool backButtonPressed;

  private GameLaunchFlowController.OpponentDetails opponentDetails;

  private ArenaDefinition arenaDefinition;

  private ChestCardDefinition chestDefinition;

  private ChestView chestView;

  private string EnemyName;

  private string EnemyAvatar;

  /// <summary>
  /// Trophy totals before this match's change. ChangeText adds the partial change to these values
  /// at each step.
  /// </summary>
  private int originalPlayerTrophyCount;
  private int originalOpponentTrophyCount;

  private bool fireworksEnabled;

  /// <summary>
  /// Counts the rounds spawned. Only FireworksCoroutine increments it and nothing here resets it,
  /// so it carries over between launches.
  /// </summary>
  private int fireworksCurrentRound;

  /// <summary>
  /// Current step of the trophy count-up, running from 0 to maxTrophyNumber.
  /// </summary>
  private int currentTrophyNumber;

  /// <summary>
  /// Player's signed trophy change after ShowContent clamps it to the range the trophy card allows.
  /// </summary>
  private int playerTrophyChange;

  private int opponentTrophyChange;

  /// <summary>
  /// Reads the final match state, decides win, draw or loss, sets the Animator flags, computes the
  /// trophy changes and starts the reward fetch. It relies on SetOpponentDetails having already
  /// stored arenaDefinition, EnemyName and EnemyAvatar.
  /// </summary>
  public void ShowContent( Zeus.ClientState network )
  {
    bool tutorialHideTrophies = false;
    bool tutorialHideGold = false;
    if(Tutorial.TutorialController.Instance != null)
    {
      Tutorial.TutorialController.Instance.MessageStep("GameOverScreenShown");
      tutorialHideTrophies = Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideTrophies);
      tutorialHideGold = Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideGold);
    }

    // The player avatar sprite is replaced only when the profile returns a non-empty name.
    // Resources.Load returns null for a path it cannot find.
    var avatarName = string.Empty;
    avatarName = MonoSingletonAuto<ProfileManager>.Instance.GetAvatarName();        
    if(!string.IsNullOrEmpty(avatarName))
    {
      PlayerAvatar.sprite = Resources.Load<Sprite>(avatarName);
    }

    animator.SetBool( TutorialSkipGold, tutorialHideGold);

    PlayerTrophyCounter.gameObject.SetActive(!tutorialHideTrophies);
    OpponentTrophyCounter.gameObject.SetActive(!tutorialHideTrophies);

    OpponentName.text = EnemyName;
    OpponentAvatar.sprite = Resources.Load<Sprite>( EnemyAvatar );

    animator.SetBool( TutorialSkipTrophies, tutorialHideTrophies);


    // Every tower not in the player's faction counts for the opponent.
    int p1Towers = 0;
    int p2Towers = 0;
    foreach( SimTowerLite tower in network.Towers )
    {
      if( tower.faction == network.PlayersFaction )
      {
        p1Towers++;
      }
      else
      {
        p2Towers++;
      }
    }

    bool player1HasCastle = false;
    bool player2HasCastle = false;
    foreach( var castle in network.Castles )
    {
      if( castle.Value.faction == network.PlayersFaction )
      {
        player1HasCastle = true;
      }
      else
      {
        player2HasCastle = true;
      }
    }

    // Each side's shields are five minus the structures the other side still holds, counted as its
    // towers plus its castle. If that side has no castle, its towers are ignored and the count
    // stays five. Example: the player keeps a castle and 2 towers, so the opponent gets 5 - 3 = 2
    // shields.
    p2Shields = 5 - (player1HasCastle ? p1Towers + 1 : 0);
    p1Shields = 5 - (player2HasCastle ? p2Towers + 1 : 0);
    
    PlayerNewTrophies.text = string.Empty;
    OpponentNewTrophies.text = string.Empty;

    // The side with more shields wins, and equal counts give a draw. Only the win and draw flags
    // are stored; a loss is both flags left false.
    if (p1Shields > p2Shields)
    {
      animator.SetBool(IsWinner, true);
      isWinner = true;
    }
    else if (p1Shields == p2Shields)
    {
      animator.SetBool(IsDraw, true);
      isDraw = true;
    }
    else
    {
      animator.SetBool(IsLoser, true);
    }

    int playerReward;
    int opponentTrophyReward;

    if (isWinner)
    {
      playerReward = (int) arenaDefinition.trophyReward;
      opponentTrophyReward = (int) -arenaDefinition.trophyCost;
    }
    else if (isDraw)
    {
      playerReward = 0;
      opponentTrophyReward = 0;
    }
    else
    {
      playerReward = - (int) arenaDefinition.trophyCost;
      opponentTrophyReward = (int) arenaDefinition.trophyReward;
    }

    GoldPotLabel.text = arenaDefinition.reward.ToString();

    // The player's trophy card for this arena is looked up by friendly ID, built from
    // "trophyArena" and the arena index. If the card is missing, currentTrophies stays 0.
    MetaCard trophyCard = MonoSingletonAuto<ProfileManager>.Instance.CardByFriendlyID( "trophy", "trophyArena" + arenaDefinition.index );
    int currentTrophies = 0;
    if(trophyCard != null)
    {
      // The arena's trophyCost is added back to the card value, the same way SetOpponentDetails
      // builds its baseline from the profile's trophies.
      currentTrophies = trophyCard.Value + (int) arenaDefinition.trophyCost;
    }

    TrophyCardDefinition trophyCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TrophyCardDefinition>( "trophyArena" + arenaDefinition.index );
    // The player's reward is clamped to the range from -currentTrophies to maxHeld -
    // currentTrophies. Example: maxHeld 100, current 95 and a win reward of 10 gives +5; current 3
    // and a cost of 10 gives -3. The opponent's change is not clamped.
    int maxWinReward = trophyCardDef.maxHeld - currentTrophies;
    int maxLoseReward = -currentTrophies;
    playerReward = maxWinReward > playerReward ? playerReward : maxWinReward;
    playerReward = maxLoseReward < playerReward ? playerReward : maxLoseReward;

    playerTrophyChange = playerReward;
    opponentTrophyChange = opponentTrophyReward;

    // Seeds the shield reveal with the larger of the two counts.
    animator.SetInteger( "RemainingShields", Mathf.Max( p1Shields, p2Shields ) );

    // The chest prefab is chosen asynchronously, once the profile calls complete.
    StartCoroutine( FetchCardRewards() );
  }

  /// <summary>
  /// Stores the opponent and arena data for ShowContent and fills in the names and starting trophy
  /// labels.
  /// </summary>
  public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition definition)
  {
    opponentDetails = opponent;
    PlayerName.text = MonoSingletonAuto<ProfileManager>.Instance.GetName();

    EnemyName = opponentDetails.Name;
    EnemyAvatar = opponentDetails.Avatar;

    // This local holds the player's starting total, profile trophies plus trophyCost. It is
    // separate from the playerTrophyChange field.
    int playerTrophyChange = (int) (MonoSingletonAuto<ProfileManager>.Instance.Trophies() + definition.trophyCost);
    originalPlayerTrophyCount = playerTrophyChange;
    PlayerEndTrophies.text = playerTrophyChange.ToString("G");

    int opponentTrophyCount = (int) opponent.Trophies;
    originalOpponentTrophyCount = opponentTrophyCount;
    OpponentEndTrophies.text = opponentTrophyCount.ToString("G");

    arenaDefinition = definition;
    // The chest slot stays hidden until DropChest activates it.
    ChestAttachPoint.SetActive(false);
  }

  /// <summary>
  /// Reveals one more shield for each side that still has any left, using the same index for both
  /// arrays. Example: 3 player shields and 1 opponent shield. The first call reveals one shield on
  /// each side, and the next two calls reveal player shields only. RemainingShields then tracks the
  /// larger remaining count.
  /// </summary>
  public void ShowNextShield()
  {
    if( p1Shields > 0 )
    {
      if(isWinner)
      {
        Fabric.EventManager.Instance.PostEvent("ui_postgame_win_shield");
      }
      p1Shields--;
      PlayerShields[index].SetActive( true );
    }

    if( p2Shields > 0 )
    {
      p2Shields--;
      OpponentShields[index].SetActive( true );
    }

    index++;
    animator.SetInteger( "RemainingShields", p1Shields > p2Shields ? p1Shields : p2Shields );
  }

  /// <summary>
  /// Uses chestView, which is set only when OnFetchRewardsComplete found and instantiated a chest
  /// prefab.
  /// </summary>
  public void DropChest()
  {
    ChestAttachPoint.SetActive( true );
    chestView.BringIn(false);

    if(Tutorial.TutorialController.Instance != null)
    {
      Tutorial.TutorialController.Instance.MessageStep("ChestPresented");
    }
  }

  /// <summary>
  /// No fireworks start when no prefab is assigned.
  /// </summary>
  public void LaunchFireworks()
  {
    if( null != fireworkPrefab )
    {
      StartCoroutine( FireworksCoroutine() );
    }
  }

  /// <summary>
  /// Takes effect at the coroutine's next loop check, after its current wait ends.
  /// </summary>
  public void StopFireworks()
  {
    fireworksEnabled = false;
  }

  /// <summary>
  /// Each round schedules particleSystemsCountPerRound delayed fireworks and then waits
  /// fireworkGenerationPeriodSec. The loop ends when StopFireworks clears the flag or the round
  /// counter reaches fireworksTotalRounds. The counter is checked only after a round's spawns, so
  /// every launch spawns at least one round.
  /// </summary>
  private IEnumerator FireworksCoroutine()
  {
    fireworksEnabled = true;

    Vector3[] particleScaling = new Vector3[] { fireworkSmallScale, fireworkBigScale };

    while( fireworksEnabled )
    {
      for( int particleSystemIndex = 0; particleSystemIndex < particleSystemsCountPerRound; particleSystemIndex++ )
      {
        // The integer Range excludes its maximum, so this picks index 0 or 1 with equal chance.
        Vector3 scale      = particleScaling [ UnityEngine.Random.Range(0, particleScaling.Length) ];
        float   delay      = UnityEngine.Random.Range(randomDelayMin, randomDelayMax);
        UnitySingleton<ParticleManager>.Instance.InstantiateAfterDelay( delay, fireworkPrefab, gameObject.transform, GetRandomFireworkPosition(), scale, true, true, 1, false );
      }

      if( ++fireworksCurrentRound >= fireworksTotalRounds )
        fireworksEnabled = false;

      yield return new WaitForSeconds( fireworkGenerationPeriodSec );
    }

    yield return null;
  }

  /// <summary>
  /// Each axis flips a coin between the span from offsetMax to 0 and the span from 0 to offsetMin.
  /// The result is a position under this transform with z at 0.
  /// </summary>
  private Vector3 GetRandomFireworkPosition()
  {
    var rectTransform = GetComponent<RectTransform>();

    var bgX = UnityEngine.Random.value > 0.5f
      ? UnityEngine.Random.Range( rectTransform.offsetMax.x, 0.0f )
      : UnityEngine.Random.Range( 0.0f, rectTransform.offsetMin.x );

    var bgY =  UnityEngine.Random.value > 0.5f
      ? UnityEngine.Random.Range( rectTransform.offsetMax.y, 0.0f )
      : UnityEngine.Random.Range( 0.0f, rectTransform.offsetMin.y );

    return new Vector3( bgX, bgY );
  }

  /// <summary>
  /// Each sound method posts its event only when its ID is configured.
  /// </summary>
  public void PlayWinnerLoserSignAppears() {
    if(!string.IsNullOrEmpty(winnerBannerAppearsSoundId)) {
      Fabric.EventManager.Instance.PostEvent(winnerBannerAppearsSoundId);
    }
  }

  public void PlayPostGameUIAppears() {
    if(!string.IsNullOrEmpty(postGameMainPanelAppearsSoundId)) {
      Fabric.EventManager.Instance.PostEvent(postGameMainPanelAppearsSoundId);
    }
  }

  public void PlayPostGameUIDisappears() {
    if(!string.IsNullOrEmpty(postGameMainPanelDisappearsSoundId)) {
      Fabric.EventManager.Instance.PostEvent(postGameMainPanelDisappearsSoundId);
    }
  }

  public void TriggerWinnerInfo()
  {
    animator.SetTrigger( DisplayWinnerInfo );
  }

  public void TriggerWinnerInfoFinished()
  {
    animator.SetTrigger( WinnerInfoFinished );
  }

  /// <summary>
  /// Spawns one coin under this transform to fly from one marker to another. When the flight ends,
  /// the coin fires the fly-finished trigger, destroys itself and may lower the gold pot by one
  /// stage.
  /// </summary>
  protected void SpawnCoin(float percentageComplete, float delay, Transform from, Transform to, float height, System.Action onStart = null)
  {
    var coin = Instantiate(animatedCoinPrefab);
    var animCoin = coin.GetComponent<AnimatedCoin>();
    animCoin.transform.SetParent(this.transform);
    animCoin.transform.localScale = Vector3.one;
    animCoin.AnimateTo(from, to, coinFlyTime, delay, .5f, height, onStart, () => {
      animator.SetTrigger(CoinFlyFinishedTrigger);
      Destroy(coin.gameObject);

      // The branches are tried in order, so one landing lowers the pot by at most one stage.
      // Example: at stage 3, a coin with percentageComplete 0.1 matches the first branch and only
      // moves the pot to stage 2. Later coins lower it further, and the last step hides element 0,
      // leaving the pot empty.
      if (percentageComplete <= 0.75f && activePotStage > 2)
      {
        activePotStage -= 1;
        GoldPotStages[activePotStage].gameObject.SetActive(false);
        GoldPotStages[activePotStage - 1].gameObject.SetActive(true);
      }
      else if (percentageComplete <= 0.5f && activePotStage > 1)
      {
        activePotStage -= 1;
        GoldPotStages[activePotStage].gameObject.SetActive(false);
        GoldPotStages[activePotStage - 1].gameObject.SetActive(true);
      }
      else if (percentageComplete <= 0.25f && activePotStage > 0)
      {
        activePotStage -= 1;
        GoldPotStages[activePotStage].gameObject.SetActive(false);
      }

    });
  }

  #region EPSReportAccess reflection
  [PublicAPI]
  public void StartGoldAnimation( float duration, int player1Reward, int player2Reward)
  {
    if(Tutorial.TutorialController.Instance != null)
    {
      Tutorial.TutorialController.Instance.MessageStep("StartGoldAnimation");
    }

    // The pot starts full, at stage 3, which shows element 2.
    activePotStage = 3;
    // Both rewards are positive only on a draw. The halved count is written back to the field, so
    // each later draw halves it again.
    if (player1Reward > 0 && player2Reward > 0) // Draw
    {
      totalCoins = totalCoins / 2;
    }
    float coinInterval = duration / (float) totalCoins;
    // Integer share of each coin. Example: a reward of 95 over 10 coins gives 9 per coin, and the
    // last-coin override fixes the shortfall.
    int p1CoinSegment = player1Reward / totalCoins;
    int p2CoinSegment = player2Reward / totalCoins;

    PlayerGold.text = "0";
    OpponentGold.text = "0";

    GoldPot.gameObject.SetActive(true);
    foreach (var stage in GoldPotStages)
    {
      stage.gameObject.SetActive(false);
    }
    GoldPotStages[activePotStage - 1].gameObject.SetActive(true);

    // The loop runs from 0 to totalCoins inclusive, and coin i is delayed by i * coinInterval.
    // With 10 coins over 2 seconds, coins spawn at 0, 0.2, up to 2.0 seconds.
    for (int i = 0; i <= totalCoins; i++)
    {
      // The for variable is shared by every lambda created in the loop, so each callback captures
      // this per-iteration copy instead.
      int iCopy = i;
      float percentageComplete = i / (float) totalCoins;
      if( player1Reward > 0 )
      {
        SpawnCoin(percentageComplete,  i*coinInterval, (Transform) PlayerCoinStartPoint, (Transform) PlayerCoinEndPoint, UnityEngine.Random.Range( coinHeightFrom, coinHeightTo ),
          () => {
            // The pot label shows the reward left in the pot, and it is only ever lowered, so
            // callbacks arriving out of order cannot raise it.
            float goldPotTxt = arenaDefinition.reward - (arenaDefinition.reward * percentageComplete);
            if (goldPotTxt < float.Parse(GoldPotLabel.text))
            {
              GoldPotLabel.text = goldPotTxt.ToString("N0");
            }

            // Running total for this coin, capped at the reward. The player label likewise only
            // grows, which relies on ShowContent and this method having written plain numbers into
            // it.
            int amount = iCopy * p1CoinSegment;
            if (amount > player1Reward || iCopy == totalCoins-1) // if i == totalCoins-1, we want it to be the final value precisely so we don't get rounding problems
            {
              amount = player1Reward;
            }
            if (amount > int.Parse(PlayerGold.text))
            {
              PlayerGold.text = amount.ToString("G");
            }
            if (!string.IsNullOrEmpty(CoinValueChangedTrigger))
            {
              animator.SetTrigger(CoinValueChangedTrigger);
            }
         });
      }

      if( player2Reward > 0 )
      {
        // The opponent's coins update only their own label and the pot, and fire no value-changed
        // trigger.
        SpawnCoin(percentageComplete, i * coinInterval, (Transform) OpponentCoinStartPoint, (Transform) OpponentCoinEndPoint, UnityEngine.Random.Range( coinHeightFrom, coinHeightTo ),
          () => {
            float goldPotTxt = arenaDefinition.reward - (arenaDefinition.reward * percentageComplete);
            if (goldPotTxt < float.Parse(GoldPotLabel.text))
            {
              GoldPotLabel.text = goldPotTxt.ToString("N0");
            }

            int amount = iCopy * p2CoinSegment;
            if (amount > player2Reward || iCopy == totalCoins-1) // if i == totalCoins-1, we want it to be the final value precisely so we don't get rounding problems
            {
              amount = player2Reward;
            }
            if (amount > int.Parse(OpponentGold.text))
            {
              OpponentGold.text = amount.ToString("G");
            }
          });
      }

    }
  }
  #endregion

  /// <summary>
  /// Advances the trophy count-up by one step per call. The first call writes colored change labels
  /// and plays their Animation components. Later calls update the end totals to the starting count
  /// plus the fraction of the change for the current step. The step counter stops at
  /// maxTrophyNumber, so reaching the final values takes 7 calls.
  /// </summary>
  public void ChangeText()
  {
    // The labels are empty only before the first call, because ShowContent clears them.
    if (PlayerNewTrophies.text == string.Empty || OpponentNewTrophies.text == string.Empty)
    {
      PlayerNewTrophies.text = string.Format("<color=red>{0}", playerTrophyChange);
      OpponentNewTrophies.text = string.Format("<color=red>{0}", opponentTrophyChange);

      // Both labels start red with the raw number. At most one is turned green with a plus sign:
      // the player's if positive, otherwise the opponent's if positive.
      if (playerTrophyChange > 0)
      {
        PlayerNewTrophies.text = string.Format("<color=green>+{0}", playerTrophyChange);
      }
      else if (opponentTrophyChange > 0)
      {
        OpponentNewTrophies.text = string.Format("<color=green>+{0}", opponentTrophyChange);
      }

      OpponentNewTrophies.GetComponent<Animation>().Play();
      PlayerNewTrophies.GetComponent<Animation>().Play();
    }

    // crazy math :O
    float percentage = currentTrophyNumber / (float)maxTrophyNumber;

    // Floor rounds toward negative infinity. Example: a change of -8 at step 1 of 6 gives
    // floor(-1.33) = -2, and step 3 of 30 gives 15.
    int playerTrophyNum = (int) System.Math.Floor(percentage * playerTrophyChange);
    int opponentTrophyNum = (int) System.Math.Floor(percentage * opponentTrophyChange);

    string playerTrophyStr = playerTrophyNum.ToString("G");
    string opponentTrophyStr = opponentTrophyNum.ToString("G");
    // The plus sign goes on the player's string when positive; otherwise it goes on the
    // opponent's.
    if (playerTrophyNum > 0)
    {
      playerTrophyStr = "+" + playerTrophyStr;
    }
    else
    {
      opponentTrophyStr = "+" + opponentTrophyStr;
    }

    if( PlayerNewTrophies.text != playerTrophyStr )
    {
      PlayerEndTrophies.text = (originalPlayerTrophyCount + playerTrophyNum).ToString();
    }

    if( OpponentNewTrophies.text != opponentTrophyStr )
    {
      OpponentEndTrophies.text = (originalOpponentTrophyCount + opponentTrophyNum).ToString();
    }

    // At the last step, the end totals hold the full change and the finish and fade-out triggers
    // fire. Any further call repeats these triggers.
    if (currentTrophyNumber == maxTrophyNumber ) // Set text to final values but also fade the text out :)
    {
      animator.SetTrigger("TrophyAnimationFinished");
      animator.SetTrigger("StartTrophyFadeout");
    }
    else
    {
      currentTrophyNumber += 1;
    }
  }

  /// <summary>
  /// Handles the first press only: it stops the fireworks, releases pooled assets and starts the
  /// return to the launcher.
  /// </summary>
  [PublicAPI]
  public void ContinueButtonPressed()
  {
    if(!backButtonPressed)
    {
      if(Tutorial.TutorialController.Instance != null)
      {
        Tutorial.TutorialController.Instance.MessageStep("ContinuePressed");
      }

      backButtonPressed = true;
      StopFireworks();
      UnitySingleton<LazyAssetPoolManager>.Instance.ReleaseAll();
      StartCoroutine(CommenceGameReturn());
    }
  }

  /// <summary>
  /// Loads the launcher scene additively, then hands control to its GameLaunchFlowController once
  /// the load finishes.
  /// </summary>
  private IEnumerator CommenceGameReturn()
  {
    AsyncOperation load = SceneManager.LoadSceneAsync("GameLauncher", UnityEngine.SceneManagement.LoadSceneMode.Additive);
    yield return load;

    GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
    controller.LeaveGame(false);
  }

  /// <summary>
  /// Refreshes the profile, then sells any "arenaReward" cards to find out which chest they grant.
  /// Whatever happens, it ends in OnFetchRewardsComplete, so the chest step always runs.
  /// </summary>
  private IEnumerator FetchCardRewards()
  {
    Debug.LogFormat("FetchCardRewards()");
    bool finished = false;
    MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(
      ( bool error ) => {
        finished = true;
      } );

    // The profile callback's error flag is ignored. The coroutine only waits, one frame at a time,
    // until the callback has run.
    while(!finished)
    {
      yield return new WaitForEndOfFrame();
    }

    // The arena reward cards are sold by instance ID, and the profile then exposes the resulting
    // rewards as friendly IDs.
    List<MetaCard> specialCards = MonoSingletonAuto<ProfileManager>.Instance.GetCards("arenaReward");
    if (specialCards.Count > 0)
    {
      Debug.LogFormat("Handling {0} rewards", specialCards.Count);
      MonoSingletonAuto<ProfileManager>.Instance.RequestSellCards(
        specialCards.Select(c => c.IID).ToArray(),
        ( bool error ) => {
          if ( !error )
          {
            Debug.LogFormat("Handling {0} rewards: Success", specialCards.Count);
            var rawRewardIDs = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null
              ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs
              : null;
            if(rawRewardIDs != null)
            {
              Debug.LogFormat("Rewards: {0}", string.Join(",", rawRewardIDs));
              foreach(var rawRewardID in rawRewardIDs)
              {
                // Reward IDs have the form "cardID" or "cardID:count". If the count fails to
                // parse, quantity ends up 0.
                var rewardComponents = rawRewardID.Split(':');
                if(rewardComponents.Length > 0)
                {
                  var cardID = rewardComponents[ 0 ];
                  var quantity = 1;
                  // A count is read only when there are exactly two parts, so "a:b:c" keeps a
                  // quantity of 1.
                  if(rewardComponents.Length == 2)
                  {
                    int.TryParse(rewardComponents[ 1 ], out quantity);
                  }

                  // Fetch card definition
                  var cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(cardID);
                  if( cardDefinition != null)
                  {
                    Debug.LogFormat("Card: {0} is type: {1}", cardID, cardDefinition.cardType);
                    // When several rewards are chests, the last one listed wins.
                    if(cardDefinition.cardType == "chest")
                    {
                      chestDefinition = cardDefinition as ChestCardDefinition;
                    }
                  }
                }
              }
            }
          }
          else
          {
            Debug.LogFormat("Handling {0} rewards: Failure", specialCards.Count);
          }

          // Both success and failure continue to the chest step. On failure, chestDefinition keeps
          // any earlier value.
          OnFetchRewardsComplete();
        } );
    }
    else
    {
      Debug.LogFormat("FetchCardRewards() - no rewards found");
      OnFetchRewardsComplete();
    }
  }

  /// <summary>
  /// Picks the chest prefab name and sets the Animator's chest flags. While the tutorial is
  /// unfinished, winning gives a fixed chest, "Mega" or "Wood" depending on the BotBattle5 flag.
  /// Any other outcome, or a finished tutorial with no chest reward, falls back to "SuperDuel" with
  /// NoChest set.
  /// </summary>
  private void OnFetchRewardsComplete()
  {
    string chestViewPath = string.Empty;
    if(Tutorial.TutorialController.TutorialNotComplete( MonoSingletonAuto<ProfileManager>.Instance.GetProfile()))
    {
      if (isWinner)
      {
        animator.SetBool(NoChestTrigger, false);
        chestViewPath = Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.BotBattle5) ? "Mega" : "Wood";
      }
      else
      {
        animator.SetBool(NoChestTrigger, true);
        chestViewPath = "SuperDuel";
      }
    }
    else if(chestDefinition != null)
    {
      animator.SetBool(NoChestTrigger, false);
      chestViewPath = chestDefinition.view;
    }
    else
    {
      animator.SetBool(NoChestTrigger, true);
      chestViewPath = "SuperDuel";
    }

    // Set for every path once a chest decision exists.
    animator.SetBool(ChestFetchedTrigger, true);

    // The prefab is loaded from "Chests/Prefabs/" plus the chosen name. If none is found,
    // chestView is left unset.
    GameObject chestViewPrefab = Resources.Load<GameObject>("Chests/Prefabs/" + chestViewPath);
    if(chestViewPrefab != null)
    {
      var chestViewGo = GameObject.Instantiate(chestViewPrefab);
      chestView = chestViewGo.GetComponent<ChestView>();
      chestView.transform.SetParent(ChestAttachPoint.transform);
      chestView.transform.localPosition = Vector3.zero;
      chestView.transform.localScale = Vector3.one;
      chestView.transform.localEulerAngles = Vector3.zero;
    }
  }

  #region Trophies

  /// <summary>
  /// Works like SpawnCoin but leaves the gold pot alone, and it also uses coinFlyTime for the
  /// flight.
  /// </summary>
  protected void SpawnTrophy(float percentageComplete, float delay, Transform from, Transform to, float height, System.Action onStart = null)
  {
    var trophy = Instantiate(animatedTrophyPrefab);
    var animCoin = trophy.GetComponent<AnimatedCoin>();
    animCoin.transform.SetParent(this.transform);
    animCoin.transform.localScale = Vector3.one;
    animCoin.AnimateTo(from, to, coinFlyTime, delay, .5f, height, onStart, () => {
      animator.SetTrigger(TrophyFlyFinishedTrigger);
      Destroy(trophy.gameObject);
    });
  }

  #endregion

  /// <summary>
  /// Chooses the gold for each side by outcome and starts the coin animation: the winner takes the
  /// arena reward and the loser gets nothing.
  /// </summary>
  public void PlayGoldAnimation(float duration)
  {
    int playerReward;
    int opponentReward;

    if( isWinner)
    {
      playerReward = (int) arenaDefinition.reward;
      opponentReward = 0;
    }
    else if( isDraw)
    {
      // A draw returns the wager to both sides. Both rewards are then positive, which makes
      // StartGoldAnimation halve totalCoins.
      playerReward = (int) arenaDefinition.wager;
      opponentReward = (int) arenaDefinition.wager;
    }
    else
    {
      opponentReward = (int) arenaDefinition.reward;
      playerReward = 0;
    }

    StartGoldAnimation( duration, playerReward, opponentReward );
  }
}
