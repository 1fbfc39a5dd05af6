/// <summary>
/// A card's definition from the card definitions file. friendlyID is the card's FID; levelUpCost lists
/// "key:amount" entries and levelUpID names the definition the card becomes on its next level.
/// </summary>
public class CardDefinition
{
	public string friendlyID;
	public string cardType;
	public string[] levelUpCost;
	public string levelUpID;
}
