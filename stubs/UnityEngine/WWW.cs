// Stand-in for UnityEngine.WWW, AssetBundle and Caching (Unity engine): WWW downloads for real through
// HttpClient. A bundle downloaded through LoadFromCacheOrDownload is kept in a cache folder under
// persistentDataPath by URL and version; its assets are engine assets that this build cannot load, so the
// bundle is a blank placeholder and each of its assets a blank one of the asked type.
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction
    {
        readonly Task task;
        byte[] body;
        readonly bool isBundle;
        AssetBundle bundle;

        WWW(byte[] cached)
        {
            task = Task.CompletedTask;
            body = cached;
            isBundle = true;
        }

        public WWW(string url) : this(url, null)
        {
        }

        WWW(string url, string cacheFile)
        {
            isBundle = cacheFile != null;
            task = UnityWebRequest.Fetch(url, "GET", null, new List<KeyValuePair<string, string>>(), (code, data) =>
            {
                body = data;
                if (code < 200 || code >= 300)
                {
                    error = code + " " + (System.Net.HttpStatusCode)code;
                }
                else if (isBundle)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                    File.WriteAllBytes(cacheFile, data);
                }
            }, message => error = message);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            string file = Caching.FilePath(url, version);
            if (File.Exists(file))
            {
                return new WWW(File.ReadAllBytes(file));
            }
            return new WWW(url, file);
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get; private set; }
        public string text { get { return body == null ? "" : Encoding.UTF8.GetString(body); } }
        public AssetBundle assetBundle { get { return isBundle && isDone && error == null ? bundle ?? (bundle = new AssetBundle()) : null; } }
        /// <summary>Image data is not decoded here: a downloaded image gives a blank texture.</summary>
        public Texture2D texture { get { return body == null || error != null ? null : new Texture2D(1, 1, TextureFormat.RGBA32, false); } }

        public override bool keepWaiting { get { return !isDone; } }
    }

    public partial class AssetBundle : Object
    {
        public T LoadAsset<T>(string name) where T : Object { return Instantiation.Asset<T>(name); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static partial class Caching
    {
        public static bool IsVersionCached(string url, int version) { return File.Exists(FilePath(url, version)); }

        internal static string FilePath(string url, int version)
        {
            return Path.Combine(Application.persistentDataPath, "Caching", System.Uri.EscapeDataString(url) + "." + version);
        }
    }
}
