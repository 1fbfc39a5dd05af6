/*
 * Drives the pre-match screen. Setup fills both players' names, avatars, trophy and gold labels
 * from the arena and opponent data, and hides gold or trophy widgets when tutorial flags ask for
 * it. StartGoldAnimation then flies coins from each player's start marker into the pot: each
 * coin's start lowers that side's gold label, and each landing raises the pot label and advances
 * the pot fill images. GameWorldLoaded and GameSyncing only fire animator triggers, while
 * GoldFinished and CommenceGame set the IsReady and IsFinished flags. Setup must run before
 * StartGoldAnimation, because the coin logic reads the arena it stores.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Views;
using Random = UnityEngine.Random;

public class NewMatchmakingController : MonoBehaviour 
{
    [Header("Animation Properties")]
    public Animator animator;
    /// <summary>
    /// Names of animator triggers. CoinValueChangedTrigger is skipped when empty; the others are
    /// fired without any check.
    /// </summary>
    public string GameLoadedTrigger;
    public string GameStartedTrigger;
    public string CoinValueChangedTrigger;
    public string PotReachedTrigger;
    /// <summary>
    /// Coins per side. StartGoldAnimation divides both the duration and the wager by this value, so
    /// it must not be zero.
    /// </summary>
    public int totalCoins;
    public float coinFlyTime;
    public GameObject animatedCoinPrefab;
    public SceneMarker blueStartPoint;
    public SceneMarker redStartPoint;
    public SceneMarker potEndPoint;

    [Header("Scene References")]
    public Image ArenaImage;
    public TextMeshProUGUI ArenaNumber;
    public Image MyPicture;
    public Image OtherPicture;
    public TextMeshProUGUI MyName;
    public TextMeshProUGUI OtherName;
    public TextMeshProUGUI MyTrophyCount;
    public TextMeshProUGUI MyGoldCount;
    public TextMeshProUGUI OtherTrophyCount;
    public TextMeshProUGUI OtherGoldCount;
    public TextMeshProUGUI PotGoldCount;
    public Image GoldPot;
    /// <summary>
    /// Pot fill images, shown one at a time as coins land. The stage logic in SpawnCoin reaches
    /// index 2, so at least three entries are needed.
    /// </summary>
    public Image[] GoldPotStages;
    public Image MyGoldCounter;
    public Image OtherGoldCounter;
    public Image MyTrophyCounter;
    public Image OtherTrophyCounter;

	private ArenaDefinition arena;
    private bool isReady;
    private bool isFinished;
    /// <summary>
    /// Number of pot stages reached so far, from 0 to 3. StartGoldAnimation resets it and landing
    /// coins advance it.
    /// </summary>
    private int activePotStage;

    /// <summary>
    /// Each coin's arc height is drawn at random from this range.
    /// </summary>
    public float coinHeightFrom = 500f;
    public float coinHeightTo = 800f;

	public bool IsReady
	{
		get { return this.isReady; }
	}

	public bool IsFinished
	{
		get { return this.isFinished; }
	}

	private const bool DebugMode = false;

	public void Start()
	{
	}

	/// <summary>
	/// Provide data to the setup function
	/// </summary>
	/// <param name="initialTrophies">What the player starts this map with before</param>
	/// <param name="otherPlayer">OponetnDetails structure</param>
	/// <param name="arenaDefinition">Definition for the current arean</param>
	public void Setup(int initialTrophies, GameLaunchFlowController.OpponentDetails otherPlayer, ArenaDefinition arenaDefinition)
	{
		// Kept for SpawnCoin and StartGoldAnimation, which read its reward and wager.
		this.arena = arenaDefinition;

		// Set arena properties
		ArenaNumber.text = LocalisationManager.Instance.LookupString(this.arena.name);
		// The title sprite path is built from the arena index; for example, index 3 loads
		// "ArenaNames/Arena3Title".
		this.ArenaImage.sprite = Resources.Load<Sprite>("ArenaNames/Arena" + arenaDefinition.index + "Title");
		
		// Clear out the dynamic text fields
        this.PotGoldCount.text = "0";

        // My profile data population
        this.MyName.text = MonoSingletonAuto<ProfileManager>.Instance.GetName();
		string avatarName = string.Empty;

		avatarName = MonoSingletonAuto<ProfileManager>.Instance.GetAvatarName();
		
		// With no avatar name, the image keeps whatever sprite it already had.
		if(!string.IsNullOrEmpty(avatarName))
		{
            this.MyPicture.sprite = Resources.Load<Sprite>(avatarName);
        }
        
        // Other players profile data population
        this.OtherName.text = otherPlayer.Name;
        this.OtherPicture.sprite = Resources.Load<Sprite>(otherPlayer.Avatar);
        
		// Set trophy labels
        this.MyTrophyCount.text = initialTrophies.ToString("G");
        this.OtherTrophyCount.text = otherPlayer.Trophies.ToString("G");

		// Set initial gold labels
		this.MyGoldCount.text = arenaDefinition.wager.ToString("G");
		// Both gold labels start at the wager. StartGoldAnimation later counts them down toward
		// zero.
		this.OtherGoldCount.text = arenaDefinition.wager.ToString("G");

        // Get tutorial flags
		bool hideGold = false;
        bool hideTrophies = false;

        // Without a TutorialController both flags stay false, so every counter and the pot are
        // shown.
        if (TutorialController.Instance != null)
        {
            hideGold = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGold);
            hideTrophies = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideTrophies);
        }

        this.GoldPot.gameObject.SetActive(!hideGold); //Hide gold animtion if told to do so

        this.MyTrophyCounter.gameObject.SetActive(!hideTrophies);
        this.OtherTrophyCounter.gameObject.SetActive(!hideTrophies);

        this.MyGoldCounter.gameObject.SetActive(!hideGold);
        this.OtherGoldCounter.gameObject.SetActive(!hideGold);
	}

    /// <summary>
    /// Creates a coin under this object and sends it from one point to another. onStart is handed
    /// through to AnimatedCoin. The delegate passed last to AnimateTo fires the pot trigger, raises
    /// the pot label, destroys the coin and advances the pot stage. percentageComplete is the
    /// coin's place in the sequence, from 0 to 1.
    /// </summary>
    protected void SpawnCoin(float percentageComplete, float delay, Transform from, Transform to, float height, Action onStart = null)
	{
		// Spawn the particle and assign its references
		var go = (GameObject)Instantiate(this.animatedCoinPrefab);
		var ac = go.GetComponent<AnimatedCoin>();
		ac.transform.SetParent(this.transform);
		ac.transform.localScale = Vector3.one;

		// Animate
		ac.AnimateTo(from, to, this.coinFlyTime, delay, 0.5f, height, onStart, delegate
		{
			// Ding!
			this.animator.SetTrigger(PotReachedTrigger);

			// Go Bezerk
			var value = this.arena.reward * percentageComplete;
			// The pot label only ever rises, so a later landing with a lower value cannot pull it
			// back. For example, with a reward of 400 and a percentage of 0.5, the label shows 200
			// unless it already shows more.
			if (value > float.Parse(this.PotGoldCount.text))
			{
				this.PotGoldCount.text = value.ToString("N0");
			}

			// Done with the coin
			Destroy(go);

			// Trace with totalCoins = 4. At 0.25, stage 0 is shown and the counter becomes 1. At
			// 0.5, stage 0 is hidden, stage 1 is shown and the counter becomes 2. At 0.75 the same
			// happens for stage 2 and the counter becomes 3. At 1.0 every branch fails its counter
			// check. Blue and red coins with the same percentage both land, but the counter guard
			// makes the second landing change nothing.
			if (percentageComplete >= 0.75f && this.activePotStage < 3)
			{
				// 75% level
                if (this.activePotStage > 0)
                    this.GoldPotStages[this.activePotStage - 1].gameObject.SetActive(false);
                this.GoldPotStages[this.activePotStage].gameObject.SetActive(true);
				this.activePotStage += 1;
            }
			else if (percentageComplete >= 0.5f && this.activePotStage < 2)
			{
				// 50% level
                if (this.activePotStage > 0)
                    this.GoldPotStages[this.activePotStage - 1].gameObject.SetActive(false);
                this.GoldPotStages[this.activePotStage].gameObject.SetActive(true);
				this.activePotStage += 1;
            }
			else if (percentageComplete >= 0.25f && this.activePotStage < 1)
			{
				// 25% level
                this.GoldPotStages[this.activePotStage].gameObject.SetActive(true);
				this.activePotStage += 1;
            }
        });
	}

	/// <summary>
	/// Runs the coin flight over roughly duration seconds. If the tutorial hides gold, it skips the
	/// coins and goes straight to GoldFinished. It also sends the "StartGoldAnimation" step message
	/// to the tutorial when one exists.
	/// </summary>
	[PublicAPI]
    public void StartGoldAnimation(float duration)
    {
        var hideGold = false;
		bool isTutorialArenaFree = false;

        if (TutorialController.Instance != null)
        {
            hideGold = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGold);

			isTutorialArenaFree = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.TutorialArenaFree);

			TutorialController.Instance.MessageStep("StartGoldAnimation");
        }

        if (hideGold)
        {
            this.GoldFinished();
        }
        else
        {
            this.activePotStage = 0;
            // Coins are staggered evenly: coin i starts after i * delay, so the last one starts at
            // duration.
            var delay = duration / this.totalCoins;
            
            // Amount each coin removes from a side's label. For example, a wager of 100 with 4
            // coins gives 25 per coin.
            var coinSegment = (int)(this.arena.wager / this.totalCoins);

			// Set mine to zero until it is picked up
			this.MyGoldCount.text = isTutorialArenaFree ? "0" : this.arena.wager.ToString("G");
			this.OtherGoldCount.text = this.arena.wager.ToString("G");
			this.GoldPot.gameObject.SetActive(true);
	        foreach (var gps in this.GoldPotStages)
	        {
	            gps.gameObject.SetActive(false);
	        }

            // The loop runs totalCoins + 1 times, so percentageComplete goes from 0 up to exactly
            // 1.
            for (int i = 0; i <= this.totalCoins; i++)	//Fired one extra time to cover the zero instant when pot is applied
            {
            	// Each delegate needs its own copy of the index, because the loop variable changes
            	// after the delegate is created.
            	var capturedCoin = i;
                var percentageComplete = i / (float)this.totalCoins;
                
                // In the free tutorial arena no blue coins fly, and the player's label stays at
                // the "0" set above.
                if(!isTutorialArenaFree)
                {
	                this.SpawnCoin(percentageComplete, i * delay, (Transform)this.blueStartPoint, (Transform)this.potEndPoint, Random.Range(this.coinHeightFrom, this.coinHeightTo), delegate
                    {
                        // With a wager of 100 and 4 coins, coins 0, 1 and 2 give 100, 75 and 50.
                        // Coin 3 is forced to 0 by the check below, and coin 4 computes 0 on its
                        // own.
                        int value = (int)(this.arena.wager - (capturedCoin * coinSegment));

                        // small snap shenanigans
                        if (value < 0 || capturedCoin == this.totalCoins - 1)
                        {
                            value = 0;
                        }

                        // The label is only lowered, so it never climbs back during the countdown.
                        if (value < int.Parse(this.MyGoldCount.text))
                        {
                            this.MyGoldCount.text = value.ToString("G");
                        }

                        if (!string.IsNullOrEmpty(this.CoinValueChangedTrigger))
                        {
                            this.animator.SetTrigger(this.CoinValueChangedTrigger);
                        }
                    });
                }

                // Red coins always fly, even when the blue side is skipped in the free tutorial
                // arena.
                this.SpawnCoin(percentageComplete, i * delay, (Transform)this.redStartPoint, (Transform)this.potEndPoint, Random.Range(this.coinHeightFrom, this.coinHeightTo), delegate
                {
                    int value = (int)(this.arena.wager - (capturedCoin * coinSegment));
                    
                    // small snap shenanigans
                    if (value < 0 || capturedCoin == this.totalCoins - 1)
                    {
                        value = 0;
                    }

                    if(value < int.Parse(this.OtherGoldCount.text))
                    {
                        this.OtherGoldCount.text = value.ToString("G");
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// GameWorldLoaded and GameSyncing only fire their configured animator triggers.
    /// </summary>
    public void GameWorldLoaded()
	{
		this.animator.SetTrigger(this.GameLoadedTrigger);
	}

	public void GameSyncing()
	{
        this.animator.SetTrigger(this.GameStartedTrigger);
	}

	/// <summary>
	/// Fires the literal trigger "GoldFinished", not one of the configurable names, and sets
	/// IsReady. The hide-gold path reaches this method directly.
	/// </summary>
	[PublicAPI]
	public void GoldFinished()
	{
        this.animator.SetTrigger("GoldFinished");
        this.isReady = true;
	}

	/// <summary>
	/// Sets IsFinished. Neither flag is reset anywhere in this class.
	/// </summary>
	[PublicAPI]
	public void CommenceGame()
	{
		this.isFinished = true;
	}
}
