using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;
using Zeus.Simulation.Data;

namespace Zeus.UI
{
    /// <summary>
    /// The match clock beside the timer text: it runs from Init, or from ArbitraryStart when a
    /// tutorial reveals the clock late, until game over, and marks the overtime once the regular
    /// time is up.
    /// </summary>
    public class GameTimerUI : MonoBehaviour
    {
        [SerializeField]
        private Image overtimeMarker;

        private GameData gameSetup;
        private ClientState state;
        private bool running;

        public void Init(IDesignDataLite designData, int gameDataId, ClientState state)
        {
            gameSetup = designData.GetDatabaseEntry<GameData>(gameDataId);
            this.state = state;
            running = true;
        }

        public void ArbitraryStart()
        {
            running = true;
        }

        public void NotifyGameOver()
        {
            running = false;
        }

        void Update()
        {
            if (running && overtimeMarker != null)
            {
                overtimeMarker.gameObject.SetActive(state.GetGameTimeElapsed() >= gameSetup.GameDurationSeconds);
            }
        }
    }
}
