using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One arena in the arena select carousel: its name, wager and reward, and a join button that is
/// only usable once the player's rank reaches the arena and they can pay its wager. While joining,
/// the cancel button takes the join button's place.
/// </summary>
public class ArenaItemController : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI wagerText;
    [SerializeField]
    private TextMeshProUGUI rewardText;
    [SerializeField]
    private Button joinButton;
    [SerializeField]
    private Button cancelButton;

    public event Action<ArenaDefinition> OnJoinButtonPressed;
    public event Action<ArenaDefinition> OnCancelButtonPressed;

    private ArenaDefinition arena;

    public void Render(ArenaDefinition definition, bool isUnlocked, bool canAfford)
    {
        arena = definition;
        nameText.text = definition.name;
        wagerText.text = definition.wager.ToString();
        rewardText.text = definition.reward.ToString();
        joinButton.interactable = isUnlocked && canAfford;
        ShowJoining(false);

        joinButton.onClick.AddListener(() =>
        {
            ShowJoining(true);
            if (OnJoinButtonPressed != null)
            {
                OnJoinButtonPressed(arena);
            }
        });
        cancelButton.onClick.AddListener(() =>
        {
            ShowJoining(false);
            if (OnCancelButtonPressed != null)
            {
                OnCancelButtonPressed(arena);
            }
        });
    }

    private void ShowJoining(bool joining)
    {
        joinButton.gameObject.SetActive(!joining);
        cancelButton.gameObject.SetActive(joining);
    }
}
