using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Zeus.UI;
using TMPro;

public class MatchmakingUIController : ScreenBase
{
	[SerializeField] private Image ArenaName = null;
	[SerializeField] private TextMeshProUGUI ArenaNumberLabel = null;
	[SerializeField] private TextMeshProUGUI AverageWaitText = null;
	[SerializeField] private TextMeshProUGUI TipLabel = null;
	
	ArenaDefinition Arena;
	[SerializeField] private int TotalTips = 28;
	GameLaunchFlowController GameLaunchController;
	
	public void StartMatchmaking(ArenaDefinition arena)
	{
		ConfigureUI(arena);
		// The UI is configured before loading starts, so the screen shows arena details while the
		// launcher scene loads.
		StartCoroutine(CommenceGameLaunch(arena.index));
	}

	/// <summary>
	/// Do not delete this method, this method assigns to button event.
	/// </summary>
	[JetBrains.Annotations.PublicAPI]
	public void OnCancel()
	{
		//we cannot cancel if there any reqeusts in the queue becuase if we do the requests will soft lock the game
		int RequestsInQueue = MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue();
		// Cancel is ignored while server requests are pending; cancelling then would leave those
		// requests stuck.
		if (RequestsInQueue == 0)
		{
			//make sure the game launch is loaded
			var GameLaunchFlow = FindObjectOfType<GameLaunchFlowController>();
			if (GameLaunchFlow != null)
			{
				GameLaunchFlow.CancelMatchmaking();
			}
		}
	}

	void Update()
	{
		//set up the wait timer
		if (GameLaunchController != null)
		{
			// A wait of zero clears the text instead of showing "0" as a wait time.
			if (GameLaunchController.WaitSeconds == 0)
			{
				AverageWaitText.text = string.Empty;
			}
			else
			{
				AverageWaitText.text = string.Format("Average wait time {0}", LocalisationManager.Instance.MakeTime(new System.TimeSpan(0, 0, GameLaunchController.WaitSeconds)));
			}
		}
	}

	private void ConfigureUI(ArenaDefinition arena)
	{
		ArenaName.sprite = Resources.Load<Sprite>("ArenaNames/Arena" + arena.index + "Title");
		// Random.Range with integers excludes the upper bound, so this picks a tip from 1 to
		// TotalTips.
		TipLabel.text = LocalisationManager.Instance.LookupString("matchmaking.tip." + Random.Range(1, TotalTips + 1));
		ArenaNumberLabel.text = LocalisationManager.Instance.LookupString(arena.name);
	}

	private System.Collections.IEnumerator CommenceGameLaunch(int arenaIndex)
	{
		// Loaded additively so this screen stays up; the controller lookup below relies on the
		// scene having finished loading.
		yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
		var controller = FindObjectOfType<GameLaunchFlowController>();
		GameLaunchController = controller;
		if (Data.DataStore.Instance.DebugSettings.UseMatchmakingServer)
		{
			controller.JoinMatchmaking(arenaIndex);
		}
		else
		{
			controller.JoinGame(arenaIndex);
		}
	}
}
