/// <summary>
/// Game card definition for towers; it adds nothing to its base class.
/// </summary>
public class TowerCardDefinition : GameCardDefinition
{
}
