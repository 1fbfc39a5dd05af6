using Zeus.Simulation;

namespace Zeus.Cards
{
	/// <summary>
	/// The card types, by the names the card UI compares them with.
	/// </summary>
	public static class CardType
	{
		public const CardData.Type TroopCard = CardData.Type.Troop;
	}
}
