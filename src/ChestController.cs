using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class ChestController : MonoBehaviour
{
    // store revelant information about the scene represented here locally
    protected string ConstraintText;    // number of keys required /text
    public enum ChestState
    {
        Empty,      // displaying no chest or a slot holder
        Locked,     // chest locked, in counter or timer mode
        Unlocking,  // chest waiting for response from server
        Unlocked,   // chest unlocked and ready
        
    }
    
    [NonSerialized] public int Tier;
    [NonSerialized] public ChestState State;
    [NonSerialized] public DateTime UnlockTime;
    [NonSerialized] public int QtyRequired;
    [NonSerialized] public int QtyObtained;
    [NonSerialized] public bool CanUnlock;
    public enum ChestType
    {
        FreeChest,      // special chest class - single player only
        CastleChest,    // special chest class - no multi-key required
        RegularChest,   // standard chest
    }
    // cast to inherited class to determine type and retrieve out the derived information
    [NonSerialized] public MetaCard Chest;

    // COlour changes between frames of the chest
    public Image Background;
    public Sprite ChestSlotNormal;
    public Sprite ChestSlotProgress;
    public Sprite ChestSlotReady;

    // chest sprite icon
    public Image ChestIcon;

    // time/key amount
    public TextMeshProUGUI Constraints;

    protected string timeString = "???";

    protected bool UsesTime;
    /// <summary>
    /// Starts at 999 so the first UpdateTime always refreshes the subview.
    /// </summary>
    private int lastTens = 999;
    
    protected ChestType Type { get { return GetChestType(); }}
    protected abstract void UpdateSubView();
    
    // handle the interaction required for unlocking this chest
    public abstract void OnPressed();

    protected abstract ChestType GetChestType();

    public void UpdateView()
    {
        UpdateSubView();
    }

    protected void UpdateTime()
    {
        if (!UsesTime)
        {
            return;
        }

        // The countdown uses server time so that changing the device clock does not affect it.
        TimeSpan remainingTime = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        // Whole 10-minute blocks left. For example, 25 minutes gives 2. The subview is refreshed
        // only when this changes, and every frame during the final minute.
        int newTens = (int)(remainingTime.TotalMinutes / 10.0);
        bool lastMinute = remainingTime.TotalMinutes < 1 && remainingTime.TotalSeconds > 0;
        // Once time is up, the subview refreshes every frame so that it can change state.
        if (remainingTime.TotalSeconds <= 0)
        {
            UpdateSubView();
        }

        timeString = LocalisationManager.Instance.MakeTime(remainingTime);
        // only update on tens boundaries for time, text every time though!
        if (newTens != lastTens || lastMinute)
        {
            UpdateSubView();
            lastTens = newTens;
        }

        Constraints.text = timeString;
    }

    void Update()
    {
        UpdateTime();
    }
}
