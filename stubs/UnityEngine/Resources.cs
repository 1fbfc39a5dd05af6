// Stand-in for UnityEngine.Resources (Unity engine): text assets load from the Resources folder beside the
// program (a copy of the project's Resources). Prefabs, sprites, audio and other engine assets are not
// part of this build: each loads as a blank placeholder of the asked type (see Instantiation.Asset).
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>The path is relative to Resources and has no extension, as in Unity.</summary>
        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file != null)
            {
                return (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return typeof(T) == typeof(TextAsset) ? null : Instantiation.Asset<T>(path);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load<T>(path));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return AsyncOperation.NextFrame();
        }
    }
}
