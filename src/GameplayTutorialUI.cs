/*
 * Holds the tutorial overlays used during gameplay: it toggles the card and hero-power button
 * guard objects, the card-cost and elixir-pool highlights and a message object, and places
 * objective markers at given positions. Character dialogue is forwarded to a
 * TutorialCharacterAndText created from a prefab link in Initialise, which must run first or those
 * calls do nothing. ShowGameObjectives remembers each placed marker by key so that DisableMarker
 * can hide it later.
 */
using EPS;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameplayTutorialUI : MonoBehaviour
{
    [SerializeField]
    private PrefabLink CharacterTextObjectLink;
    /// <summary>
    /// Stays null until Initialise runs with a link set; while it is null the character-text
    /// methods do nothing.
    /// </summary>
    private TutorialCharacterAndText CharacterTextObject;

    [SerializeField]
    private Transform[] markers;
    [SerializeField]
    private GameObject cardButtonGuard;
    [SerializeField]
    private GameObject cardCostHighlight;
    [SerializeField]
    private GameObject poolHighlight;
    [SerializeField]
    private GameObject destroyTowersMessageObject;
    [SerializeField]
    private GameObject heroPowerButtonGuard;

    private string pendingText;

    /// <summary>
    /// Filled by ShowGameObjectives; a repeated key overwrites the earlier marker, and entries are
    /// never removed.
    /// </summary>
    private Dictionary<int, Transform> idToMarker = new Dictionary<int, Transform>();

    public void Initialise()
    {
        if (CharacterTextObjectLink != null)
        {
            CharacterTextObject = CharacterTextObjectLink.GetPrefabInstance().GetComponent<TutorialCharacterAndText>();

            // The instance starts hidden; ShowCharacterText on it activates it again on first use.
            CharacterTextObject.gameObject.SetActive(false);
        }
    }

    public void ShowCharacterText(string text, bool playIntro = false)
    {
        if (CharacterTextObject != null)
        {
            CharacterTextObject.ShowCharacterText(text, playIntro);
        }
    }

    public void TriggerCharacterAndTextOutro()
    {
        if (CharacterTextObject != null)
        {
            CharacterTextObject.TriggerCharacterAndTextOutro();
        }
    }


    public void ShowGameObjectives(Dictionary<int, Vector3> positionsDictionary)
    {
        // Markers are used in the dictionary's enumeration order, so markers must have at least as
        // many entries as positionsDictionary, or markers[i] goes out of range.
        int i = 0;
        foreach (var kvp in positionsDictionary)
        {
            var p = kvp.Value;
            markers[i].position = p;
            idToMarker[kvp.Key] = markers[i];
            markers[i].gameObject.SetActive(true);
            ++i;
        }
    }

    public void HideGameObjectives()
    {
        foreach (var marker in markers)
        {
            // Fades every marker in the array, including ones ShowGameObjectives never placed;
            // each marker needs a FadingImageOnCurve component.
            var fade = marker.GetComponent<FadingImageOnCurve>();
            fade.Play();
        }
    }

    public void DisableMarker(int towerId, int plotId)
    {
        // Looks up by plotId only; an id never passed to ShowGameObjectives is ignored.
        if (idToMarker.ContainsKey(plotId))
            idToMarker[plotId].gameObject.SetActive(false);
    }

    public void ShowDestroyTowersMessage()
    {
        destroyTowersMessageObject.SetActive(true);
    }

    public void ShowFadingMessage(string message)
    {
        // Activates the message object's parent rather than the object itself, and reuses its text
        // component, so this shares that object with ShowDestroyTowersMessage.
        destroyTowersMessageObject.transform.parent.gameObject.SetActive(true);
        destroyTowersMessageObject.GetComponent<TextMeshProUGUI>().text = message;
    }

    public void EnableCardButtonGuard()
    {
        cardButtonGuard.SetActive(true);
    }

    public void DisableCardButtonGuard()
    {
        cardButtonGuard.SetActive(false);
    }

    public void EnableHeroPowerButtonGuard()
    {
        heroPowerButtonGuard.SetActive(true);
    }

    public void DisableHeroPowerButtonGuard()
    {
        heroPowerButtonGuard.SetActive(false);
    }

    public GameObject ShowCardCostHighlight()
    {
        cardCostHighlight.SetActive(true);
        return cardCostHighlight;
    }

    public void HideCardCostHighlight()
    {
        cardCostHighlight.SetActive(false);
    }

    public GameObject ShowElixirPoolHighlight()
    {
        poolHighlight.SetActive(true);
        return poolHighlight;
    }

    public void HideElixirPoolHighlight()
    {
        poolHighlight.SetActive(false);
    }
}
