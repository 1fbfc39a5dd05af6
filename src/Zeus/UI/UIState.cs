/*
 * Shared UI data model and event hub. Each property setter stores its value and raises
 * PropertyChanged with the property's name. Delegates registered under EventKeys let screens
 * trigger actions such as navigation without holding each other. An error queue lets code post
 * messages for a PropertyChanged listener to drain with FetchError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;
using Zeus.Simulation;

namespace Zeus.UI
{
    public class UIState : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys for the delegate registry; each key's name string, not its numeric value, is what
        /// the list stores.
        /// </summary>
        public enum EventKeys
        {
            NavigateToScreen,
            NavigateBack,
            UpdateNavbar,
            UpdateBackendData,

            // Multiplayer
            ServerIPModified,
            JoinTestGame,
            JoinMatchmaking,
            CancelJoinGame,

            DeckModified,

            CardUpgraded,

            MapChosen,
            ConfigChosen,

            ExitMatch,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string name)
        {
            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        private string ipAddress;
        public string IPAddress
        {
            get { return ipAddress; }
            // Setters raise on every assignment, even when the value is unchanged. The name passed
            // must match the property for listeners that filter by name.
            set
            {
                ipAddress = value;
                OnPropertyChanged("IPAddress");
            }
        }

        private float loadProgress;
        public float LoadProgress
        {
            get { return loadProgress; }
            set
            {
                loadProgress = value;
                OnPropertyChanged("LoadProgress");
            }
        }

        private GameManager.FlowState currentState;
        public GameManager.FlowState CurrentState
        {
            get { return currentState; }
            set
            {
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }

        private Dictionary<int, CardData> cardLookupTable = new Dictionary<int, CardData>();
        public Dictionary<int, CardData> CardLookupTable
        {
            get { return cardLookupTable; }
            // Only replacing the dictionary raises a notification; adding or removing entries in
            // it does not.
            set
            {
                cardLookupTable = value;
                OnPropertyChanged("CardLookupTable");
            }
        }

        private List<MapData> availableMaps = new List<MapData>();
        public List<MapData> AvailableMaps
        {
            get { return availableMaps; }
            set
            {
                availableMaps = value;
                OnPropertyChanged("AvailableMaps");
            }
        }

        private int activeMap;
        public int ActiveMap
        {
            get { return activeMap; }
            set
            {
                activeMap = value;
                OnPropertyChanged("ActiveMap");
            }
        }

        private List<GameData> availableConfigs = new List<GameData>();
        public List<GameData> AvailableConfigs
        {
            get { return availableConfigs; }
            set
            {
                availableConfigs = value;
                OnPropertyChanged("AvailableConfigs");
            }
        }

        private int activeConfig;
        public int ActiveConfig
        {
            get { return activeConfig; }
            set
            {
                activeConfig = value;
                OnPropertyChanged("ActiveConfig");
            }
        }

        private ClientState networkState;
        public ClientState NetworkState
        {
            get { return networkState; }
            set
            {
                networkState = value;
                OnPropertyChanged("NetworkState");
            }
        }

        /// <summary>
        /// EventHandlerList merges delegates added under the same key into one multicast delegate,
        /// and it finds keys by reference equality.
        /// </summary>
        private readonly EventHandlerList listEventDelegates = new EventHandlerList();

        public void AddHandler(EventKeys key, Delegate value)
        {
            // Interning gives a key the same string instance on every call, so AddHandler,
            // RemoveHandler and FetchHandler all reach the same entry. Without it, each ToString
            // result would be a distinct key.
            listEventDelegates.AddHandler(string.Intern(key.ToString()), value);
        }

        public void RemoveHandler(EventKeys key, Delegate value)
        {
            listEventDelegates.RemoveHandler(string.Intern(key.ToString()), value);
        }

        /// <summary>
        /// Returns null when nothing is registered for the key. Callers cast the result, so the
        /// registered delegate type must match what they expect.
        /// </summary>
        public Delegate FetchHandler(EventKeys key)
        {
            return listEventDelegates[string.Intern(key.ToString())];
        }

        public readonly Queue<string> ErrorList = new Queue<string>();

        public void PushError(string message)
        {
            ErrorList.Enqueue(message);
            // The "ErrorList" notification tells listeners that a message is waiting.
            OnPropertyChanged("ErrorList");
        }

        public string FetchError()
        {
            // Dequeue throws InvalidOperationException on an empty queue, so check ErrorList.Count
            // first.
            return ErrorList.Dequeue();
        }
    }
}
