using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One arena in the arena select carousel: its title, wager and reward, and the join button, which
/// is open only when the player's rank and gold reach the arena's.
/// </summary>
public class ArenaItemController : MonoBehaviour
{
	[SerializeField]
	private Image arenaTitle;
	[SerializeField]
	private TextMeshProUGUI wagerText;
	[SerializeField]
	private TextMeshProUGUI rewardText;
	[SerializeField]
	private Button joinButton;
	[SerializeField]
	private GameObject lockedOverlay;

	private ArenaDefinition arena;

	public event Action<ArenaDefinition> OnJoinButtonPressed;
	public event Action<ArenaDefinition> OnCancelButtonPressed;

	public void Render(ArenaDefinition definition, bool rankOk, bool goldOk)
	{
		arena = definition;
		arenaTitle.sprite = Resources.Load<Sprite>("ArenaNames/Arena" + definition.index + "Title");
		wagerText.text = definition.wager.ToString("G");
		rewardText.text = definition.reward.ToString("G");
		joinButton.interactable = rankOk && goldOk;
		lockedOverlay.SetActive(!rankOk);
	}

	public void JoinButtonPressed()
	{
		if (OnJoinButtonPressed != null)
		{
			OnJoinButtonPressed(arena);
		}
	}

	public void CancelButtonPressed()
	{
		if (OnCancelButtonPressed != null)
		{
			OnCancelButtonPressed(arena);
		}
	}
}
