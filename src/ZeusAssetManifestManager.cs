/*
 * Lazily created singleton that UI code can poll for DLC download progress. LoadData
 * asynchronously fetches DLCInfo.JSON into dlcData. StartDownloadingAssets must run only after
 * that callback has fired, since it reads dlcData.Url and dlcData.Version to start
 * AssetBundleManager's download. Each progress callback then updates CurrentProgress, CurrentState
 * and CurrentItem.
 */
using UnityEngine;

using log4net;

using Dravetor.Patterns;

public class ZeusAssetManifestManager
{
    private class DLCInfo
    {
        public string Url;
        public int Version;
    }

    private static readonly ILog logger = LogManager.GetLogger(typeof (ZeusAssetManifestManager));
    private static ZeusAssetManifestManager instance;
    public enum DownloadState
    {
        BadPlatform = 0,
        InProgress = 1,
        Complete = 2,
        Failed = 3
    }
    /// <summary>
    /// Holds the manifest key until the first progress callback replaces it.
    /// </summary>
    public string CurrentItem = "assetbundle.download.manifest";
    public DownloadState CurrentState;
    public float CurrentProgress = 0;
    private DLCInfo dlcData;

    public static ZeusAssetManifestManager Instance
    {
        get { return instance ?? (instance = new ZeusAssetManifestManager()); }
    }

    public int BootFileEnumerator()
    {
       
            return 1;
    }

    public void LoadData()
    {
        ServerDataManager.Instance.RequestDataFile("DLCInfo.JSON",
            delegate (string data)
            {
                // The JSON must supply the Url and Version fields; LitJson fills them by name.
                dlcData = data.ToObject<DLCInfo>(EPSJson.JsonLib.LitJson);
            });
    }

    public void StartDownloadingAssets()
    {
        CurrentState = DownloadState.InProgress;
        CurrentProgress = 0;
        // If dlcData is still null because LoadData's callback has not run, this throws.
        AssetBundleManager.Instance.DownloadAssetBundles(dlcData.Url, dlcData.Version,
            (bundle, progress, hasFailed, hasFinished) =>
            {
                // Failure calls also report 1, so progress can jump ahead after a failed bundle.
                CurrentProgress = progress;

                // A failed bundle keeps the state Failed through the final finished call.
                if (hasFailed)
                    CurrentState = DownloadState.Failed;

                if (hasFinished && CurrentState != DownloadState.Failed)
                    CurrentState = DownloadState.Complete;

                UpdateDownloadMessage(bundle);
                    
            });
    }

    /// <summary>
    /// The first matching substring wins, compared case-insensitively. For example, "heroes_audio"
    /// gives the audio key, while the final call's empty name and the "manifest" failure both give
    /// misc.
    /// </summary>
    private void UpdateDownloadMessage(string assetBundlePath)
    {
        if (assetBundlePath.ToLower().Contains("audio"))
        {
            CurrentItem = "assetbundle.download.audio";
        }
        else if (assetBundlePath.ToLower().Contains("heroes"))
        {
            CurrentItem = "assetbundle.download.heroes";
        }
        else if (assetBundlePath.ToLower().Contains("mainui"))
        {
            CurrentItem = "assetbundle.download.mainui";
        }
        else if (assetBundlePath.ToLower().Contains("towers"))
        {
            CurrentItem = "assetbundle.download.towers";
        }
        else if (assetBundlePath.ToLower().Contains("units"))
        {
            CurrentItem = "assetbundle.download.units";
        }
        else 
        {
            CurrentItem = "assetbundle.download.misc";
        }
    }
}
