using System;
using UnityEngine;
using Zeus;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Delegate for subscribing to match simulation events.
    /// </summary>
    public interface ICombatEventListener
    {
        /// <summary>
        /// Notification the base health of a faction has changed.
        /// </summary>
        /// <param name="damage">The amount of damage done to the base.</param>
        /// <param name="faction">The team that owns the base.</param>
        /// <param name="health">The current health of the base.</param>
        void OnFactionWallHealthChanged(int damage, Messaging.Faction faction, int health);

        /// <summary>
        /// Notification the health of an combatant has changed.
        /// </summary>
        /// <param name="combatantId">The id of the combatant whose health has changed</param>
        /// <param name="isDamage">Is this an amount of damage done</param>
        /// <param name="health">The new health of the combatant.</param>
        void OnCombatantHealthChanged(int combatantId, bool isDamage, int health);

        /// <summary>
        /// Notification of a troop killed.
        /// </summary>
        /// <param name="troopId">The unique id of the troop.</param>
        void OnTroopDeath(int troopId);

        /// <summary>
        /// Notification of a destroyed tower.
        /// </summary>
        /// <param name="tower">The destroyed tower.</param>
        /// <param name="plot">The defining plot of the tower.</param>
        void OnTowerDeath(SimTower tower, SimPlot plot);

        /// <summary>
        /// Notification of a destroyed obstacle.
        /// </summary>
        /// <param name="obstacleId">The id of the obstacle.</param>
        void OnObstacleDestroyed(int obstacleId);

        /// <summary>
        /// Notification of the result of a spell casting.
        /// </summary>
        void OnTargetedSpellApplied(int spellId);

        /// <summary>
        /// Notification that the targeted spell projectile is about to start.
        /// </summary>
        void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId);

        /// <summary>
        /// Sent once the missile object exists, after OnMissilePrelaunch, which carries only ids
        /// and positions for the same shot.
        /// </summary>
        void OnMissileLaunched(AMissile missile, SimCombatant combatant);

        /// <summary>
        /// Notification the combatant has moved.
        /// </summary>
        /// <param name="combatant">The combatant</param>
        /// <param name="target">|The new position of the combatant.</param>
        void OnCombatantMoved(SimCombatant combatant, GridVector target);

        /// <summary>
        /// Notification the combatant has started attacking.
        /// </summary>
        void OnCombatantAttack(SimCombatant combatant, bool isAttacking);
        
        /// <summary>
        /// Notification the troop is not attacking anymore.
        /// </summary>
        void OnTroopAttackEnded(int troopId);
        
        /// <summary>
        /// Notification the troop has started attacking.
        /// </summary>
        void OnTroopAttackStarted(int troopId, int victimId);

        /// <summary>
        /// Notification that an interactive card was spawned.
        /// </summary>
        void OnInteractiveCardSpawned(Faction combatantFaction, int targetedSpellCardDataId, int level);

        /// <summary>
        /// Notification that the charge of an interactive card was updated at a certain rate
        /// </summary>
        void OnInteractiveCardChargeUpdate(int spellChargeAccumulated, int maxSpellCharge, Faction faction);

        /// <summary>
        /// The currency is a float, so the view may show partial accumulation between whole card
        /// costs.
        /// </summary>
        void OnCardCurrencyChanged(Faction faction, float currentCurrency);

        /// <summary>
        /// Both the current and the maximum ammo are passed, so a view can draw the ratio without
        /// keeping its own copy.
        /// </summary>
        void NotifyAmmoAmountChanged(SimCombatant combatant, int current, int max);

        /// <summary>
        /// The range is a GridVector rather than a radius, so an effect area can differ along each
        /// axis.
        /// </summary>
        void ShowGroundEffect(int id, int cardId, Faction faction, GridVector impactPosition, GridVector range, GroundEffectType effectName, int effectLength);

        /// <summary>
        /// Victims are given as ids, not combatants, so the view resolves them itself. The radius
        /// here is a GridVector, while ISimulationEventHandler.ShowFreezeSpell takes a float.
        /// </summary>
        void ShowFreezeSpell(int[] victimIds, GridVector orgin, GridVector destination, int ticksFrozen, GridVector radius);

        void ShowHealSpell(int[] victimIds, GridVector orgin, GridVector radius);
		
		/// <summary>
        /// Notification that a new troop has been spawned.
        /// </summary>
		void OnSpawnedTroop(SimTroop troop, int sourceId);

        /// <summary>
        /// The counts of towers destroyed per player go with the result so the end screen needs no
        /// further lookups.
        /// </summary>
        void OnGameOver(ZeusSimulation.GameOverState result, int player1TowersDestroyed, int player2TowersDestroyed);

        void OnDrawnCard(CardData nextCard, Faction faction, int cardLevel);

        void OnCastTargetedSpell(ISpellProjectile spell);

        void ShowChargeBeamEffect(int originID, int destinationID);

        void ShowDrainBeamEffect(int originID, int destinationID);

        void ShowFreezeCast(int id, int castTime);

        void StopChargeBeamEffect(int originID);

        void StopDrainBeamEffect(int originID);

        void OnSpawnedTower(SimTower spawnedTower);

        void OnSpawnedPlot(SimPlot plot);

        void OnSpawnBaseItem(SimObstacle baseItem);

        /// <summary>
        /// The combatant's current position is sent along with the new target id, so the view can
        /// place it without a separate move event.
        /// </summary>
        void OnCombatantUpdateTarget(int combatantId, GridVector currentPosition, int targetId);

        void UpdatePlayerDeck(Faction faction);

        void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost);

        void OnBonusUpdated(int combatantId, BonusType bonusType, float amount);

        void OnTowerSpawnedTroops(int towerId);

        void OnShowHeroAnimation(Faction faction, string name);

        void OnCastSummonSpell(int id, Faction faction, int ticks, GridVector position);

        /// <summary>
        /// Carries the total ticks elapsed, not a delta.
        /// </summary>
        void UpdateTicksPassed(int ticksElapsed);
    }
}
