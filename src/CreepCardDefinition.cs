/// <summary>
/// Game card definition of cardType creep, adding a cardsForUpgrade count.
/// </summary>
public class CreepCardDefinition : GameCardDefinition
{
	public int cardsForUpgrade;
}
