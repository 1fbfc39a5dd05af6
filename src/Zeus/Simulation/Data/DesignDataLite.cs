/*
 * Builds an in-memory design database from one JSON document. Each section array (games, troops,
 * spells, towers, cards, obstacles, maps, heroes) is parsed into a per-type dictionary keyed by
 * Id, and most types are also appended to a flat list exposed through the All* properties.
 * SetDesignData must run before GetDatabaseEntry or IsValidCardId. The loading order matters,
 * because cards, obstacles and maps link against entries that are already in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Zeus.Simulation.Data {
	public class DesignDataLite : IDesignDataLite {
		
		private static readonly ILog logger = LogManager.GetLogger(typeof(DesignDataLite));
		/// <summary>
		/// Keyed by the exact type passed as T when loading. Each inner dictionary maps an entry's
		/// Id to its parsed object, so a later entry with a duplicate Id replaces the earlier one
		/// here while both stay in the matching list.
		/// </summary>
		private Dictionary<Type, Dictionary<int, JsonData>> database = new Dictionary<Type, Dictionary<int, JsonData>>();
		private List<CardData> allCards = new List<CardData>();
		private List<MapData> allMaps = new List<MapData>();
		private List<UnitData> allTroops = new List<UnitData>();
		private List<TowerData> allTowers = new List<TowerData>();
		private List<GameData> allGameConfigs = new List<GameData>();
		private List<HeroData> allHeros = new List<HeroData>();
		private List<SpellData> allSpells = new List<SpellData>();

		public DesignDataLite() {
		}

		public List<CardData> AllCards => allCards;

		public List<UnitData> AllTroops => allTroops;

		public List<TowerData> AllTowers => allTowers;

		public List<MapData> AllMaps => allMaps;

		public List<GameData> AllGameConfigs => allGameConfigs;

		public List<HeroData> AllHeroes => allHeros;

		public List<SpellData> AllSpells => allSpells;

		

		public void SetDesignData(WyrmTale.JSON designDataJson) {
			// Let's clear all these lists first
			allCards.Clear ();
			allMaps.Clear ();
			allGameConfigs.Clear ();
			allTroops.Clear ();
			allSpells.Clear ();
			allTowers.Clear ();
			allHeros.Clear ();

			this.LoadJsonDataIntoDatabase<GameData>(designDataJson, "games", () => new GameData(), (game) => { allGameConfigs.Add(game); });
			this.LoadJsonDataIntoDatabase<UnitData>(designDataJson, "troops", () => new UnitData(), (troop) => { allTroops.Add(troop); });
			this.LoadJsonDataIntoDatabase<SpellData>(designDataJson, "spells", () => new SpellData(), (spell) => { allSpells.Add(spell); });
			this.LoadJsonDataIntoDatabase<TowerData>(designDataJson, "towers", () => new TowerData(), (tower) => { allTowers.Add(tower); });
			// Each card links as soon as it is parsed, so it can only see types loaded above it
			// (games, troops, spells, towers), not obstacles, maps or heroes.
			this.LoadJsonDataIntoDatabase<CardData>(designDataJson, "cards", () => new CardData(), (card) => { allCards.Add(card); card.Link(database, Dravetor.Simulation.Simulation.TimeDeltaMillis); });
			// Obstacles are kept only in the database, so they are reachable through
			// GetDatabaseEntry<ObstacleData> but not through any list.
			this.LoadJsonDataIntoDatabase<ObstacleData>(designDataJson, "obstacles", () => new ObstacleData(), (obstacle) => obstacle.Link(database));

			this.LoadJsonDataIntoDatabase<MapData>(designDataJson, "maps", () => new MapData(), (map) => allMaps.Add(map));
			this.LoadJsonDataIntoDatabase<HeroData>(designDataJson, "heroes", () => new HeroData(), (hero) => AllHeroes.Add(hero));

			//Initialize MapData last, because of ResourceCounter configurations that depend
			//on game config data.
			for(int i = 0; i < allMaps.Count; i++)
			{
				allMaps[i].Link(database);
			}
		}

		/// <summary>
		/// Looks up by the exact type argument. Asking for a type that was never loaded logs an
		/// error and returns null, while a loaded type with an unknown id returns null without
		/// logging.
		/// </summary>
		public JsonDataType GetDatabaseEntry<JsonDataType>(int id) where JsonDataType : JsonData {
			Type dataType = typeof(JsonDataType);

			if(!database.ContainsKey(dataType)) {
				logger.Error("Tried to get Datatype from Design data thats not in " + dataType.Name);
				return null;
			}

			JsonData result;
			if(database[dataType].TryGetValue(id, out result))
				return result as JsonDataType;
			else
				return null;
		}

		public bool IsValidCardId(int cardId) {
			// The CardData dictionary is indexed directly rather than checked first, so this
			// throws if SetDesignData has not run yet.
			return database[typeof(CardData)].ContainsKey(cardId);
		}

		private void LoadJsonDataIntoDatabase<T>(WyrmTale.JSON json, string arrayName, Func<T> newDataModel, Action<T> onDeserialized) where T : JsonDataConfiguration {
			Type dataType = typeof(T);

			// Replaces any previous dictionary for T, so calling SetDesignData again discards the
			// old entries of that type.
			database[dataType] = new Dictionary<int, JsonData>();
			var jsonArray = json.ToArray<WyrmTale.JSON>(arrayName);
			for (int i = 0; i < jsonArray.Length; i++) {
				var constantData = newDataModel();
				constantData.FromJson(jsonArray[i]);

				database[dataType][constantData.Id] = constantData;
				if (onDeserialized != null) onDeserialized(constantData);
			}
		}
	}

}
