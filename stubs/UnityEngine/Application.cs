// Stand-in for UnityEngine.Application (Unity engine): the player's plain values; Quit ends the frame loop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        WindowsPlayer = 2,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Spanish = 34,
        Thai = 36,
        Unknown = 43
    }

    public delegate void LowMemoryCallback();

    public static partial class Application
    {
        static string dataPath;

        /// <summary>Raised when the OS warns of low memory; nothing here is short of memory, so it is never raised.</summary>
        public static event LowMemoryCallback lowMemory;

        /// <summary>A folder of the run (beside the program unless set); PlayerPrefs keeps its file there.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.0"; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.quitting = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void LoadLevel(int index)
        {
            SceneManagement.SceneManager.LoadScene(index);
        }
    }
}
