/*
 * Shows an overlay marking where the player may not place a card, picked from four prefabs. Show
 * stores the placement type, faction and spawn rules and clears the overlay. Update then
 * re-evaluates every frame which enemy lanes are available and switches the state to match.
 */
using UnityEngine;
using Zeus;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;

public class UnplayableArea : MonoBehaviour
{
    [SerializeField]
    private GameObject NoneBlocked;

    [SerializeField]
    private GameObject AllBlocked ;

    [SerializeField]
    private GameObject TopBlocked;

    [SerializeField]
    private GameObject BottomBlocked;

    private GameObject currentPrefab;
    private SpawnRulesData.PlacementType placementType;
    private Faction playersFaction;
    private SpawnRules spawnRules;

    private enum State
    {
        Hide, None, Top, Bottom, All,
    }

    private State currentState = State.Hide;

    public void Show(SpawnRulesData.PlacementType placementType, Faction playersFaction, SpawnRules spawnRules)
    {

        this.placementType = placementType;
        this.playersFaction = playersFaction;
        this.spawnRules = spawnRules;

        // Clearing here drops any overlay left from a previous card; the next Update picks the
        // right one.
        SwitchState(State.Hide);
     
    }

    private void Update()
    {
        // Placement types not listed here leave the current overlay as it is.
        switch (placementType)
        {
            case SpawnRulesData.PlacementType.Anywhere:
            case SpawnRulesData.PlacementType.SpawnAnywhere:
                {
                    SwitchState(State.Hide);
                }
                break;
            case SpawnRulesData.PlacementType.SpawnInTerritory:
                {
                    var topLaneIsFriendlyTerritory = spawnRules.IsEnemyTopLaneAvailable(playersFaction);
                    var bottomLaneIsFriendlyTerritory = spawnRules.IsEnemyBottomLaneAvailable(playersFaction);

                    // Both enemy lanes available means nothing is blocked; if only the top is
                    // available the bottom is blocked, if only the bottom is available the top is
                    // blocked, and if neither is available everything is blocked.
                    if (topLaneIsFriendlyTerritory && bottomLaneIsFriendlyTerritory)
                    {
                        SwitchState(State.None);
                    }
                    else if (topLaneIsFriendlyTerritory)
                    {
                        SwitchState(State.Bottom);
                    }
                    else if (bottomLaneIsFriendlyTerritory)
                    {
                        SwitchState(State.Top);
                    }
                    else
                    {
                        SwitchState(State.All);
                    }
                }
                break;
        }
    }

    private void SwitchState(State state)
    {
        // Returning early on an unchanged state keeps the per-frame Update from destroying and
        // recreating the same prefab.
        if (this.currentState == state)
            return;

        currentState = state;

        switch (state)
        {
            case State.Hide:
                {
                    ShowGameObject(null);
                }
                break;
            case State.All:
                {
                    ShowGameObject(AllBlocked);
                }
                break;
            case State.Top:
                {
                    ShowGameObject(TopBlocked);
                }
                break;
            case State.Bottom:
                {
                    ShowGameObject(BottomBlocked);
                }
                break;
            case State.None:
                {
                    ShowGameObject(NoneBlocked);
                }
                break;
        }
    }


    private void ShowGameObject(GameObject go)
    {
        // The previous instance is destroyed first, so at most one overlay exists at a time; a
        // null argument just clears it.
        if (currentPrefab != null)
        {
            Destroy(currentPrefab);
            currentPrefab = null;
        }

        if (go != null)
        {
            currentPrefab = Instantiate(go, transform, false);
            currentPrefab.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
    }

}
