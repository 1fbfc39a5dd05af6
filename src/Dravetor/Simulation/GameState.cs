/*
 * Tracks a simulation time code plus a list of action commands and a cursor into that list, so
 * callers read the command at the cursor and then advance it one step at a time.
 */
using System.Collections.Generic;

namespace Dravetor.Simulation
{
    public abstract class GameState
    {
        private int timeCode;
        private List<ActionCommand> commands;
        private int commandIndex;
        
        public GameState(int timeCode, List<ActionCommand> commands, int commandIndex)
        {
            this.timeCode = timeCode;
            this.commands = commands;
            this.commandIndex = commandIndex;
        }

        public int TimeCode
        {
            get { return timeCode; }
            set { timeCode = value; }
        }

        public List<ActionCommand> Commands 
        {
            get { return commands; }
            set { commands = value; }
        }

        public int CommandIndex
        {
            get { return commandIndex; }
        }
        
        /// <summary>
        /// Yields null rather than throwing when the list is null or empty, or when the cursor is
        /// negative or at or past the end.
        /// </summary>
        public ActionCommand? CurrentCommand
        {
            get 
            {
                ActionCommand? result = null;

                if (commands != null && commands.Count > 0 &&
                    commandIndex >= 0 && commandIndex < commands.Count)
                {
                    result = commands[commandIndex];
                }

                return result;
            }
        }

        /// <summary>
        /// There is no bounds check, so stepping past the last command leaves CurrentCommand null.
        /// </summary>
        public void IncrementCommandIndex()
        {
            commandIndex++;
        }

        /// <summary>
        /// The list must already be set, either by the constructor or by the Commands setter.
        /// </summary>
        public void AddCommand(ActionCommand command)
        {
            commands.Add(command);
        }
    }
}
