/// <summary>
/// A currency such as commodityGold or commodityGem; the profile's card of it holds the amount in Value.
/// </summary>
public class CommodityCardDefinition : CardDefinition
{
}
