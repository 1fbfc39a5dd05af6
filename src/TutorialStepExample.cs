/*
 * Shows the basic shape of a tutorial step. The constructor sets flags that hide the frontend UI
 * and deactivate the battle button, and StepName labels the step. Execute logs each stage, waits
 * one second and then polls every frame for a touch. RecieveMessage clears WaitForMessage when the
 * incoming message matches it.
 */
using System;
using System.Collections;
using Tutorial;
using UnityEngine;

public class TutorialStepExample : TutorialStep
{
    public const string ExampleMessage = "ExampleMessage";

    public TutorialStepExample()
    {
        StateFlags = Tutorial.TutorialController.StateFlags.HideFrontEndUI | Tutorial.TutorialController.StateFlags.DeactivateBattleButton;
    }

    public override string StepName
    {
        get
        {
            return "Example";
        }
    }

    private string WaitForMessage;

    public override void RecieveMessage(string message, params object[] parameters)
    {
        base.RecieveMessage(message, parameters);

        // A matching message resets WaitForMessage to null, and null marks that wait as finished.
        if (WaitForMessage == message)
        {
            WaitForMessage = null;
        }
    }

    public override IEnumerator Execute(Action earlyComplete)
    {
        Debug.Log("Started Tutorial Example");

        Debug.Log("Waiting 1 second...");
        // wait for a second
        yield return new WaitForSeconds(1f);
        Debug.Log("Wait complete");

        // wait until the user taps the screen
        Debug.Log("Waiting for tap ...");
        // Keeps yielding while there are no touches, and releases only in a frame where the first
        // touch is in the Ended phase.
        while (Input.touchCount <= 0 || Input.touches[0].phase != TouchPhase.Ended)
        {
            yield return null;
        }
        Debug.Log("The user tapped!");

        Debug.Log("Waiting for message '" + ExampleMessage + "' ...");
        Debug.Log("Message '" + ExampleMessage + "' recieved!");

        Debug.Log("Ending the Tutorial Example");
    }
}
