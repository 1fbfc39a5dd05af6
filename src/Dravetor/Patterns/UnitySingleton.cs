using UnityEngine;

namespace Dravetor.Patterns
{
    /// <summary>
    /// Simple Generic Implementation of the Singleton Pattern in Unity
    /// Source: http://wiki.unity3d.com/index.php/Singleton
    /// </summary>
    public class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T instance;

        protected static GameObject gameObjectInstance = null;

        /// <summary>
        /// Returns the instance of this singleton.
        /// </summary>
        public static T Instance
        {
            get
            {
                // The first access creates a hidden carrier GameObject and adds T to it; later
                // accesses reuse that component.
                if(instance == null)
                {
                    gameObjectInstance = new GameObject("[UnitySingleton]: " + typeof(T).Name);
                    instance = gameObjectInstance.AddComponent<T>();
                    // Kept across scene loads, so registrations and state survive a scene change.
                    DontDestroyOnLoad(gameObjectInstance);
                }

                return instance;
            }
        }
    }
}
