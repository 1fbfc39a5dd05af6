/*
 * A card button in the play hand that copies a CardData into its properties, switches between
 * icon, full-detail and recharge displays, and raises events for selection, drag, deselection,
 * recharge end, iconizing and cleanup. Init must supply the design data before SetCardInfo handles
 * a targeted spell. While the button is in the Recharge form, click, drag and deselect stop
 * raising their events and readiness shows no filter. SetForm is where the form changes;
 * OnBeginDrag changes visuals without changing the form.
 */
using System;
using DG.Tweening;
using log4net;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;
using Zeus.Simulation.Data;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(RectTransform))]
public class UnitSelectionButton : MonoBehaviour, ICardDragCanceller
{
	private static ILog logger = LogManager.GetLogger(typeof(UnitSelectionButton));

	public Image timerImage;
	public GameObject timerGroup;

	public Text costText;
	public GameObject costSection;

	public Image readinessFilter;
	public Image selectionMarker;

	public event Action<int, UnitSelectionButton> onCardSelected;
	public event Action<int, UnitSelectionButton> onCardDragBegun;
	public event Action<int> onCardCancelled;
	public event Action<UnitSelectionButton> onCardDeselected;
	public event Action<UnitSelectionButton> onRechargeEnded;
	public event Action<UnitSelectionButton> onCleanUp;
	public event Action<UnitSelectionButton> onIconized;

	public int CardId { get; private set; }

	public enum AbilityType
	{
		CardAbility,
		HeroSpellAbility,
		HeroSpawnAbility
	}

	public enum InformationForm
	{
		Icon,
		FullDetail,
		Recharge
	}

	private bool cancellable = false;
	private int cardCost;
	
	private Image cardImage;

	private bool hasSecondaryInformation;

	public InformationForm currentForm { get; private set; }
	public InformationForm Form
	{
		get { return currentForm; }
	}
	public CardData.Type CardType { get; private set; }
	public int TroopCount { get; private set; }
	public Zeus.Messaging.Faction PlayerFaction { get; set; }
	public float CardDrawTime { get; private set; }
	public int CardLevel { get; private set; }
	public Zeus.SpawnRulesData.PlacementType PlacementType { get; private set; }
	public AbilityType PlayableAbilityType { get; private set; }
	public int TroopId { get; private set; }
	public GridVector Range1 { get; private set; }
	public GridVector Range2 { get; private set; }

	private IDesignDataLite designData;

	void Awake()
	{
		cardImage = GetComponent<Image>();
	}

	public void Init(IDesignDataLite data)
	{
		designData = data;
	}

	public void SetCardInfo(CardData cardData, int cardLevel, bool useImage)
	{
		CardId = cardData.Id;
		CardLevel = cardLevel;
		CardType = cardData.CardType;
		cardCost = cardData.Cost;
		// Recorded with unscaled time, so pausing or slowing timeScale does not affect it.
		CardDrawTime = Time.unscaledTime;
		// Stays -1 unless the card type handled below supplies a troop.
		TroopId = -1;
		TroopCount = cardData.SpawnAmount;
		Range1 = cardData.Range1;
		Range2 = cardData.Range2;
		PlacementType = cardData.PlacementRule;

		if (useImage)
		{
			if (cardImage == null)
			{
				cardImage = GetComponent<Image>();
			}
			// The sprite path uses the card name with spaces replaced, e.g. "Fire Ball" loads
			// "Cards/Fire_Ball"; a missing sprite falls back to "Cards/CardFallback".
			Sprite tempSprite = Resources.Load<Sprite>("Cards/" + cardData.Name.Replace(' ', '_'));
			cardImage.sprite = (tempSprite == null ? Resources.Load<Sprite>("Cards/CardFallback") : tempSprite);
		}

		if (costText)
		{
			costText.text = cardData.Cost.ToString();
		}

		switch (cardData.CardType)
		{
			case CardData.Type.Troop:
				TroopId = cardData.CardId;
				PlayableAbilityType = AbilityType.CardAbility;
				break;
			case CardData.Type.TargetedSpell:
				// Needs designData from Init; spell levels are indexed directly by cardLevel.
				SpellData spellData = designData.GetDatabaseEntry<SpellData>(cardData.CardId);
				if (spellData != null)
				{
					SpellData.SpellLevelData  spellLevelData = spellData.Levels[cardLevel];
					Type innerSpellType = spellLevelData.Type;
					// Image-backed buttons are played as cards; imageless ones become hero spells,
					// or hero spawns when the spell summons a troop.
					AbilityType abilityType = useImage ? AbilityType.CardAbility : AbilityType.HeroSpellAbility;
					if (innerSpellType == typeof(SummonSpell))
					{
						TroopId = spellLevelData.SummonSpellData.TroopId;
						if (!useImage)
						{
							abilityType = AbilityType.HeroSpawnAbility;
						}
					}
					else if (innerSpellType == typeof(PayloadSpell))
					{
						// A payload spell only gets a troop id when its spawn amount is non-zero.
						if (Math.Abs(TroopCount) > 0)
						{
							TroopId = spellLevelData.PayloadSpellData.TroopId;
						}
					}
					PlayableAbilityType = abilityType;
				}
				else
				{
					logger.Error("Unable to find spell data");
				}
				break;
		}
	}

	public void SetRechargeFillAmount(float amount)
	{
		if (timerImage)
		{
			timerImage.fillAmount = amount;
		}
	}

	public void OnDeselect()
	{
		if (cardImage)
		{
			cardImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		// Events are withheld while recharging, so a spent slot cannot be deselected, dragged or
		// selected.
		if (onCardDeselected != null && currentForm != InformationForm.Recharge)
		{
			onCardDeselected.Invoke(this);
		}
	}

	public void OnBeginDrag()
	{
		if (onCardDragBegun != null && currentForm != InformationForm.Recharge)
		{
			onCardDragBegun.Invoke(CardId, this);
		}

		// Only card abilities switch to the recharge look on drag: marker hidden, timer shown
		// empty, cost hidden and card image fully transparent, while currentForm is left
		// unchanged.
		if (PlayableAbilityType == AbilityType.CardAbility)
		{
			if (selectionMarker != null)
			{
				selectionMarker.gameObject.SetActive(false);
			}
			if (timerGroup)
			{
				timerGroup.SetActive(true);
			}
			if (costSection)
			{
				costSection.SetActive(false);
			}
			if (timerImage)
			{
				timerImage.fillAmount = 0f;
			}
			if (cardImage)
			{
				cardImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}
		}
	}

	public void OnClick()
	{
		if (cardImage)
		{
			cardImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		if (onCardSelected != null && currentForm != InformationForm.Recharge)
		{
			onCardSelected.Invoke(CardId, this);
		}
	}

	public bool AwaitingHeroPowerResponse { get; set; }

	/// <summary>
	/// Clears the pending flag and raises onRechargeEnded whatever the current form.
	/// </summary>
	public void HandleHeroPowerResponse()
	{
		AwaitingHeroPowerResponse = false;
		if (onRechargeEnded != null)
		{
			onRechargeEnded.Invoke(this);
		}
	}

	

	public void SetForm(InformationForm form)
	{
		if (cardImage == null)
		{
			logger.Error("cardImage in " + name + " is null.");
		}

		if (cardImage != null)
		{
			cardImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		
		// onRechargeEnded fires before currentForm is updated, so handlers still see Recharge as
		// the form.
		if (currentForm == InformationForm.Recharge && form != InformationForm.Recharge)
		{
			if (onRechargeEnded != null)
			{
				onRechargeEnded.Invoke(this);
			}
		}
		currentForm = form;

		switch (form)
		{
			case InformationForm.Icon:
				// onIconized runs after currentForm has been set to Icon.
				if (onIconized != null)
				{
					onIconized.Invoke(this);
				}
				if (selectionMarker != null)
				{
					selectionMarker.gameObject.SetActive(false);
				}
				if (timerGroup)
				{
					timerGroup.SetActive(false);
				}
				if (costSection)
				{
					costSection.SetActive(true);
				}
				break;
			case InformationForm.FullDetail:
				if (selectionMarker != null)
				{
					selectionMarker.gameObject.SetActive(true);
				}
				if (timerGroup)
				{
					timerGroup.SetActive(false);
				}
				if (costSection)
				{
					costSection.SetActive(true);
				}
				break;
			case InformationForm.Recharge:
				// A recharging slot holds no card, so CardId becomes -1.
				CardId = -1;
				if (selectionMarker != null)
				{
					selectionMarker.gameObject.SetActive(false);
				}
				if (timerGroup)
				{
					timerGroup.SetActive(true);
				}
				if (costSection)
				{
					costSection.SetActive(false);
				}
				if (timerImage)
				{
					timerImage.fillAmount = 0f;
				}
				break;
		}

		// Every form change resets the scale to 1.
		RectTransform rt = GetComponent<RectTransform>();
		rt.localScale = new Vector3(1f, 1f, 1f);
	}

	public void UpdateReadiness(float totalCurrency)
	{
		// E.g. 3 currency against a cost of 5 gives ratio 0.6 and a filter fill of 0.4.
		SetReadiness(totalCurrency / (float)cardCost);
	}

	public void SetReadiness(float ratio)
	{
		if(readinessFilter == null)
		{
			return;
		}

		if (currentForm == InformationForm.Recharge)
		{
			readinessFilter.fillAmount = 0f;
		}
		else
		{
			// A ratio at or above 1 yields zero or less, which Image clamps to an empty filter.
			readinessFilter.fillAmount = 1 - ratio;
		}
	}

	public void CleanUp()
	{
		if (onCleanUp != null)
		{
			onCleanUp(this);
		}
	}

	public bool ShouldCancel(int cardId)
	{
		// Reports true for any card id.
		return true;
	}
}
