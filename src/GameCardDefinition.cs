/// <summary>
/// A card played in matches. id is the design data's card id; each level has its own definition, and
/// baseID names the base definition, which holds what the levels share (empty on the base itself).
/// </summary>
public class GameCardDefinition : CardDefinition
{
	public int id;
	public int level;
	public string baseID;
	public bool canUpgrade;
	public bool disabled;
	public string friendlyName;
	public string friendlyType;
	public string description;
	public int discoveryArena;
	public string rarity;

	public GameCardDefinition GetBaseCard()
	{
		return GetBaseCard<GameCardDefinition>();
	}

	public T GetBaseCard<T>() where T : GameCardDefinition
	{
		return string.IsNullOrEmpty(baseID) ? (T)this : MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<T>(baseID);
	}
}
