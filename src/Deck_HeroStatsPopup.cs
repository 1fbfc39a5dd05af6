/*
 * Hero version of the card stats popup that adds the hero power's name, description and icon.
 * Create uses the isOpen flag it shares with the base class, but sets it before instantiating.
 * LoadCard looks up a HeroCardDefinition and sends it to the hero RenderCard overload. That
 * overload runs the base rendering and then fills the ability fields from the definition named by
 * baseID.
 */
using log4net;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class Deck_HeroStatsPopup : Deck_CardStatsPopup
{
    private const string prefabPath = "UIScreensTemp/Popup/Deck_HeroPopup";
    
    [SerializeField] private Image HeroPowerIcon;
    [SerializeField] private TMPro.TextMeshProUGUI HeroPowerName;
    [SerializeField] private TMPro.TextMeshProUGUI HeroPowerDescription;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(Deck_HeroStatsPopup));

    public new void Awake()
    {
        base.Awake();
    }

	public static Deck_HeroStatsPopup Create(FrontendCardReference reference)
    {
        if (isOpen)
        {
            return null;
        }

        isOpen = true;
        Deck_HeroStatsPopup instance = Instantiate(Resources.Load<Deck_HeroStatsPopup>(prefabPath));

		instance.LoadCard(reference,false);
        return instance;
    }

    /// <summary>
    /// RenderCard runs first because the base RenderCard resolves cardController, which is still
    /// null right after Instantiate, before Start.
    /// </summary>
    protected override void LoadCard(FrontendCardReference reference, bool isTower)
    {
		HeroCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<HeroCardDefinition> (reference.FID);

		RenderCard (reference, definition);
		cardController.RenderCard (reference, false);
		cardController.Interactive = false;
    }

	/// <summary>
	/// Chosen over the base method because the argument's static type is HeroCardDefinition.
	/// </summary>
	protected virtual void RenderCard(FrontendCardReference reference, HeroCardDefinition definition) {
		base.RenderCard (reference, definition);

		// Ability details come from the definition named by baseID, so every level of a hero shows
		// the same power.
		HeroCardDefinition abilityDef = CardDefinitionManager.Instance.CardDefinition<HeroCardDefinition> (definition.baseID);

		HeroPowerName.text = LocalisationManager.Instance.LookupString(abilityDef.localisedAbilityName);
		HeroPowerDescription.text = LocalisationManager.Instance.LookupString(abilityDef.localisedabilityDesc);
		HeroPowerIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + abilityDef.iconName);
    }
}
