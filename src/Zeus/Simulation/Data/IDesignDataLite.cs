using System.Collections.Generic;
using UnityEngine;

namespace Zeus.Simulation.Data
{
    /// <summary>
    /// The database interface
    /// </summary>
    public interface IDesignDataLite
    {
        /// <summary>
        /// Each list holds one category of design data, loaded through SetDesignData.
        /// </summary>
        List<CardData> AllCards { get; }
        List<MapData> AllMaps { get; }
        List<GameData> AllGameConfigs { get; }
        List<TowerData> AllTowers { get; }
        List<UnitData> AllTroops { get; }
        List<HeroData> AllHeroes { get; }
        List<SpellData> AllSpells { get; }

        /// <summary>
        /// Replaces the design data from a parsed JSON document.
        /// </summary>
        void SetDesignData(WyrmTale.JSON designDataJson);

        /// <summary>
        /// Returns a data entry in casted as the jsonData type
        /// </summary>
        /// <typeparam name="JsonDataType">The type to cast to</typeparam>
        /// <param name="id">The id of the entry</param>
        /// <returns>The target entry casted as the JsonDataType</returns>
        JsonDataType GetDatabaseEntry<JsonDataType>(int id) where JsonDataType : JsonData;

        /// <summary>
        /// Checks a card id before it is used to look up card data.
        /// </summary>
        bool IsValidCardId(int cardId);
    }
}
