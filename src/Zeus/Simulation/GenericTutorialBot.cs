/*
 * Tutorial opponent driven by a TutorialBotDescription, which supplies its deck, levels, hero and
 * towers. Each MakeDecision call measures real time since the previous call. It adds that time to
 * the card and hero power timers only while IsActive allows. When a timer passes its interval, the
 * bot plays a random hand card toward the closest enemy unit, or casts the hero power at the
 * closest enemy tower if the faction can.
 */
using System;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class GenericTutorialBot : ATutorialBot
    {
        private readonly TutorialBotDescription description;
        private float playCardTimer;
        private float playHeroPowerTimer;
        private DateTime previousDecisionDateTime;

        public GenericTutorialBot(AZeusGame game, TutorialBotDescription description) : base(game, Faction.Player2)
        {
            this.description = description;
            previousDecisionDateTime = DateTime.UtcNow;
            // The card timer is pre-filled so the first play waits initialCardWaitTime. With 5 s
            // between plays and a 2 s initial wait, it starts at 3 and the first card comes after
            // about 2 s.
            playCardTimer = description.secondsBetweenCardPlays - description.initialCardWaitTime;
        }

        public override int[] Deck
        {
            get { return description.deck; }
        }

        public override int[] Levels
        {
            get { return description.cardLevels; }
        }

        protected override void MakeDecision(ZeusGameState gameState, ICombatEventListener listener)
        {
            // The delta is the real-time gap since the last call, so a long gap between calls
            // arrives as one large step.
            var delta = (float) (DateTime.UtcNow - previousDecisionDateTime).TotalSeconds;
            
            if (IsActive(gameState))
            {
                playCardTimer += delta;
                if (playCardTimer > description.secondsBetweenCardPlays)
                {
                    var targetBaseOnFrontPosOfClosestEnemyUnit = FindClosestEnemyUnit(gameState);
                    //stay back when targetting enemy back
                    targetBaseOnFrontPosOfClosestEnemyUnit.x = Math.Max(targetBaseOnFrontPosOfClosestEnemyUnit.x, 550);
                    
                    //play random card at closest enemy
                    var hand = gameState.GetFaction(faction).Hand;
                    game.PlayCard(faction, hand[UnityEngine.Random.Range(0, hand.Count - 1)].Id, targetBaseOnFrontPosOfClosestEnemyUnit, 0);
                    
                    playCardTimer = 0f;
                }
                if (description.useHeroPower)
                {
                    playHeroPowerTimer += delta;
                    // The hero timer resets only after a cast. Once past the interval, the bot
                    // retries on every call until CanCastHeroAbility allows it.
                    if (playHeroPowerTimer > description.secondsBetweenHeroPowerPlays)
                    {
                        var factionData = gameState.GetFaction(faction);
                        if (factionData.CanCastHeroAbility())
                        {
                            var powerPos = FindClosestEnemyTower(gameState);
                            game.RequestHeroPower(faction, powerPos);
                            playHeroPowerTimer = 0f;
                        }
                    }
                }
            }
            // This is updated on every call, active or not, so idle time never reaches the timers.
            previousDecisionDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Without waitUntilFirstTowerDestoyed, the bot acts while its castle stands. With that
        /// flag, it also needs fewer than 4 of its own towers. If doNotKillPlayer is set too, the
        /// enemy faction must still have at least one tower.
        /// </summary>
        private bool IsActive(ZeusGameState gameState)
        {
            if (description.waitUntilFirstTowerDestoyed)
            {
                if (description.doNotKillPlayer)
                {
                    //Player has destoyed one building, then tutorial bot start its action
                    var playerTowerCount = CountFactionTowers(gameState, faction.Enemy());
                    if (playerTowerCount < 1)
                    {
                        return false;
                    }
                }

                //This bot destroyed one building, then victory
                var enemyTowerCount = CountFactionTowers(gameState, faction);
                return enemyTowerCount < 4 && gameState.GetFactionCastle(faction) != null;                            
            }
            else
            {
                return gameState.GetFactionCastle(faction) != null;                
            }

        }

        public override int HeroCardId
        {
            get { return description.heroCardId; }
        }

        public override int HeroLevel
        {
            get { return description.heroLevel; }
        }

        public override int FrontTowerId
        {
            get { return description.frontTowerId; }
        }

        public override int FrontTowerLevel
        {
            get { return description.frontTowerLevel; }
        }

        public override int BackTowerId
        {
            get { return description.backTowerId; }
        }

        public override int BackTowerLevel
        {
            get { return description.backTowerLevel; }
        }
    }
}
