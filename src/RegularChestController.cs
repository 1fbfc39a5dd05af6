/*
 * Drives the view of one regular chest slot from its state: empty, locked, unlocking or unlocked.
 * UpdateSubView swaps templates, background sprites and labels, and works out the gem cost of an
 * early unlock from the remaining server time. An unlocking chest with one second or less left is
 * promoted to Unlocked first. OnPressed turns a tap into OnChestOpen or OnChestUnlock with a force
 * flag chosen by state and CanUnlock. Awake caches the top bar and chest icon animators that
 * UpdateSubView drives.
 */
using UnityEngine;
using UnityEngine.UI;
using System;         
using Zeus.UI;
using TMPro;
using Zeus.Localisation;

public class RegularChestController : ChestController
{
    /// <summary>
    /// forceOpen is true when an unlocking chest is opened early or a locked chest is tapped while
    /// CanUnlock is false.
    /// </summary>
    public delegate void ChestUnlockAction(MetaID chestID, bool forceOpen);
    public event ChestUnlockAction OnChestUnlock;
    public event ChestUnlockAction OnChestOpen;
    public event Action OnOpen;

    public GameObject FilledTemplate;
    public GameObject EmptyTemplate;

    public GameObject EarlyUnlockLabel;
    public GameObject LockLabel;

    public Text EarlyUnlockCost;

    public TextMeshProUGUI ArenaLabel;
    public LocalisedTextMeshPro OpenText;
    public LocalisedTextMeshPro SkipText;

    [Header("Top Bar")]
    public GameObject TopBarTimerImage;
    public GameObject TopBarUnlockImage;
    public TextMeshProUGUI TopTimerLabel;

    [NonSerialized]
    public TimeSpan UnlockDuration;
    private Animator tapAnimator;
    private Animator chestAnimator;

    protected override ChestType GetChestType()
    {
        return ChestType.RegularChest;
    }

    void Awake()
    {
        tapAnimator = TopBarUnlockImage.GetComponent<Animator>();
        chestAnimator = ChestIcon.gameObject.GetComponent<Animator>();
    }

    protected override void UpdateSubView()
    {
        // An empty slot returns early, so the chest definition and the filled-slot labels are not
        // touched.
        if (State == ChestState.Empty)
        {
            EmptyTemplate.SetActive(true);
            FilledTemplate.SetActive(false);
            Background.sprite = ChestSlotNormal;
            return;
        }

        FilledTemplate.SetActive(true);
        EmptyTemplate.SetActive(false);

        var definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(Chest.FID);

        ChestIcon.sprite = Resources.Load<Sprite>("Chests/" + definition.view + "Chest");

        TimeSpan unlockRemaining = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        // Example: 0.8 seconds left moves the chest to Unlocked, and the switch below then renders
        // the ready view in the same call.
        if(State == ChestState.Unlocking && unlockRemaining.TotalSeconds <= 1)
        {
            State = ChestState.Unlocked;
        }

        switch(State)
        {
            case ChestState.Locked:
                Background.sprite = ChestSlotNormal;
                UsesTime = false;
                if (CanUnlock)
                {
                    TopBarUnlockImage.SetActive(true);
                    TopBarTimerImage.SetActive(false);
                }
                else
                {
                    TopBarUnlockImage.SetActive(false);
                    TopBarTimerImage.SetActive(false);
                    }
                Constraints.gameObject.SetActive(true);
                ArenaLabel.gameObject.SetActive(true);
                OpenText.gameObject.SetActive(false);
                SkipText.gameObject.SetActive(false);

                // A positive arena number looks up the arena string with that number. Otherwise
                // the tutorial chest title is shown.
                ArenaLabel.text = definition.arena > 0 
                    ? LocalisationManager.Instance.LookupString("home.chest.arena", definition.arena)
                    : LocalisationManager.Instance.LookupString("tutorial.chest.title");

                Constraints.text = LocalisationManager.Instance.MakeTime(UnlockDuration);


                EarlyUnlockLabel.SetActive(false);
                LockLabel.SetActive(true);

                break;
            case ChestState.Unlocking:
                Background.sprite = ChestSlotProgress;
                UsesTime = true;
                ConstraintText = "{0}";
                TopBarUnlockImage.SetActive(false);
                TopBarTimerImage.SetActive(true);
                ArenaLabel.gameObject.SetActive(true);
                ArenaLabel.text = string.Empty;
                Constraints.gameObject.SetActive(false);
                // TopTimerLabel takes timeString as it stands when this view is updated.
                TopTimerLabel.text = timeString;
                OpenText.gameObject.SetActive(false);
                SkipText.gameObject.SetActive(true);
                EarlyUnlockLabel.SetActive(true);
               
                var remainingTime = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
                // Gem cost is the remaining minutes divided by minutesPerGemConversion, rounded
                // up. For example, 25 minutes at 10 minutes per gem gives 2.5, which becomes 3.
                int remainingMinutes = Mathf.CeilToInt((float)(remainingTime.TotalMinutes / MetaConstsManager.metaConsts.minutesPerGemConversion));
                EarlyUnlockCost.text = remainingMinutes.ToString();

                LockLabel.SetActive(false);
                break;
            case ChestState.Unlocked:
                Background.sprite = ChestSlotReady;
                TopBarUnlockImage.SetActive(false);
                TopBarTimerImage.SetActive(false);
                UsesTime = false;
                ArenaLabel.gameObject.SetActive(false);
                Constraints.gameObject.SetActive(false);
                OpenText.gameObject.SetActive(true);
                SkipText.gameObject.SetActive(false);
                LockLabel.SetActive(false);

                EarlyUnlockLabel.SetActive(false);
                // Constraints text (e.g. time) is hidden
                break;
        }

        // The animator flags are set only when both animators exist and are initialized. Otherwise
        // the update is skipped without error.
        if (tapAnimator != null && chestAnimator != null && tapAnimator.isInitialized && chestAnimator.isInitialized)
        {
            tapAnimator.SetBool("readyToTap", State == ChestState.Locked);
            chestAnimator.SetBool("readyToOpen", State == ChestState.Unlocked);
        }
    }

    public override void OnPressed()
    {
        // The branches are checked in order. Unlocked opens normally, and unlocking opens with
        // force. Locked without CanUnlock unlocks with force, and locked with CanUnlock unlocks
        // normally. An empty slot, or one with no subscriber, does nothing.
        if (State == ChestState.Unlocked && OnChestOpen != null)
        {
            OnChestOpen(Chest.IID, false);
        }
        else if (State == ChestState.Unlocking && OnChestOpen != null)
        {
            OnChestOpen(Chest.IID, true);
        }
        else if (State == ChestState.Locked && OnChestUnlock != null && !CanUnlock)
        {
            OnChestUnlock(Chest.IID, true);
        }
        else if (CanUnlock && State == ChestState.Locked && OnChestUnlock != null)
        {
            OnChestUnlock(Chest.IID, false);
        }
    }
}
