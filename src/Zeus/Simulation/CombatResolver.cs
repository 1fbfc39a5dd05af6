/*
 * Advances one combat step in a fixed order: spells, both factions, then towers, troops and
 * castles, then missiles, then removal of dead or expired combatants, and finally collision
 * detection followed by position correction. Cleanup runs after every damage-dealing tick, so
 * anything killed this step is gone before collisions are resolved. Tower deaths also award score,
 * free the tower's plot and are published through the onTowerDeath event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public class CombatResolver
    {
        /// <summary>
        /// Raised with the plot position, the destroyed tower's faction and the plot's obstacle
        /// type; it fires only when a handler is attached.
        /// </summary>
        public event Action<GridVector, Faction, ObstacleData.Type> onTowerDeath;

        public void ResolveCombat(ZeusSimulation simulation, ICombatEventListener listener, ZeusGameState state)
        {
            FactionData player1 = state.GetFaction(Faction.Player1);
            FactionData player2 = state.GetFaction(Faction.Player2);
            
            SpellResolver.ResolveSpells(player1, player2, simulation,listener);
            
            player1.Tick(listener);
            player2.Tick(listener);

            TickComponents(state, listener);
            state.TickAllMissiles(listener);

            UpdateCleanup(player1, player2, state, listener);

            // Detection must come first because the position update acts on the collisions just
            // detected.
            CollisionResolver.DetectCollisions(state);
            CollisionResolver.UpdatePositionsOfCollidedCombatants(state);
        }

        private void TickComponents(ZeusGameState state, ICombatEventListener listener)
        {
            foreach (var tower in state.AllTowers.Values)
            {
                tower.Tick(state, listener);
            }

            foreach(var troop in state.AllTroops.Values)
            {
                troop.Tick(state, listener);
            }

            foreach (var obstacle in state.AllCastles.Values)
            {
                obstacle.Tick(state, listener);
            }
        }

        private void UpdateCleanup(FactionData faction1, FactionData faction2, ZeusGameState state, ICombatEventListener listener)
        {
            CleanUpTheDead(faction1, state, listener);
            CleanUpTheDead(faction2, state, listener);

            CleanUpObstacles(state, listener);
        }

        private void CleanUpObstacles(ZeusGameState state, ICombatEventListener listener)
        {
            // Keys are collected into an array before any removal, so the query is not enumerating
            // the dictionary it modifies. Castles without Hitpoints are never removed here, and no
            // listener event is sent.
            var castlesToRemove = state.AllCastles.Where(x => x.Value.Hitpoints != null && x.Value.Hitpoints.IsDead).Select(x => x.Key).ToArray();
            foreach (var castle in castlesToRemove)
            {
                state.AllCastles.Remove(castle);
            }
        }
        
        private void CleanUpTheDead(FactionData faction, ZeusGameState state, ICombatEventListener listener)
        {
            // For each faction the order is troops, towers, then bases, each with its own death
            // callback. Bases are also removed from AllCastles here.
            CleanUpTheDead(faction.Troops, state.AllTroops, OnUnitDeath, state, listener);
            CleanUpTheDead(faction.Towers, state.AllTowers, OnTowerDeath, state, listener);
            CleanUpTheDead(faction.Bases, state.AllCastles, OnObstacleDeath, state, listener);
        }

        private void OnUnitDeath(SimTroop troop, ZeusGameState state, ICombatEventListener listener)
        {
            if (listener == null)
                return;
            
            listener.OnTroopDeath(troop.id);
        }
        
        private void OnObstacleDeath(SimObstacle obstacle, ZeusGameState state, ICombatEventListener listener)
        {
            if (listener != null)
            {
                listener.OnObstacleDestroyed(obstacle.id);
            }
        }

        private void OnTowerDeath(SimTower tower, ZeusGameState state, ICombatEventListener listener)
        {
            // The point goes to the faction opposing the destroyed tower.
            var faction = tower.faction.Enemy();
            var data = state.GetFaction(faction);
            data.Score += 1;
            
            // The plot is cleared before the listener and event see it, so they observe it with no
            // current tower.
            var plot = state.AllPlots[tower.IdOfPlot];
            plot.UpdateCurrentTower(null);
            state.AllDestroyedTowers.Add(tower);

            if (listener != null)
            {
                listener.OnTowerDeath(tower, plot);
            }

            if (onTowerDeath != null)
            {
                onTowerDeath(plot.position, tower.faction, plot.ObstacleDefinition.ObstacleType);
            }

            // Drops the tower from the immovable collision set so later collision passes no longer
            // include it.
            state.ImmovableCollisionCombatants.Remove(tower);
        }

        private static void CleanUpTheDead<T>(IList<T> list, IDictionary<int, T> dictionary, Action<T, ZeusGameState, ICombatEventListener> onDeathAction, ZeusGameState state, ICombatEventListener listener) 
            where T : SimCombatant
        {
            List<Action> actions = new List<Action>();
            
            // Walks backwards so that RemoveAt does not shift entries still waiting to be checked.
            for (int i = list.Count -1; i >= 0; i--)
            {
                var combatant = list[i];
                // A combatant is removed when its hitpoints are dead or its counter is done; one
                // with neither component is never removed here.
                if ((combatant.Hitpoints == null || !combatant.Hitpoints.IsDead) && (combatant.Counter == null || !combatant.Counter.IsDone))
                    continue;

                if (combatant.DeferredAction != null)
                {
                    // The action is cleared from the combatant so it runs only once. It is held
                    // until the loop ends, so anything it spawns appears only after every dead
                    // entry in this list has been removed.
                    actions.Add(combatant.DeferredAction);
                    combatant.DeferredAction = null;
                }

                var removed = list[i];
                list.RemoveAt(i);
                dictionary.Remove(combatant.id);

                // Solid-body removal comes before the death callback.
                state.RemoveSolidBodyCombatant(combatant);
                
                if (onDeathAction != null)
                {
                    onDeathAction(removed, state, listener);
                }
            }

            // Deferred actions run in reverse list order, because they were collected while
            // walking backwards.
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
    }
}
