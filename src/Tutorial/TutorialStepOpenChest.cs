/*
 * Guides the player through opening one chosen chest on the startup screen, then waits out the
 * chest viewer that follows. Execute runs as a coroutine: an outer loop brings the player back to
 * the startup screen if they leave it and handles any chest popup. It then keeps every other chest
 * disabled and polls the matching chest's state each timer tick, moving the pointer as the state
 * changes. The chest's OnChestOpen handler and the popup's Open Now button both write the shared
 * locals isOpened and mayOpenEarly that end the loop, and funnel analytics events are sent at each
 * prompt and action.
 */
using log4net;
using System;
using System.Collections;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.Core;
using Zenrilin.UI;

namespace Tutorial
{
	public class TutorialStepOpenChest : FrontendTutorialStep
	{
		/// <summary>
		/// Instantiated only when no TutorialPointer already exists in the scene.
		/// </summary>
		[SerializeField]
		private TutorialPointer pointerPrefab;

		/// <summary>
		/// Each funnel event fires at one point of Execute: this one when the chest is seen Locked,
		/// OpenPopupEvent once per distinct chest popup, BeginUnlockPromptEvent when the popup's
		/// unlock button is pointed at, BeginUnlockEvent on Unlocking, OpenPromptEvent on Unlocked,
		/// and OpenEvent from the OnChestOpen handler.
		/// </summary>
		[SerializeField]
		private FunnelEvents OpenPopupPromptEvent;

		[SerializeField]
		private FunnelEvents OpenPopupEvent;

		[SerializeField]
		private FunnelEvents BeginUnlockPromptEvent;

		[SerializeField]
		private FunnelEvents BeginUnlockEvent;

		[SerializeField]
		private FunnelEvents OpenPromptEvent;

		[SerializeField]
		private FunnelEvents OpenEvent;

		/// <summary>
		/// Sent when the ChestViewerUI becomes active and when it goes inactive again.
		/// </summary>
		[SerializeField]
		private FunnelEvents GachaStartEvent;

		[SerializeField]
		private FunnelEvents GachaEndEvent;

		/// <summary>
		/// Base chest id; CheckFID accepts it only with an "_0" or "_1" suffix.
		/// </summary>
		[SerializeField]
		private string chestFid;

		private static readonly ILog logger = LogManager.GetLogger(typeof(TutorialStepOpenChest));

		/// <summary>
		/// Offsets passed to PointAt: chestOffset for the chest in its slot, chestPopupOffset for
		/// the popup's unlock button, and closeOffset when pointing at a popup for the wrong chest.
		/// </summary>
		private readonly Vector3 chestOffset = new Vector3(1.31f, 0.59f);

		private readonly Vector3 chestPopupOffset = new Vector3(1.56f, -0.14f);

		private readonly Vector3 closeOffset = new Vector3(730f, 0f);

		public override string StepName
		{
			get
			{
				return string.Format("Open Chest: {0}", chestFid);
			}
		}

		/// <summary>
		/// Example: with chestFid "A", the ids "A_0" and "A_1" match, while "A" and "A_2" do not.
		/// </summary>
		private bool CheckFID(string text)
		{
			return text == chestFid + "_0" || text == chestFid + "_1";
		}

		public override IEnumerator Execute(Action earlyComplete)
		{
			// Set before anything else, so the step reports Completed; nothing later in this
			// method changes it.
			Result = TutorialController.StepResult.Completed;
			yield return base.Execute(earlyComplete);
			yield return WaitForScreen("NewStartupUI");
			bool upgraded = false;
			TutorialPointer pointerInstance = UnityEngine.Object.FindObjectOfType<TutorialPointer>();
			if (null == pointerInstance)
			{
				pointerInstance = UnityEngine.Object.Instantiate(pointerPrefab);
			}
			pointerInstance.State = TutorialPointer.States.None;
			// The nav bar stays disabled while the step waits on the startup screen; it is only
			// released when the player is found on another screen.
			StateFlags |= TutorialController.StateFlags.DisableNavBar;
			TutorialController.Instance.SetFlags(StateFlags);
			StartupUI startupScreen = null;
			bool isOpened = false;
			bool mayOpenEarly = false;
			ChestPopupController lastFunnelPopup = null;
			RegularChestController subscribedChest = null;
			while (!isOpened)
			{
				yield return new WaitForEndOfFrame();
				// When the player is off the startup screen, frontend loading is allowed and the
				// pointer marks Home. Once they are back, the nav bar is locked again and
				// startupScreen is re-read from the canvas.
				if ("NewStartupUI" != uiManager.currentScreen)
				{
					StateFlags &= ~TutorialController.StateFlags.PreventFrontendLoad;
					TutorialController.Instance.SetFlags(StateFlags);
					Transform navbarButton = UnityEngine.Object.FindObjectOfType<NavbarController>().transform.FindChild("Home");
					PointAt(pointerInstance, navbarButton, TutorialPointer.States.UpRight, NavBarOffset);
					yield return WaitForScreen("NewStartupUI");
					StateFlags |= TutorialController.StateFlags.DisableNavBar;
					TutorialController.Instance.SetFlags(StateFlags);
					pointerInstance.State = TutorialPointer.States.None;
					startupScreen = UnityEngine.Object.FindObjectOfType<Canvas>().GetComponentInChildren<StartupUI>();
				}
				// Popup handling only runs when the current popup is a ChestPopupController;
				// lastFunnelPopup makes the funnel event fire once per popup instance.
				AbstractPopupController currentPopup = PopupManager.Instance.CurrentPopup;
				ChestPopupController upgradePopup = currentPopup as ChestPopupController;
				if (null != upgradePopup)
				{
					if (upgradePopup != lastFunnelPopup)
					{
						lastFunnelPopup = upgradePopup;
						MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(OpenPopupEvent));
					}
					// Before any early open, a popup for the tutorial chest gets its unlock button
					// enabled and cannot be dismissed without a response. A popup for any other
					// chest gets its unlock button disabled, and the pointer marks it for closing.
					// In both cases the coroutine waits until the popup reference reads as null.
					if (!mayOpenEarly)
					{
						Button upgradeButton = Helper.FindInChildren<Image>(upgradePopup, "StartUnlockPanel").GetComponentInChildren<Button>();
						if (CheckFID(upgradePopup.ChestFID))
						{
							upgradeButton.interactable = true;
							upgradePopup.CanExitWithNoResponse = false;
							PointAt(pointerInstance, upgradeButton, TutorialPointer.States.UpLeft, chestPopupOffset);
							MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(BeginUnlockPromptEvent));
							while (null != upgradePopup)
							{
								yield return waitTimer;
							}
							pointerInstance.State = TutorialPointer.States.None;
						}
						else
						{
							upgradeButton.interactable = false;
							PointAt(pointerInstance, upgradePopup, TutorialPointer.States.UpLeft, closeOffset);
							while (null != upgradePopup)
							{
								yield return waitTimer;
							}
							pointerInstance.State = TutorialPointer.States.None;
							// Restarts the outer loop, so the chest scan below is skipped on this
							// pass.
							continue;
						}
					}
					else
					{
						// Reached only after OnChestOpen reported an early open; a click on Open
						// Now then ends the outer loop.
						Button openButton = Helper.FindInChildren<Image>(upgradePopup, "OpenNowPanel").GetComponentInChildren<Button>();
						openButton.onClick.AddListener(delegate
						{
							pointerInstance.State = TutorialPointer.States.None;
							isOpened = true;
						});
					}
				}
				// Empty slots are skipped and non-matching chests have their button disabled; if
				// several chests match, the last one found becomes activeChest.
				RegularChestController activeChest = null;
				RegularChestController[] chests = UnityEngine.Object.FindObjectsOfType<RegularChestController>();
				foreach (RegularChestController chest in chests)
				{
					if (null == chest.Chest)
					{
						continue;
					}
					if (CheckFID(chest.Chest.FID))
					{
						activeChest = chest;
					}
					else
					{
						Button button = chest.GetComponent<Button>();
						button.interactable = false;
					}
				}
				// With no matching chest yet, the cached startup screen is asked to refresh its
				// backend data, or it is found first; the next pass tries again.
				if (null == activeChest)
				{
					if (null != startupScreen)
					{
						startupScreen.UpdateBackendControlledData();
					}
					else
					{
						startupScreen = UnityEngine.Object.FindObjectOfType<StartupUI>();
					}
				}
				else
				{
					// Subscribes once per chest instance. An early open (openEarly true) keeps the
					// loop running and switches popup handling to the Open Now branch; a normal
					// open ends the loop.
					if (activeChest != subscribedChest)
					{
						subscribedChest = activeChest;
						activeChest.OnChestOpen += delegate(MetaID id, bool openEarly)
						{
							isOpened = !openEarly;
							mayOpenEarly = openEarly;
							MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(OpenEvent));
						};
					}
					// Starting from Empty means the first observed state always acts. Example:
					// Locked puts the pointer on the chest, Unlocking hides it, and Unlocked puts
					// it back.
					ChestController.ChestState lastState = ChestController.ChestState.Empty;
					while (!isOpened)
					{
						// A destroyed chest or any popup hands control back to the outer loop.
						if (null == activeChest || null != PopupManager.Instance.CurrentPopup)
						{
							pointerInstance.State = TutorialPointer.States.None;
							break;
						}
						if (activeChest.State != lastState)
						{
							switch (activeChest.State)
							{
							case ChestController.ChestState.Locked:
								MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(OpenPopupPromptEvent));
								PointAt(pointerInstance, activeChest, TutorialPointer.States.DownLeft, chestOffset);
								break;
							case ChestController.ChestState.Unlocking:
								MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(BeginUnlockEvent));
								pointerInstance.State = TutorialPointer.States.None;
								break;
							case ChestController.ChestState.Unlocked:
								MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(OpenPromptEvent));
								PointAt(pointerInstance, activeChest, TutorialPointer.States.DownLeft, chestOffset);
								break;
							}
							lastState = activeChest.State;
						}
						yield return waitTimer;
					}
				}
			}
			// earlyComplete is invoked as soon as the chest is opened, before the viewer is
			// awaited; after that, every slot holding a chest has its button re-enabled.
			pointerInstance.State = TutorialPointer.States.None;
			earlyComplete();
			RegularChestController[] allChests = UnityEngine.Object.FindObjectsOfType<RegularChestController>();
			foreach (RegularChestController slot in allChests)
			{
				if (null == slot.Chest)
				{
					continue;
				}
				Button slotButton = slot.GetComponent<Button>();
				slotButton.interactable = true;
			}
			ChestViewerUI gachaCeremony = null;
			// Checks each frame for the startup screen and then its ChestViewerUI child, then
			// brackets the viewer's active period with the gacha start and end events.
			while (null == gachaCeremony)
			{
				yield return new WaitForEndOfFrame();
				if (null == startupScreen)
				{
					startupScreen = UnityEngine.Object.FindObjectOfType<StartupUI>();
				}
				else
				{
					gachaCeremony = startupScreen.GetComponentInChildren<ChestViewerUI>();
				}
			}
			while (!gachaCeremony.gameObject.activeSelf)
			{
				yield return waitTimer;
			}
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GachaStartEvent));
			while (gachaCeremony.gameObject.activeSelf)
			{
				yield return waitTimer;
			}
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GachaEndEvent));
		}
	}
}
