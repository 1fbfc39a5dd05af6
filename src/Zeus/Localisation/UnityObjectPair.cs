using UnityEngine;

namespace Zeus.Localisation
{
    /// <summary>
    /// A log message with the object it is about; it logs as the message followed by the object's name.
    /// </summary>
    public class UnityObjectPair
    {
        public readonly string Message;
        public readonly Object Context;

        public UnityObjectPair(string message, Object context)
        {
            this.Message = message;
            this.Context = context;
        }

        public override string ToString()
        {
            return this.Message + " (" + this.Context.name + ")";
        }
    }
}
