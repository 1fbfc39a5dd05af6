/// <summary>
/// A chest. levelUpTime is its unlock time in seconds; its contents come from the gold range, the card
/// count and the guaranteed rarities.
/// </summary>
public class ChestCardDefinition : CardDefinition
{
	public string view;
	public int arena;
	public int levelUpTime;
	public string localisedName;
	public int minGold;
	public int maxGold;
	public int totalCards;
	public float guaranteedRares;
	public float guaranteedEpics;
	public float guaranteedMythics;
}
