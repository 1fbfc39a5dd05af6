/*
 * Applies per-tick match rules: it advances a tick clock, grows both factions' card currency and
 * decides when and how a match ends. Tick counts the tick only while IsTimedGame is on, reports
 * the count to the listener every 15 ticks, adds currency to Player1 and then Player2, and returns
 * true after reporting game over. Every time-based check reads ticksElapsed through
 * GetSecondsRunning, so with timing off those checks see a frozen clock.
 */
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation;

namespace ZeusServer.ZeusSimulation.Rules
{
    public class GameTimer
    {
        private readonly GameData gameData;

        /// <summary>
        /// Set back to 0 by the constructor (through IsTimedGame), by NotifyGameStarted and by any
        /// assignment of true to IsTimedGame; turning timing off keeps the count.
        /// </summary>
        private int ticksElapsed;
        private const int SyncLengthTicks = 15;

        private bool isTimedGame;

        public GameTimer(GameData gameData)
        {
            this.gameData = gameData;
            IsTimedGame = true;
        }

        public bool IsTimedGame
        {
            get { return isTimedGame; }
            // Assigning true restarts the clock even when timing was already on.
            set
            {
                if (value)
                    ticksElapsed = 0;

                isTimedGame = value;
            }
        }

        public int TicksElapsed
        {
            get { return ticksElapsed; }
        }

        public void NotifyGameStarted()
        {
            ticksElapsed = 0;
        }

        public bool Tick(ZeusGameState state, ICombatEventListener listener)
        {
            if (IsTimedGame)
            {
                ticksElapsed++;

                // With SyncLengthTicks at 15, the listener hears the count at ticks 15, 30, 45 and
                // so on.
                if (ticksElapsed % SyncLengthTicks == 0)
                    listener.UpdateTicksPassed(ticksElapsed);
            }
           
            FactionData faction1 = state.GetFaction(Faction.Player1);
            FactionData faction2 = state.GetFaction(Faction.Player2);

            // The growth depends only on elapsed time, so both factions get the same amount on a
            // given tick.
            IncreaseFactionCardCurrency(faction1, GetCurrentCardCurrencyGrowth(), listener);
            IncreaseFactionCardCurrency(faction2, GetCurrentCardCurrencyGrowth(), listener);

            var result = CheckEndConditions(faction1, faction2);
            if (result != Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning)
            {
                // The last two arguments are the health each faction has lost from
                // gameData.StartingHealth.
                listener.OnGameOver(result, gameData.StartingHealth - faction1.Health, gameData.StartingHealth - faction2.Health);
                return true;
            }
            return false;
        }

        public bool IsInOvertime()
        {
            // A non-positive duration means a timed game never enters overtime, so only health can
            // end it.
            if (gameData.GameDurationSeconds <= 0)
                return false;

            return GetSecondsRunning() >= gameData.GameDurationSeconds;
        }

        public bool IsOvertimeElapsed()
        {
            // A non-positive overtime length makes this false, so a tie in overtime keeps the
            // match running.
            if (gameData.OvertimeDurationSeconds <= 0)
                return false;

            return GetSecondsRunning() > gameData.GameDurationSeconds + gameData.OvertimeDurationSeconds;
        }

        /// <summary>
        /// Health is checked first, so a kill ends even an untimed game. Once the regular duration
        /// has passed, the side with more health wins at once, and a tie becomes a draw only after
        /// overtime has elapsed. With 180 s plus 60 s of overtime, a tie at second 200 keeps
        /// running and a tie at second 241 is a draw.
        /// </summary>
        private Zeus.Simulation.ZeusSimulation.GameOverState CheckEndConditions(FactionData faction1, FactionData faction2)
        {
            Zeus.Simulation.ZeusSimulation.GameOverState result = CheckEndByHealth(faction1, faction2);
            if (result != Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning)
                return result;

            if (!isTimedGame)
                return Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning;

            if (!IsInOvertime())
                return Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning;

            result = CheckEndByOvertimeHealth(faction1, faction2);
            if (result != Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning)
                return result;

            if (IsOvertimeElapsed())
                return Zeus.Simulation.ZeusSimulation.GameOverState.Draw;

            return Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning;
        }

        private Zeus.Simulation.ZeusSimulation.GameOverState CheckEndByHealth(FactionData faction1, FactionData faction2)
        {
            // A faction counts as dead only when Health equals 0; if both are dead, the result is
            // a draw.
            bool isFaction1Dead = (faction1.Health == 0);
            bool isFaction2Dead = (faction2.Health == 0);

            if (isFaction1Dead)
            {
                if (!isFaction2Dead)
                    return Zeus.Simulation.ZeusSimulation.GameOverState.Faction2Wins;

                return Zeus.Simulation.ZeusSimulation.GameOverState.Draw;
            }

            if (isFaction2Dead)
                return Zeus.Simulation.ZeusSimulation.GameOverState.Faction1Wins;

            return Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning;
        }

        private Zeus.Simulation.ZeusSimulation.GameOverState CheckEndByOvertimeHealth(FactionData faction1, FactionData faction2)
        {
            if (faction1.Health == faction2.Health)
                return Zeus.Simulation.ZeusSimulation.GameOverState.StillRunning;

            if (faction1.Health > faction2.Health)
                return Zeus.Simulation.ZeusSimulation.GameOverState.Faction1Wins;

            return Zeus.Simulation.ZeusSimulation.GameOverState.Faction2Wins;
        }

        private void IncreaseFactionCardCurrency(FactionData factionData, float cardCurrencyGrowth, ICombatEventListener listener)
        {
            factionData.CardCurrency += cardCurrencyGrowth;

            // The value is capped at MaxCardCurrency, and the listener is still told the value
            // even when the cap left it unchanged.
            if (factionData.CardCurrency > gameData.MaxCardCurrency)
                factionData.CardCurrency = gameData.MaxCardCurrency;

            if(listener != null)
                listener.OnCardCurrencyChanged(factionData.Faction, factionData.CardCurrency);
        }

        private float GetCurrentCardCurrencyGrowth()
        {
            // A non-positive threshold disables the boost; otherwise the boost starts once whole
            // seconds exceed the threshold, so a threshold of 120 switches at second 121.
            if (gameData.IncreaseElixirAfter <= 0)
                return gameData.CardCurrencyGrowth;

            if (GetSecondsRunning() > gameData.IncreaseElixirAfter)
                return gameData.IncreasedCardCurrencyGrowth;

            return gameData.CardCurrencyGrowth;
        }

        private int GetSecondsRunning()
        {
            // Truncates toward zero so partial seconds don't count; with a 100 ms step, 25 ticks
            // give 2.5, which reads as 2.
            return (int) (ticksElapsed * Simulation.TimeDeltaMillis / 1000f);
        }

    }
}
