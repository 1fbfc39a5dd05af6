using Zeus;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Simple interface for the simulation events.
    /// </summary>
    public interface ISimulationEventHandler
    {
        /// <summary>
        /// Event when ever a new combatant is spawned
        /// </summary>
        void OnSpawnedTroop(Faction troopFaction, int troopId, GridVector troopPosition, int level, int dataId, int health, int sourceId);
        /// <summary>
        /// Event called notifying a troop was destroyed.
        /// </summary>
        void OnTroopDeath(int id);
        /// <summary>
        /// Event when ever a combatant moves
        /// </summary>
        void OnCombatantMoved(int id, GridVector position, GridVector targetPosition);

        /// <summary>
        /// Update the current target position for the combatant.
        /// </summary>
        void OnUpdateTargetCombatant(int id, GridVector position, int target);

        /// <summary>
        /// When the health of the combatant has changed.
        /// </summary>
        void OnHealthChanged(int id, int currentHealth, int modifierFlags);
        /// <summary>
        /// Carries only a flag. Which target is being attacked comes through OnTroopAttackStarted.
        /// </summary>
        void OnCombatantAttackChanged(int id, bool isAttacking);
        void OnPlayerHealthChanged(int health, Faction faction, int damage);

        void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId);
        // For initially implementing visual assets
        void OnMissileLaunched(string viewPrefab, int combatantId, int targetId, float launchMillis, float impactMillis);

        void OnTargetedSpellApplied(int spellId);

        // For visuals only, not for reconciliation events. That should all happen through OnHealthChanged.
        void OnTroopAttackStarted(int troopId, int victimId);

        void OnCardCurrencyChanged(Faction faction, float currentAmount);

        void OnDrawCard(int nextCardID, Faction faction, int cardLevel);

        /// <summary>
        /// Takes a timeout flag in place of the tower counts that ICombatEventListener.OnGameOver
        /// passes.
        /// </summary>
        void OnGameOver(ZeusSimulation.GameOverState gameOverState, bool wasTimeOut);

        void OnTowerDeath(int towerId, int plotId);

        /// <summary>
        /// The time to impact is in milliseconds as a long, while the charge duration is a float.
        /// </summary>
        void OnTargetedSpellCast(int id, int cardId, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, SpellProjectileType projectileType, long timeToImpactMillis, float chargeDuration);

        void OnSpawnedTower(Faction towerFaction, GridVector towerPosition, int towerId, int plotId, int dataId, int level, string skin, int health);

        void OnSpawnedPlot(int plotId, GridVector plotPosition, bool isEnemyObjective, int obstacleDataId);

        void OnSpawnedBaseItem(int id, int dataId, int level, GridVector position, int health);

        /// <summary>
        /// Reports why a card play was refused for the given card id.
        /// </summary>
        void OnReportCardError(ZeusSimulation.ActionResponse response, int cardId);

        void OnInteractiveCardChargeUpdate(int accumulatedCharge, int maxCharge, Faction faction);

        void OnInteractiveCardSpawned(Zeus.Messaging.Faction combatantFaction, int cardID, int level);

        void OnObstacleDestroyed(int obstacleId);

        void OnTroopAttackEnded(int troopId);

        /// <param name="victimIds"> The id's of the combatants affected. </param>
        /// <param name="origin"> The location the spell is cast from. </param>
        /// <param name="destination"> The center of the spell. </param>
        /// <param name="ticksFrozen"> Duration of the spell. </param>
        void ShowFreezeSpell(int[] victimIds, GridVector origin, GridVector destination, int ticksFrozen, float radius);

        void ShowChargeBeamEffect(int originID, int destinationID);

        void StopChargeBeamEffect(int originID);

        void ShowDrainBeamEffect(int originID, int destinationID);

        void StopDrainBeamEffect(int originID);

        // Read only operations on the main thread during reconciliation.
        void OnPlayerHandUpdated(CardReference[] hand, CardReference next);

        /// <summary>
        /// Here the freeze cast time is named ticks, the same value
        /// ICombatEventListener.ShowFreezeCast passes as castTime.
        /// </summary>
        void ShowFreezeSpellCast(int caster, int ticks);

        void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost);

        void OnBonusUpdated(int combatantId, BonusType bonusType, float damageModifier);

        void OnShowGroundEffect(int id, int cardId, Faction faction, GridVector position, GridVector radius, GroundEffectType effectName, int effectDuration);

        void OnUpdatePlayerScores(int player1Score, int player2Score);

        /// <summary>
        /// Carries enough data to rebuild a destroyed tower's view without the simulation object.
        /// </summary>
        void OnUpdateDestroyedTowers(int towerId, int dataId, Faction towerFaction, GridVector towerPosition, int plotId, int level, string skin);

        void OnTowerSpawnedTroops(int towerId);

        /// <summary>
        /// Signals that the match was rejoined, so the view may need to rebuild its state.
        /// </summary>
        void OnRejoinGame();

        void OnPlayHeroAnimation(Zeus.Messaging.Faction faction, string name);

        void OnSummonSpellCast(int id, Faction faction, int ticks, GridVector position);

        void NotifyTutorialTimerEnabled();

        void NotifyInvalidHeroPowerRequest();

        /// <summary>
        /// Aligns the view's tick count with the simulation's.
        /// </summary>
        void OnSyncTicks(int ticks);
    }
}
