/*
 * Turns pointer input on a lane's collider into world-space events: a click, or the end of a drag,
 * raycasts from the main camera and raises onSelected with the hit point, while pointer-down and
 * card drops are passed on through their own events. SetCardButton builds the drag preview on a UI
 * canvas: troop and tower cards get one small marker per unit position, and other cards get a
 * single icon copying the button's sprite. OnDrag moves whichever preview exists, while markers
 * stay until the button raises its recharge-ended, clean-up or iconized event. The dragging flag,
 * the icon and the parallel markers and markerOffsets lists make up the shared state.
 */
using System;
using System.Collections.Generic;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Simulation.CardData;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zeus.Gameplay
{
	/// <summary>
	/// Ensures a BoxCollider exists for the GetComponent lookup in EnableCollider and
	/// DisableCollider.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class Lane : MonoBehaviour, IPointerClickHandler, ICardDragReciever, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
	{
		/// <summary>
		/// Receives the world point where the pointer's camera ray first hits a collider.
		/// </summary>
		public event Action<Vector3> onSelected;
		public event Action<Vector3, int, UnitSelectionButton.AbilityType> onDraggedOnto;
		public event Action<Lane, PointerEventData> onLaneInitialTouch;

		//-------------------------------------------------------
		public void OnCardDragged(Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType)
		{
			// Called through ICardDragReciever when a card is dropped here; only forwards to
			// onDraggedOnto subscribers.
			onDraggedOnto?.Invoke(worldPos, cardId, playableAbilityType);
		}
		public void EnableCollider()
		{
			// Looks up the collider on first use and caches it in the field.
			if (!this.collider)
			{
				this.collider = this.GetComponent<BoxCollider>();
			}
			this.collider.enabled = true;
		}

		public void DisableCollider()
		{
			if (!this.collider)
			{
				this.collider = this.GetComponent<BoxCollider>();
			}
			this.collider.enabled = false;
		}

		//-------------------------------------------------------
		//UI interface
		//-------------------------------------------------------

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Tells OnPointerClick that a drag is in progress, so it does not select as well.
			dragging = true;                  
		}

		public void OnDrag(PointerEventData eventData)
		{
			// Only the single icon or the markers is moved, depending on which SetCardButton
			// created.
			if(icon != null)
			{
				SetDraggedPosition(eventData);
			}
			else
			{
				SetDraggedPositionForMarkers(eventData);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (icon != null)
			{
				// The single icon is removed at drag end; markers stay until one of the button
				// events calls ClearMarkers.
				UnityEngine.Object.Destroy(icon);
				icon = null;
			}

			Vector3 mousePosition = new Vector3(eventData.position.x, eventData.position.y, 1);
			Ray ray = Camera.main.ScreenPointToRay(mousePosition);
			var hitResult = new RaycastHit();
			// The ray reports the first collider it hits, which need not be this lane.
			if (Physics.Raycast(ray, out hitResult))
			{
				this.onSelected?.Invoke(hitResult.point);
			}

			dragging = false; 
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Selection runs here only when no drag is active; a finished drag selects in
			// OnEndDrag instead.
			if (!dragging)
			{
				if (icon != null)
				{
					UnityEngine.Object.Destroy(icon);
					icon = null;
				}

				Vector3 mousePosition = new Vector3(eventData.position.x, eventData.position.y, 1);
				Ray ray = Camera.main.ScreenPointToRay(mousePosition);
				var hitResult = new RaycastHit();
				if (Physics.Raycast(ray, out hitResult))
				{
					this.onSelected?.Invoke(hitResult.point);
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			this.onLaneInitialTouch?.Invoke(this, eventData);
		}

        public void SetCardButton(UnitSelectionButton button, Canvas canvas, PointerEventData eventData, Faction playerFaction)
        {
            // ClearMarkers removes all three handlers, so the button clears the markers once,
            // whichever event fires first.
            button.onRechargeEnded += ClearMarkers;
            button.onCleanUp += ClearMarkers;
            button.onIconized  += ClearMarkers;

            if (icon != null)
            {
                UnityEngine.Object.Destroy(icon);
                icon = null;
            }

            // Without a canvas nothing is drawn, although the clear handlers are already
            // subscribed.
            if (canvas == null)
            {
                return;
            }

            if (button.CardType == CardData.Type.Troop)
            {
                // Troops get one marker per unit in TroopCount, towers a single marker; other card
                // types get the icon below.
                CreateMarkersForSelectedCard(canvas, button, button.TroopCount, playerFaction);
            }
            else if(button.CardType == CardData.Type.Tower)
            {
                CreateMarkersForSelectedCard(canvas, button, 1, playerFaction);
            }
            else
            {
                icon = new GameObject("icon");
                icon.transform.SetParent(canvas.transform, false);
                icon.transform.SetAsLastSibling();
                Image img = icon.AddComponent<Image>();
                // Not a raycast target, so the icon does not block pointer events to the lane
                // beneath it.
                img.raycastTarget = false;
                img.sprite = button.GetComponent<Image>().sprite;
                img.SetNativeSize();
            }

            // Places the new preview at the pointer at once instead of waiting for the first
            // OnDrag.
            if (icon == null)
            {
                SetDraggedPositionForMarkers(eventData);
            }
            else
            {
                SetDraggedPosition(eventData);
            }
		}

		//-------------------------------------------------------
		private void SetDraggedPosition(PointerEventData data)
		{
			var rt = icon.GetComponent<RectTransform>();
			var worldPoint = data.pointerCurrentRaycast.worldPosition;
			// The icon follows the world point under the pointer, projected back to screen
			// coordinates.
			var screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
			rt.position = screenPoint;
		}		
		//-------------------------------------------------------
		void SetDraggedPositionForMarkers(PointerEventData data)
		{
			// markers[i] and markerOffsets[i] belong together, so each marker keeps its place in
			// the formation around the pointer.
			Vector3 screenPoint = new Vector3(data.position.x, data.position.y);
			for (int i = 0; i < markers.Count; ++i)
			{
				var rt = markers[i].GetComponent<RectTransform>();
				rt.position = screenPoint + markerOffsets[i];
			}
		}

		//-------------------------------------------------------
		private void ClearMarkers(UnitSelectionButton button)
		{
			// Unsubscribing here matches the three subscriptions made in SetCardButton.
			button.onRechargeEnded -= ClearMarkers;
			button.onCleanUp -= ClearMarkers;
			button.onIconized  -= ClearMarkers;
			markerOffsets.Clear();
			// Walking backwards means RemoveAt never shifts an element not yet visited.
			for (int i = markers.Count-1; i >= 0; --i)
			{
				var clone = markers[i];
				UnityEngine.Object.Destroy(clone);
				markers.RemoveAt(i);
			}
		}
		//-------------------------------------------------------
		void CreateMarkersForSelectedCard(Canvas canvas, UnitSelectionButton cardSelectionButton, int quantity, Faction playerFaction)
		{
			// The grid origin's screen position is the reference point; offsets are measured from
			// it so the formation is centred on the pointer.
			var cardWorldPosition = MapHelper.GridToWorldPosition(GridVector.zero, false);
			var cardScreenPos = Camera.main.WorldToScreenPoint(cardWorldPosition);

			// The last argument is true for Player2, so the generated unit positions can differ by
			// side.
			var result = PositioningHelper.GenerateStandardPositions(GridVector.zero, quantity, null, playerFaction == Faction.Player2);

			for (int i = 0;i < result.unitPositions.Length; ++i)
			{
				var unitIcon = new GameObject("unitIcon");
				unitIcon.transform.SetParent(canvas.transform, false);
				unitIcon.transform.SetAsLastSibling();
				Image img = unitIcon.AddComponent<Image>();
				img.raycastTarget = false;

				img.sprite = cardSelectionButton.GetComponent<Image>().sprite;

				var rt = img.GetComponent<RectTransform>();
				// Each marker is 30 by 30 units on the canvas, whatever the sprite size.
				rt.sizeDelta = new Vector2(30f, 30f);
				markers.Add(unitIcon);

				var worldPosition = MapHelper.GridToWorldPosition(result.unitPositions[i], false);
				var screenPos = Camera.main.WorldToScreenPoint(worldPosition);

				var offset = screenPos - cardScreenPos;

				// Mirrors the screen offset horizontally when the button belongs to Player2.
				if(cardSelectionButton.PlayerFaction == Faction.Player2)
				{
					offset.x *= -1;
				}

				markerOffsets.Add(offset);
			}
		}

		//#######################################################
		private BoxCollider collider;
		private bool dragging;
	    GameObject icon;
        /// <summary>
        /// Parallel to markerOffsets: filled together in CreateMarkersForSelectedCard and emptied
        /// together in ClearMarkers.
        /// </summary>
        private List<GameObject> markers = new List<GameObject>();
        private List<Vector3> markerOffsets = new List<Vector3>();
	}
}
