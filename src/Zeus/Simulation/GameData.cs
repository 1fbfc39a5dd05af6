/*
 * Holds the per-game design settings read from the "games" table: starting health and hand size,
 * match, double-elixir and overtime timings, card currency start, cap and growth rates, hero power
 * start, spell cooldown, and grid rectangles that ground troops cannot cross. Each property is
 * tagged with its table key, a default value given as text, and a description.
 */
using Dravetor.Simulation;
using UnityEngine;
using WyrmTale;

namespace Zeus.Simulation
{
    [RegisterUnityTable(typeof(GameData), "design", tableName: "games")]
    public class GameData : JsonDataConfiguration
    {
        /// <summary>
        /// The attribute's second argument is the default value as text; here it is "0", while most
        /// other properties pass null.
        /// </summary>
        [ShowUnityProperty("startingHealth", "0", "The amount of health that each player starts with.")]
        public int StartingHealth { get; set; }

        [ShowUnityProperty("handSize", defaultValue: null, description: "How many cards each player can hold at any one time.")]
        public int HandSize { get; set; }

        [ShowUnityProperty("gameDurationSeconds", defaultValue: null, description: "How long a game session will last until overtime kicks in.")]
        public int GameDurationSeconds { get; set; }

        [ShowUnityProperty("increaseElixirAfter", defaultValue: null, description: "When double elixir kicks in")]
        public int IncreaseElixirAfter { get; set; }

        [ShowUnityProperty("overtimeDurationSeconds", defaultValue: null, description: "How low overtime will be at most")]
        public int OvertimeDurationSeconds { get; set; }

        /// <summary>
        /// Card currency values are floats, so the start, cap and growth rates can hold fractional
        /// amounts, unlike the int health and timing fields.
        /// </summary>
        [ShowUnityProperty("startingCardCurrency", defaultValue: null, description: "How many points a player starts with for playing cards.")]
        public float StartingCardCurrency { get; set; }

        [ShowUnityProperty("maxCardCurrency", defaultValue: null, description: "Maximum capacity of how many points a player can store for playing cards.")]
        public float MaxCardCurrency { get; set; }

        [ShowUnityProperty("cardCurrencyGrowth", defaultValue: null, description: "How quickly the card points will grow. (Currently in percent per tick.)")]
        public float CardCurrencyGrowth { get; set; }
        
        [ShowUnityProperty("increasedCardCurrencyGrowth", defaultValue: null, description: "How quickly the card points will grow during Overtime. (Currently in percent per tick.)")]
        public float IncreasedCardCurrencyGrowth { get; set; }

        [ShowUnityProperty("heroPowerStartingPercent", defaultValue: "0", description: "how far in to the hero power should the game start with per hero.")]
        public int HeroPowerStartingPercent { get; set; }

        /// <summary>
        /// The table key is "spellCooldown", without the Seconds suffix the property carries, so
        /// the key and the property name have to be matched up separately; the default is "60".
        /// </summary>
        [ShowUnityProperty("spellCooldown", defaultValue: "60", description: "How many seconds it takes to recharge a Spell")]
        public int SpellCooldownSeconds { get; set; }
        
        /// <summary>
        /// Each GridRect uses inclusive edges; see GridRect.Contains.
        /// </summary>
        [ShowUnityProperty("blockedRegions", defaultValue: null, description: "Areas that are not traversable by ground troops.")]
        public GridRect[] BlockedRegions { get; set; }
    }
}
