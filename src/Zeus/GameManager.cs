/*
 * Runs one match on the client as a Unity component. It receives simulation events from the server
 * connection through ISimulationEventHandler and mirrors each one into the local ClientState, the
 * ViewManager and BeamManager views, and the GameplayUI. Lane touches and drags are checked
 * against the flow state, the spawn rules and the card currency, and then become play-card or
 * hero-ability requests to the server. Each frame, Update pumps the connection, the timer display,
 * a bounded number of local collision ticks and the connection-quality overlays, but only after
 * Initialise has moved the flow out of Startup. Match facts are gathered into one analytics record
 * that is sent when the game ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Analytics;
using Assets.Scripts.Simulator.Network;
using static Assets.Scripts.Simulator.Network.ServerConnectionQuality;
using log4net;
using log4net.Core;
using Tutorial;
using UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Simulation.CardData;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Data;
using Zeus.Simulation.Debugging;
using Zeus.UI;
using Dravetor.Patterns;
using Dravetor.Simulation;

namespace Zeus {
    /// <summary>
    /// The Unity component that drives a client match. Both required components are fetched in
    /// Initialise, so it must run before any code that uses viewManager or beamManager.
    /// </summary>
    [RequireComponent(typeof(ViewManager))]
    [RequireComponent(typeof(BeamManager))]
    public class GameManager : MonoBehaviour, ISimulationEventHandler, IFlowStateMachine {
        /// <summary>
        /// One logger shared by every GameManager instance and used for connection, spawn and
        /// lookup errors.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(GameManager));

        /// <summary>
        /// The lifecycle of a match. Update does nothing in Startup, and most handlers only act in
        /// one or two of these states, so the order of transitions matters.
        /// </summary>
        public enum FlowState {
            Startup,
            ConnectingToServer,
            WaitingForOtherPlayers,
            Preloading,
            Synchronised,
            GameOver,
            Disconnected,
            WaitingForReconnect
        }

        /// <summary>
        /// Set from Time.realtimeSinceStartup when the asset preload succeeds. Tower loss or
        /// destruction times and the final match duration are measured from it.
        /// </summary>
        private float MatchStartedTime = 0;
        /// <summary>
        /// The point up to which local collision ticks have been processed. It is reset on
        /// synchronisation and then advanced in whole tick steps.
        /// </summary>
        private System.DateTime lastClientUpdate;
        /// <summary>
        /// Set once OnRejoinGame runs and copied into the analytics record at game over.
        /// </summary>
        private bool wasReconnect = false;
        public GameManager.FlowState CurrentFlowState {
            get { return currentFlowState; }
            set { currentFlowState = value; }
        }

        /// <summary>
        /// The number of seconds Update waits in WaitingForReconnect before it gives up and leaves
        /// the match.
        /// </summary>
        private const float ReconnectTimeOutThresholdSeconds = 5;
        public GameObject setDressing;

        private LoadingUI loadingScreen;
        /// <summary>
        /// This backs CurrentFlowState. Some methods read the field and others read the property,
        /// but both see the same value.
        /// </summary>
        private FlowState currentFlowState = FlowState.Startup;
        private ServerConnection serverConnection;
        private Faction playersFaction;
        private ClientState state;
        /// <summary>
        /// Holds the id of the card picked by tapping, or -1 when none is picked. OnLaneSelected
        /// treats -1 as a hero ability.
        /// </summary>
        private int currentlySelectedCard = -1;
        /// <summary>
        /// Set when a card drag begins and cleared once a troop request for it is sent.
        /// </summary>
        private bool isCurrentCardUnspent;
        private ViewManager viewManager;
        private BeamManager beamManager;
        private MatchViewPreloader matchViewPreloader = new MatchViewPreloader();
        /// <summary>
        /// The local player's hero id, chosen by faction during preloading and later shown through
        /// SetHero.
        /// </summary>
        private int heroId;

        [SerializeField] private GameplayUI gameplayUI;

        public MeshRenderer heatMapOverlay;
        public Action<int, int> onTowerDestroyed;
        /// <summary>
        /// Accumulates frame time only while the flow is WaitingForReconnect.
        /// </summary>
        private float waitingForReconnectTimer;
        /// <summary>
        /// Starts as an empty DesignDataLite so that lookups have a target before SetDesignData
        /// swaps in the shared data store.
        /// </summary>
        private IDesignDataLite designDataContainer = new DesignDataLite();

        /// <summary>
        /// The game configuration taken from design data entry 0, or a default GameData when that
        /// entry is missing. ClientState is built with it in Initialise.
        /// </summary>
        private GameData GameSetup { get; set; }

        public ClientState State {
            get { return state; }
        }

        /// <summary>
        /// Loads the design data, puts the flow in Startup, sets up the optional heatmap overlay
        /// and starts the match analytics and FPS sampling.
        /// </summary>
        private void Start() {
            SetDesignData();
            CurrentFlowState = FlowState.Startup;
            if (heatMapOverlay != null) {
                // The overlay texture is 40 by 50 float texels with point filtering and clamping,
                // so each texel shows one cell without blending into its neighbours.
                heatmapOverlayTexture = new Texture2D(40, 50, TextureFormat.RGBAFloat, false);
                heatmapOverlayTexture.filterMode = FilterMode.Point;
                heatmapOverlayTexture.wrapMode = TextureWrapMode.Clamp;
                heatMapOverlay.material.mainTexture = heatmapOverlayTexture;

                //put on left end by default
                var xScale = 20.8f;
                var yScale = 21.599998f;
                var scaleVector = new Vector3(xScale, yScale);
                heatMapOverlay.gameObject.transform.localScale = scaleVector;
                var zpos = 18f;
                // The quad's bottom-left corner is placed at (-10.4, -5.2). Half the scale is
                // added to reach its centre: x = -10.4 + 10.4 = 0 and y = -5.2 + 10.8 = 5.6.
                var heatMapPos = new Vector3(-10.4f + scaleVector.x / 2, -5.2f + scaleVector.y / 2f, zpos);
                heatMapOverlay.gameObject.transform.position = heatMapPos;
            }
            MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.MatchStarted);
            this.analyticsFPSCounter.Init();
        }

        private void SetDesignData() {
            // Replaces the placeholder container with the shared data store, which all later
            // GetDatabaseEntry lookups in this class go through.
            designDataContainer = Data.DataStore.Instance.GameData;
            // Entry 0 holds the game configuration. A null result falls back to a default GameData
            // so that GameSetup is never null afterwards.
            GameSetup = designDataContainer.GetDatabaseEntry<GameData>(0);
            if (GameSetup == null)
                GameSetup = new GameData();
            gameplayUI.DesignData = designDataContainer;
        }

        /// <summary>
        /// Stores the matchmaking attempt count and wait time in the analytics record sent at game
        /// over.
        /// </summary>
        public void SetMatchMakingData(int attempts, float time) {
            StoreAnalyticData(attempts, time);
        }

        /// <summary>
        /// Per-frame driver. The connection is updated before anything reads state, so the events
        /// it delivers this frame are already applied when the timer, ticks and connection quality
        /// are checked.
        /// </summary>
        void Update () {
            if (CurrentFlowState == FlowState.Startup) return;
            
            if (this.serverConnection != null ) {
                this.serverConnection.Update();
            }

            // While waiting to reconnect, only the connection keeps updating. Gameplay updates are
            // skipped, and after ReconnectTimeOutThresholdSeconds of accumulated frame time the
            // match is abandoned.
            if (CurrentFlowState == FlowState.WaitingForReconnect) {
                waitingForReconnectTimer += Time.deltaTime;
                if (waitingForReconnectTimer >= ReconnectTimeOutThresholdSeconds) {
                    LeaveGameplay();
                }
                return;
            }
            
            UpdateGameTimerDisplay();

            analyticsFPSCounter.NotifyFrame();
            // The ClientState advances first, and then the local collision ticks run against the
            // updated state.
            this.state.Update();
            UpdateSimulationTicks();
            UpdateConnectionState();
        }
        
        public void OnFactionWallHealthChanged(int damage, Faction faction, int health ) {
        }

        /// <summary>
        /// ViewManager applies the new health to the combatant's view and returns the fraction used
        /// to size the health bar.
        /// </summary>
        private void UpdateCombatantHealth(int combatantId, bool isDamage, int health ) {
            float healthPercent = this.viewManager.CombatantTakesDamage(combatantId, isDamage, health);
            this.gameplayUI.UpdateHealthBar(combatantId, healthPercent, health);
        }

        #region Connection State and Handling
        
        /// <summary>
        /// Created in Start only when heatMapOverlay is set, and written by NavMapDebug on every
        /// local tick.
        /// </summary>
        private Texture2D heatmapOverlayTexture;

        /// <summary>
        /// The connection quality last acted on. Each Update compares the fresh ClientState value
        /// against it to decide which overlay to show or hide.
        /// </summary>
        private QualityType currentConnectionState = QualityType.Okay;

        /// <summary>
        /// Chooses the transition handler for the quality acted on last. Each handler reads the new
        /// quality and swaps the slow-connection banner and the connection-issues overlay to match.
        /// </summary>
        void UpdateConnectionState() {
            switch (currentConnectionState) {
                case QualityType.Okay:
                    UpdateOkayConnectionState();
                    break;
                case QualityType.Slow:
                    UpdateSlowConnectionState();
                    break;
                case QualityType.Bad:
                    UpdateBadConnectionState();
                    break;
            }
            
            // Every non-Okay quality is logged once per frame for as long as it lasts.
            if (currentConnectionState != QualityType.Okay) {
                logger.InfoFormat("currentConnectionState: {0}", currentConnectionState);
            }

            // Critical has no case in the switch, so the stored quality stays Critical once
            // reached. The Disconnected check stops LeaveGameplay from running again, because
            // LeaveGameplay itself sets Disconnected.
            if (currentConnectionState == QualityType.Critical && currentFlowState != FlowState.Disconnected) {
                LeaveGameplay();
                return;
            }
        }

        /// <summary>
        /// Leaving Bad always removes the issues overlay. A move down to Slow also brings up the
        /// slow banner, and staying Bad changes nothing.
        /// </summary>
        private void UpdateBadConnectionState() {
            currentConnectionState = this.state.ConnectionQuality;
            if (currentConnectionState == QualityType.Okay) {
                this.gameplayUI.HideConnectionIssuesOverlay();
                return;
            }
            
            if (currentConnectionState == QualityType.Slow) {
                this.gameplayUI.HideConnectionIssuesOverlay();
                this.gameplayUI.ShowSlowConnection();
            } 
        }

        /// <summary>
        /// Leaving Slow always removes the slow banner. A move to Bad replaces it with the issues
        /// overlay.
        /// </summary>
        private void UpdateSlowConnectionState() {
            currentConnectionState = this.state.ConnectionQuality;
            if (currentConnectionState == QualityType.Okay) {
                this.gameplayUI.HideSlowConnection();
                return;
            }
            
            if (currentConnectionState == QualityType.Bad) {
                this.gameplayUI.HideSlowConnection();
                this.gameplayUI.ShowConnectionIssuesOverlay();
            }
            
        }

        /// <summary>
        /// From Okay, Slow shows only the banner. Bad hides the banner and shows the issues overlay
        /// instead.
        /// </summary>
        private void UpdateOkayConnectionState() {
            currentConnectionState = this.state.ConnectionQuality;
            if (currentConnectionState == QualityType.Slow) {
                this.gameplayUI.ShowSlowConnection();
                return;
            }
            
            if (currentConnectionState == QualityType.Bad) {
                this.gameplayUI.HideSlowConnection();
                this.gameplayUI.ShowConnectionIssuesOverlay();
            }
        }
        
        #endregion
        
        /// <summary>
        /// Tears the troop down in the view, the health bar, ClientState and the beam registry, in
        /// that order.
        /// </summary>
        public void OnTroopDeath(int troopId){
            this.viewManager.TroopDies(troopId);
            this.gameplayUI.RemoveHealthBar(troopId);
            // The lookup is used only to log a missing or non-troop id. RemoveTroop and the beam
            // cleanup still run either way.
            var troop = this.state.GetCombatant(troopId) as SimTroopLite;
            if (troop == null) {
                logger.Error("Troop could not be removed, cause not found: " + troopId);
            }
            this.state.RemoveTroop(troopId);
            this.beamManager.RemoveAndDestroyBeam(troopId);
        }

        public void OnTargetedSpellApplied(int spellId) {
            this.viewManager.ApplyTargetedSpell(spellId);
            this.gameplayUI.TriggerSpellCastUIForSpell(spellId);
        }

        /// <summary>
        /// Only SimTroopLite combatants track attack state, and other ids are ignored.
        /// </summary>
        public void OnCombatantAttackChanged(int id, bool isAttacking) {

            var combatant = state.GetCombatant(id);

            if (combatant is SimTroopLite troopLite) {
                troopLite.IsAttacking = isAttacking;
                // When an attack stops, DidAttackLastTick is set so that the troop keeps a record
                // that it attacked just before.
                if (!isAttacking) {
                    troopLite.DidAttackLastTick = true;
                }
            }
        }

        /// <summary>
        /// Stores a damage or move-speed bonus on a troop and toggles its visual effect. A positive
        /// value shows the effect, and zero or a negative value removes it.
        /// </summary>
        public void OnBonusUpdated(int combatantId, BonusType bonusType, float value) {

            var combatant = state.GetCombatant(combatantId);
            
            if (combatant is SimTroopLite troopLite) {

                switch(bonusType) {
                case BonusType.Damage:
                    troopLite.DamageModifierBonus = value;
                    if(value > 0) {
                        viewManager.ShowDamageBoostEffect(combatantId);
                    } else {
                        viewManager.DisableDamageBoostEffect(combatantId);
                    }
                break;
                case BonusType.MoveSpeed:
                    troopLite.SpeedBonus = value;
                    if(value > 0) {
                        viewManager.ShowSpeedBoostEffect(combatantId);
                    } else {
                        viewManager.DisabeSpeedBoostEffect(combatantId);
                    }
                    break;
                default:
                    logger.Error("Unkown buff type: " + bonusType);
                    break;
                }
            }
        }

        public void OnTroopAttackEnded(int troopId) {
            viewManager.TroopAttackEnded(troopId);
        }

        public void OnTroopAttackStarted(int troopId, int victimID) {
            viewManager.OnTroopAttackStarted(troopId, victimID, state.GetCombatant(troopId) as SimTroopLite);
        }

        public void OnObstacleDestroyed(int obstacleId) {
            gameplayUI.RemoveHealthBar(obstacleId);
            viewManager.ObstacleDestroyed(obstacleId);

            state.RemoveObstacle(obstacleId);
        }

        /// <summary>
        /// Only the local player's hero power is shown, and only when both its card data and its
        /// spell data exist.
        /// </summary>
        public void OnInteractiveCardSpawned(Faction combatantFaction, int cardID, int level) {

            if(combatantFaction != this.playersFaction) {
                return; 
            }

            var cardData = designDataContainer.GetDatabaseEntry<CardData>(cardID);

            if ( cardData == null ) {
                logger.ErrorFormat( "Can't spawn Hero power, unknown card ID {0}", cardID );
                return;
            }

            // The spell data is looked up with cardData.CardId, not the cardID argument, so the
            // two ids can differ.
            var spellData = designDataContainer.GetDatabaseEntry<SpellData>(cardData.CardId);

            if(spellData == null) {
                logger.ErrorFormat("Can't spawn Hero power, unknown card ID {0}", cardID);
                return;
            }

            this.gameplayUI.OnInteractiveCardSpawned(combatantFaction, cardData, level);
        }

        /// <summary>
        /// Charge updates for the opponent's hero power are dropped. Only the local faction's
        /// charge reaches ClientState.
        /// </summary>
        public void OnInteractiveCardChargeUpdate(int spellChargeAccumulated, int maxSpellCharge, Faction faction) {
            if(faction != this.playersFaction) {
                return;
            }
            
            state.UpdateHeroChargeFromServer(spellChargeAccumulated, maxSpellCharge);
        }

        /// <summary>
        /// Card currency from the server replaces the local value, but only for the local faction.
        /// </summary>
        public void OnCardCurrencyChanged(Faction faction, float currentCurrency) {
            if( faction != this.playersFaction ) {
                return;
            }

            this.state.UpdateCardCurrencyFromServer(currentCurrency);
        }

        public void ShowChargeBeamEffect(int originID, int destinationID) {
            this.beamManager.ShowChargeBeam(originID, destinationID, this.viewManager);
        }

        public void StopChargeBeamEffect(int origin) {
            this.beamManager.RemoveAndDestroyBeam(origin);
        }
        
        public void ShowDrainBeamEffect(int originID, int destinationID) {
            this.beamManager.ShowDrainBeam(originID, destinationID, this.viewManager);
        }

        public void StopDrainBeamEffect(int origin) {
            this.beamManager.RemoveAndDestroyBeam(origin);
        }

        /// <summary>
        /// Only the local player's draws add a card to the hand UI.
        /// </summary>
        public void OnDrawnCard(CardData nextCardID, Faction factionOfDraw, int cardLevel) {
            if(factionOfDraw != this.playersFaction) {
                return;
            }
            this.gameplayUI.AddDrawnCard(nextCardID, cardLevel);
        }

        public void OnReportCardError(ZeusSimulation.ActionResponse response, int cardId) {
        }

        public void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId) {
            this.viewManager.MissilePrelaunch(
                combatantId,
                initialPosition,
                targetPosition,
                targetId,
                this.playersFaction
            );
        }

        /// <summary>
        /// Plays the freeze effect, with the side flipped for Player2, and then freezes each victim
        /// that is a local troop for the given ticks so that local movement stops too.
        /// </summary>
        public void ShowFreezeSpell(
            int[] victimIds,
            GridVector origin,
            GridVector destination,
            int freezeForTicks,
            float radius) {
            this.viewManager.ShowFreezeSpell( 
                Faction.Player2 == this.playersFaction,
                victimIds, 
                origin, 
                destination, 
                freezeForTicks, 
                radius,
                this.state.SpawnRules
            );

            // Ids that are not SimTroopLite, such as towers or obstacles, are skipped here and get
            // only the visual effect.
            foreach(var id in victimIds) {
                var c = this.state.GetCombatant(id);

                if(c is SimTroopLite troopLite) {
                    troopLite.Freeze(freezeForTicks);
                }

            }
        }

        public void OnCombatantMoved(int id, GridVector position, GridVector targetPosition) {
        }

        public void OnUpdateTargetCombatant(int id, GridVector position, int target) {
            this.state.UpdateTroop(id, position, target);
        }

        /// <summary>
        /// The damage bit in modifierFlags decides whether the change counts as damage or as a heal
        /// for the view.
        /// </summary>
        public void OnHealthChanged(int id, int currentHealth, int modifierFlags) {
            var isDamage = Hitpoints.IsMessageFlagOn(modifierFlags, Hitpoints.DamageContext.Damage);
            UpdateCombatantHealth(id, isDamage, currentHealth);
        }

        /// <summary>
        /// Reorders the arguments to fit OnFactionWallHealthChanged.
        /// </summary>
        public void OnPlayerHealthChanged(int health, Faction faction, int damage) {
            OnFactionWallHealthChanged(damage, faction, health);
        }

        public void OnMissileLaunched(string viewPrefab, int combatantId, int targetId, float launchMillis, float impactMillis) {
            this.viewManager.SpawnMissile(viewPrefab, combatantId, targetId, launchMillis, impactMillis);
        }

        /// <summary>
        /// Resolves the card id to design data and passes it to OnDrawnCard, which drops draws made
        /// by the other faction.
        /// </summary>
        public void OnDrawCard(int nextCardId, Faction faction, int cardLevel) {
            var card = designDataContainer.GetDatabaseEntry<CardData>(nextCardId);

            OnDrawnCard(card, faction, cardLevel);
        }

        /// <summary>
        /// RemoveTower returns the removed tower, or null when ClientState doesn't know the id, and
        /// in that case nothing else is touched.
        /// </summary>
        public void OnTowerDeath(int towerId, int plotId) {
            var tower = this.state.RemoveTower(towerId, plotId);
            if (tower == null) {
                logger.ErrorFormat("Trying to remove tower ({0}) but it's not found in the state.", towerId);
                return;
            }
            // Whether the tower belongs to the local faction decides which shield is punched and
            // which analytics list records the time.
            var myTower = tower.faction == this.playersFaction;
            var target = this.gameplayUI.GetWorldSpaceShieldTarget( myTower );
            this.viewManager.TowerDies( towerId, plotId, playersFaction, target );
            this.gameplayUI.PunchShield( myTower, 2.1f );
            this.gameplayUI.RemoveHealthBar( towerId );

            // Times are seconds since MatchStartedTime. A tower lost 95.5 s after the preload
            // finished adds 95.5 to TowerLostTimes.
            if (myTower) {
                TowerLostTimes.Add(Time.realtimeSinceStartup - MatchStartedTime);
            } else {
                TowerDestroyedTimes.Add(Time.realtimeSinceStartup - MatchStartedTime);
            }

            // External listeners are told after the view and UI have been updated, but before the
            // tower's beam is removed.
            onTowerDestroyed?.Invoke(towerId, plotId);

            this.beamManager.RemoveAndDestroyBeam(towerId);
        }
        /// <summary>
        /// Launches the projectile view with ServerClientDelta, so that impact timing lines up with
        /// server time. The target and radius are then converted to world units for the cast
        /// marker.
        /// </summary>
        public void OnTargetedSpellCast(int id, int cardId, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, SpellProjectileType projectileType, long timeToImpactMillis, float chargeDuration) {
            this.viewManager.CastTargetedSpell(
                id,
                originPosition,
                targetPosition,
                faction,
                effectRadius,
                this.playersFaction == Faction.Player2,
                projectileType,
                timeToImpactMillis,
                serverConnection.ServerClientDelta,
                chargeDuration,
                this.playersFaction
            );
            var worldTargetPos = MapHelper.GridToWorldPosition(targetPosition, playersFaction == Faction.Player2);
            var worldRadius = MapHelper.GridToWorld(effectRadius);
            
            gameplayUI.ShowSpellCastUIForSpell(id, worldTargetPos, worldRadius, cardId, faction);
        }

        /// <summary>
        /// Spawns the tower view, registers the tower in ClientState and links the two, then adds a
        /// health bar at full hit points for the tower's level.
        /// </summary>
        public void OnSpawnedTower(Faction towerFaction, GridVector towerPosition, int towerId, int plotId, int dataId, int level, string skin, int health) {
            TowerData data = designDataContainer.GetDatabaseEntry<TowerData>(dataId);
            bool oppositeSide = this.playersFaction == Faction.Player2;
            var isMyTower = towerFaction == this.playersFaction;

            var tower = 
                viewManager.SpawnTower(towerFaction, towerPosition, towerId, plotId, data, level, isMyTower, oppositeSide, skin);
            tower.Tower = state.AddTower(towerId, data, level, towerPosition, plotId, towerFaction);
            tower.State = state;
            this.gameplayUI.InstantiateHealthBarInWorldForTowers(isMyTower, towerId, tower.healthBarLocator, false, isMyTower, data[level].HitpointsData.Hitpoints);
            var fullHealth = data[level].HitpointsData.Hitpoints;
            // The bar is only corrected when the server's health differs from full. For example,
            // 750 of 1000 gives 0.75.
            if (health != fullHealth) {
                var healthPercent = health / (float)fullHealth;
                this.gameplayUI.UpdateHealthBar(towerId, healthPercent, health );
            }
        }

        /// <summary>
        /// The plot goes into Plots when its obstacle data matches the local faction, and into
        /// EnemyPlots otherwise.
        /// </summary>
        public void OnSpawnedPlot(int plotId, GridVector plotPosition, bool isEnemyObjective, int obstacleDataId) {
            var data = designDataContainer.GetDatabaseEntry<ObstacleData>(obstacleDataId);
            var plot = new SimPlotLite(plotId, isEnemyObjective, plotPosition, state, data.Faction, data);
            var plots = data.Faction == playersFaction ? state.Plots : state.EnemyPlots;
            plots.Add(plot);
        }
        
        /// <summary>
        /// Registers the obstacle in ClientState before spawning its view. The health bar is only
        /// added when the view spawner returns a view.
        /// </summary>
        public void OnSpawnedBaseItem(int id, int dataId, int level, GridVector position, int health) {

            var oppositeSide = this.playersFaction == Faction.Player2;

            var worldPosition = Zeus.Gameplay.MapHelper.GridToWorldPosition(position, oppositeSide);
            var obstacleDefinition = designDataContainer.GetDatabaseEntry<ObstacleData>(dataId);
            var obstacle = state.AddObstacle(id, obstacleDefinition.Faction, obstacleDefinition, position);
            var isMyFaction = obstacleDefinition.Faction == this.playersFaction;

            var simObstacleView = viewManager.SpawnObstacle(id,
                obstacle,
                worldPosition,
                oppositeSide,
                obstacleDefinition,
                level,
                state.MyHero,
                state.EnemyHero,
                designDataContainer,
                isMyFaction);

            // The health bar ratio follows the same rule as for towers: full hit points at the
            // obstacle's level, corrected only when the server value differs.
            if (simObstacleView != null) {
                var fullHealth = obstacleDefinition[level].HitpointsData.Hitpoints;
                this.gameplayUI.InstantiateHealthBarInWorldForTowers(isMyFaction, id, simObstacleView.HealthBarLocator, false, isMyFaction, fullHealth);
                if (health != fullHealth) {
                    var healthPercent = health / (float)fullHealth;
                    this.gameplayUI.UpdateHealthBar(id, healthPercent, health);
                }
            }
        }

        /// <summary>
        /// Each hand reference and the next card have their design data looked up by Id before the
        /// hand is handed to ClientState and the selection buttons.
        /// </summary>
        public void OnPlayerHandUpdated(CardReference[] hand, CardReference next) {
            for (int i = 0; i < hand.Length; i++)
            {
                CardReference cardRef = hand[i];
                cardRef.data = designDataContainer.GetDatabaseEntry<CardData>(cardRef.Id);
            }
            next.data = designDataContainer.GetDatabaseEntry<CardData>(next.Id);
            this.state.UpdateHand(hand, next, designDataContainer);

            this.gameplayUI.SetUnitSelectionButtons(hand, next, this.playersFaction);
        }

        /// <summary>
        /// Freezes the caster troop for its cast time so that it holds still locally while the cast
        /// effect plays. Unknown ids do nothing.
        /// </summary>
        public void ShowFreezeSpellCast(int id, int ticksCastTime) {
            var c = this.state.GetCombatant(id);
            if(c == null) {
                return;
            }
            if(c is SimTroopLite troopLite) {
                troopLite.Freeze(ticksCastTime);
            }
            
            viewManager.ShowFreezeSpellCast(id);
        }

        /// <summary>
        /// Draws the ground effect and its cast marker in world space, flipped for Player2. The
        /// duration timer is marked as an enemy spell when the caster's faction isn't the local
        /// one.
        /// </summary>
        public void OnShowGroundEffect(int id,
                                       int cardId,
                                       Faction faction,
                                       GridVector position,
                                       GridVector radius,
                                       GroundEffectType effectName,
                                       int effectDuration) {
            var oppositeSide = playersFaction == Faction.Player2;
            viewManager.ShowGroundEffect(oppositeSide, position, radius, effectName, effectDuration);

            gameplayUI.ShowSpellCastUIForSpell(id,
                MapHelper.GridToWorldPosition(position, oppositeSide),
                MapHelper.GridToWorld(radius),
                cardId,
                faction
            );

            // Converts ticks to seconds: with a 50 ms tick, an effectDuration of 60 gives 60 * 50
            // / 1000 = 3.0 seconds.
            gameplayUI.TriggerDurationForSpell(
                id, 
                !(faction==playersFaction), 
                effectDuration * Dravetor.Simulation.Simulation.TimeDeltaMillis / 1000.0f );
        }

        /// <summary>
        /// The first SetScore argument tells whether the score belongs to the local player. For
        /// Player2, player1Score goes to the opponent slot and player2Score goes to the local one.
        /// </summary>
        public void OnUpdatePlayerScores(int player1Score, int player2Score) {
            var localPlayer = this.playersFaction == Faction.Player1;
            gameplayUI.SetScore(localPlayer, player1Score);
            gameplayUI.SetScore(!localPlayer, player2Score);
        }

        /// <summary>
        /// Builds the view of a tower that is already destroyed and shows it dead at once. Its
        /// SimTowerLite is not added to ClientState, so the tower takes no further part in the
        /// simulation.
        /// </summary>
        public void OnUpdateDestroyedTowers(int towerId, int dataId, Faction towerFaction, GridVector towerPosition, int plotId, int level, string skin) {
            TowerData data = designDataContainer.GetDatabaseEntry<TowerData>(dataId);
            bool oppositeSide = this.playersFaction == Faction.Player2;
            var isMyTower = towerFaction == this.playersFaction;

            var tower =
                viewManager.SpawnTower(towerFaction, towerPosition, towerId, plotId, data, level, isMyTower, oppositeSide, skin);
            
            tower.Tower = new SimTowerLite(state, towerId, data, level, towerPosition, plotId, towerFaction);
            // A health of -1 with UpdateView puts the view into its damaged look before Die plays
            // the destruction.
            tower.UpdateViewBasedOnHealth(-1, DestructableTowerView.UpdateHealthOptions.UpdateView );
            tower.Die();
        }

        public void OnPlayHeroAnimation(Faction faction, string name) {
            viewManager.TriggerHeroAnimation(faction != playersFaction, name);
        }

        public void OnSummonSpellCast(int id, Faction faction, int ticks, GridVector position) {
            viewManager.OnSummonSpellCast(id, faction != playersFaction, ticks, position, playersFaction == Faction.Player2);
        }

        /// <summary>
        /// Wires the UI card events, the connection's sync and disconnect events, and the lane
        /// input. serverConnection and viewManager must already be set, as Initialise does before
        /// calling this.
        /// </summary>
        private void RegisterCallbacks() {
            this.gameplayUI.onCardSelected += OnCardSelected;
            this.gameplayUI.onCardDragBegun += OnCardDragBegun;
            this.gameplayUI.onInteractiveCardDragBegun += OnInteractiveCardDragBegun;
            this.gameplayUI.onCardCancelled += OnCardCancelled;
            this.gameplayUI.onCardDeselected += OnCardDeselected;
            this.serverConnection.OnSynchronised += OnClientSynchronised;
            this.serverConnection.OnDisconnected += OnClientDisconnected;
            this.viewManager.SetUpLane(OnLaneSelected, OnLaneDraggedOnto, OnLaneInitialTouch);
        }

        private void OnInteractiveCardDragBegun( int cardId ) {
            OnCardDragBegun( cardId );
        }

        /// <summary>
        /// A join can only be cancelled while connecting or waiting for players. The connection is
        /// dropped and the flow returns to Startup.
        /// </summary>
        private void OnCancelJoinGame() {
            if (CurrentFlowState != FlowState.WaitingForOtherPlayers && CurrentFlowState != FlowState.ConnectingToServer) {
                return;
            }

            this.serverConnection.Disconnect();
            CurrentFlowState = FlowState.Startup;
        }

        /// <summary>
        /// Records the faction here and in ClientState, and sets the local baseline column: 0 for
        /// Player1, and the last column (playingFieldSize - 1) for Player2.
        /// </summary>
        private void AssignFaction(Faction assignedFaction) {
            this.playersFaction = assignedFaction;
            this.state.PlayersFaction = assignedFaction;

            this.state.MyBaseLineX = playersFaction == Faction.Player1 ? 0 : ZeusSimulation.playingFieldSize - 1;

            // Player2 views the field mirrored, so the overlay's x scale is made negative for
            // Player2 and positive for Player1. Checking the current sign means repeated calls
            // don't flip it back.
            if (heatMapOverlay != null) {
                var scale = this.heatMapOverlay.gameObject.transform.localScale;
                var needToFlip = (this.playersFaction == Faction.Player2 && scale.x > 0) || (this.playersFaction == Faction.Player1 && scale.x < 0);
                scale.x *= needToFlip ? -1 : 1;
                this.heatMapOverlay.gameObject.transform.localScale = scale;
            }
        }

        /// <summary>
        /// Clears ClientState, the gameplay UI and the card selection, then reloads GameSetup with
        /// the same default-on-missing rule as SetDesignData.
        /// </summary>
        private void Reset() {
            state.Reset();
            this.gameplayUI.Reset();
            currentlySelectedCard = -1;
            GameSetup = designDataContainer.GetDatabaseEntry<GameData>(0);
            if (GameSetup == null)
                GameSetup = new GameData();
        }

        /// <summary>
        /// A tap selects the card and also starts the drag visuals, so that the valid spawn area
        /// shows before a lane is tapped. An id of -1 is ignored.
        /// </summary>
        private void OnCardSelected(int cardId) {
            if (cardId != -1) {
                currentlySelectedCard = cardId;
                OnCardDragBegun(cardId);
            }
        }

        /// <summary>
        /// Enables the lane collider so that drops and taps register, and highlights the area
        /// allowed by the card's placement rule for this faction.
        /// </summary>
        private void OnCardDragBegun(int cardId) {
            if (cardId != -1) {
                var card = designDataContainer.GetDatabaseEntry<CardData>(cardId);
                this.isCurrentCardUnspent = true;
                this.viewManager.inputLane.EnableCollider();
                
                viewManager.VisualiseValidSpawnArea(card.PlacementRule, this.playersFaction, this.state.SpawnRules);
            }
        }

        /// <summary>
        /// Cancelling and deselecting both clear the selection and switch off the spawn visuals.
        /// </summary>
        private void OnCardCancelled() {
            this.currentlySelectedCard = -1;
            viewManager.SwitchOffSpawning();
        }

        private void OnCardDeselected() {
            this.currentlySelectedCard = -1;
            viewManager.SwitchOffSpawning();
        }

        /// <summary>
        /// Only acts in GameOver. It returns to Startup, removes every view, hides the set dressing
        /// and resets the match state.
        /// </summary>
        private void OnContinueFromGameOver() {
            if (CurrentFlowState != FlowState.GameOver) {
                return;
            }

            CurrentFlowState = FlowState.Startup;
            viewManager.CleanUpRemainingViews(ViewManager.ViewCleanupOption.All);
            if ( setDressing )
                setDressing.SetActive( false );
            Reset();
        }

        /// <summary>
        /// Game-over handling runs only once, and only from Synchronised, because it moves the flow
        /// to GameOver at once. Later calls are ignored.
        /// </summary>
        public void OnGameOver(ZeusSimulation.GameOverState gameOverState, bool wasTimeOut) {
            if (CurrentFlowState == FlowState.Synchronised) {
                this.gameplayUI.CleanUpSpawnMarkers();
                this.beamManager.CleanupBeams(state);
                CurrentFlowState = FlowState.GameOver;

                // The outcome starts as Draw. Any game-over state other than a faction win keeps
                // Draw and removes no troops. A spectator keeps Draw even when one faction wins.
                Zeus.UI.GameOverUI.Content content = GameOverUI.Content.Draw;
                switch (gameOverState) {
                    case ZeusSimulation.GameOverState.Faction1Wins:
                        if (playersFaction == Faction.Player1) {
                            content = GameOverUI.Content.Win;

                        } else if (playersFaction == Faction.Player2) {
                            content = GameOverUI.Content.Loss;
                        }
                        else { //Spectator
                            
                        }

                        // The losing faction's troops are removed through the normal death path,
                        // and its hero is hidden.
                        KillPlayerTroops(Faction.Player2);
                        viewManager.HideHero(Faction.Player2, playersFaction);

                        break;
                    case ZeusSimulation.GameOverState.Faction2Wins:
                        if (playersFaction == Faction.Player1) {
                            content = GameOverUI.Content.Loss;
                        }
                        else if (playersFaction == Faction.Player2) {
                            content = GameOverUI.Content.Win;
                        }
                        else { //Spectator
                            
                        }

                        KillPlayerTroops(Faction.Player1);
                        viewManager.HideHero(Faction.Player1, playersFaction);
                        
                        break;
                }
                
                // The connection is dropped after the outro and the game-over UI start. The
                // analytics record is then completed and sent together with the match-ended event.
                this.gameplayUI.RemoveAllHealthBars();
                viewManager.DismissWithOutro(content, wasTimeOut);
                this.gameplayUI.OpenGameOverUI();
                this.serverConnection.Disconnect();
                StoreAnalyticData(content);
                MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Gameplay.MatchAccount(MatchAnalyticData), null);
                MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.MatchEnded);
            }
        }

        /// <summary>
        /// Removes every troop of the given faction. The ids are gathered first because
        /// OnTroopDeath removes troops from state.Troops, which would change the collection while
        /// it is being enumerated.
        /// </summary>
        private void KillPlayerTroops(Faction loser) {
            var allTroops = new List<int>();
            foreach (var item in state.Troops) {
                var troop = item.Value;
                if (troop.faction == loser) {
                    allTroops.Add(troop.Id);
                }
            }

            foreach (var troopId in allTroops) {
                OnTroopDeath(troopId);
            }
        }

        /// <summary>
        /// Runs as the asset bundle success callback. The match clock starts here, and any setup
        /// exception is logged instead of escaping into the loader.
        /// </summary>
        private void OnPreloadDeckComplete() {
            try {
                MatchStartedTime = Time.realtimeSinceStartup;
                SetupLevel();
            } catch( Exception e ) {
                Debug.LogException( e );
            }
        }

        /// <summary>
        /// A disconnect that arrives when the flow is already Disconnected is only logged.
        /// Otherwise the match is left.
        /// </summary>
        private void OnClientDisconnected(string message) {
            logger.InfoFormat("Client Disconnected in {0} state. Reason: {1}",  currentFlowState, message);
            if(currentFlowState == FlowState.Disconnected) return;

            LeaveGameplay();
        }

        /// <summary>
        /// Shows the issues overlay, marks the flow Disconnected so that further disconnect or
        /// Critical checks return early, releases pooled assets and starts the scene return.
        /// </summary>
        private void LeaveGameplay() {
            logger.Info("Leaving Gameplay");
            this.gameplayUI.HideSlowConnection();
            this.gameplayUI.ShowConnectionIssuesOverlay();
            
            currentFlowState = FlowState.Disconnected;
            UnitySingleton<LazyAssetPoolManager>.Instance.ReleaseAll();
            StartCoroutine(CommenceGameReturn());
        }
        
        /// <summary>
        /// Uses an existing GameLaunchFlowController if one is found. Otherwise it loads the
        /// GameLauncher scene additively, waits for the load and searches again before telling the
        /// controller to leave.
        /// </summary>
        private IEnumerator CommenceGameReturn() {
            logger.Info("Commencing Game Return");
            var controller = FindObjectOfType<GameLaunchFlowController>();
            
            if (controller == null) {
                yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
                controller = FindObjectOfType<GameLaunchFlowController>();
            }
            controller.LeaveGame(true);
        }

        /// <summary>
        /// Asks the connection for a soft reconnect and then yields once, so the coroutine ends on
        /// the next frame.
        /// </summary>
        private IEnumerator DoSoftReconnect() {
            this.serverConnection.TrySoftReconnect();
            yield return null;
        }

        /// <summary>
        /// Unsubscribes itself so that it runs once per subscription. It also resets the quality
        /// baseline to Okay, so the next UpdateConnectionState starts from a clean state with the
        /// overlay hidden.
        /// </summary>
        private void OnRejoinDuringGameplay() {
            logger.Info("OnRejoinGameplay");
            this.serverConnection.RequestAssignPlayerForRejoin();
            this.serverConnection.OnRejoinedGame -= OnRejoinDuringGameplay;
            this.gameplayUI.HideConnectionIssuesOverlay();
            this.currentConnectionState = QualityType.Okay;
        }

        private bool isRejoining;

        /// <summary>
        /// Sets up a match. The order matters: design data comes before ClientState because
        /// ClientState takes GameSetup; the connection and components come before
        /// RegisterCallbacks; and AssignFaction comes before analytics, which picks decks by
        /// faction.
        /// </summary>
        public void Initialise(GameLaunchFlowController.GameManagerInfo info, AssetBundleLoadingStatus assetBundleStatus, ServerConnection serverConnection) {
            SetDesignData();
            if ( this.setDressing )
                this.setDressing.SetActive( false );
            gameplayUI.HideConnectionIssuesOverlay();
            CurrentFlowState = FlowState.WaitingForOtherPlayers;
            this.serverConnection = serverConnection;
            this.serverConnection.SimulationEventHandler = this;
            state = new ClientState(serverConnection, GameSetup);
            this.gameplayUI.SetClientState(state);
            viewManager = GetComponent<ViewManager>();
            beamManager = GetComponent<BeamManager>();
            RegisterCallbacks();

            this.isRejoining = info.isRejoining;

            AssignFaction(info.playerFaction);

            // Analytics failures, such as a missing hero or an empty deck, are logged so that they
            // can't abort match setup.
            try {
                StoreAnalyticData(info);
            }
            catch (Exception e) {
                logger.Error("Failed to log analytics data: ", e);
            }

            var gameTimerUi = this.gameplayUI.GetComponent<GameTimerUI>();
            gameTimerUi.Init(this.designDataContainer, 0, this.state);

            // The success callback is registered before preloading starts, so a load that
            // completes during Preload still reaches OnPreloadDeckComplete.
            assetBundleStatus.RegisterOnSuccess( loadedBundles => {
                OnPreloadDeckComplete();
            });

            this.OnPreloadAssetsStart(info, assetBundleStatus);
        }

        /// <summary>
        /// Only proceeds from WaitingForOtherPlayers, which Initialise has just set. It moves to
        /// Preloading, sets up the background and heroes with the local hero first, and preloads
        /// the match views.
        /// </summary>
        private void OnPreloadAssetsStart(GameLaunchFlowController.GameManagerInfo info, AssetBundleLoadingStatus status) {
            if (CurrentFlowState == FlowState.WaitingForOtherPlayers) {
                loadingScreen = null;
                logger.DebugFormat("Entering Preloading State");
                CurrentFlowState = FlowState.Preloading;
                gameplayUI.playerFaction = playersFaction;
                viewManager.SetupBackground(playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId,
                    playersFaction == Faction.Player1 ? info.player2HeroId : info.player1HeroId, isRejoining);

                heroId = playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId;

                HeroSetup(info.player1HeroId, info.player2HeroId);
                viewManager.ViewPreloader = this.matchViewPreloader;

                // Crash-log breadcrumbs bracket the preload, so a crash inside it can be placed
                // between the two marks.
                MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Start Preload Assets");
                matchViewPreloader.Preload( playersFaction, info, this.designDataContainer, status, this );
                MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Finish Preload Assets");
            }
        }

        /// <summary>
        /// Shows the opponent and arena in the UI and stores them for the analytics record.
        /// </summary>
        public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition arenaDefinition) {
            gameplayUI.SetOpponentDetails(opponent, arenaDefinition);
            StoreAnalyticData(opponent, arenaDefinition);
        }

        /// <summary>
        /// Shows the set dressing, if one is assigned, and plays the intro and the top panel.
        /// </summary>
        public void BringInIntro() {
            if ( this.setDressing )
                this.setDressing.SetActive( true );
            viewManager.BringInIntro();
            this.gameplayUI.BringInTopPanel();
        }

        /// <summary>
        /// The first synchronisation builds the hand buttons, the hero and the side panel, with
        /// tutorial flags able to hide parts of the UI. A sync while already Synchronised or
        /// WaitingForReconnect skips that UI setup.
        /// </summary>
        public void OnClientSynchronised() {
            if (currentFlowState != FlowState.WaitingForReconnect && CurrentFlowState != FlowState.Synchronised) {
                logger.DebugFormat("Entering Synchronised State");
                CardReference[] hand = state.MyHand.ToArray();
                CardReference next = state.MyNextCard;
                this.gameplayUI.SetUnitSelectionButtons(hand, next, this.playersFaction);
                this.gameplayUI.SetHero(this.heroId);

                if (TutorialController.Instance == null) {
                    this.gameplayUI.BringInSidePanel(3f);
                }
                else {
                    if (!TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGameUI)) {
                        this.gameplayUI.BringInSidePanel(3f);
                    }

                    if (TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideHand)) {
                        this.gameplayUI.HideHand();
                        this.gameplayUI.HideManaProgress();
                    }

                    if (TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideHeroAbility)) {
                        this.gameplayUI.HideHeroPower();
                    }
                }
            }

            // Every sync resets lastClientUpdate to now, so the time spent before it is not
            // replayed as local ticks, and then starts ClientState.
            CurrentFlowState = FlowState.Synchronised;
            lastClientUpdate = System.DateTime.Now;
            state.Start();
        }

        /// <summary>
        /// Maps the player1/player2 hero ids onto mine and the enemy's from the local faction.
        /// </summary>
        private void HeroSetup(int player1HeroId, int player2HeroId) {
            state.MyHero = playersFaction == Faction.Player1 ? player1HeroId : player2HeroId;
            state.EnemyHero = playersFaction == Faction.Player1 ? player2HeroId : player1HeroId;
        }

        private void SetupLevel() {
            viewManager.SwitchOffSpawning();
        }

        /// <summary>
        /// Switches off the spawn visuals and returns the card button to the hand UI. Every path
        /// through OnLaneDraggedOnto ends here.
        /// </summary>
        private void ReleaseCard(int cardId) {
            this.viewManager.SwitchOffSpawning();
            this.gameplayUI.ReleaseCard(cardId);
        }

        /// <summary>
        /// A troop whose data id is unknown is logged and skipped. Otherwise it is added to
        /// ClientState before its view spawns, because the view is given the new state object.
        /// </summary>
        public void OnSpawnedTroop(Faction troopFaction, int troopId, GridVector troopPosition, int level, int dataId, int health, int sourceId ) {
            UnitData data = designDataContainer.GetDatabaseEntry<UnitData>(dataId);

            if ( data == null ) {
                logger.ErrorFormat( "Server tried to Spawn troop {0} with dataId {1} but no design data was found", troopId, dataId );
                return;
            }

            var myTroop = troopFaction == playersFaction;
            var troop = state.AddTroop(troopId, data, level, troopPosition, troopFaction);
            var view = viewManager.SpawnTroop(troopId, troop, playersFaction, myTroop, troopPosition, data, level, sourceId);
            var isShielded = designDataContainer.GetDatabaseEntry<UnitData>( dataId ).Shielded;
            this.gameplayUI.InstantiateHealthBarInWorld(myTroop, troopId, view.healthBarLocator, true, level, isShielded);
            // Unit data without hit points counts as 0 full health. The bar is corrected only when
            // the server's health differs, for example 40 of 80 gives 0.5.
            var fullHealth = data[level].HitpointsData == null ? 0 : data[level].HitpointsData.Hitpoints;
            if (health != fullHealth) {
                var healthPercent = health / (float)fullHealth;
                this.gameplayUI.UpdateHealthBar(troopId, healthPercent, health);
            }
        }

        /// <summary>
        /// Shows the spawn countdown at the world position of the grid cell. The ticks value is
        /// divided by 1000, so 2500 becomes 2.5 seconds, and the owner flag decides how the clock
        /// is styled.
        /// </summary>
        public void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost) {
            var isOppositeSide = playersFaction == Faction.Player2;
            var worldPosition = MapHelper.GridToWorldPosition(position, isOppositeSide);
            var countDownSeconds = ticks / 1000f;
            var amITheOwner = faction == playersFaction;
            
            this.gameplayUI.SpawnUnitClockCountdown(worldPosition, amITheOwner, countDownSeconds, elixerCost);
        }

        public void OnTowerSpawnedTroops(int towerId) {
            this.viewManager.OnTowerSpawnsTroops(towerId);
        }
        
        /// <summary>
        /// Clears ClientState and the simulated views before the server resends the match, keeps
        /// the static scenery and flags the match as reconnected for analytics.
        /// </summary>
        public void OnRejoinGame()
        {
            state.Reset();
            viewManager.CleanUpRemainingViews( ViewManager.ViewCleanupOption.SimulatedElementsOnly );
            wasReconnect = true;
        }

        /// <summary>
        /// Sends the play request to the server and updates the hand UI right away. The troop
        /// itself appears only when the server reports the spawn.
        /// </summary>
        private void RequestNewTroop(GridVector gridPosition, int cardId) {
            serverConnection.RequestPlayCard(cardId, gridPosition, 0);

            this.gameplayUI.UpdateAvailableCards(cardId);

            if (this.isCurrentCardUnspent) {
                this.isCurrentCardUnspent = false;
            }
        }

        /// <summary>
        /// Converts the drop point to a grid cell, chooses a placement rule from the spell's first
        /// level, clamps the target to a valid position and sends it as either a card play or a
        /// hero ability.
        /// </summary>
        private void RequestNewTargetedSpell(CardData card, Vector3 worldPosition, UnitSelectionButton.AbilityType playableAbilityType) {
            GridVector targetPos = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);
            // The rule defaults to Anywhere. Summon spells, and payload spells whose indicator
            // size is effectively zero (absolute value below 2e-06), use SpawnAnywhere instead.
            var displayRule = SpawnRulesData.PlacementType.Anywhere;
            var spellData = designDataContainer.GetDatabaseEntry<SpellData>(card.CardId);
            if(spellData != null) {
                var firstLevel = spellData.Levels[0];
                if ( firstLevel.Type == typeof(SummonSpell) ) {
                    displayRule = SpawnRulesData.PlacementType.SpawnAnywhere;
                }
                else if ( firstLevel.Type == typeof(PayloadSpell) ) {
                    var payload = firstLevel.PayloadSpellData;
                    if ( Math.Abs( payload.IndicatorSize ) < 2e-06f ) {
                        displayRule = SpawnRulesData.PlacementType.SpawnAnywhere;
                    }
                }
            }
            else {
                logger.Error("Unable to find spell data");
            }
            
            targetPos = this.state.SpawnRules.GetValidPosition(targetPos, displayRule, playersFaction);

            // Only card abilities update the hand UI. Hero abilities go to the server alone.
            if (playableAbilityType == UnitSelectionButton.AbilityType.CardAbility) {
                this.gameplayUI.UpdateAvailableCards(card.Id);
                this.serverConnection.RequestPlayCard(card.Id, targetPos, 0);
            }
            else {
                this.serverConnection.RequestHeroAbility(card.Id, targetPos);
            }
        }

        /// <summary>
        /// A drop passes four checks in order: the match is Synchronised, the cell is on the field,
        /// the card id is known and the card is affordable. Any failure just releases the card.
        /// </summary>
        private void OnLaneDraggedOnto(Vector3 worldPosition, int cardId, UnitSelectionButton.AbilityType playableAbilityType) {
            if (CurrentFlowState == FlowState.Synchronised) {
                GridVector target = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);
                bool isValidPosition = this.state.SpawnRules.IsPositionOnField(target, playersFaction);

                if (isValidPosition) {
                    if (designDataContainer.IsValidCardId(cardId)) {
                        var card = designDataContainer.GetDatabaseEntry<CardData>(cardId);
                        var canAfford = state.CanAffordCard(card.Cost);
                        if (canAfford) {
                            // Troops and targeted spells send a request. Any other card type is
                            // released. Every path that passes the checks also reaches the
                            // ReleaseCard call after the switch.
                            switch (card.CardType) {
                                case CardData.Type.Troop:
                                    PlayTroopCard(card, worldPosition);
                                    break;
                                case CardData.Type.TargetedSpell:
                                    RequestNewTargetedSpell(card, worldPosition, playableAbilityType);
                                    break;
                                default:
                                    ReleaseCard(cardId);
                                    break;
                            }
                            ReleaseCard(cardId);
                        } else {
                            this.ReleaseCard(cardId);
                        }
                    } else {
                        this.ReleaseCard(cardId);
                    }
                } else {
                    ReleaseCard(cardId);
                }
            } else {
                Debug.Log("Not in Sync, can't carry out action");
                this.ReleaseCard(cardId);
            }
        }

        /// <summary>
        /// The troop target is clamped with the card's own placement rule, so a drop just outside
        /// the allowed area becomes the nearest valid cell the rules return.
        /// </summary>
        private void PlayTroopCard(CardData card, Vector3 worldPosition) {
            GridVector target = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);

            target = this.state.SpawnRules.GetValidPosition(target, card.PlacementRule, playersFaction);

            RequestNewTroop(target, card.Id);
                    
        }

        /// <summary>
        /// When a card button is held as the lane is first touched, the drag is handed to the lane
        /// together with the button's parent canvas.
        /// </summary>
        private void OnLaneInitialTouch(Lane lane, PointerEventData eventData) {
            UnitSelectionButton pointedButton = this.gameplayUI.GetSelectedButton();
            if (pointedButton != null) {
                Canvas gameCanvas = CardDragHandler.FindInParents<Canvas>( pointedButton.gameObject );

                lane.SetCardButton(pointedButton, gameCanvas, eventData, this.playersFaction);
            }
        }

        /// <summary>
        /// A tap with no card selected (-1) is treated as a hero ability. Otherwise it plays the
        /// selected card at the tapped point.
        /// </summary>
        private void OnLaneSelected(Vector3 worldPosition) {
            UnitSelectionButton.AbilityType abilityType = currentlySelectedCard == -1 ? UnitSelectionButton.AbilityType.HeroSpellAbility : UnitSelectionButton.AbilityType.CardAbility;
            OnLaneDraggedOnto(worldPosition, currentlySelectedCard, abilityType);
        }

        /// <summary>
        /// One analytics record filled in across the match by the StoreAnalyticData overloads and
        /// sent in OnGameOver.
        /// </summary>
        private AnalyticsEvents.MatchAccountData MatchAnalyticData = new AnalyticsEvents.MatchAccountData();
        /// <summary>
        /// Each list holds seconds from MatchStartedTime, one entry per tower lost or destroyed.
        /// </summary>
        List<float> TowerLostTimes = new List<float>();
        List<float> TowerDestroyedTimes = new List<float>();
        /// <summary>
        /// Initialised in Start, fed once per gameplay frame in Update, and read at game over for
        /// the average FPS and FPS classes.
        /// </summary>
        Assets.Scripts.Analytics.AnalyticsFPSCounter analyticsFPSCounter = new Assets.Scripts.Analytics.AnalyticsFPSCounter();

        private void StoreAnalyticData(int matchmakingRetries, float matchmakingWait) {
            MatchAnalyticData.matchmakingRetries = matchmakingRetries;
            MatchAnalyticData.matchmakingWait = matchmakingWait;
        }

        /// <summary>
        /// Records hero names, hero levels, average card levels and the card lists for both sides,
        /// choosing which of the player1/player2 data is "ours" from the assigned faction.
        /// </summary>
        private void StoreAnalyticData(GameLaunchFlowController.GameManagerInfo info) {
            var ourDeck = playersFaction == Faction.Player1 ? info.player1Deck : info.player2Deck;
            var theirDeck = playersFaction == Faction.Player1 ? info.player2Deck : info.player1Deck;

            var heroId = playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId;
            // The hero name comes from the first hero whose Id matches. Any exception from this
            // lookup is caught and logged by the try block in Initialise.
            MatchAnalyticData.hero = designDataContainer.AllHeroes.FirstOrDefault(h => h.Id == heroId).Name;

            MatchAnalyticData.heroLevel = playersFaction == Faction.Player1 ? info.player1HeroLevel : info.player2HeroLevel;

            MatchAnalyticData.aveCardLevel = ourDeck.Average(x => x.Level);

            var cardsInUse = new List<string>();

            // Cards without design data are skipped. Each known card is stored as its name, an
            // underscore and its level, so a card named X at level 3 becomes X_3.
            foreach (var cardRef in ourDeck) {
                var card = designDataContainer.GetDatabaseEntry<CardData>(cardRef.Id);
                if (card != null) {
                    cardsInUse.Add(card.Name + '_' + cardRef.Level);
                }
            }
            MatchAnalyticData.usedCards = cardsInUse;

            var opponentHeroId = playersFaction == Faction.Player1 ? info.player2HeroId : info.player1HeroId;
            MatchAnalyticData.opponentHero = designDataContainer.AllHeroes.FirstOrDefault(h => h.Id == opponentHeroId).Name;

            MatchAnalyticData.opponentHeroLevel = playersFaction == Faction.Player1 ? info.player2HeroLevel : info.player1HeroLevel;

            MatchAnalyticData.opponentAveCardLevel = theirDeck.Average(x => x.Level);

            // Opponent cards are keyed by name, so when a name appears twice the level of the
            // later entry replaces the earlier one.
            var opponentCards = new Dictionary<string, int>();

            foreach (var cardRef in theirDeck) {
                var card = designDataContainer.GetDatabaseEntry<CardData>(cardRef.Id);
                if (card != null) {
                    opponentCards[card.Name] = cardRef.Level;
                }
            }
            MatchAnalyticData.opponentCards = opponentCards;
        }

        /// <summary>
        /// The opponent's id and rank are always stored. The arena name, trophies and gold values
        /// are stored only when an arena definition is given.
        /// </summary>
        private void StoreAnalyticData(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition arenaDefinition) {
            MatchAnalyticData.opponentId = opponent.AnalyticsID;
            MatchAnalyticData.opponentRank = opponent.Rank;

            if (arenaDefinition != null) {
                MatchAnalyticData.currentArena = arenaDefinition.name;

                MatchAnalyticData.trophiesEarned = arenaDefinition.trophyReward;
                MatchAnalyticData.goldSpent = arenaDefinition.wager;
                MatchAnalyticData.goldEarned = arenaDefinition.reward;
            }

        }

        /// <summary>
        /// Completes the record at game over with the duration, the outcome name, the tower counts
        /// and times, the reconnect flag and the FPS data.
        /// </summary>
        private void StoreAnalyticData(Zeus.UI.GameOverUI.Content content) {
            MatchAnalyticData.timeTaken = Time.realtimeSinceStartup - MatchStartedTime;
            MatchAnalyticData.outcome = content.ToString();
            MatchAnalyticData.towersDestroyed = TowerDestroyedTimes.Count;
            MatchAnalyticData.towerDestroyedTimes = TowerDestroyedTimes.ToArray();
            MatchAnalyticData.towersLost = TowerLostTimes.Count;
            MatchAnalyticData.towerLostTimes = TowerLostTimes.ToArray();
            MatchAnalyticData.wasReconnect = this.wasReconnect;
            MatchAnalyticData.fpsAvg = this.analyticsFPSCounter.getFPS();
            MatchAnalyticData.fpsCls = this.analyticsFPSCounter.getFPSClasses();
        }

        /// <summary>
        /// Tutorial requests that SendTutorialMessage forwards to the server connection.
        /// </summary>
        public enum TutorialMessage {
            FullyChargeHeroPower,
            StartTimer,
            BotUsesHeroPower
        }

        /// <summary>
        /// Each message calls its matching tutorial request on the connection. Other enum values
        /// are ignored.
        /// </summary>
        public void SendTutorialMessage(TutorialMessage messageType) {
            switch (messageType) {
                case TutorialMessage.FullyChargeHeroPower:
                    this.serverConnection.TutorialFullyChargeHeroPower();
                    break;
                case TutorialMessage.StartTimer:
                    this.serverConnection.TutorialStartTimer();
                    break;
                case TutorialMessage.BotUsesHeroPower:
                    this.serverConnection.TutorialBotUsesHeroPower();
                    break;

            }

        }

        public void NotifyTutorialTimerEnabled() {
            this.state.NotifyTutorialTimerEnabled();
        }

        /// <summary>
        /// ClientState fills minutes and seconds through the ref arguments and returns whether the
        /// timer should be visible. When it returns false the timer is hidden and the values are
        /// unused.
        /// </summary>
        public void UpdateGameTimerDisplay() {
            int minutes = 0;
            int seconds = 0;

            var displayTimer = state.GetTimeDisplay(ref minutes, ref seconds);
            if (displayTimer) {
                this.gameplayUI.ShowTimer();
                this.gameplayUI.UpdateTime(minutes, seconds);
            }
            else {
                this.gameplayUI.HideTimer();
            }
        }

        /// <summary>
        /// Forwards the server's tick count so that ClientState can align its timer.
        /// </summary>
        public void OnSyncTicks(int ticks) {
            this.state.SyncTimerTicks(ticks);
        }

        /// <summary>
        /// Runs the local collision passes once for each whole tick elapsed since lastClientUpdate,
        /// and redraws the heatmap after each one.
        /// </summary>
        private void UpdateSimulationTicks() {
            var span = System.DateTime.Now - lastClientUpdate;
            // Whole ticks only: with a 50 ms tick, 130 ms gives 2 ticks, and the remaining 30 ms
            // carries into the next frame.
            var ticksElapsed = (int)span.TotalMilliseconds / Dravetor.Simulation.Simulation.TimeDeltaMillis;

            // At most 10 ticks run per frame. A longer backlog stays behind lastClientUpdate and
            // is worked off over the following frames.
            ticksElapsed = Mathf.Clamp(ticksElapsed, 0, 10);

            for (var i = 0; i < ticksElapsed; i++) {
                CollisionResolver.DetectCollisions(state);
                CollisionResolver.UpdatePositionsOfCollidedCombatants(state);
                NavMapDebug.WriteToTexture(heatmapOverlayTexture, state, playersFaction,
                    NavMapDebug.HeatMapOverlayMode.GroundHeat);
                
            }

            // The clock advances only by the ticks actually run, so partial ticks and clamped
            // backlog are not lost.
            if (ticksElapsed > 0)
                lastClientUpdate += new System.TimeSpan(0, 0, 0, 0, ticksElapsed * Dravetor.Simulation.Simulation.TimeDeltaMillis);
        }

        /// <summary>
        /// Passes the server's rejection of a hero power request on to the UI.
        /// </summary>
        public void NotifyInvalidHeroPowerRequest() {
            this.gameplayUI.NotifyInvalidHeroPowerRequest();
        }
    }
}
