using UnityEngine;

/// <summary>
/// An object a dragged card can be dropped on; it is given the snapped world position of the drop.
/// </summary>
public interface ICardDragReciever
{
	void OnCardDragged(Vector3 worldPosition, int cardId, UnitSelectionButton.AbilityType abilityType);
}
