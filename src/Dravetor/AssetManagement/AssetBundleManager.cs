/*
 * Builds lookup tables of asset bundles from a JSON manifest, downloads those bundles into Unity's
 * cache, and later loads assets from them or from Resources. DownloadAssetBundles sets the shared
 * cdnBaseURL and cdnVersion, fetches manifest.json, and refills the tables through
 * InitWithAssetBundlesJSON. It then caches every bundle that is not already cached and reports
 * each step through a progress callback. LoadAssets uses allAssets to find each asset's bundle and
 * reopens it with the same URL, version and CRC, so it depends on a prior download having set
 * those fields and filled the tables. Results come back through promises or an
 * AssetBundleLoadingStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using UnityEngine;

using System.Linq;

using log4net;

using Dravetor.AssetManagement;
using Dravetor.Patterns;
using Dravetor.Patterns.Promises;

public class AssetBundleManager : UnitySingleton<AssetBundleManager>{
	static readonly ILog logger = LogManager.GetLogger(typeof(AssetBundleManager));

	readonly Dictionary<string, AssetBundleItem> allBundles = new Dictionary<string, AssetBundleItem>();
	/// <summary>
	/// Maps each asset path to the bundle record that lists it; if two bundles list the same path,
	/// the one parsed last wins.
	/// </summary>
	readonly Dictionary<string, AssetBundleItem> allAssets = new Dictionary<string, AssetBundleItem>();

	/// <summary>
	/// These defaults apply only until DownloadAssetBundles replaces both values.
	/// </summary>
	private string cdnBaseURL = "https://cdn.example/13";
	private int cdnVersion = 12;

	public AssetBundleManager ()
	{
	
	}
	
	/// <summary>
	/// Each entry needs "assetBundle", "crc" and "assetPaths" keys. An entry that is not a
	/// dictionary, or that throws while being parsed, is logged and skipped.
	/// </summary>
	public void InitWithAssetBundlesJSON(IList<object> bundles){
		allBundles.Clear();
		allAssets.Clear();

		foreach (var item in bundles) {


            IDictionary<string, object> bundle = item as IDictionary<string, object>;
			if (bundle == null) {
				logger.ErrorFormat("Error parsing json. {0}", Convert.ToString(item));
				continue;
			}
			try {
				string bundleName = bundle["assetBundle"].ToString();
                // A name ending in "sd" is dropped on HD devices, and one ending in "hd" is
                // dropped otherwise. A name with neither suffix, such as "units", is kept on both.
                bool isHighRes = this.IsHD;
                if (isHighRes && bundleName.EndsWith("sd"))
                    continue;
                if (!isHighRes && bundleName.EndsWith("hd"))
                    continue;
				// The CRC must parse as an unsigned integer; a negative or non-numeric value
				// throws, so the entry is skipped.
				uint crc = uint.Parse(bundle["crc"].ToString());
				var assets = bundle["assetPaths"] as IList;

				string[] assetPaths = new string[assets.Count];
				int assetIndex = 0;
				AssetBundleItem currentItem = new AssetBundleItem(bundleName, crc);
				foreach(var asset in assets){
					string assetPath = asset.ToString();
					assetPaths[assetIndex++] = assetPath;

					allAssets[assetPath] = currentItem;

				}


				currentItem.assetPaths = assetPaths;
				allBundles[bundleName] = currentItem;
			
			} catch (Exception e) {
				logger.Error("Failed to parse bundle", e);
			}
		}
	}

	/// <summary>
	/// Nothing is inserted between baseURL and version, so baseURL must end with its own separator.
	/// For example, "base/" with version 5 on Android gives "base/5/Android".
	/// </summary>
	public void DownloadAssetBundles(string baseURL, int version, Action<string, float, bool, bool> progress) {
        cdnBaseURL = baseURL + version + "/" + GetPlatformPath();
		cdnVersion = version;
		StartCoroutine(DownloadAssetBundlesAsync(progress));
	}
	
	/// <summary>
	/// The callback takes the bundle name, a fraction, failed and finished. A manifest error
	/// reports "manifest" as failed and stops without any finished call.
	/// </summary>
	private IEnumerator DownloadAssetBundlesAsync(Action<string, float, bool, bool> progress) {

        WWW www = new WWW(cdnBaseURL + "/manifest.json");
		yield return www;
		if (www.error!=null) {
			progress("manifest", 0, true, false);
			yield break;
		}
        Dictionary<string, object> manifestData = www.text.ToObject<Dictionary<string, object>>(EPSJson.JsonLib.MiniJson);  //primeste json obiect
		IList<object> bundles = manifestData["assetBundles"] as IList<object>;

        AssetBundleManager.Instance.InitWithAssetBundlesJSON(bundles);				//parseaza ce-i in json

		int bundleIndex = 0;
		foreach (var bundle in allBundles.Values) {

			string bundleURL = cdnBaseURL + "/" + bundle.assetBundle;
			logger.Warn("Trying to download: " + bundleURL);

			// The fraction is reported before the bundle is fetched, and bundleIndex counts only
			// bundles that did not fail. With four bundles and none failing, the third reports 2/4
			// = 0.5.
			progress(bundle.assetBundle, bundleIndex/(float)allBundles.Count ,false, false);
			// An already cached bundle is neither downloaded nor reported as failed, but it still
			// advances bundleIndex.
			if (!Caching.IsVersionCached(bundleURL, cdnVersion)) {

				www = WWW.LoadFromCacheOrDownload(bundleURL, cdnVersion, bundle.crc);		

				while (!www.isDone && www.error==null){
					yield return new WaitForEndOfFrame();
				}

				if (www.error!=null) {
					logger.FatalFormat("Failed to download: {0} for url {1}", www.error, bundleURL);
					// A failure reports 1 with failed set, skips the increment and moves on to the
					// next bundle.
					progress(bundle.assetBundle, 1, true, false);
					continue;
				}

				try {
					// The bundle is unloaded once it is cached, so that LoadAssetsFromBundle can
					// load it again later.
					www.assetBundle.Unload(false);
				} catch (Exception ex) {
					logger.Error("error while unloading asset bundle:", ex);
				}

			}
			bundleIndex++;						//contoarea de cate asset bundle-uri s-au downloadat, relevant pentru progress
		}
		// This finished call is sent even when some bundles failed.
		progress(string.Empty, 1, false, true);
	}

	private string GetPlatformPath(){

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "Android";

            case RuntimePlatform.IPhonePlayer:
                return "iOS";

            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            // Any other platform, including non-Windows editors, falls back to the Windows folder.
            default:
                return "StandaloneWindows";
        }
    }

	/// <summary>
	/// When blocking, the promise is settled before it is returned; otherwise it is settled later
	/// by a coroutine.
	/// </summary>
	public IPromise<T> GetAssetFromResources<T>(string assetPath, bool blocking=false) where T:UnityEngine.Object{
		Promise<T> promise = new Promise<T>();
		if (blocking) {
			LoadAssetFromResourceFolderSync (assetPath, promise);
		} else {
			StartCoroutine(LoadAssetFromResourceFolderAsync(assetPath, promise));
		} 
		return promise;
	}

	private IEnumerator LoadAssetFromResourceFolderAsync<T>(string assetPath, Promise<T> promise) where T:UnityEngine.Object{
		ResourceRequest request = Resources.LoadAsync<T>(GetResourceAssetPath(assetPath));
		yield return request;
		if (request.asset==null) {
			promise.Reject(new AssetMissingException("LoadAssetFromResourceFolderAsync(): Asset does not Exist: "+assetPath));
			yield break;
		}
		promise.Resolve(request.asset as T);
	}

	private void LoadAssetFromResourceFolderSync<T>(string assetPath, Promise<T> promise) where T:UnityEngine.Object{
		T result = Resources.Load<T>(GetResourceAssetPath(assetPath));
		if (result==null) {
			promise.Reject(new AssetMissingException("LoadAssetFromResourceFolderSync(): Asset does not Exist: "+assetPath));
			return;
		}
		promise.Resolve(result);
	}
	
	

	/// <summary>
	/// Drops the first ten characters without checking them, and drops the extension. For example,
	/// "Resources/UI/Banner.prefab" (26 characters, ".prefab" is 7) gives Substring(10, 9) =
	/// "UI/Banner".
	/// </summary>
	private string GetResourceAssetPath(string assetPath){
		string ext = Path.GetExtension(assetPath);
		int length = "Resources/".Length;
		return assetPath.Substring(length, assetPath.Length-ext.Length- length);
	}

	public void LoadAssets(string[] assetPaths, AssetBundleLoadingStatus status) {
		StartCoroutine(LoadAssetsFromBundle(assetPaths, status));
	}
	
	/// <summary>
	/// Each bundle is opened at most once per call, because loadedBundles is consulted before any
	/// download. Paths that have no mapped bundle are skipped.
	/// </summary>
	private IEnumerator LoadAssetsFromBundle(string[] assetPaths, AssetBundleLoadingStatus status) {
		logger.Info("Starting to load "+assetPaths.Length+" assets from bundles");
		Dictionary<string, GameObject> loadedAssets = new Dictionary<string, GameObject>();
		Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

		for (int i = 0; i < assetPaths.Length; i++) {
			string assetPath = assetPaths[i];
			logger.DebugFormat("Loading asset num {0} from path {1} ", i, assetPath);

			AssetBundleItem bundleItem = null;
			bool bundleFound = allAssets.TryGetValue(assetPath, out bundleItem);
			if (!bundleFound) {
				logger.FatalFormat("Failed to find assigned bundle for asset " + assetPath, new Exception("Failed to find assigned bundle for asset " + assetPath));
                continue;
			}
			
			AssetBundle bundle = null;
			bool alreadyLoaded = loadedBundles.TryGetValue(bundleItem.assetBundle, out bundle);
			if (!alreadyLoaded) {
				string bundleURL = cdnBaseURL + "/" + bundleItem.assetBundle;
				WWW www = WWW.LoadFromCacheOrDownload(bundleURL, cdnVersion, bundleItem.crc);
				yield return www;
				// A null bundle is stored too, so later assets from the same bundle skip straight
				// to the null check instead of retrying.
				loadedBundles[bundleItem.assetBundle] = www.assetBundle;
				bundle = www.assetBundle;
			}
			
			if (bundle == null) {
				logger.FatalFormat("Failed to load asset bundle from cache");
                continue;
            }
			
			// LoadAsset may return null for a path the bundle lacks, and that null is still
			// recorded.
			var loadedAsset = bundle.LoadAsset<GameObject>(assetPath);
			loadedAssets[assetPath] = loadedAsset;

			// The fraction uses i before the asset is counted, so the last of four assets reports
			// 0.75. Skipped assets report nothing.
			status.NotifyUpdate(assetPath, i / (float)assetPaths.Length);
			yield return new WaitForSeconds(0);
		}

		// Unloading with false frees the bundles but keeps the objects already loaded from them.
		foreach (var bndle in loadedBundles) {
			if (bndle.Value != null) bndle.Value.Unload(false);
		}
		// Success is always reported, containing only the assets that reached this point.
		status.NotifyOnSuccess(loadedAssets);
	}

    public bool IsHD //are memorie peste 1700 MB pt Android si texture size 4096 (4K)
    {
        get
        {
            // On platforms other than Android only the texture size matters; for example, an iOS
            // device limited to 2048 gives false.
            bool isHighTextures = SystemInfo.maxTextureSize >= 4096;
            bool highMemory = Application.platform == RuntimePlatform.Android ? SystemInfo.systemMemorySize >= 1700 : true;
            return isHighTextures && highMemory;
        }
    }
}

namespace Dravetor.AssetManagement {
/// <summary>
/// Used to reject a resource-loading promise when the Resources path yields no asset.
/// </summary>
[Serializable]
public class AssetMissingException : Exception
{
    public AssetMissingException() { }
    public AssetMissingException( string message ) : base(message) { }
    public AssetMissingException(string message, Exception inner) : base(message, inner) { }

    protected AssetMissingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
}
