namespace Dravetor.Simulation
{
    using UnityEngine;
    using System;

    /// <summary>
    /// A fixed-step loop. Each step runs every queued command first and only then updates the
    /// world.
    /// </summary>
    public abstract class Simulation
    {
        public abstract GameState GetCurrentState();

        protected abstract void SetGameState(GameState state);

        private DateTime lastUpdated = DateTime.Now;

        protected int timeCode = -1;

        private double millisecondsSinceLastUpdate;

        protected Simulation ()
		{

		}

        /// <summary>
        /// Occurs when new simulation data arrives (simulation tick)
        /// </summary>
        public event Action<GameState> onSimulationTick;

        public int TimeCode
        {
            get
            {
                return this.timeCode;
            }
        }

        public static int TimeDeltaMillis
        {
            get
            {
                // This should always match Unity's Fixed Timestep setting, I would choose this over Time.fixedDeltaTime directly because
                // this is available in other threads than the main one.
                return timeDeltaMillis;
            }
        }

        /// <summary>
        /// Performs the simulation on a given simulation time code and a given state. The state is mutable and will be modified by the simulation.
        /// </summary>
        private void Simulate(int timeCode, GameState state)
        {
            if (state != null)
            {
				// A negative command index switches simulation off for this state.
				if (state.CommandIndex >= 0)
				{
	                // Run command simulation
	                while (state.CommandIndex < state.Commands.Count)
	                {
	                    try
	                    {
                            // A failing command is logged and then skipped, so one bad command
                            // cannot stall the queue.
                            this.OnPerformedAction(state.CurrentCommand.Value);
	                    }
	                    catch (Exception e)
	                    {
	                        logger.Error("Failed to run Action command: ", e);
	                    }

	                    state.IncrementCommandIndex();
	                }

                    state.TimeCode = timeCode;

                    this.UpdateSimulation();
				}
            }
        }

        /// <summary>
        /// Synchronise this instance simulation resets it for the current time.
        /// </summary>
        public void Synchronise()
        {
            this.lastUpdated = DateTime.Now;
            this.millisecondsSinceLastUpdate = 0d;
            this.timeCode = 0;
        }

        public virtual void Reset()
        {
            this.Synchronise();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update()
        {
            // Update the readout for DateTime.Now
            this.millisecondsSinceLastUpdate += (DateTime.Now - this.lastUpdated).TotalMilliseconds;
            if (this.millisecondsSinceLastUpdate > 0.0d)
            {
                this.lastUpdated = DateTime.Now;
            }

            // At most one step runs per Update, so after a long stall the loop catches up by one
            // step per call instead of all at once.
            if (this.millisecondsSinceLastUpdate >= Simulation.timeDeltaMillis)
            {
                this.millisecondsSinceLastUpdate -= Simulation.timeDeltaMillis;

                this.Simulate();
            }
        }

        /// <summary>
        /// Simulate one time tick of the simulation.
        /// </summary>
        public void Simulate()
        {
			GameState state = this.GetCurrentState();
            this.Simulate(this.timeCode, state);

            if (this.onSimulationTick != null)
            {
                this.onSimulationTick(state);
            }

            this.timeCode++;
        }

        protected virtual void UpdateSimulation()
        {
            return;
        }

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Simulation));

        /// <summary>
        /// Step length in milliseconds, so about 15 steps per second. It must agree with Unity's
        /// fixed timestep.
        /// </summary>
        static readonly int timeDeltaMillis = 66;

        protected virtual void OnPerformedAction(ActionCommand command)
        {
        }

        public void AddCommand(ActionCommand command)
        {
            GameState state = this.GetCurrentState();
            if (state != null)
            {
                state.AddCommand(command);
            }
        }
    }
}
