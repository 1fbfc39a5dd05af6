/// <summary>
/// A card the profile holds: FID names its definition, IID is this copy. VS is the count held, Value a
/// commodity's or trophy card's amount, and AssignedIIDs the cards a deck or player card holds.
/// LevelUpTime is when a running timer ends, null when none runs.
/// </summary>
public class MetaCard
{
	public string FID;
	public MetaID IID;
	public ServerTime LevelUpTime;
	public MetaID[] AssignedIIDs;
	public float VS;
	public int Value;
	public int ValueUsed;

	/// <summary>
	/// The card type of its definition.
	/// </summary>
	public string Type()
	{
		CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(FID);
		return definition == null ? null : definition.cardType;
	}
}
