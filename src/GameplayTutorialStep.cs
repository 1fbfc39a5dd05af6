using System;
using System.Collections;
using UnityEngine;
using Tutorial;

/// <summary>
/// A base for any number of steps during the tutorial.
/// </summary>
public class GameplayTutorialStep : TutorialStep
{
    protected enum GameOverState
    {
        None,
        PlayerWon,
        PlayerFailedToWin,
    }

    /// <summary>
    /// The localisation key corresponding to the bot's name.
    /// </summary>
    [SerializeField]
    string botNameKey;

    /// <summary>
    /// The description of the bot used by this tutorial step.
    /// </summary>
    [SerializeField]
    public TutorialBotDescription botDescripion = null;

    /// <summary>
    /// How did the game end for the player during this tutorial step?
    /// </summary>
    protected GameOverState gameOverState = GameOverState.None;

    public override string StepName
    {
        get
        {
            return "Gameplay Tutorial Step";
        }
    }

    /// <summary>
    /// The base handler runs first, then the game-over messages are mapped to a result. A draw
    /// counts as a failure to win, the same as Faction2 winning.
    /// </summary>
    public override void RecieveMessage(string message, params object[] parameters)
    {
        base.RecieveMessage(message, parameters);

        switch (message)
        {
            default:
                break;
            case "Faction1Wins":
                gameOverState = GameOverState.PlayerWon;
                break;

            case "Faction2Wins":
            case "Draw":
                gameOverState = GameOverState.PlayerFailedToWin;
                break;
        }
    }

    /// <summary>
    /// Sets the bot name text onto the NewMatchmaking screen, when in a game.
    /// </summary>
    public IEnumerator ShowBotNameOnGameStart()
    {
        if (StateFlags.HasFlag(TutorialController.StateFlags.ShowBotNameOnIntro))
        {
            NewMatchmakingController mmc = null;
            // FindObjectOfType returns null until the matchmaking screen is loaded, so this waits
            // a frame between lookups.
            while (mmc == null)
            {
                mmc = FindObjectOfType<NewMatchmakingController>();

                if (mmc == null)
                {
                    yield return null;
                }
            }
            mmc.OtherName.text = LocalisationManager.Instance.LookupString(botNameKey);
        }

        // The final yield costs one extra frame even when the flag is off, so callers always take
        // at least one frame.
        yield return null;
    }

    /// <summary>
    /// Sets the bot name text onto the GameOver screen, when in a game.
    /// </summary>
    public IEnumerator ShowBotNameOnGameOver()
    {
        if (StateFlags.HasFlag(TutorialController.StateFlags.ShowBotNameOnGameOver))
        {
            GameOverUIController goc = null;
            // This polls the same way until the GameOver screen exists.
            while (goc == null)
            {
                goc = FindObjectOfType<GameOverUIController>();

                if (goc == null)
                {
                    yield return null;
                }
            }
            goc.OpponentName.text = LocalisationManager.Instance.LookupString(botNameKey);
        }

        yield return null;
    }

    public override IEnumerator Execute(Action EarlyComplete)
    {
        yield return null;
    }
}
