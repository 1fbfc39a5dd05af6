// Stand-in for UnityEngine.SceneManagement (Unity engine). No scene content exists in this build: a load is
// logged and its AsyncOperation completes on the next frame; the loaded scenes and the active scene are kept.
// Unloading a scene (or replacing it by a single-mode load) destroys its objects, except those kept by
// DontDestroyOnLoad.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public partial struct Scene
    {
        internal string sceneName;
        internal bool loaded;

        public string name { get { return sceneName; } }
        public bool isLoaded { get { return loaded; } }
    }

    public static partial class SceneManager
    {
        /// <summary>The first scene of the project's build list, which the player starts in.</summary>
        const string StartScene = "Boot";

        static readonly List<Scene> scenes = new List<Scene>();
        internal static string activeSceneName = StartScene;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear();
            scenes.Add(new Scene { sceneName = StartScene, loaded = true });
            activeSceneName = StartScene;
            sceneLoaded = null;
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount { get { return scenes.Count; } }

        public static Scene GetSceneAt(int index) { return scenes[index]; }

        public static Scene GetSceneByName(string name) { return scenes.FirstOrDefault(s => s.name == name); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            activeSceneName = scene.name;
            return true;
        }

        /// <summary>By build index; only the start scene (0) has a known name here.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            LoadSceneAsync(sceneBuildIndex == 0 ? StartScene : sceneBuildIndex.ToString(), LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("SceneManager: loading scene " + sceneName + " (" + mode + ")");
            AsyncOperation operation = AsyncOperation.NextFrame();
            operation.doneWhen = Complete(operation.doneWhen, () =>
            {
                var scene = new Scene { sceneName = sceneName, loaded = true };
                if (mode == LoadSceneMode.Single)
                {
                    foreach (Scene old in scenes.ToArray())
                    {
                        Unload(old.name);
                    }
                    activeSceneName = sceneName;
                }
                scenes.Add(scene);
                if (sceneLoaded != null)
                {
                    sceneLoaded(scene, mode);
                }
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.Log("SceneManager: unloading scene " + sceneName);
            AsyncOperation operation = AsyncOperation.NextFrame();
            operation.doneWhen = Complete(operation.doneWhen, () => Unload(sceneName));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(sceneBuildIndex == 0 ? StartScene : sceneBuildIndex.ToString());
        }

        static void Unload(string sceneName)
        {
            scenes.RemoveAll(s => s.name == sceneName);
            foreach (GameObject go in EngineLoop.liveObjects.OfType<GameObject>().ToArray())
            {
                if (go.sceneName == sceneName && go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    EngineLoop.DestroyNow(go);
                }
            }
        }

        /// <summary>The operation's effect happens once, on the first check after it is due.</summary>
        static System.Func<bool> Complete(System.Func<bool> due, System.Action effect)
        {
            bool applied = false;
            return () =>
            {
                if (!applied && due())
                {
                    applied = true;
                    effect();
                }
                return applied;
            };
        }
    }
}
