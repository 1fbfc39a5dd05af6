/*
 * Collects every asset path a match needs from both players' heroes and decks, then hands them to
 * the asset bundle manager in one batch. The hero, deck, spell, tower and troop walkers all add to
 * one shared path set. They recurse from spells and towers into the troops those spawn, and from
 * troops into the troops they spawn on death. Blue or red prefab variants are picked per side.
 * When loading succeeds, the returned dictionary becomes the prefab cache and each collected audio
 * prefab is instantiated. GetLoadedPrefab only finds entries after that callback has run.
 */
using System.Collections.Generic;
using System.Linq;
using Dravetor.Patterns;
using UnityEngine;
using Zeus.Simulation;
using CardData = Zeus.Simulation.CardData;
using Zeus.Simulation.Data;
using Zeus.Messaging;
using System;

namespace Zeus
{
	public class MatchViewPreloader
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MatchViewPreloader));

		/// <summary>
		/// A set, so a troop or audio prefab used by both decks is requested only once.
		/// </summary>
		private HashSet<string> assets                              = new HashSet<string>();
		private Dictionary<string, GameObject> loadedPrefabs        = new Dictionary<string, GameObject>();
		/// <summary>
		/// This is the subset of paths whose prefabs are instantiated on success rather than only
		/// cached.
		/// </summary>
		private HashSet<string> audioToInstantiate                  = new HashSet<string>();

		/// <summary>
		/// Returns null for a path that was not in the batch, or when it is called before loading
		/// has succeeded.
		/// </summary>
		public GameObject GetLoadedPrefab(string path)
		{
			GameObject prefab = null;
			if (loadedPrefabs.TryGetValue(path, out prefab))
			{
				return prefab;
			}

			return null;
		}

		/// <summary>
		/// isBlueDeck is true only for the side matching playersFaction. For example, if
		/// playersFaction is Player2, player 1's content loads "Red-" prefabs and player 2's loads
		/// "Blue-".
		/// </summary>
		public void Preload(Faction playersFaction, GameLaunchFlowController.GameManagerInfo info, IDesignDataLite designData, AssetBundleLoadingStatus status, IFlowStateMachine flowStateMachine)
		{
			PreloadHero(info.player1HeroId, info.player1HeroLevel, designData, playersFaction == Faction.Player1);
			PreloadHero(info.player2HeroId, info.player2HeroLevel, designData, playersFaction == Faction.Player2);

			PreloadDeck(info.player1Deck, designData, playersFaction == Faction.Player1);
			PreloadDeck(info.player2Deck, designData, playersFaction == Faction.Player2);

			PreloadAssets(status, flowStateMachine);
		}

		/// <summary>
		/// Each failure is logged and stops the walk, but paths added before it stay in the set.
		/// For example, the view and audio are still loaded when the spell lookup fails.
		/// </summary>
		private void PreloadHero(int heroID, int heroLevel, IDesignDataLite designData, bool isBlueDeck)
		{
			HeroData heroData = designData.AllHeroes.FirstOrDefault(x => x.Id == heroID);
			if (heroData == null)
			{
				logger.ErrorFormat("Failed to load Hero with id {0} because no hero data was found", heroID);
				return;
			}

			if (string.IsNullOrEmpty(heroData.ViewPrefab))
			{
				logger.ErrorFormat("Failed to load Hero with id {0} because no ViewPrefab was set", heroID);
				return;
			}

			if(isBlueDeck)
			{
				string path = "Assets/Art/Realtime/Heros/Prefabs/Blue-" + heroData.ViewPrefab + ".prefab";
				assets.Add(path);
			}
			else
			{
				string path = "Assets/Art/Realtime/Heros/Prefabs/Red-" + heroData.ViewPrefab + ".prefab";
				assets.Add(path);
			}

			if (!string.IsNullOrEmpty(heroData.AudioPrefab))
			{
				string audioPath = "Assets/Audio/Prefabs/" + heroData.AudioPrefab + ".prefab";
				assets.Add(audioPath);
				audioToInstantiate.Add(audioPath);
			}

			// EnableSpell is looked up as a card id, and that card's CardId is then used as the
			// key into the spell data.
			var heroCardData = designData.GetDatabaseEntry<CardData>(heroData.EnableSpell);
			if (heroCardData == null)
			{
				logger.ErrorFormat("Failed to load spell for Hero with ID {0} because spell with ID {1} was not found", heroID, heroData.EnableSpell);
				return;
			}
			var heroSpellData = designData.GetDatabaseEntry<SpellData>(heroCardData.CardId);
			if (heroSpellData == null)
			{
				logger.ErrorFormat("Failed to load spell for Hero with ID {0} because spell with ID {1} was not found", heroID, heroCardData.CardId);
				return;
			}
			PreloadSpell(designData, heroSpellData,heroLevel, isBlueDeck);
		}

		/// <summary>
		/// Only payload and summon spells lead on to a troop, looked up at the given level; a spell
		/// with neither adds nothing. An out-of-range level index is caught and logged, so the rest
		/// of the preload continues.
		/// </summary>
		private void PreloadSpell(IDesignDataLite designData, SpellData spell, int level, bool isBlueDeck)
		{
			try
			{
				UnitData unitData = null;
				if (spell[level].PayloadSpellData != null)
				{
					unitData = designData.AllTroops.FirstOrDefault(x => x.Id == spell[level].PayloadSpellData.TroopId);
					if (unitData == null)
					{
						logger.ErrorFormat("Failed to find troop with id: {0} in Payload Spell data", spell[level].PayloadSpellData.TroopId);
					}
					
				}
				else if (spell[level].SummonSpellData != null)
				{
					unitData = designData.AllTroops.FirstOrDefault(x => x.Id == spell[level].SummonSpellData.TroopId);
					if (unitData == null)
					{
						logger.ErrorFormat("Failed to find troop with id: {0} in Summon spell data.", spell[level].SummonSpellData.TroopId);
					}
				}
				else
				{
					return;
				}

				if (unitData != null)
				{
					PreloadTroop(designData, unitData, level, isBlueDeck);
				}
			}
			catch (IndexOutOfRangeException e)
			{
				logger.ErrorFormat("Failed to access level {0} for spell {2}", 1, spell.Id, e);
			}
		}

		private void PreloadTowerTop(TowerData towerData, int level, IDesignDataLite designData, bool isBlueDeck)
		{
			// The tower view path has no Blue- or Red- prefix, unlike heroes and troops.
			if (towerData.ViewPrefab3D != null)
			{
				assets.Add("Assets/Art/Realtime/Towers/Prefabs/" + towerData.ViewPrefab3D + ".prefab");
			}
			else
			{
				logger.Error("Found tower with no view prefab assigned: " + towerData);
			}

			if (!string.IsNullOrEmpty(towerData.AudioPrefab))
			{
				string audioPath = "Assets/Audio/Prefabs/" + towerData.AudioPrefab + ".prefab";
				assets.Add(audioPath);
				audioToInstantiate.Add(audioPath);
			}

			// The level indexes per-level tower data; a tower with a spawn component also preloads
			// the spawned troop at that same level.
			var spawnTroopComponent = towerData[level].SpawnTroopComponentData;
			if (spawnTroopComponent != null)
			{
				var troopID = spawnTroopComponent.TroopId;
				var unitData = designData.GetDatabaseEntry<UnitData>(troopID);
				if (unitData == null)
				{
					logger.ErrorFormat("Failed to load troop data for ID {0}", troopID);
					return;
				}
				PreloadTroop(designData, unitData, level, isBlueDeck);
			}
		}

		/// <summary>
		/// Cards whose type is not troop, tower or targeted spell are skipped without a log entry.
		/// </summary>
		private void PreloadDeck(CardReference[] cardsToLoad, IDesignDataLite designData, bool isBlueDeck)
		{
			logger.Debug("PreloadDeck() - Windows");
			foreach (var cardRef in cardsToLoad)
			{
				var cardData = designData.GetDatabaseEntry<CardData>(cardRef.Id);
				if (cardData == null)
				{
					logger.Error("Failed to preload card cause no definition was found: " + cardRef.Id);
					continue;
				}

				if (cardData.CardType == CardData.Type.Troop)
				{
					var unitData = designData.GetDatabaseEntry<UnitData>(cardData.CardId);
					PreloadTroop(designData, unitData, cardRef.Level, isBlueDeck);
				}
				else if (cardData.CardType == CardData.Type.Tower)
				{
					var towerData = designData.GetDatabaseEntry<TowerData>(cardData.CardId);
					PreloadTowerTop(towerData, cardRef.Level, designData, isBlueDeck);
				}
				else if (cardData.CardType == CardData.Type.TargetedSpell)
				{
					var spellData = designData.GetDatabaseEntry<SpellData>(cardData.CardId);
					PreloadSpell(designData, spellData, cardRef.Level, isBlueDeck);
				}
			}
		}

		/// <summary>
		/// Adds the troop's audio and view, then follows its death-spawn troop, recursing at the
		/// same level. The view folder is chosen from the quality setting at call time.
		/// </summary>
		private void PreloadTroop(IDesignDataLite designData, UnitData unitData, int level, bool isBlueDeck)
		{
			if (!string.IsNullOrEmpty(unitData.AudioPrefab))
			{
				string audioPath = "Assets/Audio/Prefabs/" + unitData.AudioPrefab + ".prefab";
				assets.Add(audioPath);
				audioToInstantiate.Add(audioPath);
			}

			string artPath = QualityManager.Instance.IsHD ? "HD" : "SD";
			if (!string.IsNullOrEmpty(unitData.ViewPrefab))
			{
				if (isBlueDeck)
				{
					// For example, ViewPrefab "Knight" in HD on the blue side gives
					// Assets/Art/Units/HD/Prefabs/Blue-Knight.prefab.
					string path = "Assets/Art/Units/" + artPath + "/Prefabs/Blue-" + unitData.ViewPrefab + ".prefab";
					assets.Add(path);
				}
				else
				{
					string path = "Assets/Art/Units/" + artPath + "/Prefabs/Red-" + unitData.ViewPrefab + ".prefab";
					assets.Add(path);
				}
			}

			if (unitData[level].DeathAction == typeof(DeathActionSpawnTroop))
			{
				if (unitData[level].DeathActionSpawnTroop == null)
				{
					logger.ErrorFormat("Failed to load troop data for ID {0} because no death Action data is set", unitData.Id);
					return;
				}
				var troopID = unitData[level].DeathActionSpawnTroop.TroopId;
				var spawnedTroopData = designData.GetDatabaseEntry<UnitData>(troopID);
				if (spawnedTroopData == null)
				{
					logger.ErrorFormat("Failed to load death action troop data for ID {0}", troopID);
					return;
				}
				PreloadTroop(designData, spawnedTroopData, level, isBlueDeck);
			}
		}

		private void PreloadAssets(AssetBundleLoadingStatus status, IFlowStateMachine flowStateMachine)
		{
			// The path list is copied to an array before the load is requested, and the success
			// callback is registered before LoadAssets is called.
			string[] assetsToLoad = assets.ToArray();

			status.RegisterOnSuccess((prefabs) =>
			{
				// The whole cache is replaced by the loaded dictionary, which is keyed by the same
				// paths that were requested.
				loadedPrefabs = prefabs;

				foreach (string audioToLoad in audioToInstantiate)
				{
					GameObject audioGO = null;
					// Audio paths missing from the result are skipped without a log entry.
					if (prefabs.TryGetValue(audioToLoad, out audioGO))
					{
						UnityEngine.Object.Instantiate(audioGO);
					}
				}
			});

			UnitySingleton<AssetBundleManager>.Instance.LoadAssets(assetsToLoad, status);
		}
	}
}
