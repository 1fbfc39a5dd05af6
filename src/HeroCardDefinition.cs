/// <summary>
/// Game card definition of cardType hero, adding ability name, description and icon.
/// </summary>
public class HeroCardDefinition : GameCardDefinition
{
	public string localisedAbilityName;
	public string localisedabilityDesc;
	public string iconName;
}
