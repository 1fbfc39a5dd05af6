/*
 * Holds, as a ScriptableObject asset set up in the editor, the deck, hero, towers and play timing
 * of one tutorial bot; GameplayTutorialStep refers to one through its botDescripion field. The
 * class has no logic of its own, so any rule between its fields, such as matching array lengths,
 * holds only if the asset is filled in that way.
 */
using UnityEngine;

/// <summary>
/// This class defines the behaviours and deck of a bot used during the tutorial.
/// </summary>
public class TutorialBotDescription : ScriptableObject
{
    [Header("Battle Deck")]
    [Tooltip("Which cards are in the bot's Battle Deck. The size of this set needs to be the same size as the Card Levels set.")]
    public int[] deck;
    [Tooltip("The levels of the cards corresponding with the cards in the Battle Deck. The size of this set needs to be the same size as the Deck set. The levels here are Zero-Indexed, so 0 here corresponds with level 1, and so on.")]
    public int[] cardLevels;

    [Header("The Hero")]
    [Tooltip("The ID of the card that represents the hero used by the bot.")]
    public int heroCardId;
    [Tooltip("The level of the hero used by the bot. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
    public int heroLevel;
    [Tooltip("Whether or not the bot uses its Hero Power.")]
    public bool useHeroPower;
    [Tooltip("If using their hero power, how long between plays of its use. The hero power will still only be played if the bot's hero power is ready.")]
    public float secondsBetweenHeroPowerPlays;

    [Header("Towers")]
    [Tooltip("The ID of the card that the bot uses for the front tower.")]
    public int frontTowerId;
    [Tooltip("The level of the front tower. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
    public int frontTowerLevel;
    [Tooltip("The ID of the card that the bot uses for the back tower.")]
    public int backTowerId;
    [Tooltip("The level of the back tower. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
    public int backTowerLevel;

    [Header("Behaviour")]
    [Tooltip("If checked, this bot will only start interacting with the game if one of its towers are destroyed.")]
    public bool waitUntilFirstTowerDestoyed;
    [Tooltip("How many seconds between each card played by the bot.")]
    public float secondsBetweenCardPlays;
    [Tooltip("Once the bot can play, how long in seconds will the bot begin to act?")]
    public float initialCardWaitTime;

    [Tooltip("If ticked, the bot will not kill the player by holding back on playing cards.")]
    public bool doNotKillPlayer;
}
