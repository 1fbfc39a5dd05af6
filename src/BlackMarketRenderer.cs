/*
 * Shows the countdown to the next black market refresh. The three overrides only call the
 * CategoryRenderer versions, and Update rewrites the timer text every frame from the server clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackMarketRenderer : CategoryRenderer {
    public Text NewCardsText;

    public override void ProcessData(StoreContentCategory data) {
        base.ProcessData(data);
    }

    public override void ClearRowsAndItems() {
        base.ClearRowsAndItems();
    }

    public override void Render() {
        base.Render();
    }

    public void Update() {
	    var currentTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

	    // The refresh is the next midnight after the server time, so 22:30 gives a 1:30 countdown.
	    var refreshTime = currentTime.AddDays ( 1 ).Date;
	    var diff = refreshTime - currentTime;
		NewCardsText.text = LocalisationManager.Instance.RegisterKey("NEW_CARD_TIMER", "New cards will appear in {0}", LocalisationManager.Instance.MakeTime(diff));
    }
}
