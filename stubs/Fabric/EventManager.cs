// Stand-in for Fabric's audio EventManager (Fabric audio middleware): posted events are logged; no sound plays.
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound, PauseSound }

    public class EventManager
    {
        static EventManager instance;

        public static EventManager Instance
        {
            get { return instance ?? (instance = new EventManager()); }
        }

        public bool PostEvent(string eventName)
        {
            return PostEvent(eventName, EventAction.PlaySound);
        }

        public bool PostEvent(string eventName, EventAction eventAction)
        {
            Debug.Log("Fabric: " + eventAction + " " + eventName);
            return true;
        }
    }
}
