using System;
using System.Reflection;

namespace Zeus.Simulation
{
    /// <summary>
    /// Event codes needed for server <-> client event codes.
    /// </summary>
    public class EventCode
    {
        /// <summary>
        /// Server -> Client. Assigns the player of the given index.
        /// </summary>
        public const byte AssignPlayer = 1;

        /// <summary>
        /// The values are the wire format shared by client and server. A number must not be reused
        /// or renumbered without changing both sides, and gaps such as 4, 18 and 24 are left
        /// unused.
        /// </summary>
        public const byte SpawnTroop = 2;

        public const byte PreloadData = 3;
        public const byte SpawnTower = 5;
        public const byte CastTargetedSpell = 6;
        public const byte ReturnCardToDeck = 7;
        public const byte CombatantsMoved = 8;
        public const byte HealthChanged = 9;
        public const byte TroopDeath = 10;
        public const byte UpdatePlayerHealth = 11;
        public const byte MissileLaunched = 12;
        public const byte ShowGroundEffect = 13;
        public const byte UpdateTicksPassed = 14;
        public const byte TargetedSpellApplied = 15;
        public const byte TroopAttackStarted = 16;
        public const byte CardCurrencyChanged = 17;
        public const byte DrawCard = 19;
        public const byte GameOver = 20;
        public const byte TowerDeath = 21;
        public const byte SpellProjectilesMoved = 22;
        public const byte TargetedSpellCast = 23;
        public const byte SyncAndStart = 25;
        public const byte SpawnPlot = 26;
        public const byte SpawnBaseItem = 27;
        public const byte ObstacleDestroyed = 29;
        public const byte UpdateHeroPowerCharge = 30;
        public const byte SpawnHeroPower = 31;
        public const byte TroopAttackEnded = 32;
        public const byte FreezeSpellMessage = 33;
        public const byte BeginChargeBeam = 35;
        public const byte EndChargeBeam = 36;
        public const byte MissilePrelaunch = 37;
        public const byte UpdateTargetCombatant = 38;
        public const byte HealSpellMessage = 39;

        public const byte UpdatePlayerDeck = 40;

        /// <summary>
        /// Server -> Client.
        /// </summary>
        public const byte UpdateCombatantAttack = 41;

        /// <summary>
        /// Client -> Server. Tell the server the player wants to use a hero power.
        /// </summary>
        public const byte RequestHeroPower = 43;

        /// <summary>
        /// Server -> Client. Tells the client the player has left.
        /// </summary>
        public const byte LeaveZeusGame = 44;

        /// <summary>
        /// Client -> Server. Tell the server the player wants to play a card.
        /// </summary>
        public const byte PlayCard = 45;

        /// <summary>
        /// Client -> Server. Tell the server the preloads are complete [pre-game phase]
        /// </summary>
        public const byte PreLoadComplete = 46;

        public const byte BoostTower = 47;
        public const byte FreezeSpellCast = 48;
        public const byte ShowCountdownClock = 49;
        public const byte BeginDrainBeam = 50;
        public const byte EndDrainBeam = 51;
        public const byte BonusUpdate = 52;
        public const byte UpdatePlayerScores = 53;
        public const byte UpdateDestroyedTowers = 54;

        /// <summary>
        /// Ids fit in a byte, so at most 256 codes can exist, and GetName's cast relies on every
        /// constant here being a byte.
        /// </summary>
        public const byte ConnectionQualityRequest = 55;
        public const byte ConnectionQualityResponse = 56;
        public const byte TowerSpawnedTroops = 57;
        public const byte RejoiningGame = 58;

        /// <summary>
        /// Server -> Client. Sent to the client which hero being animated, and what animation key to show.
        /// </summary>
        public const byte ShowHeroAnimation = 59;

        /// <summary>
        /// Server -> Client. Notifies that a summon spell was used by a player.
        /// </summary>
        public const byte SummonSpellCast = 60;

        /// <summary>
        /// Server -> Client. Notifies that overtime has started.
        /// </summary>
        public const byte OvertimeStarted = 61;

        /// <summary>
        /// Server -> Client. Notifies a tutorial mode to fully charge hero power
        /// </summary>
        public const byte TutorialFullyChargeHeroPower = 62;

        /// <summary>
        /// Server -> Client. Notifies a tutorial mode to start a timer until hero power silently activates
        /// </summary>
        public const byte TutorialStartTimer = 63;

        /// <summary>
        /// Server -> Client. Notifies an invalid hero power request
        /// </summary>
        public const byte InvalidHeroPowerRequest = 64;

        /// <summary>
        /// Server -> Client. Tells client to simulate a bot using hero power in the tutorial
        /// </summary>
        public const byte TutorialBotUsesHeroPower = 65;
        
        /// <summary>
        /// Finds the constant's name by reflection to use in logs. It returns null for a number
        /// with no constant, and "Unknown(Error)" only if reflection throws. Each call scans every
        /// field.
        /// </summary>
        public static string GetName(int code)
        {
            try
            {
                foreach (var field in typeof(EventCode).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.IsLiteral && (byte)field.GetRawConstantValue() == code)
                    {
                        return field.Name;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return "Unknown(Error)";
            }
        }
    }
}
