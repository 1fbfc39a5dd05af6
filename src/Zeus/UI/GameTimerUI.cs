using UnityEngine;
using Zeus.Simulation;
using Zeus.Simulation.Data;

namespace Zeus.UI
{
	/// <summary>
	/// The match clock beside the gameplay UI: it is given the match's design data and state when
	/// the match is set up, runs from ArbitraryStart and stops at game over.
	/// </summary>
	public class GameTimerUI : MonoBehaviour
	{
		private IDesignDataLite designData;
		private int gameSetupIndex;
		private ClientState state;

		private bool running;

		public void Init(IDesignDataLite designData, int gameSetupIndex, ClientState state)
		{
			this.designData = designData;
			this.gameSetupIndex = gameSetupIndex;
			this.state = state;
		}

		/// <summary>
		/// Starts the clock whenever the timer is revealed, not only at the start of the match.
		/// </summary>
		public void ArbitraryStart()
		{
			running = true;
		}

		public void NotifyGameOver()
		{
			running = false;
		}
	}
}
