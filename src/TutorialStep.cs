using System.Collections;
using UnityEngine;
using Tutorial;

/// <summary>
/// Base class for a tutorial step, which encompasses both a portion of the game during character
/// progression, and the battles against the bot opponents. Feel free to use these or inherit
/// off of one of them if you need to implement new steps for the tutorial.
/// </summary>
public abstract class TutorialStep : ScriptableObject
{
    /// <summary>
    /// The name to print out when running.
    /// </summary>
    public abstract string StepName
    {
        get;
    }

    /// <summary>
    /// Edited as a bitmask, so one step can turn on several flags at once.
    /// </summary>
    [BitMask(typeof(TutorialController.StateFlags))]
    public TutorialController.StateFlags StateFlags;

    /// <summary>
    /// How did this tutorial run end? See <see cref="TutorialController.StepResult"/> 
    /// for more detailed information.
    /// </summary>
    public TutorialController.StepResult Result { get; protected set; }

    /// <summary>
    /// Additional information updated during the execution of this tutorial step.
    /// </summary>
    public string ResultMessage { get; protected set; }

    /// <summary>
    /// Constructor - initializes variables.
    /// </summary>
    protected TutorialStep()
    {
        // Steps report Completed unless they set another result while running.
        Result = TutorialController.StepResult.Completed;
        ResultMessage = string.Empty;
    }

    /// <summary>
    /// Receives a message from the <see cref="TutorialController"/> during the gameplay portion of the tutorial.
    /// Used to slowly progress the tutorial from step to step before exiting the battle in a final tutorial battle.
    /// </summary>
    /// <param name="message">The message</param>
    /// <param name="parameters">The params to pass along with the message</param>
    /// <seealso cref="TutorialController.MessageStep"/>
    public virtual void RecieveMessage(string message, params object[] parameters) { }

    /// <summary>
    /// The actual step execution.
    /// </summary>
    /// <param name="EarlyComplete">
    /// Called by the step to mark itself as complete before its execution has finished.
    /// </param>
    public abstract IEnumerator Execute(System.Action EarlyComplete);

    /// <summary>
    /// A method that will enable completion of the tutorial only once a user has tapped somewhere on the host device.
    /// </summary>
    protected IEnumerator WaitForTap()
    {
        // Wait for mouse input - either the Right or Left mouse button for mobile and webgl.
        while (!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1))
            yield return null;

        // Stop it from chaining through.
        yield return null;
    }
}
