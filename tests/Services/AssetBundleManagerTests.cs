/*
 * Checks AssetBundleManager's promise-based lookup under Resources. An existing path resolves to a
 * TextAsset once frames run, and a missing one is rejected with AssetMissingException.
 */
using System;
using Dravetor.AssetManagement;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class AssetBundleManagerTests
    {
        public AssetBundleManagerTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void AssetFromResourcesResolvesOrIsRejectedAsMissing()
        {
            TextAsset found = null;
            Exception missing = null;
            AssetBundleManager.Instance.GetAssetFromResources<TextAsset>("Resources/Database/mtf_en.json").Done(a => found = a);
            AssetBundleManager.Instance.GetAssetFromResources<TextAsset>("Resources/Database/mtf_xx.json", true)
                .Catch(e => missing = e)
                .Done(a => Assert.Fail("a missing asset resolved"));

            // The rejection is checked before any frame runs, so it has already happened during
            // the calls above; the found asset needs frames to arrive.
            Assert.IsType<AssetMissingException>(missing);
            Assert.True(EngineLoop.RunUntil(() => found != null, 5));
            Assert.Contains("assetbundle.download.audio", found.text);
        }
    }
}
