using System.Collections.Generic;

namespace Dravetor.Simulation
{
    /// <summary>
    /// A command record identified by commandCode, sent from the simulation object with sourceId.
    /// </summary>
    public struct ActionCommand
    {
        /// <summary>
        /// Id of command.
        /// </summary>
        public int commandCode;

        /// <summary>
        /// Simulation id of source of command. For example, building that spawns soldiers will have this built id.
        /// </summary>
        public int sourceId;

        /// <summary>
        /// Parameters.
        /// </summary>
        public Dictionary<byte, object> parameters;

        /// <summary>
        /// Parameters are left out of the text, so two commands with different parameters print the
        /// same.
        /// </summary>
        public override string ToString()
        {
            return "{commandCode: " + commandCode + "; sourceId: " + sourceId + "}";
        }

        /// <summary>
        /// The dictionary is stored by reference, so later changes by the caller show up in this
        /// command.
        /// </summary>
        public ActionCommand(int commandCode, int sourceId, Dictionary<byte, object> parameters)
        {
            this.commandCode = commandCode;
            this.sourceId = sourceId;
            this.parameters = parameters;
        }
    }
}
