/*
 * Holds the client's view of a running match and a device quality check. QualityManager reports HD
 * from the maximum texture size and, on Android only, system memory. ClientState mirrors
 * server-driven plots, towers, troops, castles and enemy objectives; each Add or Remove call also
 * updates the movable or immovable collision list, so the two views stay matched. Card currency
 * and hero charge are stored as the last server value with a server-time stamp and extrapolated on
 * read. Start must run after the objectives are added, because it builds the four per-faction
 * ground and flight navigation maps from them, and it also starts the match timer used by the
 * countdown and elixir rate.
 */
using System.Collections.Generic;
using Assets.Scripts.Simulator.Network;
using log4net;
using UnityEngine;
using Zeus;
using Zeus.Core.Network;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Data;
using GridVector = Zeus.Simulation.GridVector;
using Zeus.Simulation.Navigation;
using ZeusServer.ZeusSimulation.Navigation;

namespace Zeus
{
    /// <summary>
    /// Device capability check with no stored state; IsHD is computed on each read.
    /// </summary>
    public class QualityManager : Dravetor.Patterns.UnitySingleton<QualityManager>
    {
        private const int MIN_4K_TEXTURE_SIZE = 4096;
        private const int MIN_RAM_SIZE = 1700;

        /// <summary>
        /// Needs a maximum texture size of at least 4096; memory is checked only on Android.
        /// Example: an Android device with 4096 textures and 2048 MB passes, the same device with
        /// 1024 MB fails, and any non-Android device with 4096 textures passes.
        /// </summary>
        public bool IsHD
        {
            get
            {
                bool texturePassed = SystemInfo.maxTextureSize >= MIN_4K_TEXTURE_SIZE;
                bool ramPAssed = Application.platform != RuntimePlatform.Android || SystemInfo.systemMemorySize >= MIN_RAM_SIZE;

                return texturePassed && ramPAssed;
            }
        }
    }

    /// <summary>
    /// Local mirror of the match, fed by calls that add, update and remove entities; lookups are by
    /// id in lists or dictionaries, and each solid entity is also kept in one of two collision
    /// lists.
    /// </summary>
    public class ClientState : ICollisionObjectState
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ClientState));

        private readonly ServerConnection client;

        /// <summary>
        /// Grid dimensions of each navigation map; all four maps share these and the simulation's
        /// playing field size.
        /// </summary>
        public const int NAV_MAP_WIDTH = 40;
        public const int NAV_MAP_HEIGHT = 50;
        private readonly INavMapDefiner mapDefiner;

        public int EnemyHero { get; set; }

        public int MyHero { get; internal set; }

        public List<CardReference> MyHand { get; set; }
        public CardReference MyNextCard { get; set; }

        public List<SimPlotLite> Plots { get; private set; }
        public List<SimPlotLite> EnemyPlots { get; private set; }
        public List<SimTowerLite> Towers { get; private set; }
        public Dictionary<int, SimTroopLite> Troops { get; private set; }
        public Dictionary<int, SimObstacleLite> Castles { get; private set; }

        public GameData GameSetup { get; private set; }
        private List<CardReference> myDeck;
        public int MyBaseLineX { get; set; }
        public Faction PlayersFaction { get; set; }
        public NavigationMap Player1NavMap { get; private set; }
        public NavigationMap Player2NavMap { get; private set; }
        public NavigationMap Player1FlightNavMap { get; private set; }
        public NavigationMap Player2FlightNavMap { get; private set; }

        public List<SimObstacleLite> Objectives { get; set; }

        public SpawnRules SpawnRules { get; private set; }

        public List<ICollisionEntity> MovableCollisionCombatants { get; private set; }
        public List<ICollisionEntity> ImmovableCollisionCombatants { get; private set; }

        public ServerConnectionQuality.QualityType ConnectionQuality
        {
            get { return client.ConnectionQuality.CurrentQualityType; }
        }

        /// <summary>
        /// Both timestamps start at the current server time, so the extrapolated currency and
        /// charge begin from zero elapsed time. In a tutorial with the NoTimeLimit flag the timer
        /// starts disabled until NotifyTutorialTimerEnabled is called.
        /// </summary>
        public ClientState(ServerConnection client, GameData gameSetup)
        {
            this.client = client;

            GameSetup = gameSetup;
            mapDefiner = new DiagonalMapDefiner();
            SpawnRules = new SpawnRules();
            Plots = new List<SimPlotLite>();
            EnemyPlots = new List<SimPlotLite>();
            Towers = new List<SimTowerLite>();
            Troops = new Dictionary<int, SimTroopLite>();
            Castles = new Dictionary<int, SimObstacleLite>();
            Objectives = new List<SimObstacleLite>();
            CreateInitialHeatMaps();

            lastCardCurrencyUpdate = GetServerNow();
            lastHeroAbilityUpdate = GetServerNow();
            heroAbilityMaxCharge = 0;

            MovableCollisionCombatants = new List<ICollisionEntity>();
            ImmovableCollisionCombatants = new List<ICollisionEntity>();

            var ctrl = Tutorial.TutorialController.Instance;
            if (ctrl != null && ctrl.CheckFlags(Tutorial.TutorialController.StateFlags.NoTimeLimit))
            {
                isTimerEnabled = false;
            }
        }

        /// <summary>
        /// Allocates the four maps once; ResetHeatMaps clears these same instances instead of
        /// creating new ones.
        /// </summary>
        private void CreateInitialHeatMaps()
        {
            Player1NavMap = new NavigationMap(NAV_MAP_WIDTH, NAV_MAP_HEIGHT, ZeusSimulation.playingFieldSize,
                                              NavigationMap.ClearType.Empty);
            Player2NavMap = new NavigationMap(NAV_MAP_WIDTH, NAV_MAP_HEIGHT, ZeusSimulation.playingFieldSize,
                                              NavigationMap.ClearType.Empty);
            Player1FlightNavMap = new NavigationMap(NAV_MAP_WIDTH, NAV_MAP_HEIGHT, ZeusSimulation.playingFieldSize,
                                                    NavigationMap.ClearType.Empty);
            Player2FlightNavMap = new NavigationMap(NAV_MAP_WIDTH, NAV_MAP_HEIGHT, ZeusSimulation.playingFieldSize,
                                                    NavigationMap.ClearType.Empty);
        }

        private void ResetHeatMaps()
        {
            Player1NavMap.Reset(NavigationMap.ClearType.Empty);
            Player2NavMap.Reset(NavigationMap.ClearType.Empty);
            Player1FlightNavMap.Reset(NavigationMap.ClearType.Empty);
            Player2FlightNavMap.Reset(NavigationMap.ClearType.Empty);
        }

        /// <summary>
        /// MyHand and the deck end up null, so UpdateHand creates a new hand list. The collision
        /// lists, SpawnRules, currency and timer values are not touched here.
        /// </summary>
        public void Reset()
        {
            Plots.Clear();
            EnemyPlots.Clear();
            Towers.Clear();

            if (myDeck != null)
            {
                myDeck.Clear();
                myDeck = null;
            }

            if (MyHand != null)
            {
                MyHand.Clear();
                MyHand = null;
            }

            MyNextCard = null;
            Castles?.Clear();
            Troops?.Clear();
            if(Objectives != null)            
                Objectives.Clear();        
            ResetHeatMaps();
        }

        /// <summary>
        /// Replaces the hand's contents in place, keeping the same list instance when one already
        /// exists.
        /// </summary>
        public void UpdateHand(CardReference[] cards, CardReference next, IDesignDataLite designData)
        {
            if (MyHand == null)
            {
                MyHand = new List<CardReference>();
            }
            else
            {
                MyHand.Clear();
            }

            foreach (var card in cards)
            {
                MyHand.Add(card);
            }
            MyNextCard = next;
        }

        public bool CanAffordCard(int cardCost)
        {
            return cardCost <= GetCurrentCardCurrency();
        }

        public SimPlotLite GetOwnPlot(int plotId)
        {
            foreach (var plot in Plots)
            {
                if (plot.Id == plotId)
                {
                    return plot;
                }
            }

            return null;
        }

        public SimPlotLite GetEnemyPlot(int plotId)
        {
            foreach (var plot in EnemyPlots)
            {
                if (plot.Id == plotId)
                {
                    return plot;
                }
            }

            return null;
        }

        /// <summary>
        /// Own plots are searched first, so if an id appears in both lists the own plot is
        /// returned.
        /// </summary>
        public SimPlotLite GetAnyPlot(int plotId)
        {
            var plot = GetOwnPlot(plotId);
            if (plot != null)
            {
                return plot;
            }

            plot = GetEnemyPlot(plotId);
            if (plot != null)
            {
                return plot;
            }

            return null;
        }

        /// <summary>
        /// Elapsed server time is turned into simulation ticks and multiplied by the rate read now,
        /// which applies to the whole span since the last server update. Example: with 100 ms
        /// ticks, 500 ms elapsed is 5 ticks; at 0.2 per tick a server value of 3 becomes 4, then it
        /// is clamped to between 0 and MaxCardCurrency.
        /// </summary>
        public float GetCurrentCardCurrency()
        {
            var tickSpan = GetServerNow() - lastCardCurrencyUpdate;
            var timeDelta = (float)tickSpan.TotalMilliseconds / Dravetor.Simulation.Simulation.TimeDeltaMillis;
            var scoreDelta = GetCurrentElixirRate() * timeDelta;
            var currentValue = serverCardCurrency + scoreDelta;
            return Mathf.Clamp(currentValue, 0, GameSetup.MaxCardCurrency);
        }

        public float GetMaxCardCurrency()
        {
            return GameSetup.MaxCardCurrency;
        }

        /// <summary>
        /// Adds one charge per elapsed tick to the last server value and clamps the result to
        /// between 0 and the maximum.
        /// </summary>
        public float GetCurrentHeroCharge()
        {
            var tickSpan = GetServerNow() - lastHeroAbilityUpdate;
            var timeDelta = (float)tickSpan.TotalMilliseconds / Dravetor.Simulation.Simulation.TimeDeltaMillis;
            var currentValue = heroAbilityCharge + timeDelta;
            return Mathf.Clamp(currentValue, 0, GetMaxHeroCharge());
        }

        /// <summary>
        /// Sets only the base value; the timestamp is left unchanged, and the clamp in
        /// GetCurrentHeroCharge keeps the result at the maximum.
        /// </summary>
        public void SetHeroChargeToMax()
        {
            heroAbilityCharge = heroAbilityMaxCharge;
        }

        public float GetMaxHeroCharge()
        {
            return heroAbilityMaxCharge;
        }

        public bool CanUseHeroAbility()
        {
            return GetCurrentHeroCharge() >= GetMaxHeroCharge();
        }

        /// <summary>
        /// Returns null when the id is not in Towers. Once found, the tower is removed from both
        /// Towers and its collision list before the plot lookup, so a missing plot only skips the
        /// SpawnRules notice and the removed tower is still returned.
        /// </summary>
        public SimTowerLite RemoveTower(int towerId, int plotId)
        {
            for (var i = 0; i < Towers.Count; ++i)
            {
                var tower = Towers[i];
                if (tower.Id == towerId)
                {
                    Towers.RemoveAt(i);
                    RemoveSolidBodyCombatant(tower);

                    var plot = GetAnyPlot(plotId);
                    if (plot == null)
                    {
                        logger.ErrorFormat("Failed to remove tower {0} on plot {1} from SpawnRules", towerId, plotId);
                        return tower;
                    }

                    SpawnRules.NotifyTowerDied(plot.faction, plot.Data.ObstacleType);
                    return tower;
                }
            }

            return null;
        }

        /// <summary>
        /// The tower is stored and registered for collision even when its plot is not found; only
        /// the SpawnRules notice is skipped then.
        /// </summary>
        public SimTowerLite AddTower(int towerId, TowerData towerData, int level, GridVector towerPosition,
                                     int plotId, Faction towerFaction)
        {
            var tower = new SimTowerLite(this, towerId, towerData, level, towerPosition, plotId, towerFaction);
            Towers.Add(tower);
            AddSolidBodyCombatant(tower);

            var plot = GetAnyPlot(plotId);
            if (plot == null)
            {
                logger.ErrorFormat("Failed to add tower {0} on plot {1} to SpawnRules", towerId, plotId);
                return tower;
            }

            SpawnRules.NotifyTowerSpawned(plot.faction, plot.Data.ObstacleType);
            return tower;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, and that happens before the collision
        /// registration, so the collision lists are not changed in that case.
        /// </summary>
        public SimTroopLite AddTroop(int Id, UnitData data, int level, GridVector currentPos, Faction troopFaction)
        {
            var troop = new SimTroopLite(this, Id, data, level, currentPos, troopFaction);
            Troops.Add(Id, troop);
            logger.DebugFormat("Server added troop {0} ({1})", Id, data.Name);
            AddSolidBodyCombatant(troop);
            return troop;
        }

        public void UpdateTroop(int Id, GridVector currentPos, int targetId)
        {
            SimTroopLite troop = null;
            if (!Troops.TryGetValue(Id, out troop))
            {
                logger.ErrorFormat("Server tried to update troop with Id {0} from position {1} to target {2} but troop was not found", Id, currentPos, targetId);
                return;
            }

            troop.UpdateCurrentPosition(currentPos);
            troop.UpdateTargetId(targetId);
            logger.DebugFormat("Server update troop {0} {1} to {2}", Id, troop.unitData.Name, targetId);
        }

        /// <summary>
        /// The collision entry is removed before the dictionary entry, because the removal needs
        /// the troop instance taken from the dictionary.
        /// </summary>
        public void RemoveTroop(int Id)
        {
            if (Troops.ContainsKey(Id))
            {
                RemoveSolidBodyCombatant(Troops[Id]);
                var removed = Troops.Remove(Id);
                if (!removed)
                {
                    logger.ErrorFormat("Server tried to remove troop with Id {0} but troop was not found", Id);
                }
                logger.DebugFormat("Server removed troop {0}", Id);
            }
            else
            {
                logger.ErrorFormat("Server tried to remove troop with Id {0} but troop was not found", Id);
            }
        }

        /// <summary>
        /// Enemy objectives go only into Objectives: they get no collision entry, are not in
        /// Castles and are not found by GetCombatant, and they serve as navigation targets in
        /// GenerateNavMaps. Other obstacles go into Castles, where a duplicate id throws.
        /// </summary>
        public SimObstacleLite AddObstacle(int id, Faction owner, ObstacleData data, GridVector position)
        {
            var castle = new SimObstacleLite(this, id, owner, data, position);

            if (data.IsEnemyObjective)
            {
                Objectives.Add(castle);
            }
            else
            {
                Castles.Add(id, castle);
                AddSolidBodyCombatant(castle);
            }

            return castle;
        }

        public void RemoveObstacle(int obstacleId)
        {
            // Removes from Castles and drops its collision entry; unknown ids are ignored.
            SimObstacleLite castle;
            // Entries added to Objectives are not looked up here and stay in that list.
            if (Castles.TryGetValue(obstacleId, out castle))
            {
                RemoveSolidBodyCombatant(castle);
            }
            Castles.Remove(obstacleId);
        }

        /// <summary>
        /// Searches troops, then towers, then castles, and returns the first match, so an id shared
        /// across those collections resolves to the troop.
        /// </summary>
        public ISimCombatant GetCombatant(int id)
        {
            SimTroopLite troop = null;
            if (Troops.TryGetValue(id, out troop))
            {
                return troop;
            }

            var tower = Towers.Find((SimTowerLite x) =>
            {
                return x.Id == id;
            });
            if (tower != null)
            {
                return tower;
            }

            SimObstacleLite castle = null;
            if (Castles.TryGetValue(id, out castle))
            {
                return castle;
            }

            return null;
        }

        /// <summary>
        /// Converts the local UTC clock to server time by adding the connection's measured offset;
        /// all currency and charge timestamps use this.
        /// </summary>
        public System.DateTime GetServerNow()
        {
            return System.DateTime.UtcNow.Add(client.ServerClientDelta);
        }

        public System.DateTime GetServerTime(System.DateTime clientTime)
        {
            return clientTime.Add(client.ServerClientDelta);
        }

        /// <summary>
        /// Each troop's Update runs while the dictionary is being enumerated, so adding or removing
        /// troops during it would throw.
        /// </summary>
        public void Update()
        {
            foreach (var troop in Troops.Values)
            {
                troop.Update();
            }
        }

        /// <summary>
        /// Returns null for any faction other than Player1 or Player2.
        /// </summary>
        public NavigationMap GetNavMap(Faction faction, bool isFlyer)
        {
            if (faction == Faction.Player1)
            {
                return isFlyer ? Player1FlightNavMap : Player1NavMap;
            }
            else if (faction == Faction.Player2)
            {
                return isFlyer ? Player2FlightNavMap : Player2NavMap;
            }

            return null;
        }

        /// <summary>
        /// Each player's maps lead toward the opposing player's objectives. Ground maps take the
        /// game's blocked regions, while flight maps get null so flyers ignore them; objectives of
        /// any other faction are skipped.
        /// </summary>
        private void GenerateNavMaps()
        {
            var player2Castles = new List<GridVector>();
            var player1Castles = new List<GridVector>();

            foreach (var objective in Objectives)
            {
                var faction = objective.Data.Faction;
                if (faction == Faction.Player1)
                {
                    //Player1 
                    player1Castles.Add(objective.GetPosition());
                }
                else if (faction == Faction.Player2)
                {
                    //Player2 
                    player2Castles.Add(objective.GetPosition());
                }
            }

            Player1NavMap.GenerateHeatMap(player2Castles, GameSetup.BlockedRegions, mapDefiner);
            Player1FlightNavMap.GenerateHeatMap(player2Castles, null, mapDefiner);
            Player2NavMap.GenerateHeatMap(player1Castles, GameSetup.BlockedRegions, mapDefiner);
            Player2FlightNavMap.GenerateHeatMap(player1Castles, null, mapDefiner);
        }

        /// <summary>
        /// Maps are built first from the objectives already added; then connection-quality tracking
        /// starts and the local game clock begins.
        /// </summary>
        public void Start()
        {
            GenerateNavMaps();

            client.ConnectionQuality.Start();
            gameStartTime = System.DateTime.UtcNow;
            gameStarted = true;
        }

        /// <summary>
        /// Last server snapshots and their server-time stamps; the getters extrapolate from these
        /// rather than reading them directly.
        /// </summary>
        private float serverCardCurrency;
        private System.DateTime lastCardCurrencyUpdate;

        private int heroAbilityCharge;
        private int heroAbilityMaxCharge;
        private System.DateTime lastHeroAbilityUpdate;

        public void UpdateCardCurrencyFromServer(float currentCurrency)
        {
            serverCardCurrency = currentCurrency;
            lastCardCurrencyUpdate = GetServerNow();
        }

        /// <summary>
        /// Replaces both the accumulated charge and the maximum, restarting extrapolation from the
        /// current server time.
        /// </summary>
        public void UpdateHeroChargeFromServer(int spellChargeAccumulated, int maxSpellCharge)
        {
            heroAbilityCharge = spellChargeAccumulated;
            heroAbilityMaxCharge = maxSpellCharge;
            lastHeroAbilityUpdate = GetServerNow();
        }

        public string GetLagInfo()

        {
            return client.ConnectionQuality.GetLagInfo();
        }

        /// <summary>
        /// Returns the first castle whose faction differs from PlayersFaction in dictionary
        /// enumeration order, or null when none does.
        /// </summary>
        public SimObstacleLite GetEnemyCastle()
        {
            foreach (var castle in Castles)
            {
                if (castle.Value.faction != PlayersFaction)
                {
                    return castle.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The IsImmovable flag chooses the list; RemoveSolidBodyCombatant must see the same flag
        /// value, or it searches the other list and the entry stays.
        /// </summary>
        public void AddSolidBodyCombatant(ICollisionEntity combatant)
        {
            if (combatant.Collision.IsImmovable)
            {
                ImmovableCollisionCombatants.Add(combatant);
            }
            else
            {
                MovableCollisionCombatants.Add(combatant);
            }
        }

        public void RemoveSolidBodyCombatant(ICollisionEntity combatant)
        {
            if (combatant.Collision.IsImmovable)
            {
                ImmovableCollisionCombatants.Remove(combatant);
            }
            else
            {
                MovableCollisionCombatants.Remove(combatant);
            }
        }

        private bool gameStarted = false;
        private System.DateTime gameStartTime;

        /// <summary>
        /// Zero before Start or while the timer is disabled; otherwise whole seconds on the local
        /// clock, truncated, since gameStartTime.
        /// </summary>
        public int GetGameTimeElapsed()
        {
            if (!gameStarted)
            {
                return 0;
            }

            if (!isTimerEnabled)
            {
                return 0;
            }

            return (int)(System.DateTime.UtcNow - gameStartTime).TotalSeconds;
        }

        /// <summary>
        /// Produces a countdown of regular time, then of overtime. Example: with 180 s of game and
        /// 60 s of overtime, 50 s elapsed gives 2:10, and 200 s elapsed is 20 s into overtime,
        /// giving 0:40. It returns false, leaving the outputs unchanged, before Start, with the
        /// timer off, or once overtime has run out.
        /// </summary>
        public bool GetTimeDisplay(ref int minutes, ref int seconds)
        {
            if (!gameStarted)
            {
                return false;
            }

            if (!isTimerEnabled)
            {
                return false;
            }

            var elapsedGameSeconds = GetGameTimeElapsed();
            var overtimeSeconds = GameSetup.OvertimeDurationSeconds;

            if (elapsedGameSeconds < GameSetup.GameDurationSeconds)
            {
                elapsedGameSeconds = GameSetup.GameDurationSeconds - elapsedGameSeconds;
                minutes = elapsedGameSeconds / 60;
                seconds = elapsedGameSeconds % 60;
                return true;
            }

            elapsedGameSeconds -= GameSetup.GameDurationSeconds;
            if (elapsedGameSeconds < overtimeSeconds)
            {
                elapsedGameSeconds = overtimeSeconds - elapsedGameSeconds;
                minutes = elapsedGameSeconds / 60;
                seconds = elapsedGameSeconds % 60;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A value of zero or less in IncreaseElixirAfter turns the switch off; otherwise the
        /// increased rate applies once elapsed whole seconds are strictly greater than it.
        /// </summary>
        public float GetCurrentElixirRate()
        {
            if (GameSetup.IncreaseElixirAfter <= 0)
            {
                return GameSetup.CardCurrencyGrowth;
            }

            if (GetGameTimeElapsed() > GameSetup.IncreaseElixirAfter)
            {
                return GameSetup.IncreasedCardCurrencyGrowth;
            }

            return GameSetup.CardCurrencyGrowth;
        }

        /// <summary>
        /// Cleared only by the constructor for no-time-limit tutorials and set again by
        /// NotifyTutorialTimerEnabled.
        /// </summary>
        private bool isTimerEnabled = true;

        /// <summary>
        /// Restarts the game clock at the current time, so elapsed time counts from this call.
        /// </summary>
        public void NotifyTutorialTimerEnabled()
        {
            gameStartTime = System.DateTime.UtcNow;
            isTimerEnabled = true;
        }

        /// <summary>
        /// Moves the start time back by the server's elapsed tick time, dropping the sub-second
        /// part through integer division. Example: 250 ticks of 100 ms is 25000 ms, giving 25 s.
        /// gameStarted is left unchanged, so GetGameTimeElapsed still returns zero until Start has
        /// run.
        /// </summary>
        public void SyncTimerTicks(int ticks)
        {
            int elapsedMilliseconds = ticks * Dravetor.Simulation.Simulation.TimeDeltaMillis;
            int elapsedSeconds = elapsedMilliseconds / 1000;
            gameStartTime = System.DateTime.UtcNow - new System.TimeSpan(0, 0, 0, elapsedSeconds);
        }
    }
}
