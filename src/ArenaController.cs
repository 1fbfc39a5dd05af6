/*
 * Holds the arena definitions loaded from the server's Arenas.JSON file and answers queries about
 * them against the current player profile. LoadData must run first; until its callback assigns the
 * list, GetArenas returns an empty array and the other lookups return null. GetArenas rewrites the
 * active, visible and available flags on the shared definition objects each time it is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ArenaController
{
    private static ArenaController instance;
    private List<ArenaDefinition> ArenaDefinitions;

    public ArenaController()
    {
    }

    public static ArenaController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ArenaController();
            }
            return instance;
        }
    }

    public int BootFileEnumerator()
    {
        return 1;
    }

    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("Arenas.JSON", (string data) => {
            // Runs when the file arrives and replaces the whole list; arrays returned earlier by
            // GetArenas still hold the old objects.
            ArenaDefinitions = EPSJson.ToObject<ArenaResponse>(data, EPSJson.JsonLib.LitJson).arenaDefinitions;
        });
    }

    public ArenaDefinition[] GetArenas()
    {
        if (this.ArenaDefinitions == null)
        {
            return new ArenaDefinition[0];
        }
        int rank = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank;
        bool hideTutorialArenas = Tutorial.TutorialController.Instance == null || !Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideNonTutorialArenas);
        foreach (ArenaDefinition arenaDefinition in this.ArenaDefinitions)
        {
            arenaDefinition.isActive = (arenaDefinition.rank <= rank);
            // When the tutorial controller exists and has HideNonTutorialArenas set, only tutorial
            // arenas are visible; otherwise every arena is.
            arenaDefinition.isVisible = (arenaDefinition.isTutorial || hideTutorialArenas);
            arenaDefinition.isAvailable = (!arenaDefinition.isTutorial || Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()));
        }
        return this.ArenaDefinitions.ToArray();
    }

    /// <summary>
    /// Relies on list order: keeps the last arena whose rank is at or below the player's and stops
    /// at the first one above it. With ranks 0, 2, 5 and player rank 3 it returns the rank-2 arena;
    /// it returns null if the first arena already exceeds the rank.
    /// </summary>
    public ArenaDefinition GetFurthestArena()
    {
        if (this.ArenaDefinitions == null)
        {
            return null;
        }
        int profileRank = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank;
        ArenaDefinition furthestArena = null;
        foreach (ArenaDefinition arena in this.ArenaDefinitions)
        {
            if (arena.rank <= profileRank)
            {
                furthestArena = arena;
            }
            else
            {
                break;
            }
        }
        return furthestArena;
    }

    public ArenaDefinition GetArenaById(int wagerLevel)
    {
        if (this.ArenaDefinitions == null)
        {
            return null;
        }
        foreach (ArenaDefinition def in this.ArenaDefinitions)
        {
            // Matches on the index field and returns the first hit.
            if (def.index == wagerLevel)
            {
                return def;
            }
        }
        return null;
    }

    [Serializable]
    private class ArenaResponse
    {
        public List<ArenaDefinition> arenaDefinitions;
    }

}

[Serializable]
public class ArenaDefinition
{
    public int index;
    public string name;
    public long wager;
    public long reward;
    public long trophyCost;
    public long trophyReward;
    public int rank;
    public int minTrophies;
    public bool isActive;
    public bool isAvailable;
    public bool isTutorial;
    public bool isVisible;
    public string[] cardsAvailable;
}
