using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Views;

// ReSharper disable InconsistentNaming

/// <summary>
/// Wrapper around the Game Over Animations
/// </summary>
public class GameOverController : CoinFlowController
{
    /// <summary>
    /// The blue reward
    /// </summary>
    private int rewardBlue = 200;

    /// <summary>
    /// The red reward
    /// </summary>
    private int rewardRed = 200;

    /// <summary>
    /// Tween controlling pot highlight
    /// </summary>
    private Tween punchTweenPot;

    /// <summary>
    /// Tween controlling gold (blue highlight)
    /// </summary>
    private Tween punchTweenBlueLabel;

    /// <summary>
    /// Tween controlling ranking (red highlight)
    /// </summary>
    private Tween punchTweenRedLabel;

    [ContextMenu("Start Gold Animation")]
    protected void StartGoldPotAnimation() 
    {
        this.StartGoldPotAnimation(200, 200);
    }

    /// <summary>
    /// Public API used by external callers. Starts gold pot animations and plays 
    /// </summary>
    /// <param name="blueCoins">coins are collected and placed into the blue bank</param>
    /// <param name="redCoins">coins that are collected and placed into the red bank</param>
    /// <returns></returns>
    public float StartGoldPotAnimation(int blueCoins, int redCoins)
    {
        this.rewardBlue = blueCoins;
        this.rewardRed = redCoins;

        // Both divisions run before the reward checks, so a zero totalCoins is a divide-by-zero on
        // the integer line below, and here a float division by zero gives infinity or NaN as the
        // delay.
        var delay = this.totalDuration / this.totalCoins;

        // Integer division drops the remainder: 200 coins over 30 sprites gives a segment of 6,
        // and 6 * 30 = 180, so per-coin segments alone never add up to the full reward.
        var coinSegmentBlue = this.rewardBlue / this.totalCoins;
        var coinSegmentRef = this.rewardRed / this.totalCoins;

        // Labels reset to "0" before any coin spawns, so a replay starts counting from nothing.
        this.blueCoinText.text = "0";
        this.redCoinText.text = "0";

        // Set default pot level to 3
        this.ShowPotFill(this.potLevel3);

        // Spawn Blue Coins
        if (this.rewardBlue > 0)
        {
            // Each side spawns exactly totalCoins sprites, indices 0 to totalCoins - 1, so
            // percentageComplete runs from 0 up to but not including 1.
            for (var i = 0; i < this.totalCoins; i++)
            {

				// Copied per iteration so a closure over the index sees this coin's value, not the
				// loop's last one.
				int capturedCoinIndex = i;
                var percentageComplete = i / (float)this.totalCoins;

                // Coin i starts at bringInGoldDelay + i * delay, so the last one starts one delay
                // step before bringInGoldDelay + totalDuration.
                this.SpawnBlueCoin(
                    capturedCoinIndex,
                    percentageComplete,
                    this.bringInGoldDelay + (i * delay),
                    this.toPot,
                    this.fromBlue,
                    UnityEngine.Random.Range(this.coinHeightFrom, this.coinHeightTo),
                    coinSegmentBlue,
                    this.rewardBlue);
            }
        }

        // Spawn Red Coins
        if (this.rewardRed > 0)
        {
            // Red mirrors blue; a zero or negative reward skips the side entirely and its label
            // stays at "0".
            for (var i = 0; i < this.totalCoins; i++)
            {
				int capturedCoinIndex = i;
                var percentageComplete = i / (float)this.totalCoins;

                this.SpawnRedCoin(
                    capturedCoinIndex,
                    percentageComplete,
                    this.bringInGoldDelay + (i * delay),
                    this.toPot,
                    this.fromRed,
                    UnityEngine.Random.Range(this.coinHeightFrom, this.coinHeightTo),
                    coinSegmentRef,
                    this.rewardRed);
            }
        }

        // Callers can wait this many seconds; it is the delay plus the spread of start times and
        // leaves out each coin's own flight time.
        return this.bringInGoldDelay + this.totalDuration;
    }

    /// <summary>
    /// Spawns the blue gold coins.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    protected void SpawnBlueCoin(int i, float percentageComplete, float delay, Vector2 from, Vector2 to, float height, int coinSegment, int coinReward)
    {
        // Each call makes a fresh instance parented under background; scale is reset to one after
        // reparenting so a scaled parent does not shrink or grow the coin.
        var go = (GameObject)Instantiate(this.animatedCoinPrefab);
        var ac = go.GetComponent<AnimatedCoin>();
        ac.transform.SetParent(this.background);
        ac.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Spawns the red gold coins.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    protected void SpawnRedCoin(int i, float percentageComplete, float delay, Vector2 from, Vector2 to, float height, int coinSegment, int coinReward)
    {
        var go = (GameObject)Instantiate(this.animatedCoinPrefab);
        var ac = go.GetComponent<AnimatedCoin>();
        ac.transform.SetParent(this.background);
        ac.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Shows the pot fill.
    /// </summary>
    /// <param name="potLayer">The pot layer.</param>
    protected void ShowPotFill(GameObject potLayer)
    {
        // All three layers are hidden first so exactly one, or none when potLayer is null, ends up
        // visible.
        this.potLevel3.SetActive(false);
        this.potLevel2.SetActive(false);
        this.potLevel1.SetActive(false);

        if (potLayer != null)
        {
            potLayer.SetActive(true);
        }
    }
}
