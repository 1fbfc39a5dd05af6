/*
 * Shows a castle chest slot that first waits for a timer and then needs a number of keys. Each
 * UpdateSubView call advances the state from Locked to Unlocking once server time passes
 * UnlockTime, and from Unlocking to Unlocked once QtyObtained equals QtyRequired. It then sets the
 * labels, key slider, background sprite and animator flag for that state. Pressing raises OnOpen
 * only when Unlocked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Localisation;

public class KeyedChestController : ChestController 
{
	public Slider KeySlider;
	public Text KeyText;

	public LocalisedTextMeshPro ToOpenLabel;
	public LocalisedTextMeshPro OpenLabel;
	public LocalisedTextMeshPro NextLabel;

	public event Action OnOpen;

	private Animator chestAnimator;

	protected override ChestType GetChestType()
	{
		return ChestType.CastleChest;
	}

	void Awake()
	{
		// Cached once; a chest icon without an Animator leaves this null and the animator step is
		// skipped.
		chestAnimator = ChestIcon.gameObject.GetComponent<Animator>();
	}

	protected override void UpdateSubView()
	{
		//If there's no chest, we don't need to do anything below.
		if (State == ChestState.Empty)
		{
			// An empty slot hides its whole object and leaves the rest of the view unchanged.
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		TimeSpan timeTilUnlock = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

		// Both changes can happen in one call: a Locked chest whose timer has run out and whose
		// keys are already complete ends as Unlocked.
		if (State == ChestState.Locked && timeTilUnlock.TotalSeconds <= 0)
		{
			State = ChestState.Unlocking; //this is the keyed and latched to cards gained state
		}

		// Only exact equality unlocks; a count above the requirement stays Unlocking.
		if (State == ChestState.Unlocking && QtyObtained == QtyRequired)
		{
			State = ChestState.Unlocked;
		}

		switch (State)
		{
			case ChestState.Locked:
				ConstraintText = "{0}";
				UsesTime = true;
				KeySlider.gameObject.SetActive(false);
				ToOpenLabel.gameObject.SetActive(false);
				OpenLabel.gameObject.SetActive(false);
				NextLabel.gameObject.SetActive(true);
				Constraints.gameObject.SetActive(true);
				Background.sprite = ChestSlotNormal;
				break;
			case ChestState.Unlocking:
				ToOpenLabel.gameObject.SetActive(true);
				OpenLabel.gameObject.SetActive(false);
				NextLabel.gameObject.SetActive(false);
				Constraints.gameObject.SetActive(false);

				// Shows progress as a fraction such as "3/5", matched by the slider's range.
				KeyText.text = QtyObtained + "/" + QtyRequired;
				KeySlider.gameObject.SetActive(true);
				KeySlider.maxValue = QtyRequired;
				KeySlider.value = QtyObtained;
				Background.sprite = ChestSlotNormal;
				break;
			case ChestState.Unlocked:
				ToOpenLabel.gameObject.SetActive(false);
				OpenLabel.gameObject.SetActive(true);
				NextLabel.gameObject.SetActive(false);
				Constraints.gameObject.SetActive(false);
				KeySlider.gameObject.SetActive(false);
				Background.sprite = ChestSlotReady;
				break;
		}

		// Checking isInitialized avoids setting the parameter before the animator is ready.
		if (chestAnimator != null && chestAnimator.isInitialized)
		{
			chestAnimator.SetBool("readyToOpen", State == ChestState.Unlocked);
		}
	}

	public override void OnPressed()
	{
		// Presses in any other state, or with no subscribers, do nothing.
		if (State == ChestState.Unlocked && OnOpen != null)
		{
			OnOpen.Invoke();
		}
	}
}
