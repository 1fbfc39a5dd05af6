// Stand-in for UnityEngine.Resources (Unity engine): text assets load from the Resources folder beside the
// program (a copy of the project's Resources). Prefabs, sprites, audio and other engine assets are not
// part of this build and load as null; a prefab asked for by a project component is a blank placeholder, and
// one asked for as a GameObject a blank sprite object.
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
            if (typeof(Component).IsAssignableFrom(typeof(T)) && typeof(T).Assembly != typeof(Object).Assembly)
            {
                Component placeholder = Instantiation.Placeholder(typeof(T), Path.GetFileName(path));
                placeholder.gameObject.placeholder = true;
                return (T)(Object)placeholder;
            }
            if (typeof(T) == typeof(GameObject))
            {
                return (T)(Object)Instantiation.Placeholder(typeof(SpriteRenderer), Path.GetFileName(path)).gameObject;
            }
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            return file == null ? null : (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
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
