/*
 * Shows a card going up one level. Init fills the art, the level label, the card count and up to
 * three stat panels from the card's before-level data, with every stat panel hidden. The later
 * public calls animate the stages: the card counter ticks down, each stat ticks from its before
 * value to its after value, and the level label switches to the final level. These calls read the
 * card references, tickers and final level that Init stores, so Init must run first.
 */
using System.Collections;
using DG.Tweening;
using log4net;
using Zeus.Core;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;
using TMPro;

public class CardUpgradeUI : ScreenBase
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CardUpgradeUI));

    [Header("Animator Properties")] 
    public Animator animator;

    public string StartDisplayStatsTrigger = "DisplayStats";
    
    [Header("Scene References")]
    public Image CardArt;
    public Image LevelIndicator;
    public Sprite[] LevelIndicatorRarities;
    public TextMeshProUGUI LevelIndicatorText;
    public TextMeshProUGUI CardCountLabel;
    public TextMeshProUGUI CardNameLabel;
    public ParticleSystem[] FXLayers;
    public StatPanelItem[] StatPanelItems;

    public float statTickUpDuration = 0.5f;
    public float cardTickDownDuration = 0.5f;

    /// <summary>
    /// One ticker per panel slot. Slots past the stat count found by Init stay null, so the tick-up
    /// coroutine checks each slot before use.
    /// </summary>
    StatValueTicker[] stat = new StatValueTicker[3];
    /// <summary>
    /// One-based level shown after the upgrade: the after card's data level plus one.
    /// </summary>
    private int finalLevel;
    FrontendCardReference cardBeforeReference;
    FrontendCardReference cardAfterReference;
    int InitialCardQuantity;
    
    public void Init(int Qty, GameCardDefinition cardBefore, GameCardDefinition cardAfter, string cardName)
    {
        cardBeforeReference = new FrontendCardReference(cardBefore, true);
        cardAfterReference = new FrontendCardReference(cardAfter, true);

        int levelBefore = cardBefore.level;
        int levelAfter = cardAfter.level;
        
        CardArt.sprite = Resources.Load<Sprite>(cardBeforeReference.ImagePath);
        // Data levels are zero-based, so the label adds one. For example, data level 2 displays as
        // level 3.
        LevelIndicatorText.text = LocalisationManager.Instance.LookupString("deck.popup.upgrade.level", levelBefore + 1);
        CardNameLabel.text = cardName;
        finalLevel = levelAfter + 1;

        LevelIndicator.sprite = LevelIndicatorRarities[cardBeforeReference.RaritySortVal];            
        
        InitialCardQuantity = Qty;
        // Shows owned copies against the copies needed for the next level, for example "12/10".
        CardCountLabel.text = string.Format("{0}/{1}", Qty, cardBeforeReference.NextLevelCardsNeeded);

        Zeus.Simulation.CardData data = Data.DataStore.Instance.CardLookupTable[cardBefore.GetBaseCard().id];
        // Levels is indexed by the zero-based level, so both levelBefore and levelAfter must be
        // valid indices into it.
        var beforeLevelData = data.Levels[levelBefore];
        var afterLevelData = data.Levels[levelAfter];
        // A mismatch is only logged. The stat names are still taken from the before level and
        // looked up in the after level too, so a name missing there makes that lookup throw.
        if (beforeLevelData.StatVisualsPrimary != afterLevelData.StatVisualsPrimary ||
            beforeLevelData.StatVisualsSecondary != afterLevelData.StatVisualsSecondary ||
            beforeLevelData.StatVisualsTertiary != afterLevelData.StatVisualsTertiary)
        {
            Logger.ErrorFormat("Level {0} and {1} of Card {2} have a different primary, secondary or tertiary stat", beforeLevelData, afterLevelData, data.Id);
        }
        // Counts the stats that are both named and present in the before-level visuals. The panels
        // are filled in order with the stats found, so a missing primary moves the secondary into
        // panel 0.
        var totalStats = 0;
        var statNames = new string[3];
        if (!string.IsNullOrEmpty(beforeLevelData.StatVisualsPrimary) && beforeLevelData.StatVisuals.ContainsKey(beforeLevelData.StatVisualsPrimary))
        {
            statNames[totalStats++] = beforeLevelData.StatVisualsPrimary;
        }
        if (!string.IsNullOrEmpty(beforeLevelData.StatVisualsSecondary) && beforeLevelData.StatVisuals.ContainsKey(beforeLevelData.StatVisualsSecondary))
        {
            statNames[totalStats++] = beforeLevelData.StatVisualsSecondary;
        }
        if (!string.IsNullOrEmpty(beforeLevelData.StatVisualsTertiary) && beforeLevelData.StatVisuals.ContainsKey(beforeLevelData.StatVisualsTertiary))
        {
            statNames[totalStats++] = beforeLevelData.StatVisualsTertiary;
        }
        
        // Every panel starts fully transparent, including panels with no stat assigned.
        foreach(StatPanelItem panel in StatPanelItems)
        {
            panel.GetComponent<CanvasGroup>().alpha = 0;
        }
        if(totalStats > 0)
        {
            stat[0] = StatValueTicker.FindStatValueTickerForValue(beforeLevelData.StatVisuals[statNames[0]],
                afterLevelData.StatVisuals[statNames[0]]);
            // Each panel first shows the before value, which is the ticker at progress 0.
            RenderStat(statNames[0], stat[0].GetValue(0f), StatPanelItems[0]);
        }
        if (totalStats > 1)
        {
            stat[1] = StatValueTicker.FindStatValueTickerForValue(beforeLevelData.StatVisuals[statNames[1]],
                afterLevelData.StatVisuals[statNames[1]]);
            RenderStat(statNames[1], stat[1].GetValue(0f), StatPanelItems[1]);
        }
        if (totalStats > 2)
        {
            stat[2] = StatValueTicker.FindStatValueTickerForValue(beforeLevelData.StatVisuals[statNames[2]],
                afterLevelData.StatVisuals[statNames[2]]);
            RenderStat(statNames[2], stat[2].GetValue(0f), StatPanelItems[2]);
        }
        
        // The animator receives the number of filled panels, from 0 to 3.
        animator.SetInteger("StatCount", totalStats);
    }

    protected void RenderStat(string stat, string value, StatPanelItem panel)
    {
        // Only the last dot-separated segment is used, for both the icon path and the label. For
        // example, "x.y.damage" loads "StatIcons/damage" and shows "damage".
        var parts = stat.Split('.');
        panel.Icon.sprite = Resources.Load<Sprite>("StatIcons/" + parts[parts.Length - 1]);
        panel.Label.text = parts[parts.Length - 1];
        panel.Value.text = value;
    }

    public void TriggerFX()
    {
        FXLayers[0].Play();
    }

    public void StartCardWithdrawal()
    {
        // The counter starts from the needed count, not the owned quantity, and tweens to 0 over
        // 1.5 seconds, rewriting the label on each update. For example, with 10 needed it runs
        // from "10/10" down to "0/10".
        int animatedCounter = cardBeforeReference.NextLevelCardsNeeded;
        CardCountLabel.text = string.Empty;

        DOTween.To(() => animatedCounter, x => {
            animatedCounter = x;
            CardCountLabel.text = x + "/" + cardBeforeReference.NextLevelCardsNeeded;
        }, 0, 1.5f);       
    }

    public void TickStat(int statIndex)
    {
        StartCoroutine(TickStatUp(statIndex));
    }

    private IEnumerator TickStatUp(int statIndex)
    {
        // Progress is elapsed time over duration. With a duration of 0.5, the text at 0.25 seconds
        // shows progress 0.5. The loop condition keeps progress at or below 1.
        float startTime = Time.time;
        float endTime = startTime + statTickUpDuration;
        while (Time.time <= endTime)
        {
            float t = (Time.time - startTime) / statTickUpDuration;
            if(stat[statIndex] != null)
            {
                StatPanelItems[statIndex].Value.text = stat[statIndex].GetValue(t);
            }
            yield return new WaitForEndOfFrame();
        }
        
        if(stat[statIndex] != null)
        {
            // After the loop, the text is set at exactly progress 1 however the last frame landed.
            // The increase is appended in a green rich-text colour tag.
            StatPanelItems[statIndex].Value.text = stat[statIndex].GetValue(1) + " <color=green>+" + stat[statIndex].GetIncrease() + "</color>"; 
        }
    }

    public void StartDisplayStats()
    {
        animator.SetTrigger(StartDisplayStatsTrigger);
        // Switches the label from the before level to the one-based after level stored by Init.
        LevelIndicatorText.text = string.Format("Level {0}", finalLevel);
    }

    public void Close()
    {
        MonoSingleton<GlobalMenuController>.Instance.BringIn(0.4f);
        FindObjectOfType<UIManager>().ShowPreviousScreen(null);
    }
}
