/// <summary>
/// An object that cancels a card drag dropped on it, when it says so for that card.
/// </summary>
public interface ICardDragCanceller
{
	bool ShouldCancel(int cardId);
}
