/*
 * Holds the callbacks for one asset-bundle load and forwards error, progress and success
 * notifications to them. Error and progress callbacks are wrapped so their exceptions are logged
 * instead of thrown, and a missing one is logged as an error. Success callbacks form a list that
 * callers can extend with RegisterOnSuccess. AssetBundleItem pairs a bundle name and CRC with a
 * list of asset paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dravetor.AssetManagement
{
    [Serializable]
    public class AssetBundleItem
    {
        [SerializeField]
        public readonly string assetBundle;

        [SerializeField]
        public readonly uint crc;

        [SerializeField]
        public string[] assetPaths;

        public AssetBundleItem(string bundleName, uint crc)
        {
            this.assetBundle = bundleName;
            this.crc = crc;
        }
    }
}

public class AssetBundleLoadingStatus
{
    private readonly Action<Exception> onError;
    private readonly Action<string, float> onUpdate;
    private readonly List<Action<Dictionary<string, GameObject>>> onSuccess;

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(AssetBundleLoadingStatus));

    public AssetBundleLoadingStatus(
        Action<Exception> onError,
        Action<Dictionary<string, GameObject>> onSuccess,
        Action<string, float> onUpdate)
    {
        this.onError = onError;
        this.onUpdate = onUpdate;
        // The constructor's callback is the first entry; a null one is still added and would throw
        // when success is reported.
        this.onSuccess = new List<Action<Dictionary<string, GameObject>>> { onSuccess };
    }

    public void NotifyOnError(Exception ex)
    {
        if (this.onError != null)
        {
            try
            {
                this.onError(ex);
            }
            catch (Exception ex2)
            {
                logger.ErrorFormat("Failed display AssetBundleLoading error {0} original ex was {1}", ex, ex2);
            }
        }
        else
        {
            logger.Error("Finished loading Asset bundles, but failed to update status.");
        }
    }
    
    public void RegisterOnSuccess(Action<Dictionary<string, GameObject>> action)
    {
        this.onSuccess.Add(action);
    }

    public void NotifyOnSuccess(Dictionary<string, GameObject> loadedAssets)
    {
        // Runs callbacks newest first, so the constructor's runs last. The array copy lets a
        // callback register another without breaking enumeration; the new one is not called this
        // round. An exception stops the rest.
        foreach (var onSuccessCallback in this.onSuccess.ToArray().Reverse())
        {
            onSuccessCallback(loadedAssets);
        }
    }

    public void NotifyUpdate(string action, float progress)
    {
        if (this.onUpdate != null)
        {
            try
            {
                this.onUpdate(action, progress);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(
                    "Failed to update AssetBundleLoading status for {0} {1} {2}", 
                    action,
                    progress, 
                    ex);
            }
        }
        else
        {
            logger.Error("Finished loading Asset bundles, but failed to update status.");
        }
    }
}
