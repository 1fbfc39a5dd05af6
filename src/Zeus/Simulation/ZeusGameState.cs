/*
 * Holds the whole match state for the Zeus simulation on top of the base GameState. It keeps
 * per-id dictionaries of troops, towers, castles, plots, spells and missiles, two FactionData
 * records for Player1 and Player2, collision lists split into movable and immovable bodies, and a
 * GameTimer. The add methods put a combatant in its dictionary and, when its SolidBodyId is
 * non-zero, in one collision list. GetClosestObject and GetObjectsInRange walk a faction's towers,
 * then troops, then bases, using two elliptical range tests.
 */
namespace Zeus.Simulation
{
    using System;
    using System.Collections.Generic;
    using Dravetor.Simulation;
    using Zeus.Messaging;
    using Zeus.Simulation.Navigation;
    using ZeusServer.ZeusSimulation.Rules;

    public class ZeusGameState : GameState, Zeus.Simulation.Collision.ICollisionObjectState
    {
        /// <summary>
        /// Describes one troop spawn queued in DeferredTroopSpawns: count, id, level, faction,
        /// position, source id and cost.
        /// </summary>
        public struct SpawnTroopInfo
        {
            public int Count;
            public int Id;
            public int Level;
            public Faction Faction;
            public GridVector Position;
            public int SourceId;
            public int ElixerCost;
        }

        /// <summary>
        /// Both factions' data objects are built with this 40 by 50 navigation grid size.
        /// </summary>
        public const int NAV_MAP_WIDTH = 40;
        public const int NAV_MAP_HEIGHT = 50;

        /// <summary>
        /// Counter behind IssueID; it starts at 0, so the first issued id is 1 and each later call
        /// returns one more.
        /// </summary>
        private int lastTroopId = 0;
        private FactionData faction1Data;
        private FactionData faction2Data;
        protected readonly GameTimer gameTimer;

        public Dictionary<int, SimTroop> AllTroops { get; private set; }
        public Dictionary<int, SimTower> AllTowers { get; private set; }
        public Dictionary<int, ISpell> AllTargetedSpells { get; private set; }
        public Dictionary<int, SimObstacle> AllCastles { get; private set; }
        public Dictionary<int, SimPlot> AllPlots { get; private set; }
        public Dictionary<int, AMissile> AllMissiles { get; private set; }

        public Dictionary<int, SimObstacle> NavObjectives { get; private set; }
        public GameData GameSetup { get; private set; }
        public List<SimTower> AllDestroyedTowers { get; private set; }
        public Queue<SpawnTroopInfo> DeferredTroopSpawns { get; private set; }
        public List<Zeus.Simulation.Collision.ICollisionEntity> MovableCollisionCombatants { get; private set; }
        public List<Zeus.Simulation.Collision.ICollisionEntity> ImmovableCollisionCombatants { get; private set; }

        /// <summary>
        /// Set-only: the value goes straight to the timer, and there is no getter here.
        /// </summary>
        public bool IsTimedGame
        {
            set { this.gameTimer.IsTimedGame = value; }
        }

        public int TicksElapsed
        {
            get { return this.gameTimer.TicksElapsed; }
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusGameState));

        /// <summary>
        /// Every collection starts empty, and the timer is built from the same gameSetup that is
        /// stored in GameSetup.
        /// </summary>
        public ZeusGameState(int timeCode, List<ActionCommand> commands, int commandIndex, GameData gameSetup)
            : base(timeCode, commands, commandIndex)
        {
            this.faction1Data = new FactionData(Faction.Player1, NAV_MAP_WIDTH, NAV_MAP_HEIGHT);
            this.faction2Data = new FactionData(Faction.Player2, NAV_MAP_WIDTH, NAV_MAP_HEIGHT);
            this.AllTroops = new Dictionary<int, SimTroop>();
            this.AllTowers = new Dictionary<int, SimTower>();
            this.AllTargetedSpells = new Dictionary<int, ISpell>();
            this.AllCastles = new Dictionary<int, SimObstacle>();
            this.AllPlots = new Dictionary<int, SimPlot>();
            this.AllMissiles = new Dictionary<int, AMissile>();
            this.NavObjectives = new Dictionary<int, SimObstacle>();
            this.AllDestroyedTowers = new List<SimTower>();
            this.DeferredTroopSpawns = new Queue<SpawnTroopInfo>();

            this.GameSetup = gameSetup;
            this.MovableCollisionCombatants = new List<Zeus.Simulation.Collision.ICollisionEntity>();
            this.ImmovableCollisionCombatants = new List<Zeus.Simulation.Collision.ICollisionEntity>();

            this.gameTimer = new GameTimer(gameSetup);
        }

        /// <summary>
        /// Returns null for any faction other than Player1 and Player2; otherwise flyers get the
        /// flight map and all others the ground map.
        /// </summary>
        public NavigationMap GetNavMap(Faction faction, bool isFlyer)
        {
            var factionData = this.GetFaction(faction);
            if (factionData == null)
            {
                return null;
            }

            return isFlyer ? factionData.FlightNavMap : factionData.NavMap;
        }

        public int IssueID()
        {
            lastTroopId++;
            return lastTroopId;
        }

        public FactionData GetFaction(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return this.faction1Data;
                case Faction.Player2:
                    return this.faction2Data;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The faction argument picks whose combatants are searched, not the origin's faction; any
        /// other faction yields null.
        /// </summary>
        public SimCombatant GetClosestObject(ZeusGameState state, Faction faction, SimCombatant origin, GridVector minimumDistance, Func<SimCombatant, ZeusGameState, bool> filter = null)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return GetClosestObject(faction1Data, state, origin, minimumDistance, filter);
                case Faction.Player2:
                    return GetClosestObject(faction2Data, state, origin, minimumDistance, filter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Scans towers, then troops, then bases, and keeps the smallest edge-to-edge distance
        /// among those inside the minimumDistance ellipse. A candidate is skipped only when it is
        /// strictly farther, so an equal distance replaces the earlier pick, and on a tie a base
        /// beats a troop and a troop beats a tower. The filter runs last, only for candidates that
        /// are in range and not farther. Returns null when nothing passes; the starting 100000000
        /// only has to exceed any real distance.
        /// </summary>
        public SimCombatant GetClosestObject(FactionData factionData, ZeusGameState state, SimCombatant origin, GridVector minimumDistance, Func<SimCombatant, ZeusGameState, bool> filter = null)
        {
            float shortestDistance = 100000000;
            SimCombatant closestTarget = null;

            var towers = factionData.Towers;
            foreach (SimTower tower in towers)
            {
                float distance = 0;
                // distance receives the gap between the two radius-offset edge points as a plain
                // length, not a squared value.
                bool inRangeOfCollisions = RadiusDistanceSquared(
                    origin.position, origin.GetCombatantData().Radius,
                    tower.position, tower.towerData.Radius,
                    minimumDistance, out distance);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                if (distance > shortestDistance)
                {
                    continue;
                }

                if (filter != null && !filter((SimCombatant)tower, state))
                {
                    continue;
                }

                shortestDistance = distance;
                closestTarget = tower;
            }

            var troops = factionData.Troops;
            foreach (SimTroop target in troops)
            {
                float distance = 0;
                bool inRangeOfCollisions = RadiusDistanceSquared(
                    origin.position, origin.GetCombatantData().Radius,
                    target.position, target.GetCombatantData().Radius,
                    minimumDistance, out distance);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                if (distance > shortestDistance)
                {
                    continue;
                }

                if (filter != null && !filter((SimCombatant)target, state))
                {
                    continue;
                }

                shortestDistance = distance;
                closestTarget = target;
            }

            var bases = factionData.Bases;
            foreach (SimObstacle target in bases)
            {
                float distance = 0;
                bool inRangeOfCollisions = RadiusDistanceSquared(
                    origin.position, origin.GetCombatantData().Radius,
                    target.position, target.GetCombatantData().Radius,
                    minimumDistance, out distance);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                if (distance > shortestDistance)
                {
                    continue;
                }

                if (filter != null && !filter((SimCombatant)target, state))
                {
                    continue;
                }

                shortestDistance = distance;
                closestTarget = target;
            }

            return closestTarget;
        }

        /// <summary>
        /// For a faction other than the two players, the list passed in is returned unchanged,
        /// which is null when none was given.
        /// </summary>
        public List<SimCombatant> GetObjectsInRange(GridVector position, Faction faction, GridVector ellipseRange, Predicate<SimCombatant> filter = null, List<SimCombatant> targetList = null)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return GetObjectsInRange(position, faction1Data, ellipseRange, filter, targetList);
                case Faction.Player2:
                    return GetObjectsInRange(position, faction2Data, ellipseRange, filter, targetList);
                default:
                    return targetList;
            }
        }

        /// <summary>
        /// Results are appended, so a reused targetList keeps its earlier entries. Unlike
        /// GetClosestObject, this applies the filter before the range test, and the results are
        /// ordered only by the tower, troop, base grouping.
        /// </summary>
        private List<SimCombatant> GetObjectsInRange(GridVector position, FactionData factionData, GridVector ellipseRange, Predicate<SimCombatant> filter = null, List<SimCombatant> targetList = null)
        {
            if (targetList == null)
            {
                targetList = new List<SimCombatant>();
            }

            var towers = factionData.Towers;
            foreach (SimTower tower in towers)
            {
                if (filter != null && !filter((SimCombatant)tower))
                {
                    continue;
                }

                bool inRangeOfCollisions = RadiusTouchOrOverlap(
                    position, ellipseRange,
                    tower.position, tower.towerData.Radius);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                targetList.Add((SimCombatant)tower);
            }

            var troops = factionData.Troops;
            foreach (SimTroop target in troops)
            {
                if (filter != null && !filter((SimCombatant)target))
                {
                    continue;
                }

                bool inRangeOfCollisions = RadiusTouchOrOverlap(position, ellipseRange,
                    target.position, target.GetCombatantData().Radius);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                targetList.Add((SimCombatant)target);
            }

            var bases = factionData.Bases;
            foreach (SimObstacle target in bases)
            {
                if (filter != null && !filter((SimCombatant)target))
                {
                    continue;
                }

                bool inRangeOfCollisions = RadiusTouchOrOverlap(position, ellipseRange,
                    target.position, target.GetCombatantData().Radius);

                if (!inRangeOfCollisions)
                {
                    continue;
                }

                targetList.Add((SimCombatant)target);
            }

            return targetList;
        }

        /// <summary>
        /// Radius of point A, the radius of point B and the radius max vector define an ellipsoid around point A. If that ellipsoid is touched or
        /// overlapped by the B, the result is <c>true</c>.
        /// </summary>
        public static bool RadiusDistanceSquared(GridVector pointA, GridVector radiusA, GridVector pointB, GridVector radiusB, GridVector radiusMax, out float distance)
        {
            // The target is in range when the gap between the two edge points on the centre line
            // is shorter than the radiusMax ellipse in that direction. Example: B straight along
            // +x from A with radiusMax (8, 4) gives closestX 8 and closestY 0, so the allowed
            // squared distance is 64; an edge gap of 7 squares to 49, so the result is true and
            // distance is 7.
            GridVector directionToTarget = pointB - pointA;
            directionToTarget = directionToTarget.Normalised();

            // Multiplicate the direction by the max distance to find the closest line on the ellipse, this will tell us the max distance we can be from the target.
            float closestX = radiusMax.x * directionToTarget.x;
            float closestY = radiusMax.y * directionToTarget.y;

            GridVector closestMeInWorld = pointA + radiusA * directionToTarget;
            GridVector closestTargetInWorld = pointB - radiusB * directionToTarget;
            float targetDistSquared = (closestTargetInWorld - closestMeInWorld).SquareMagnitude();
            distance = (float)Math.Sqrt(targetDistSquared);

            float closestDistSquared = closestX * closestX + closestY * closestY;
            return closestDistSquared > targetDistSquared;
        }

        /// <summary>
        /// Returns true if the outlining area of these two objects intersect with each other
        /// </summary>
        public static bool RadiusTouchOrOverlap(GridVector pointA, GridVector radiusA, GridVector pointB, GridVector radiusB)
        {

            // Scales the unit direction on each axis by the summed radii and compares that squared
            // length with the squared centre distance, strictly. Example: A at (0, 0) with radii
            // (1, 1) and B at (2.5, 0) with radii (2, 2) give a scaled direction of (3, 0), so 9
            // against 6.25 is true; with B at (4, 0), 9 against 16 is false.
            GridVector directionToTarget = pointB - pointA;
            directionToTarget = directionToTarget.Normalised();

            float squareDist = pointA.SquareDistance(pointB);
            directionToTarget.x *= (radiusA.x + radiusB.x);
            directionToTarget.y *= (radiusA.y + radiusB.y);

            return directionToTarget.SquareMagnitude() > squareDist;
        }

        /// <summary>
        /// Checks towers, then troops, then castles, so if an id appears in more than one
        /// dictionary the tower wins; returns null when none has the id.
        /// </summary>
        public SimCombatant getCombatantByID(int id)
        {
            SimTower tower = null;
            SimTroop troop = null;
            SimObstacle obstacle = null;

            if (AllTowers.TryGetValue(id, out tower))
            {
                return tower;
            }

            if (AllTroops.TryGetValue(id, out troop))
            {
                return troop;
            }

            if (AllCastles.TryGetValue(id, out obstacle))
            {
                return obstacle;
            }

            return null;
        }

        public void TickAllMissiles(ICombatEventListener combatEventListener)
        {
            // Ids are collected first and removed after the loop, so the dictionary is not changed
            // while foreach enumerates it, and every missile is ticked once before any is removed.
            List<int> missilesToKill = new List<int>();
            foreach (var missile in AllMissiles)
            {
                bool destroyMissile = missile.Value.Tick(this, combatEventListener);
                if (destroyMissile)
                {
                    missilesToKill.Add(missile.Key);
                }
            }

            foreach (int missileToKill in missilesToKill)
            {
                AllMissiles.Remove(missileToKill);
            }

        }

        /// <summary>
        /// Only Player1 and Player2 have data; any other faction makes GetFaction return null and
        /// the increment throw. The total is capped only from above: with MaxCardCurrency 10, 8
        /// plus 5 gives 13 and is clamped to 10, while a negative amount is applied unclamped.
        /// </summary>
        public void AddFactionCurrency(Faction faction, int amount)
        {
            FactionData factionData = GetFaction(faction);

            factionData.CardCurrency += amount;


            if (factionData.CardCurrency > this.GameSetup.MaxCardCurrency)
            {
                factionData.CardCurrency = this.GameSetup.MaxCardCurrency;
            }
        }

        /// <summary>
        /// Uses the same lookup order and null result as getCombatantByID, but with ContainsKey and
        /// the indexer instead of TryGetValue.
        /// </summary>
        public SimCombatant GetCombatant(int id)
        {
            if (AllTowers.ContainsKey(id))
            {
                return AllTowers[id];
            }
            else if (AllTroops.ContainsKey(id))
            {
                return AllTroops[id];
            }
            else if (AllCastles.ContainsKey(id))
            {
                return AllCastles[id];
            }

            return null;
        }

        /// <summary>
        /// Returns the first castle of that faction in dictionary enumeration order.
        /// </summary>
        public SimObstacle GetFactionCastle(Faction ownerFaction)
        {
            foreach (var kvp in AllCastles)
            {
                if (kvp.Value.faction == ownerFaction)
                {
                    return kvp.Value;
                }
            }

            // We can't always find a castle because they might be destroyed already but we asked for it
            return null;
        }

        /// <summary>
        /// A SolidBodyId of 0 keeps the combatant out of both collision lists; otherwise
        /// IsImmovable picks the list.
        /// </summary>
        public void AddSolidBodyCombatant(SimCombatant combatant)
        {
            var collision = combatant.Collision;
            if (collision.SolidBodyId != 0)
            {
                if (collision.IsImmovable)
                {
                    ImmovableCollisionCombatants.Add(combatant);
                }
                else
                {
                    MovableCollisionCombatants.Add(combatant);
                }
            }
        }

        /// <summary>
        /// No SolidBodyId check is needed here, because List.Remove just returns false for a
        /// combatant that was never added.
        /// </summary>
        public void RemoveSolidBodyCombatant(SimCombatant combatant)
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

        /// <summary>
        /// The indexer assignment replaces any earlier entry with the same id instead of throwing,
        /// as Dictionary.Add would.
        /// </summary>
        public void AddTroop(SimTroop troop)
        {
            AllTroops[troop.id] = troop;
            AddSolidBodyCombatant(troop);
        }

        public void AddTower(SimTower tower)
        {
            AllTowers[tower.id] = tower;
            AddSolidBodyCombatant(tower);
        }

        public void AddCastle(SimObstacle obstacle)
        {
            AllCastles[obstacle.id] = obstacle;
            AddSolidBodyCombatant(obstacle);
        }

        #region Game end stuff
        public void NotifyGameStarted() 
        {
            this.gameTimer.NotifyGameStarted();
        }

        /// <summary>
        /// Passes this state and the listener to the game timer and returns its result unchanged.
        /// </summary>
        public bool Tick(ICombatEventListener listener)
        {
            return this.gameTimer.Tick(this, listener);
        }
        #endregion
    }
}
