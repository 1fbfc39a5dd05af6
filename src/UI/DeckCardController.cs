/*
 * Drives one card view. A render copies a FrontendCardReference into the serialized UI parts and
 * records its Type. A tap opens a hero or card stats popup and forwards that popup's upgrade to
 * UpgradeHandler. A drag goes through the static dragged field that every instance shares:
 * BeginDrag sets it, MarkAsDropZone lights the other cards, and Drop on a lit target ends the
 * source's drag, then raises PreSwap and OnSwap.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// One card in the deck editor or a card list: renders a FrontendCardReference, flips face up or
	/// down, and can be dragged onto another card to swap them. A tap opens the card's stats popup.
	/// </summary>
	public class DeckCardController : MonoBehaviour
	{
		/// <summary>
		/// Troop also covers any CardType string other than "hero" and "tower".
		/// </summary>
		public enum Type
		{
			Troop,
			Hero,
			Tower
		}

		[SerializeField] private Image cardImage;
		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private TextMeshProUGUI levelText;
		[SerializeField] private TextMeshProUGUI costText;
		[SerializeField] private TextMeshProUGUI quantityText;
		[SerializeField] private GameObject quantityPanel;
		[SerializeField] private GameObject currencyReqPanel;
		[SerializeField] private GameObject newCardBadge;
		[SerializeField] private GameObject lockedOverlay;
		[SerializeField] private GameObject dropZoneHighlight;
		[SerializeField] private GameObject cardBack;

		public FrontendCardReference cardReference { get; private set; }
		public Type cardType { get; private set; }
		public bool isInDeck { get; private set; }
		/// <summary>
		/// Interactive blocks both taps and drags; DontDrag and DontTap each block only one of
		/// them.
		/// </summary>
		public bool Interactive = true;
		public bool DontDrag;
		public bool DontTap;

		/// <summary>
		/// Both swap events pass the dragged card first and the drop target second, and PreSwap
		/// fires before OnSwap.
		/// </summary>
		public event Action<DeckCardController, DeckCardController> OnSwap;
		public event Action<DeckCardController, DeckCardController> PreSwap;
		public event Action<DeckCardController> OnDragBegin;
		public event Action<DeckCardController> OnDragEnd;
		public event Action UpgradeHandler;

		/// <summary>
		/// Static, so there is at most one dragged card across all instances.
		/// </summary>
		private static DeckCardController dragged;
		/// <summary>
		/// Read only at the next render; the ShouldShow methods hide the panel at once, but passing
		/// true does not show it until the card is rendered again.
		/// </summary>
		private bool showCurrencyReq = true;
		private bool showQuantity = true;

		public void RenderCard(FrontendCardReference reference, bool isInDeck)
		{
			switch (reference.CardType)
			{
				case "hero":
					RenderHero(reference, isInDeck);
					break;
				case "tower":
					RenderTower(reference, isInDeck);
					break;
				default:
					RenderRegularCard(reference, isInDeck);
					break;
			}
		}

		public void RenderHero(FrontendCardReference reference, bool isInDeck)
		{
			Render(reference, isInDeck, Type.Hero);
		}

		public void RenderTower(FrontendCardReference reference, bool isInDeck)
		{
			Render(reference, isInDeck, Type.Tower);
		}

		public void RenderRegularCard(FrontendCardReference reference, bool isInDeck)
		{
			Render(reference, isInDeck, Type.Troop);
			// Only troops set the cost text; hero and tower renders leave it as it was.
			costText.text = reference.ElixirCost.ToString();
		}

		private void Render(FrontendCardReference reference, bool isInDeck, Type type)
		{
			cardReference = reference;
			this.isInDeck = isInDeck;
			cardType = type;

			cardImage.sprite = Resources.Load<Sprite>(reference.ImagePath);
			nameText.text = LocalisationManager.Instance.LookupString(reference.FriendlyName);
			// Level is zero-based, so Level 0 shows as "1".
			levelText.text = (reference.Level + 1).ToString();
			// At max level only the count shows. Otherwise it shows the count over the cards
			// needed, so 7 of 10 shows "7/10".
			quantityText.text = reference.isMaxLevel() ? reference.Qty.ToString() : reference.Qty + "/" + reference.NextLevelCardsNeeded;
			quantityPanel.SetActive(showQuantity && reference.isUnlocked);
			// Shown only for unlocked cards below max level that have enough copies: Qty 10 of 10
			// shows it, and Qty 9 hides it.
			currencyReqPanel.SetActive(showCurrencyReq && reference.isUnlocked && !reference.isMaxLevel() && reference.Qty >= reference.NextLevelCardsNeeded);
			newCardBadge.SetActive(reference.isNewCard);
			lockedOverlay.SetActive(!reference.isUnlocked);
		}

		public void SetWidth(float width)
		{
			((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}

		public void FlipCard()
		{
			cardBack.SetActive(false);
		}

		public void UnflipCard()
		{
			cardBack.SetActive(true);
		}

		public void MarkAsDropZone(bool dropZone)
		{
			// The dragged card never highlights itself, so a Drop onto it is ignored.
			dropZoneHighlight.SetActive(dropZone && dragged != this);
		}

		public void ShouldShowCardCurrencyReq(bool show)
		{
			showCurrencyReq = show;
			currencyReqPanel.SetActive(false);
		}

		public void ShouldShowCardQuantity(bool show)
		{
			showQuantity = show;
			quantityPanel.SetActive(false);
		}

		public void OnTap()
		{
			if (!Interactive || DontTap || cardReference == null || !cardReference.isUnlocked)
			{
				return;
			}
			AbstractPopupController popup;
			if (cardType == Type.Hero)
			{
				Deck_HeroStatsPopup heroPopup = Deck_HeroStatsPopup.Create(cardReference);
				if (heroPopup != null)
				{
					heroPopup.UpgradeAction += RaiseUpgraded;
				}
				popup = heroPopup;
			}
			else
			{
				Deck_CardStatsPopup cardPopup = Deck_CardStatsPopup.Create(cardReference, cardType == Type.Tower);
				if (cardPopup != null)
				{
					cardPopup.UpgradeAction += RaiseUpgraded;
				}
				popup = cardPopup;
			}
			// Create may return null; then no handler is attached and nothing is launched.
			if (popup != null)
			{
				PopupManager.LaunchPopup(popup);
			}
		}

		private void RaiseUpgraded()
		{
			if (UpgradeHandler != null)
			{
				UpgradeHandler();
			}
		}

		public void BeginDrag()
		{
			if (!Interactive || DontDrag || !cardReference.isUnlocked)
			{
				return;
			}
			dragged = this;
			if (OnDragBegin != null)
			{
				OnDragBegin(this);
			}
		}

		/// <summary>
		/// The dragged card was let go over this one: the two swap when this card is a drop zone.
		/// </summary>
		public void Drop()
		{
			DeckCardController source = dragged;
			// Needs an active drag from another card and a target already lit by
			// MarkAsDropZone(true).
			if (source == null || source == this || !dropZoneHighlight.activeSelf)
			{
				return;
			}
			// Ends the source's drag first, which clears the shared state and raises OnDragEnd
			// before the swap events fire.
			source.EndDrag();
			if (PreSwap != null)
			{
				PreSwap(source, this);
			}
			if (OnSwap != null)
			{
				OnSwap(source, this);
			}
		}

		public void EndDrag()
		{
			// Only the dragged card can end the drag, so a repeat call on it, or a call on any
			// other card, does nothing.
			if (dragged != this)
			{
				return;
			}
			dragged = null;
			if (OnDragEnd != null)
			{
				OnDragEnd(this);
			}
		}
	}
}
