/// <summary>
/// The trophies of one arena ("trophyArena" + index); the profile's card of it holds the count in Value.
/// </summary>
public class TrophyCardDefinition : CardDefinition
{
	public int maxHeld;
}
