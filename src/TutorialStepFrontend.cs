/*
 * Waits until the scene referenced by WaitForScene is loaded, checking both scenes that are
 * already open and later sceneLoaded callbacks. It then places a tutorial pointer under the UI
 * root and looks for a locked chest that has a TutorialPointerMarker child. If one with a Button
 * is found, the pointer marks it until the button is clicked, hides until the chest reaches
 * Unlocked, then marks it again until a second click. The pointer is destroyed at the end in every
 * case.
 */
using System;
using System.Collections;
using Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.UI;

public class TutorialStepFrontend : TutorialStep
{
    public TutorialPointer PointerPrefab;
    public UnityEngine.Object WaitForScene;
    private bool SceneLoaded;

    public TutorialStepFrontend()
    {
        StateFlags = Tutorial.TutorialController.StateFlags.HideFrontEndUI | Tutorial.TutorialController.StateFlags.DeactivateBattleButton;
    }

    public override string StepName
    {
        get
        {
            return "Frontend";
        }
    }

    /// <summary>
    /// Matches by scene name only, so any scene with the same name counts.
    /// </summary>
    public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == WaitForScene.name)
        {
            SceneLoaded = true;
        }
    }

    private string WaitForMessage;

    public override IEnumerator Execute(Action earlyComplete)
    {
        SceneLoaded = false;

        // Scans the scenes already loaded, because sceneLoaded will not fire for a scene that was
        // open before Execute started.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == WaitForScene.name)
            {
                SceneLoaded = true;
            }
        }

        if (!SceneLoaded)
        {
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
        }

        while (!SceneLoaded)
        {
            yield return null;
        }

        TutorialPointer pointer = GameObject.Instantiate<TutorialPointer>(PointerPrefab);

        // hack reparenting to preserve UI layer so we can see it
        UIManager uiManager = UnityEngine.Object.FindObjectOfType<Zeus.UI.UIManager>();
        // With worldPositionStays false, the pointer keeps its local transform values relative to
        // the UI root.
        pointer.transform.SetParent(uiManager.UIRoot.transform, worldPositionStays: false);

        // first find a chest marker
        RegularChestController controller = null;
        TutorialPointerMarker marker = null;

        RegularChestController[] controllers = GameObject.FindObjectsOfType<RegularChestController>();
        // Takes the first locked chest that has a marker. A locked chest without a marker can be
        // left in controller, but then marker is null and the pointer block below is skipped.
        for (int i = 0; i < controllers.Length; i++)
        {
            RegularChestController c = controllers[i];
            if (c.State == ChestController.ChestState.Locked)
            {
                controller = c;
                TutorialPointerMarker m = Helper.FindInChildren<TutorialPointerMarker>(c.gameObject);
                if (m != null)
                {
                    marker = m;
                    break;
                }
            }
        }

        if (controller != null && marker != null)
        {
            Button b = controller.GetComponent<Button>();
            if (b != null)
            {
                bool waitForButtonPress = false;
                // The click listener only clears the flag. Setting the flag to true just before
                // each wait means a click that came earlier does not count.
                UnityAction waitFn = () =>
                {
                    waitForButtonPress = false;
                };
                b.onClick.AddListener(waitFn);
                // set to chest position
                pointer.SetToMarker(marker);
                waitForButtonPress = true;
                while (waitForButtonPress)
                {
                    yield return null;
                }
                pointer.SetToMarker(null);
                // Between the two clicks, polls each frame until the chest's state becomes
                // Unlocked.
                while (controller.State != ChestController.ChestState.Unlocked)
                {
                    yield return null;
                }
                pointer.SetToMarker(marker);
                waitForButtonPress = true;
                while (waitForButtonPress)
                {
                    yield return null;
                }

                pointer.SetToMarker(null);

                b.onClick.RemoveListener(waitFn);
            }
        }

        // Reached whether or not a chest was found, so the pointer is always removed.
        UnityEngine.Object.Destroy(pointer.gameObject);
    }
}
