/*
 * Shows the end-of-match screen. ShowContent scores the final ClientState by surviving towers and
 * castles, picks win, loss or draw, and sets the trophy text and gold deltas. It then starts
 * FetchCardRewards, which refreshes the profile, sells any "arenaReward" cards and looks for a
 * chest among the returned rewards. OnFetchRewardsComplete then plays the shields and the gold pot
 * animation, and shows the chest once that animation's delay has passed. SetOpponentDetails must
 * run before ShowContent, because the trophy and gold values come from the arena definition it
 * stores. ContinueButtonPressed leaves the match through the launcher scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Dravetor.Patterns;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using TMPro;
using Zeus;
using Zeus.Views;
using DG.Tweening;


using Facebook.Unity;
using Dravetor;

namespace Zeus.UI
{
	public class GameOverUI : ScreenBase
	{
		public enum Content
		{
			Win,
			Loss,
			Draw
		}

		[Header("Shield Setup")]
		[SerializeField] Transform[] redShields         = null;
		[SerializeField] Transform[] blueShields        = null;
		
		[Header("Blue Setup")]
		[SerializeField] GameObject blueResultsDraw     = null;
		[SerializeField] GameObject blueResultsWin      = null;
		[SerializeField] GameObject blueResultsLose     = null;
		[SerializeField] TextMeshProUGUI blueAliasText     = null;
		[SerializeField] TextMeshProUGUI blueRankTrophies  = null;
		[SerializeField] TextMeshProUGUI blueRankCoins     = null;
		
		[Space(10)]
		[Header("Red Setup")]
		[SerializeField] TextMeshProUGUI redAliasText      = null;
		[SerializeField] TextMeshProUGUI redRankTrophies   = null;
		[SerializeField] TextMeshProUGUI redRankCoins      = null;

		[Space(10)]
		[Header("Chest Setup")]
		[SerializeField] RectTransform chestPlacementNode  = null;
		[SerializeField] CanvasGroup rewardCanvasGroup = null;
		[SerializeField] GameObject rewardTitle = null;
		[SerializeField] GameOverController gameOverGoldController = null;
		
		[SerializeField] float targetShieldScale = 2270;
		[SerializeField] Vector3 targetShieldRotation = new Vector3(0, 1080, 0);
		
		[Space(10)]
		[SerializeField] float contentFromPosition = 50f;
		[SerializeField] float contentHalfHeight = 400f;

		[Header("Banner Timings")]
		[SerializeField] float inititalBlueDelay = 0.6f;
		[SerializeField] float inititalRedDelay  = 0.6f;
		
		[SerializeField] public float timeTilContinueActive = 2.5f;
		
		/// <summary>
		/// Written by StartScreen and read nowhere else in this class.
		/// </summary>
		private float startTime = 0;
		
		int localPlayerScore;
		int remotePlayerScore;
		
		ArenaDefinition arenaDefinition;
		ChestCardDefinition chestCard;
		
		ChestView chestView;
		
		private int playerReceivesGold;
		private int opponentReceivesGold;

		/// <summary>
		/// Latches after the first press so repeated taps cannot release the pools or start the
		/// scene load twice.
		/// </summary>
		private bool backButtonPressed;
		
		GameLaunchFlowController.OpponentDetails opponent;

		public override void SetupScreen(UIState state)
		{
			base.SetupScreen(state);
		}

		public override void StartScreen()
		{
			base.StartScreen();
			startTime = Time.time;
		}
		
		[PublicAPI]
		public void ContinueButtonPressed()
		{
			if (!this.backButtonPressed)
			{
				this.backButtonPressed = true;
				UnitySingleton<LazyAssetPoolManager>.Instance.ReleaseAll();
				StartCoroutine(this.CommenceGameReturn());
			}
		}

		private IEnumerator CommenceGameReturn()
		{
			// FindObjectOfType runs only after the additive load finishes, so the launcher's
			// GameLaunchFlowController exists by then.
			yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
			GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
			controller.LeaveGame(false);
		}
		
		public void BannerUnrolled()
		{
		}
		
		/// <summary>
		/// Stores the arena definition that ShowContent later reads; if it is null, win or loss
		/// leaves the trophy text and gold deltas unset.
		/// </summary>
		public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition definition)
		{
			this.opponent = opponent;
			arenaDefinition = definition;
			redAliasText.text = opponent.Name;
		}

		private void SetPlayerDetails()
		{
			blueAliasText.text = ProfileManager.Instance.GetName();
		}
		
		public void ShowContent(ClientState clientState)
		{
			Debug.LogFormat("ShowContent()");
			ClientState endState = clientState;

			int blueTowers = 0;
			int redTowers = 0;
			
			// Towers whose faction matches PlayersFaction count for the player (blue); every other
			// faction counts for red.
			foreach (var tower in endState.Towers)
			{
				if (tower.faction == endState.PlayersFaction)
					blueTowers++;
				else
					redTowers++;
			}

			bool blueCastle = false;
			bool redCastle = false;

			foreach (var obstacle in endState.Castles)
			{
				if (obstacle.Value.faction == endState.PlayersFaction)
					blueCastle = true;
				else
					redCastle = true;

			}
			
			// Calculate terminal condition
			blueTowers = blueCastle ? blueTowers + 1 : 0;
			redTowers = redCastle ? redTowers + 1 : 0;
			
			// Update UI
			blueResultsDraw.SetActive(false);
			blueResultsLose.SetActive(false);
			blueResultsWin.SetActive(false);			

			if (blueTowers > redTowers)
			{
				// Player won
				blueResultsWin.SetActive(true);

				if (arenaDefinition != null)
				{
					// A win shows the arena's trophyReward for the player and its trophyCost as
					// the opponent's loss; gold moves the same way, reward in and wager out.
					blueRankTrophies.text = "+" + (arenaDefinition.trophyReward);
					redRankTrophies.text = "-" + (arenaDefinition.trophyCost);
					
					playerReceivesGold = (int)arenaDefinition.reward;
					opponentReceivesGold = -(int)arenaDefinition.wager;
				}	
			}
			else if (redTowers > blueTowers)
			{
				// Player Lost
				blueResultsLose.SetActive(true);

				if (arenaDefinition != null)
				{
					blueRankTrophies.text = "-" + (arenaDefinition.trophyCost);
					redRankTrophies.text = "+" + (arenaDefinition.trophyReward);
					
					playerReceivesGold = -(int)arenaDefinition.wager;
					opponentReceivesGold = (int)arenaDefinition.reward;
				}
			}
			else
			{
				// Draw
				blueResultsDraw.SetActive(true);
				// A draw shows zero trophies whether or not an arena definition is set, and gives
				// each side +wager in gold.
				blueRankTrophies.text = "0";
				redRankTrophies.text = "0";

				if (arenaDefinition != null)
				{
					playerReceivesGold = (int)arenaDefinition.wager;
					opponentReceivesGold = (int)arenaDefinition.wager;
				}
			}

			// Each side's shield count is 5 minus the other side's score. Example: red ends with
			// 2, so the player gets 3 shields. BringInShields caps this at the array length, and a
			// value of 0 or less shows none.
			localPlayerScore = 5 - redTowers;
			remotePlayerScore = 5 - blueTowers;

			SetPlayerDetails();

			// Keeps the reward area hidden until BringInChest sets it back to 1.
			this.rewardCanvasGroup.alpha = 0;
			StartCoroutine(FetchCardRewards());
		}

		void BringIn()
		{
			// Both rows wait three times their banner delay; with the default 0.6 this is 1.8
			// seconds, and shields then start 0.1 s apart.
			StartCoroutine(BringInShields(this.inititalBlueDelay * 3f, 0.1f, this.blueShields, localPlayerScore));
			StartCoroutine(BringInShields(this.inititalRedDelay * 3f, 0.1f, this.redShields, remotePlayerScore));
		}

		private IEnumerator FetchCardRewards()
		{
			Debug.LogFormat("FetchCardRewards()");
			
			bool finished = false;
			// Waits frame by frame until the profile callback fires; its error flag is ignored, so
			// the cards are read in either case.
			ProfileManager.Instance.RequestProfile((error) => finished = true);
			while (finished == false)
			{
				yield return new WaitForEndOfFrame();
			}

			List<MetaCard> cards = ProfileManager.Instance.GetCards("arenaReward");
			if (cards.Count > 0)
			{
				Debug.LogFormat("Handling {0} rewards", cards.Count);
				
				// The reward cards are sold by IID. Only on success are the resulting friendly IDs
				// parsed for a chest.
				ProfileManager.Instance.RequestSellCards(cards.Select(c => c.IID).ToArray(), (error) =>
				{
					if (error == false)
					{
						Debug.LogFormat("Handling {0} rewards: Success", cards.Count);

						string[] arr = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
						if (arr != null)
						{
							Debug.LogFormat("Rewards: {0}", string.Join(",", arr));

							foreach (var reward in arr)
							{
								// Entries take the form "id" or "id:count". When a count is
								// present but fails to parse, TryParse leaves number at 0.
								string[] components = reward.Split(':');
								if (components.Length > 0)
								{
									string friendlyID = components[0];

									int number = 1;
									if (components.Length == 2)
									{
										Int32.TryParse(components[1], out number);
									}

									CardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition(friendlyID);
									if (cardDef != null)
									{
										Debug.LogFormat("Card: {0} is type: {1}", friendlyID, cardDef.cardType);

										// Only a card of type "chest" is kept; if several appear,
										// the last one wins.
										if (cardDef.cardType == "chest")
											chestCard = cardDef as ChestCardDefinition;
									}
								}
							}
						}
					}
					else
					{
						Debug.LogFormat("Handling {0} rewards: Failure", cards.Count);
					}
					
					// Runs on success and on failure alike, so the end screen always continues to
					// its animations.
					OnFetchRewardsComplete();

				});
			}
			else
			{
				Debug.LogFormat("FetchCardRewards() - no rewards found");
				OnFetchRewardsComplete();
			}
		}

		private void OnFetchRewardsComplete()
		{
			BringIn();
			// The gold pot animation returns how long to wait; the chest appears only after that
			// time.
			var delay = gameOverGoldController.StartGoldPotAnimation(playerReceivesGold, opponentReceivesGold);
			Invoke("BringInChest", delay);
		}

		private void BringInChest()
		{
			this.rewardCanvasGroup.alpha = 1;
			// With a chest view named, the red shields shrink to zero scale to make room for the
			// chest. Without one, the reward title is hidden, though the canvas stays visible.
			if (chestCard != null && !string.IsNullOrEmpty(chestCard.view))
			{
				HideShields(redShields);
				BringInChest(chestCard.view);
			}
			else
			{
				rewardTitle.SetActive(false);
			}
		}

		private void BringInChest(string chestName)
		{
			// The prefab is loaded from Resources under Chests/Prefabs by the chest's view name;
			// if no prefab is found, nothing is shown.
			GameObject prefab = (GameObject) Resources.Load("Chests/Prefabs/" + chestName);
			if (prefab != null)
			{
				GameObject instance = Instantiate(prefab);
				chestView = instance.GetComponent<ChestView>();
				// After parenting, the local position and scale are reset so the chest sits
				// exactly on the placement node at unit size.
				chestView.transform.SetParent(this.chestPlacementNode);
				chestView.transform.localPosition = Vector3.zero;
				chestView.transform.localScale = Vector3.one;
				chestView.BringIn(true);
			}
		}

		private void BringInBanner(float afterDelay, float bringInTime, RectTransform banner, CanvasGroup canvas, float initialXPos, RectTransform top, RectTransform middle, RectTransform bottom, float contentHalfHeight, CanvasGroup contentCanvas)
		{
			// The banner's current x is kept as its final x before it is moved to initialXPos, so
			// the layout position is where the slide ends.
			var endX = banner.anchoredPosition.x;
			
			canvas.alpha = 0;
			banner.anchoredPosition = new Vector2(initialXPos, banner.anchoredPosition.y);
			
			// The top and bottom parts start at +50 and -50 and the middle at zero height, so the
			// banner starts collapsed.
			if (top != null)
				top.anchoredPosition = new Vector2(top.anchoredPosition.x,  50f);
			if (bottom != null)
				bottom.anchoredPosition = new Vector2(bottom.anchoredPosition.x, -50f);
			if (middle != null)
				middle.sizeDelta = new Vector2(middle.sizeDelta.x, 0);
			contentCanvas.alpha = 0;

			DOTween.To(() => banner.anchoredPosition,
				x =>
				{
					banner.anchoredPosition = x;
				},
				new Vector2(endX, banner.anchoredPosition.y ), 
				bringInTime).SetDelay( afterDelay ).SetEase(Ease.OutQuint)
				.OnComplete(()=>
				{
					// Once the slide ends, the banner opens out over bringInTime. Example: with a
					// half height of 400, top goes to 400, bottom to -400 and the middle to
					// 2×400-100 = 700.
					if (top != null)
					{
						DOTween.To(() => top.anchoredPosition,
								x =>
								{
									top.anchoredPosition = x;
								},
								new Vector2(top.anchoredPosition.x, contentHalfHeight), 
								bringInTime)
							.SetEase(Ease.OutQuint);
					}
					if (middle != null)
					{
						DOTween.To(() => middle.sizeDelta,
								x =>
								{
									middle.sizeDelta = x;
								},
								new Vector2(middle.sizeDelta.x, (contentHalfHeight * 2) - 100), 
								bringInTime)
							.SetEase(Ease.OutQuint);
					}
					if (bottom != null)
					{
						DOTween.To(() => bottom.anchoredPosition,
								x =>
								{
									bottom.anchoredPosition = x;
								},
								new Vector2(bottom.anchoredPosition.x, -contentHalfHeight), 
								bringInTime)
							.SetEase(Ease.OutQuint);
					}
					// The content fades in only after a further bringInTime, when the opening has
					// finished.
					DOTween.To(() => contentCanvas.alpha, x => contentCanvas.alpha = x, 1, bringInTime).SetDelay(bringInTime);
				});

			
			// The banner's own fade runs alongside the slide, starting after the same delay.
			DOTween.To(() => canvas.alpha, x => canvas.alpha = x, 1, bringInTime).SetDelay(afterDelay);

		}

		void HideShields(Transform[] shields)
		{
			for (var i = 0; i < shields.Length; ++i)
			{
				var shield = shields[i];
				shield.localScale = Vector3.zero;
			}
		}
		
		IEnumerator BringInShields (float afterDelay, float delayBetweenItems, Transform[] shields, int totalShieldsToShow)
		{
			yield return new WaitForSeconds (afterDelay);

			// Plays the Animation on each of the first totalShieldsToShow shields, stopping at the
			// end of the array; a shield with no Animation is skipped but still takes its time
			// slot.
			for (var i = 0; i < totalShieldsToShow && i < shields.Length; ++i)
			{
				var anim = shields[i].GetComponent<Animation>();
				if (anim != null)
					anim.Play();
				yield return new WaitForSeconds (delayBetweenItems);
			}
		}
	}
}
