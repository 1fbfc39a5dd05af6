// Stand-in for UnityEngine.WWW, AssetBundle and Caching (Unity engine): WWW downloads for real through
// HttpClient. Asset bundles are engine assets that this build cannot load, so a download's assetBundle is
// null and nothing is ever cached.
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

        public WWW(string url)
        {
            task = UnityWebRequest.Fetch(url, "GET", null, new List<KeyValuePair<string, string>>(), (code, data) =>
            {
                body = data;
                if (code < 200 || code >= 300)
                {
                    error = code + " " + (System.Net.HttpStatusCode)code;
                }
            }, message => error = message);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url);
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get; private set; }
        public string text { get { return body == null ? "" : Encoding.UTF8.GetString(body); } }
        public AssetBundle assetBundle { get { return null; } }
        /// <summary>Image data is not decoded here: a downloaded image gives a blank texture.</summary>
        public Texture2D texture { get { return body == null || error != null ? null : new Texture2D(1, 1, TextureFormat.RGBA32, false); } }

        public override bool keepWaiting { get { return !isDone; } }
    }

    public partial class AssetBundle : Object
    {
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static partial class Caching
    {
        public static bool IsVersionCached(string url, int version) { return false; }
    }
}
