/*
 * Runs a two-faction battle on a 1000-unit field. It turns queued action commands into troop
 * spawns, targeted spells and card returns, and resolves combat on every update. Setup has a fixed
 * order. Reset must come before CreateLevel, because Reset replaces the state that CreateLevel
 * fills. SetPlayerHeroes must come before CreateLevel, which picks maps by hero id. SpawnInitial
 * needs the plots CreateLevel created. All game objects live in the shared ZeusGameState, while
 * the objective positions, spawnRules and the random table belong to this instance and survive
 * resets. When a combat listener is set, every visible change is reported to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using Zeus.Simulation.Navigation;
using ZeusServer.ZeusSimulation.Navigation;
using ZeusServer.GameServer;
using ZeusServer.GameServer.Sockets;

namespace Zeus.Simulation
{
    public class ZeusSimulation : Dravetor.Simulation.Simulation
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusSimulation));

        /// <summary>
        /// Result codes returned by SpawnTroops and SpawnTower. Only SpawnTower produces the two
        /// invalid-placement values.
        /// </summary>
        public enum ActionResponse
        {
            Okay, NoTargetFound, UnknownCard, WrongCardType, Error, InvalidPlacementOnUnknownPlot, InvalidPlacementOnOccupiedPlot
        }
        /// <summary>
        /// Six regions produced by GetZone and compared by BeelineAttacksAllowed and
        /// NavMapReversalAllowed: two rows, each split into Player1 side, bridge and Player2 side.
        /// </summary>
        public enum Zone { UpperPlayer1, LowerPlayer1, UpperBridge, LowerBridge, UpperPlayer2, LowerPlayer2 };

        /// <summary>
        /// Field width. It gives Player2's baseline x of 999, the tile size of 1 in
        /// CreateObstacleMap and the default spell origin y of 250.
        /// </summary>
        public static readonly int playingFieldSize = 1000;

        public enum SpawnTroopParameter
        {
            /// <summary>
            /// Keys into ActionCommand.parameters, counting up from 3: CardId 3, Quantity 4,
            /// PositionX 5, PositionY 6, DrawCardOnSpawn 7, TroopId 8. PerformSpawnTroopAction
            /// reads the first four.
            /// </summary>
            CardId = 3, Quantity, PositionX, PositionY, DrawCardOnSpawn, TroopId     
        }

        public enum SpawnTowerParameter
        {
            /// <summary>
            /// Keys count up from 3: towerId 3, PositionX 4, PositionY 5, PlotId 6.
            /// </summary>
            towerId = 3, PositionX, PositionY, PlotId
        }

        public enum CastTargetedSpellParameter
        {
            /// <summary>
            /// Keys count up from 3: CardId 3, PositionX 4, PositionY 5, SourceId 6, DrawCard 7,
            /// SpellLevel 8.
            /// </summary>
            CardId = 3, PositionX, PositionY, SourceId, DrawCard, SpellLevel
        }

        public enum ReturnCardToDeckParameter
        {
            CardId = 3
        }

        public enum GameOverState { Faction1Wins, Faction2Wins, Draw, ForcedByServer, StillRunning }

        /// <summary>
        /// Values are compared against ActionCommand.commandCode in OnPerformedAction after a cast
        /// to this enum.
        /// </summary>
        private enum ZeusAction
        {
            SpawnTroop = 2,
            SpawnTower = 5,
            CastTargetedSpell = 6,
            ReturnCardToDeck = 7
        }


        /// <summary>
        /// Source of every GameData, UnitData, CardData, SpellData, TowerData, ObstacleData, hero
        /// and map lookup.
        /// </summary>
        private readonly Data.IDesignDataLite designData;

        /// <summary>
        /// Replaced wholesale by CreateNewState and SetGameState, so nothing should keep a
        /// reference to an older state object.
        /// </summary>
        private ZeusGameState state;
        private ICombatEventListener combatListener;
        /// <summary>
        /// Table of 100 values filled once in the constructor. Both factions read from it, each
        /// through its own RandomIndex, so one faction's draws never move the other's position in
        /// the table.
        /// </summary>
        private int[] randomNumbers;

        private readonly CombatResolver combatResolver = new CombatResolver();

        /// <summary>
        /// Scratch list reused by SpawnTroops to post-process the troops of one call. It is empty
        /// between calls.
        /// </summary>
        private readonly List<SimTroop> troopBuffer = new List<SimTroop>();

        /// <summary>
        /// Maps an attacking faction to the positions it navigates toward, meaning the enemy's
        /// objective obstacles. CreateObstacleMap fills it, OnTowerDeath shrinks it and
        /// GenerateNavMaps turns it into heat maps.
        /// </summary>
        private readonly Dictionary<Faction, List<GridVector>> factionToObjectivePositions = new Dictionary<Faction, List<GridVector>>();
        /// <summary>
        /// Shared definer passed to all four heat-map generations.
        /// </summary>
        private readonly INavMapDefiner mapDefiner = new DiagonalMapDefiner();

        /// <summary>
        /// Told about each tower placed in SpawnInitial and each tower death reported by
        /// combatResolver. GetSpawnRules exposes it to callers.
        /// </summary>
        private readonly SpawnRules spawnRules = new SpawnRules();

        /// <summary>
        /// Key of the GameData entry, read again on every Reset, state creation and nav-map build.
        /// </summary>
        private readonly int gameDataID;

        /// <summary>
        /// Set by SetPlayerHeroes. CreateLevel uses it both to find the HeroData and as the index
        /// into designData.AllMaps.
        /// </summary>
        public int Player1HeroId
        {
            get;
            set;
        }


        public int Player2HeroId
        {
            get;
            set;
        }

        public ZeusSimulation(Zeus.Simulation.Data.IDesignDataLite designData, int gameDataID)
        {
            this.designData = designData;
            this.gameDataID = gameDataID;

            // designData and gameDataID are assigned first because CreateNewState reads both. The
            // random table is built once and survives later Reset calls.
            GenerateRandomNumbers();
            CreateNewState();
            RegisterCallbacks();
        }

        private void RegisterCallbacks()
        {
            // combatResolver is a readonly field created with the instance, so this single
            // subscription stays valid across every Reset.
            combatResolver.onTowerDeath += OnTowerDeath;
        }

        /// <summary>
        /// Objective lists are keyed by the attacking faction, so the dead tower's position is
        /// removed from its enemy's list. The lookup throws KeyNotFoundException if CreateLevel has
        /// not yet filled that entry.
        /// </summary>
        private void OnTowerDeath(GridVector position, Faction towerFaction, ObstacleData.Type obstacleType)
        {
            //Remove position of tower from objectives
            List<GridVector> objectives = factionToObjectivePositions[towerFaction.Enemy()];
            if (objectives.Contains(position))
            {
                // Removes only the first equal position. A second objective at the same
                // coordinates would stay in the list.
                objectives.Remove(position);
            }

            // spawnRules is notified for every tower death, whether or not the position was an
            // objective.
            spawnRules.NotifyTowerDied(towerFaction, obstacleType);
        }

        /// <summary>
        /// Builds a fresh state at time code 0 with an empty command list and command index 0,
        /// seeded from the configured GameData.
        /// </summary>
        private void CreateNewState()
        {
            GameData gameData = designData.GetDatabaseEntry<GameData>(gameDataID);

            state = new ZeusGameState(
                timeCode: 0,
                commands: new List<ActionCommand>(),
                commandIndex: 0,
                gameSetup: gameData
                );

            // Hack
            FactionData player1 = state.GetFaction(Faction.Player1);
            FactionData player2 = state.GetFaction(Faction.Player2);
            // Player1's baseline is the left edge (x 0) and Player2's is the right edge (x 999).
            // GetSpellOriginPosition uses these as fallback spell origins.
            player1.BaseLineX = 0;
            player2.BaseLineX = playingFieldSize - 1;
        }

        public override void Reset()
        {
            // The base reset runs before the state is replaced. After this method, anything
            // CreateLevel or SpawnInitial put into the old state is gone.
            base.Reset();

            GameData gameData = designData.GetDatabaseEntry<GameData>(gameDataID);

            CreateNewState();
            // The game is marked started on the new state before the factions get their starting
            // health, currency and cleared plots.
            state.NotifyGameStarted();
            ResetFaction(Faction.Player1, gameData.StartingHealth, gameData.StartingCardCurrency);
            ResetFaction(Faction.Player2, gameData.StartingHealth, gameData.StartingCardCurrency);
        }

        public void CreateLevel(ZeusMatchProperties properties)
        {
            // Find returns null when no hero has the id. CreateObstacleMap would then fail as soon
            // as it reaches a front or back tower plot.
            HeroData player1HeroData = designData.AllHeroes.Find(x => x.Id == Player1HeroId);
            HeroData player2HeroData = designData.AllHeroes.Find(x => x.Id == Player2HeroId);

            // Each faction's obstacles come from the map indexed by that faction's hero id, and
            // only the obstacles owned by that faction are taken from it.
            CreateObstacleMap(designData.AllMaps[Player1HeroId].ObstacleItems, Faction.Player1, player1HeroData, properties);
            CreateObstacleMap(designData.AllMaps[Player2HeroId].ObstacleItems, Faction.Player2, player2HeroData, properties);
            // Must run after both CreateObstacleMap calls, because it reads both factions'
            // objective entries.
            GenerateNavMaps();
        }

        public void SetCombatEventListener(ICombatEventListener listener)
        {
            this.combatListener = listener;
        }

        public override GameState GetCurrentState()
        {
            // Returns the same object as GetZeusState, typed as the base GameState.
            return state;
        }

        public ZeusGameState GetZeusState()
        {
            return state;
        }

        public SpawnRules GetSpawnRules()
        {
            return this.spawnRules;
        }

        public FactionData GetFaction(Faction faction)
        {
            return state.GetFaction(faction);
        }

        /// <summary>
        /// Returns false when the faction has no data or cannot afford the card. Otherwise the cost
        /// is deducted and the method returns true.
        /// </summary>
        public bool SpendCardCurrencyForType(Faction faction, int id)
        {
            FactionData factionData = state.GetFaction(faction);
            if (factionData != null)
            {
                return SpendCardCurrencyForType(factionData, faction, id);
            }
            return false;
        }

        public bool TryCastHeroAbility(Faction faction)
        {
            FactionData factionData = state.GetFaction(faction);
            return factionData.TryCastHeroAbility(combatListener);
        }

        /// <summary>
        /// Returns the first plot, in dictionary enumeration order, that matches both type and
        /// faction, or null if none does.
        /// </summary>
        public SimPlot GetPlotOfType(ObstacleData.Type t, Faction faction)
        {
            foreach (SimPlot plot in state.AllPlots.Values)
            {
                if (plot.ObstacleDefinition.ObstacleType == t && plot.faction == faction)
                {
                    return plot;
                }
            }
            return null;
        }

        /// <summary>
        /// Both decks use the same hand size and shuffle setting.
        /// </summary>
        public void SetPlayerDecks(CardReference[] player1Deck, CardReference[] player2Deck, int handSize, bool shuffle)
        {
            SetDeckFromIds(GetFaction(Faction.Player1), player1Deck, handSize, shuffle);
            SetDeckFromIds(GetFaction(Faction.Player2), player2Deck, handSize, shuffle);
        }

        public JsonDataType GetDatabaseEntry<JsonDataType>(int id) where JsonDataType : JsonData
        {
            return designData.GetDatabaseEntry<JsonDataType>(id);
        }

        /// <summary>
        /// Rows split at y 240 and columns at x 450 and 550. For example, (500, 300) gives
        /// UpperBridge and (449.9, 10) gives LowerPlayer1. A y of exactly 240 counts as the upper
        /// row.
        /// </summary>
        public static Zone GetZone(GridVector position)
        {
            if (position.y < 240f)
            {
                if (position.x < 450f) { return Zone.LowerPlayer1; }; //Is inside left nav Box
                if (position.x < 550f) { return Zone.LowerBridge; }
                return Zone.LowerPlayer2;
            }
            else
            {
                if (position.x < 450f) { return Zone.UpperPlayer1; }; //Is inside left nav Box
                if (position.x < 550f) { return Zone.UpperBridge; }
                return Zone.UpperPlayer2;
            }
        }

        /// <summary>
        /// A direct attack is allowed within one zone, or between the upper and lower zones of the
        /// same player's side. A bridge zone only matches itself, so UpperBridge against
        /// LowerBridge gives false.
        /// </summary>
        public static bool BeelineAttacksAllowed(Zone attacker, Zone target)
        {
            if (attacker == target) { return true; }; //In same region
            if (attacker == Zone.UpperPlayer1 && target == Zone.LowerPlayer1) { return true; };
            if (attacker == Zone.LowerPlayer1 && target == Zone.UpperPlayer1) { return true; };
            if (attacker == Zone.UpperPlayer2 && target == Zone.LowerPlayer2) { return true; };
            if (attacker == Zone.LowerPlayer2 && target == Zone.UpperPlayer2) { return true; };
            return false;
        }

        /// <summary>
        /// Reversal is allowed when the target sits one zone behind the attacker, toward the
        /// attacker's own side, in the same row. For a Player1 attacker, UpperPlayer2 to
        /// UpperBridge gives true, but UpperPlayer2 to UpperPlayer1 gives false. Any faction other
        /// than Player1 or Player2 always gets false.
        /// </summary>
        public static bool NavMapReversalAllowed(Zone attacker, Zone target, Faction attackerFaction)
        {
            if (attackerFaction == Faction.Player1)
            {
                if (attacker == Zone.UpperBridge && target == Zone.UpperPlayer1) { return true; };
                if (attacker == Zone.LowerBridge && target == Zone.LowerPlayer1) { return true; };
                if (attacker == Zone.UpperPlayer2 && target == Zone.UpperBridge) { return true; };
                if (attacker == Zone.LowerPlayer2 && target == Zone.LowerBridge) { return true; };
            }
            if (attackerFaction == Faction.Player2)
            {
                if (attacker == Zone.UpperBridge && target == Zone.UpperPlayer2) { return true; };
                if (attacker == Zone.LowerBridge && target == Zone.LowerPlayer2) { return true; };
                if (attacker == Zone.UpperPlayer1 && target == Zone.UpperBridge) { return true; };
                if (attacker == Zone.LowerPlayer1 && target == Zone.LowerBridge) { return true; };
            }
            return false;
        }

        protected override void UpdateSimulation()
        {
            // Combat is resolved before the state ticks, so a wait signal from Tick still comes
            // after this step's combat.
            combatResolver.ResolveCombat(this, combatListener, state);
            bool shouldWait = state.Tick(combatListener);
            // While the tick asks to wait, queued deferred spawns stay in the queue for a later
            // update.
            if (shouldWait)
            {
                return;
            }

            // The whole queue is drained in one update. Troops spawned here are marked as not
            // player-created and carry the queued elixir cost for the countdown clock.
            while (state.DeferredTroopSpawns.Count > 0)
            {
                ZeusGameState.SpawnTroopInfo info = state.DeferredTroopSpawns.Dequeue();

                UnitData data = designData.GetDatabaseEntry<UnitData>(info.Id);

                SpawnTroops(info.Faction, info.Level, data, info.Count, info.Position, info.SourceId, info.ElixerCost, false);
            }
        }

        protected override void OnPerformedAction(ActionCommand command)
        {
            base.OnPerformedAction(command);

            // Codes not listed here get only the base handling.
            switch ((ZeusAction)command.commandCode)
            {
                case ZeusAction.SpawnTroop:
                    PerformSpawnTroopAction(command);
                    break;

                case ZeusAction.CastTargetedSpell:
                    PerfromCastTargetedSpellAction(command);
                    break;

                case ZeusAction.ReturnCardToDeck:
                    PerformReturnCardToDeckAction(command);
                    break;
            }
        }

        private void PerformReturnCardToDeckAction(ActionCommand command)
        {
            Dictionary<byte, Object> parameters = command.parameters;

            // A missing CardId becomes -1. Unboxing with (int) throws InvalidCastException if the
            // boxed value is any other type.
            int cardId = parameters.ContainsKey((byte)ReturnCardToDeckParameter.CardId) ?
               (int)parameters[(byte)ReturnCardToDeckParameter.CardId] :
               -1;

            ReturnCardToDeck(PlayerIdToFaction(command.sourceId), cardId);
        }

        /// <summary>
        /// Defaults for missing parameters: card -1, position (0, 0), source -1 (the spell then
        /// starts at the faction baseline), level 0, and no card draw.
        /// </summary>
        private void PerfromCastTargetedSpellAction(ActionCommand command)
        {
            Faction faction = PlayerIdToFaction(command.sourceId);

            Dictionary<byte, Object> parameters = command.parameters;

            int cardId = parameters.ContainsKey((byte)CastTargetedSpellParameter.CardId) ?
                (int)parameters[(byte)CastTargetedSpellParameter.CardId] :
                -1;

            float castPositionX = parameters.ContainsKey((byte)CastTargetedSpellParameter.PositionX) ?
                (float)parameters[(byte)CastTargetedSpellParameter.PositionX] :
                0f;

            float castPositionY = parameters.ContainsKey((byte)CastTargetedSpellParameter.PositionY) ?
                (float)parameters[(byte)CastTargetedSpellParameter.PositionY] :
                0f;

            int sourceId = parameters.ContainsKey((byte)CastTargetedSpellParameter.SourceId) ?
                 (int)parameters[(byte)CastTargetedSpellParameter.SourceId] :
                 -1;

            // A card is drawn only when the DrawCard value is the boxed int 1. Any other int means
            // no draw.
            bool drawCard = parameters.ContainsKey((byte)CastTargetedSpellParameter.DrawCard) &&
                            (int)parameters[(byte)CastTargetedSpellParameter.DrawCard] == 1;
            int level = parameters.ContainsKey((byte)CastTargetedSpellParameter.SpellLevel) ?
                      (int)parameters[(byte)CastTargetedSpellParameter.SpellLevel] :
                      0;

            GridVector position = new GridVector(castPositionX, castPositionY);

            CastTargetedSpell(faction, cardId, level, position, sourceId);

            // The draw happens after the cast, so the new card cannot affect this spell.
            if (drawCard)
            {
                DrawnNewCard(faction);
            }
        }

        private void PerformSpawnTroopAction(ActionCommand command)
        {
            //Read variables from action
            Faction faction = PlayerIdToFaction(command.sourceId);

            // Defaults for missing parameters: card -1 (which then fails the hand lookup unless a
            // card has that id), quantity 1, x at the faction's own edge (0 or 999), and y 100.
            int cardId = command.parameters.ContainsKey((byte)ZeusSimulation.SpawnTroopParameter.CardId) ?
                         (int)command.parameters[(byte)ZeusSimulation.SpawnTroopParameter.CardId] :
                         -1;

            int unitCount = command.parameters.ContainsKey((byte)ZeusSimulation.SpawnTroopParameter.Quantity) ?
                       (int)command.parameters[(byte)ZeusSimulation.SpawnTroopParameter.Quantity] :
                       1;

            int defaultSpawnX = faction == Faction.Player1 ? 0 : playingFieldSize - 1;
            float itemPositionX = command.parameters.ContainsKey((byte)ZeusSimulation.SpawnTroopParameter.PositionX) ?
                               (float)command.parameters[(byte)ZeusSimulation.SpawnTroopParameter.PositionX] :
                               defaultSpawnX;

            float itemPositionY = command.parameters.ContainsKey((byte)ZeusSimulation.SpawnTroopParameter.PositionY) ?
                               (float)command.parameters[(byte)ZeusSimulation.SpawnTroopParameter.PositionY] :
                               100f;

            GridVector position = new GridVector(itemPositionX, itemPositionY);

            //Find card in the hand
            FactionData factionData = GetFaction(faction);
            List<CardReference> hand = factionData.Hand;
            // Matches the first card in hand with this id, so duplicate cards resolve to the
            // earliest one.
            CardReference card = hand.FirstOrDefault(c => c.Id == cardId);
            // When the card is not in hand, the hand's ids are logged and nothing is spawned or
            // drawn.
            if (card == null)
            {
                string handIds = string.Join(",", hand.Select(c => c.Id.ToString()).ToArray());
                logger.ErrorFormat("Player {0} tried to spawn card {1} but its not in his hand {2}", faction, cardId, handIds);
                return;
            }

            if (card.data.CardType != CardData.Type.Troop)
            {
                logger.ErrorFormat("Broken Action command. Tried to spawn card via spawn troop that is not a troop");
                return;
            }

            // The troop's UnitData shares the card's id. Level comes from the hand card, the
            // card's cost is passed on for the spawn clock, and the source id is 0.
            UnitData unitData = designData.GetDatabaseEntry<UnitData>(card.data.CardId);
            int level = card.Level;
            // Spawns are marked player-created. No currency is deducted in this method.
            ActionResponse response = SpawnTroops(faction, level, unitData, unitCount, position, 0, card.data.Cost, true);

            // A replacement card is drawn after either response. On a non-Okay response the
            // listener is also asked to refresh the player's deck.
            if (response == ActionResponse.Okay)
            {
                DrawnNewCard(faction);
            }
            else
            {
                DrawnNewCard(faction);

                if (this.combatListener != null)
                {
                    combatListener.UpdatePlayerDeck(faction);
                }
            }
        }

        protected override void SetGameState(GameState state)
        {
            // The as cast leaves state null if the given object is not a ZeusGameState.
            this.state = state as ZeusGameState;
        }

        /// <summary>
        /// Uses an unseeded Random, so each instance gets different values, each in the range 0 to
        /// int.MaxValue - 1.
        /// </summary>
        private void GenerateRandomNumbers()
        {
            Random random = new Random();

            int tableSize = 100;
            randomNumbers = new int[tableSize];
            for (int i = 0; i < tableSize; i++)
            {
                randomNumbers[i] = random.Next();
            }
        }

        /// <summary>
        /// Places one faction's obstacles from a map and records that faction's enemy-objective
        /// positions as targets for the opposing faction.
        /// </summary>
        private void CreateObstacleMap(MapData.MapItem[] obstacles, Faction f, HeroData hero, ZeusMatchProperties properties)
        {
            List<GridVector> objectives = new List<GridVector>(obstacles.Length);

            foreach (MapData.MapItem item in obstacles)
            {
                // Only layer 0 items become obstacles.
                if (item.layerId != 0)
                {
                    continue;
                }

                ObstacleData obstacleData = designData.GetDatabaseEntry<ObstacleData>(item.obstacleId);
                // Skips ids with no ObstacleData and obstacles owned by the other faction.
                if (obstacleData == null || obstacleData.Faction != f)
                {
                    continue;
                }

                logger.Debug("Spawning : " + obstacleData.ObstacleType + "with id: " + obstacleData.Id + " for " + f.GetName());
                GridVector sharedPosition = new GridVector(item.x, item.y);
                // With a field size of 1000, tileSize is 1 and halfTileSize is 0, so a map item at
                // (12, 30) lands at (12, 30).
                int tileSize = playingFieldSize / 1000;
                int halfTileSize = tileSize / 2;
                GridVector halfTileOffset = new GridVector(halfTileSize, halfTileSize);
                GridVector realPosition = sharedPosition * tileSize + halfTileOffset;


                SimObstacle createdObstacle = null;
                // The state-issued id is also the key under which the obstacle is stored in
                // AllPlots, NavObjectives or the castle set.
                int obstacleId = state.IssueID();

                int towerId = 0;
                // Tower plots that are neither front nor back types keep tower id 0 and this
                // default prefab.
                string towerPrefab = "Bow Tower 1";
                if (obstacleData.ObstacleType.IsFrontTower())
                {
                    towerId = hero.FrontTowerId;
                    towerPrefab = hero.FrontTowerViewPrefab;
                }
                else if (obstacleData.ObstacleType == ObstacleData.Type.TowerPlotBackTop)
                {
                    towerId = hero.BackTowerId;
                    towerPrefab = hero.BackTowerTopViewPrefab;
                }
                else if (obstacleData.ObstacleType == ObstacleData.Type.TowerPlotBackBottom)
                {
                    towerId = hero.BackTowerId;
                    towerPrefab = hero.BackTowerBottomViewPrefab;
                }

                // Tower plots become SimPlot entries. Other enemy objectives go to NavObjectives.
                // Everything else is added as a castle.
                if (obstacleData.ObstacleType.IsTower())
                {
                    createdObstacle = new SimPlot(this, obstacleId, realPosition, obstacleData, false, towerId, towerPrefab);
                    state.AllPlots[obstacleId] = (SimPlot)createdObstacle;
                }
                else if (obstacleData.IsEnemyObjective)
                {
                    createdObstacle = new SimObstacle(this, obstacleId, obstacleData, 0, obstacleData.Faction, realPosition);
                    state.NavObjectives[obstacleId] = createdObstacle;
                }
                else // Castle
                {
                    // Only the Castle type gets the hero level from the match properties. Other
                    // obstacles in this branch use level 0.
                    int heroLevel = 0;
                    if (obstacleData.ObstacleType == ObstacleData.Type.Castle)
                    {
                        heroLevel = properties.GetHeroLevel(f);
                    }
                    createdObstacle = new SimObstacle(this, obstacleId, obstacleData, heroLevel, obstacleData.Faction, realPosition);
                    state.AddCastle(createdObstacle);
                }

                // Any enemy objective, including a tower plot, becomes a navigation target,
                // whichever branch created it.
                if (obstacleData.IsEnemyObjective)
                {
                    objectives.Add(realPosition);
                }
            }

            // Stored under the enemy faction, because these are the positions the enemy moves
            // toward. A repeat call replaces the earlier list.
            factionToObjectivePositions[f.Enemy()] = objectives;

        }

        /// <summary>
        /// Requires CreateLevel first, since it only walks the plots, towers and castles already in
        /// the state.
        /// </summary>
        public void SpawnInitial(ZeusMatchProperties properties)
        {
            //Finish the setup of the plot using the properties: 
            SetupPlotOwnership();

            foreach (SimPlot plot in state.AllPlots.Values)
            {
                int cardId = -1;
                int cardLevel = 1;

                // Front and back tower plots get their tower card and level from the match
                // properties. Any other plot is skipped.
                if (plot.ObstacleDefinition.ObstacleType.IsFrontTower())
                {
                    cardId = properties.getFrontTowerID(plot.faction);
                    cardLevel = properties.getFrontTowerLevel(plot.faction);
                }
                else if (plot.ObstacleDefinition.ObstacleType.IsBackTower())
                {
                    cardId = properties.getBackTowerID(plot.faction);
                    cardLevel = properties.getBackTowerLevel(plot.faction);
                }
                else
                {
                    continue;
                }

                CardData towerCard = designData.GetDatabaseEntry<CardData>(cardId);
                // A missing card, or a card that is not a tower, is logged and its plot stays
                // empty.
                if (towerCard == null || towerCard.CardType != CardData.Type.Tower)
                {
                    logger.Error("Failed to spawn tower: " + towerCard);
                    continue;
                }

                // The tower is placed at the plot's position with the plot's skin. SpawnTower
                // refuses an unknown plot or one that already has a tower.
                SpawnTower(plot.faction, towerCard.CardId, cardLevel, plot.position, plot.id, plot.Skin);
                spawnRules.NotifyTowerSpawned(plot.faction, plot.ObstacleDefinition.ObstacleType);
            }

            // Linking runs only after the spawn loop, so every tower is already in AllTowers when
            // back-tower rules link up.
            foreach (SimTower tower in state.AllTowers.Values)
            {
                if (tower.BackTowerRules != null)
                {
                    tower.BackTowerRules.LinkWithFrontTower(this);
                }
            }

            foreach (SimObstacle castle in state.AllCastles.Values)
            {
                if (castle.BackTowerRules != null)
                {
                    castle.BackTowerRules.LinkWithFrontTower(this);
                }
            }
        }

        /// <summary>
        /// Both hero ids must exist in AllHeroes. The combat listener must already be set through
        /// SetCombatEventListener, because it is called directly at the end.
        /// </summary>
        public void SetPlayerHeroes(int player1HeroId, int player2HeroId, int player1HeroLevel, int player2HeroLevel)
        {
            logger.InfoFormat("Player1Hero: {0}, Player2Hero: {1}, Player1HeroLevel: {2}, Player2HeroLevel: {3}", player1HeroId, player2HeroId, player1HeroLevel, player2HeroLevel);
            Player1HeroId = player1HeroId;
            Player2HeroId = player2HeroId;

            // Looks heroes up by the method arguments. The properties above were set first so that
            // CreateLevel later uses the same ids.
            HeroData player1Hero = designData.AllHeroes.Find(x => x.Id == player1HeroId);
            HeroData player2Hero = designData.AllHeroes.Find(x => x.Id == player2HeroId);

            FactionData p1Faction = state.GetFaction(Faction.Player1);
            p1Faction.HeroLevel = player1HeroLevel;
            p1Faction.HeroSpellId = player1Hero.EnableSpell;

            FactionData p2Faction = state.GetFaction(Faction.Player2);
            p2Faction.HeroLevel = player2HeroLevel;
            p2Faction.HeroSpellId = player2Hero.EnableSpell;

            // Announces each hero's enable spell with that player's hero level.
            combatListener.OnInteractiveCardSpawned(Faction.Player1, player1Hero.EnableSpell, player1HeroLevel);
            combatListener.OnInteractiveCardSpawned(Faction.Player2, player2Hero.EnableSpell, player2HeroLevel);
        }

        private void DrawnNewCard(Faction faction)
        {
            FactionData factionData = GetFaction(faction);
            // Advances the faction's RandomIndex by one entry before drawing, which keeps both
            // factions' table positions moving in step with their draws.
            GetRandomNumber(factionData.Deck.Count, factionData);
            CardReference newCard = factionData.DrawFromDeck();
            if (newCard == null)
            {
                // A null draw is logged, but the listener call below still runs.
                logger.Error("Drawn a null card in to the hand");
            }
            if (this.combatListener != null)
            {
                // The listener receives the faction's NextCard and its level, not the card that
                // was just drawn.
                combatListener.OnDrawnCard(factionData.NextCard.data, faction, factionData.NextCard.Level);
            }
        }

        /// <summary>
        /// Assigns plots and castles to factions by their definition's faction, then announces
        /// every plot, castle and objective to the listener.
        /// </summary>
        private void SetupPlotOwnership()
        {
            FactionData player1 = GetFaction(Faction.Player1);
            FactionData player2 = GetFaction(Faction.Player2);
            // Plot lists are cleared first, so repeated calls do not duplicate plots. Plots owned
            // by neither player end up in no list.
            player1.ClearPlots();
            player2.ClearPlots();

            //Mark the ownership
            foreach (SimPlot plot in state.AllPlots.Values)
            {
                if (plot.ObstacleDefinition.Faction == Faction.Player1)
                {
                    player1.AddPlot(plot);
                }
                else if (plot.ObstacleDefinition.Faction == Faction.Player2)
                {
                    player2.AddPlot(plot);
                }

                if (this.combatListener != null)
                {
                    combatListener.OnSpawnedPlot(plot);
                }
            }

            foreach (SimObstacle castle in state.AllCastles.Values)
            {
                if (castle.ObstacleDefinition.Faction == Faction.Player1)
                {
                    player1.Bases.Add(castle);
                }
                else if (castle.ObstacleDefinition.Faction == Faction.Player2)
                {
                    player2.Bases.Add(castle);
                }

                if (this.combatListener != null)
                {
                    combatListener.OnSpawnBaseItem(castle);
                }
            }

            foreach (var objective in state.NavObjectives.Values)
            {
                if (this.combatListener != null)
                {
                    combatListener.OnSpawnBaseItem(objective);
                }
            }
        }

        private void ResetFaction(Faction faction, int startingHealth, float startingCardCurrency)
        {
            FactionData factionData = state.GetFaction(faction);
            factionData.Health = startingHealth;
            factionData.CardCurrency = startingCardCurrency;
            factionData.ClearPlots();
        }

        /// <summary>
        /// Resolves each card's data by id, optionally shuffles, clears the hand, then draws the
        /// opening cards.
        /// </summary>
        private void SetDeckFromIds(FactionData faction, CardReference[] cards, int handSize, bool shuffle)
        {
            int cardCount = cards.Length;
            List<CardReference> cardList = new List<CardReference>();
            for (int i = 0; i < cardCount; i++)
            {
                CardReference card = cards[i];
                card.data = designData.GetDatabaseEntry<CardData>(card.Id);
                cardList.Add(card);
            }

            faction.Deck = shuffle ? ShuffleDeck(cardList) : cardList;
            faction.ClearHand();

            // Draws handSize + 1 times. For example, handSize 4 makes five DrawFromDeck calls.
            for (int currentCard = 0; currentCard < (handSize + 1); currentCard++)
            {
                faction.DrawFromDeck();
            }

        }

        /// <summary>
        /// In-place Fisher-Yates shuffle that returns the same list. With 3 cards, position 2 swaps
        /// with a random index in 0 to 2, then position 1 with one in 0 to 1. It uses a fresh
        /// unseeded Random rather than the shared table.
        /// </summary>
        private List<CardReference> ShuffleDeck(List<CardReference> deck)
        {
            Random random = new Random();
            int size = deck.Count;
            while (size > 1)
            {
                size--;
                int i = random.Next(size + 1);
                CardReference value = deck[i];
                deck[i] = deck[size];
                deck[size] = value;
            }
            return deck;
        }

        /// <summary>
        /// Returns a value in 0 to range - 1, or 0 without advancing the index when range is 0 or
        /// less. For example, an index of 99 reads the last entry and then wraps to 0, since (99 +
        /// 1) % 100 = 0.
        /// </summary>
        private int GetRandomNumber(int range, FactionData responsibleFaction)
        {
            if (range <= 0)
            {
                return 0;
            }
            int rand = randomNumbers[responsibleFaction.RandomIndex];
            // Table values are never negative, so the remainder stays in range.
            rand = rand % range;
            responsibleFaction.RandomIndex++;
            responsibleFaction.RandomIndex %= randomNumbers.Length;
            return rand;
        }

        /// <summary>
        /// Maps player id 1 to Player1 and 2 to Player2. Any other id gives Unassigned.
        /// </summary>
        private Faction PlayerIdToFaction(int id)
        {
            Faction faction = Faction.Unassigned;
            if (id == 1)
            {
                faction = Faction.Player1;
            }
            else if (id == 2)
            {
                faction = Faction.Player2;
            }
            return faction;
        }

        /// <summary>
        /// Creates quantity troops around position. Each troop gets a state id, is added to the
        /// state and the faction, and is announced to the listener with sourceId. Every path shown
        /// returns Okay.
        /// </summary>
        public ActionResponse SpawnTroops(Faction troopFaction, int unitLevel, UnitData troopData, int quantity, GridVector position, int sourceId, int elixerCost, bool isPlayerCreated = true)
        {

            bool airbound = false;

            // Only nav-map movers can be airbound. Every other movement type uses the ground nav
            // map.
            if (troopData[unitLevel].Movement == typeof(NavMapMovement))
            {
                MovementData movementData = troopData[unitLevel].NavMapMovementData;
                airbound = movementData.IsFlyer;
            }

            // A countdown clock is shown only when the unit has an initial delay and is flagged to
            // show it, offset by the unit's clock offset.
            if (this.combatListener != null && troopData.InitialTimeDelay > 0 && troopData.ShowSpawnClock)
            {
                combatListener.OnShowCountdownClock(troopFaction, position + troopData.ClockOffset, troopData.InitialTimeDelay, elixerCost);
            }

            // Player2's formation is mirrored, since that faction advances in the opposite
            // direction.
            bool reverseMirror = troopFaction == Faction.Player2;
            NavigationMap navMap = state.GetNavMap(troopFaction, airbound);
            PositioningHelper.StandardPositions standardPositions = PositioningHelper.GenerateStandardPositions(position, quantity, navMap, reverseMirror);
            GridVector average = GridVector.zero;
            for (int index = 0; index < quantity; index++)
            {
                // Relies on the positioning helper returning at least quantity positions.
                GridVector itemPosition = standardPositions.unitPositions[index];
                SimTroop spawnedItem = new SimTroop(this, troopData, unitLevel, troopData.InitialTimeDelay, itemPosition);
                spawnedItem.id = state.IssueID();
                spawnedItem.faction = troopFaction;
                spawnedItem.unitData = troopData;
                spawnedItem.IsPlayerCreated = isPlayerCreated;

                AddTroopToState(spawnedItem);

                average += spawnedItem.position;
                troopBuffer.Add(spawnedItem);
            }

            // With quantity 0 no troops are made, the average stays at zero and the division is
            // skipped.
            if (quantity != 0)
            {
                average /= quantity;
            }

            foreach (SimTroop spawnedItem in troopBuffer)
            {
                // Offsets are relative to the group centre. For example, troops at (100, 50) and
                // (120, 50) average to (110, 50) and get offsets (-10, 0) and (10, 0).
                spawnedItem.positionOffset = spawnedItem.position - average;
                if (this.combatListener != null)
                {
                    combatListener.OnSpawnedTroop(spawnedItem, sourceId);
                }
            }

            // Cleared so the next call starts with only its own troops.
            troopBuffer.Clear();

            return ActionResponse.Okay;
        }

        /// <summary>
        /// Places a tower on a known, empty plot, then records it in the state, the faction and the
        /// plot.
        /// </summary>
        private ActionResponse SpawnTower(Faction faction, int towerId, int cardLevel, GridVector position, int plotId, string towerSkin)
        {
            SimPlot plot = null;
            if (!state.AllPlots.TryGetValue(plotId, out plot))
            {
                logger.WarnFormat("tried to spawn {0} on plot {1} by {2}, but plot was not found", towerId, plotId, faction);
                return ActionResponse.InvalidPlacementOnUnknownPlot;
            }

            if (!plot.HasTower())
            {
                TowerData data = designData.GetDatabaseEntry<TowerData>(towerId);

                SimTower spawnedTower = new SimTower(this, plotId, data, cardLevel, towerSkin, position, faction);
                // The tower gets its own state id, separate from plotId.
                spawnedTower.id = state.IssueID();
                AddTowerToState(spawnedTower, faction);
                plot.UpdateCurrentTower(spawnedTower);

                if (this.combatListener != null)
                {
                    combatListener.OnSpawnedTower(spawnedTower);
                }
            }
            else
            {
                logger.WarnFormat("tried to spawn {0} on plot {1} by {2}, but it already has a tower", towerId, plotId, faction);
                return ActionResponse.InvalidPlacementOnOccupiedPlot;
            }
            return ActionResponse.Okay;
        }

        private void CastTargetedSpell(Faction faction, int cardId, int cardLevel, GridVector targetPosition, int sourceId)
        {
            // An invalid card id makes the cast do nothing, with no log entry.
            if (designData.IsValidCardId(cardId))
            {
                CardData targetCard = designData.GetDatabaseEntry<CardData>(cardId);
                // Spell data shares the card's id. The level entry is chosen by cardLevel.
                SpellData data = designData.GetDatabaseEntry<SpellData>(targetCard.CardId);
                SpellData.SpellLevelData levelData = data[cardLevel];

                ISpell spawnedSpell = CreateSpell(cardId, levelData, faction, targetPosition, sourceId);
                AddSpellToState(spawnedSpell);

                ISpellProjectile spawnedProjectile = spawnedSpell as ISpellProjectile;
                // The listener is told only about spells that are projectiles. Other spell types
                // are added to the state silently.
                if (this.combatListener != null && spawnedProjectile != null)
                {
                    combatListener.OnCastTargetedSpell(spawnedProjectile);
                }
            }
        }

        /// <summary>
        /// Picks the spell class from the level data's Type. Projectile and freeze spells start at
        /// the caster's origin. Payload, fire arrow and boomerang spells start at the faction
        /// castle. The rest act only at the target position. An unknown type is logged and gives
        /// null.
        /// </summary>
        private ISpell CreateSpell(int cardID, SpellData.SpellLevelData levelData, Faction faction, GridVector targetPosition, int sourceId)
        {
            if (levelData.Type == typeof(TargetedProjectileSpell))
            {
                return new TargetedProjectileSpell(state.IssueID(), levelData.CometSpellData, faction, GetSpellOriginPosition(faction, sourceId), targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(HealSpell))
            {
                return new HealSpell(state.IssueID(), levelData.HealSpellData, faction, targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(FreezeSpell))
            {
                return new FreezeSpell(state.IssueID(), levelData.FreezeSpellData, faction, GetSpellOriginPosition(faction, sourceId), targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(SummonSpell))
            {
                return new SummonSpell(state.IssueID(), levelData.SummonSpellData, faction, targetPosition, cardID);
            }
            if (levelData.Type == typeof(PayloadSpell))
            {
                return new PayloadSpell(state.IssueID(), levelData.PayloadSpellData, faction, GetHeroPosition(faction), targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(FireArrowSpell))
            {
                return new FireArrowSpell(state.IssueID(), levelData.FireArrowsSpellData, faction, GetHeroPosition(faction), targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(PoisonAreaSpell))
            {
                return new PoisonAreaSpell(state.IssueID(), levelData.PoisonAreaSpellData, faction, targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(BuffSpell))
            {
                return new BuffSpell(state.IssueID(), levelData.BuffSpellData, faction, targetPosition, sourceId, cardID);
            }
            if (levelData.Type == typeof(BoomerangSpell))
            {
                return new BoomerangSpell(state.IssueID(), levelData.BoomerangSpellData, faction, GetHeroPosition(faction), targetPosition, cardID);
            }
            logger.Warn("Card " + cardID + " has unknown spell type: " + levelData.Type);
            return null;
        }

        private GridVector GetHeroPosition(Faction faction)
        {
            // The faction castle stands in for the hero's position.
            SimObstacle heroTarget = state.GetFactionCastle(faction);
            return heroTarget.position;
        }

        /// <summary>
        /// A negative sourceId or an unknown combatant falls back to the faction baseline at y 250,
        /// for example (0, 250) for Player1 or (999, 250) for Player2. Otherwise the origin is the
        /// source's position plus its offset.
        /// </summary>
        private GridVector GetSpellOriginPosition(Faction faction, int sourceId)
        {
            if (sourceId < 0)
            {
                return new GridVector(state.GetFaction(faction).BaseLineX, playingFieldSize / 4);
            }
            else
            {
                SimCombatant source = GetZeusState().getCombatantByID(sourceId);
                if (source == null)
                {
                    return new GridVector(state.GetFaction(faction).BaseLineX, playingFieldSize / 4);
                }
                else
                {
                    return source.position + source.positionOffset;
                }
            }
        }

        private void ReturnCardToDeck(Faction faction, int cardId)
        {
            GetFaction(faction).ReturnCardToDeck(cardId);
        }

        private void AddSpellToState(ISpell spell)
        {
            // A spell whose faction has no data goes only into the global registry. A spell with
            // the same ID replaces the earlier registry entry.
            FactionData factionData = state.GetFaction(spell.Faction);
            if (factionData != null)
            {
                factionData.ActiveTargetedSpells.Add(spell);
            }
            state.AllTargetedSpells[spell.ID] = spell;
        }

        private void AddTroopToState(SimTroop spawnedTroop)
        {
            // Troops are added to both the faction list and the state-wide collection.
            FactionData factionData = state.GetFaction(spawnedTroop.faction);
            if (factionData != null)
            {
                factionData.Troops.Add(spawnedTroop);
            }
            state.AddTroop(spawnedTroop);
        }

        private void AddTowerToState(SimTower spawnedTower, Faction faction)
        {
            FactionData factionData = state.GetFaction(faction);
            if (factionData != null)
            {
                factionData.Towers.Add(spawnedTower);
            }
            state.AddTower(spawnedTower);
        }

        /// <summary>
        /// A price equal to the balance is allowed. With 5 currency, a cost of 5 leaves 0 and
        /// returns true, while a cost of 6 returns false. In both cases the listener gets the
        /// resulting balance.
        /// </summary>
        private bool SpendCardCurrencyForType(FactionData factionData, Faction faction, int id)
        {
            CardData targetCard = designData.GetDatabaseEntry<CardData>(id);
            int priceOfCard = targetCard.Cost;

            // out of money?
            if (priceOfCard > factionData.CardCurrency)
            {
                if (combatListener != null)
                {
                    combatListener.OnCardCurrencyChanged(faction, factionData.CardCurrency);
                }
                return false;
            }

            factionData.CardCurrency -= priceOfCard;

            if (combatListener != null)
            {
                combatListener.OnCardCurrencyChanged(faction, factionData.CardCurrency);
            }

            return true;
        }

        /// <summary>
        /// Builds ground and air heat maps for each faction toward its objective positions. Only
        /// the ground maps get the GameData blocked regions, and the air maps get null. Objectives
        /// removed later by OnTowerDeath do not rebuild these maps.
        /// </summary>
        private void GenerateNavMaps()
        {
            GridVector[] player1Targets = factionToObjectivePositions[Faction.Player1].ToArray();
            GridVector[] player2Targets = factionToObjectivePositions[Faction.Player2].ToArray();

            GameData gameData = designData.GetDatabaseEntry<GameData>(gameDataID);

            state.GetNavMap(Faction.Player1, false).GenerateHeatMap(player1Targets, gameData.BlockedRegions, this.mapDefiner);
            state.GetNavMap(Faction.Player1, true).GenerateHeatMap(player1Targets, null, this.mapDefiner);

            state.GetNavMap(Faction.Player2, false).GenerateHeatMap(player2Targets, gameData.BlockedRegions, this.mapDefiner);
            state.GetNavMap(Faction.Player2, true).GenerateHeatMap(player2Targets, null, this.mapDefiner);
        }

        public void SetNoTimeLimit()
        {
            // Applies only to the current state object. Reset creates a new state, so call this
            // after Reset.
            this.state.IsTimedGame = false;
        }

        public void EnableTimeLimit()
        {
            this.state.IsTimedGame = true;
        }
    }

}
