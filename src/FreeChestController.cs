/*
 * Shows the two free-chest slots. UpdateSubView compares both unlock times with server time to
 * decide whether a chest can be opened and how many are available. From that it picks labels,
 * sprites and animator flags. OnPressed raises OnOpen only while a chest is openable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using Zeus.Localisation;

public class FreeChestController : ChestController {
    public int AvailableCount;

    public Image SecondFreeChestIcon;
    public LocalisedTextMeshPro NextInLabel;
    public LocalisedTextMeshPro OpenLabel;

    public Sprite AvailableSprite;
    public Sprite UnavailableSprite;

    [NonSerialized]
    public DateTime UnlockTime2;

    Animator animatorChest1;
    Animator animatorChest2;

    public event Action OnOpen;

    protected override ChestType GetChestType() {
        return ChestType.FreeChest;
    }

    void Awake() {
        // The Animators sit on the two icon objects; either one may be missing, and the check in
        // UpdateSubView allows for that.
        animatorChest1 = ChestIcon.gameObject.GetComponent<Animator>();
        animatorChest2 = SecondFreeChestIcon.gameObject.GetComponent<Animator>();
    }

    protected override void UpdateSubView() {


        // An empty slot hides the whole controller and skips the rest of the update.
        if (State == ChestState.Empty)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        // Server time is used rather than the device clock, so both countdowns follow the backend.
        TimeSpan timeLeft = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        TimeSpan timeLeft2 = UnlockTime2 - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        // One elapsed timer is enough to make the slot openable.
        State = timeLeft.TotalSeconds <= 0 || timeLeft2.TotalSeconds <= 0 ? ChestState.Unlocked : ChestState.Locked;

        // Locked gives 0; otherwise the count is 2 when the second time has passed and 1 when only
        // the first has. Example: first time passed, second 60 seconds away gives State Unlocked,
        // AvailableCount 1 and UsesTime true.
        AvailableCount = State == ChestState.Locked ? 0 : timeLeft2.TotalSeconds <= 0 ? 2 : 1;
        // A countdown is shown while at least one chest is still pending.
        UsesTime = AvailableCount < 2;
        switch (State) {
            case ChestState.Locked:
                NextInLabel.gameObject.SetActive(true);
                Constraints.gameObject.SetActive(true);
                OpenLabel.gameObject.SetActive(false);
                ConstraintText = "{0}";
                Background.sprite = ChestSlotNormal;
                break;
            case ChestState.Empty:
                UsesTime = false;
                NextInLabel.gameObject.SetActive(true);
                Constraints.gameObject.SetActive(false);
                OpenLabel.gameObject.SetActive(false);
                ConstraintText = string.Empty;
                Background.sprite = ChestSlotNormal;
                break;
            case ChestState.Unlocked:
                Background.sprite = ChestSlotReady;
                NextInLabel.gameObject.SetActive(false);
                Constraints.gameObject.SetActive(false);
                OpenLabel.gameObject.SetActive(true);
                Constraints.text = ConstraintText;
                break;
        }

        if (AvailableCount == 0) {
            ChestIcon.sprite = UnavailableSprite;
            SecondFreeChestIcon.sprite = UnavailableSprite;
        } else if (AvailableCount == 1) {
            ChestIcon.sprite = AvailableSprite;
            SecondFreeChestIcon.sprite = UnavailableSprite;
        } else if (AvailableCount == 2) {
            ChestIcon.sprite = AvailableSprite;
            SecondFreeChestIcon.sprite = AvailableSprite;
        }

        // SetBool is only called once both animators exist and have finished initializing.
        if (animatorChest1 != null && animatorChest2 != null && animatorChest1.isInitialized && animatorChest2.isInitialized)
        {
            // The first chest shows as ready when any chest is available, and the second only when
            // both are.
            animatorChest1.SetBool("chest01ready", AvailableCount > 0);
            animatorChest2.SetBool("chest02ready", AvailableCount > 1);
        }
    }

    public override void OnPressed() {
        // Pressing a locked slot does nothing, and the null check covers the case where nothing
        // has subscribed.
        if (State == ChestState.Unlocked && OnOpen != null) {
            OnOpen();
        }
    }
}
