/*
 * Drives the DLC download in ZeusAssetManifestManager against a server that serves a per-test copy
 * of the build's data folder, so served bundle files can be deleted without touching the
 * originals. Download points persistentDataPath at a named cache folder and loads the DLC info,
 * waiting until the request queue empties. It then starts the download and records progress each
 * frame until it ends. The test downloads into one cache, deletes the served bundles and downloads
 * again into the same cache, then tries an empty cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class DownloadableAssetsTests : IDisposable
    {
        /// <summary>
        /// The five bundle names whose cache entries are checked and whose served files are
        /// deleted.
        /// </summary>
        static readonly string[] Bundles = { "audio", "heroes", "mainui", "towers", "units" };
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "svc-data-" + Guid.NewGuid().ToString("N"));
        readonly Server server;

        public DownloadableAssetsTests()
        {
            EngineLoop.Reset();
            // Copies every file under the build's data folder, keeping its relative path.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(dataDir, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The server serves the copy, so File.Delete below only removes files from this test's
            // folder.
            server = Server.Start(0, dataDir);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// One boot's download: the DLC info from the server, then the bundles to their end; returns the
        /// progress seen each frame.
        /// </summary>
        List<float> Download(string cacheFolder)
        {
            EngineLoop.Reset();
            // The cache folder decides which downloads are already cached, so reusing a name
            // reuses that cache.
            Application.persistentDataPath = Path.Combine(dataDir, cacheFolder);
            MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
            ZeusAssetManifestManager manager = ZeusAssetManifestManager.Instance;
            manager.LoadData();
            Assert.True(EngineLoop.RunUntil(() => ServerDataManager.Instance.RequestsInQueue() == 0, 1000));

            var progress = new List<float>();
            manager.StartDownloadingAssets();
            // Progress is recorded every frame, including the last one. The wait ends only when
            // the state has left InProgress, progress is 1 and the current item is the misc label,
            // which the failed case must also reach.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                progress.Add(manager.CurrentProgress);
                return manager.CurrentState != ZeusAssetManifestManager.DownloadState.InProgress &&
                    manager.CurrentProgress == 1f && manager.CurrentItem == "assetbundle.download.misc";
            }, 2000));
            return progress;
        }

        [Fact]
        public void BundlesNotYetCachedAreDownloadedWithProgressAndAFailureEndsFailed()
        {
            List<float> progress = Download("cacheA");
            Assert.Equal(ZeusAssetManifestManager.DownloadState.Complete, ZeusAssetManifestManager.Instance.CurrentState);
            Assert.Contains(0.4f, progress);
            // Progress never goes down from one frame to the next.
            for (int i = 1; i < progress.Count; i++)
            {
                Assert.True(progress[i] >= progress[i - 1]);
            }

            // Cached bundles are not fetched again, so the server no longer needs them.
            string served = Path.Combine(dataDir, "dlc", "1", "StandaloneWindows");
            foreach (string bundle in Bundles)
            {
                // Each bundle is cached as version 1 of its URL under the server's dlc path, and
                // its served file is then deleted.
                Assert.True(Caching.IsVersionCached(server.Url + "/data/dlc/1/StandaloneWindows/" + bundle, 1));
                File.Delete(Path.Combine(served, bundle));
            }
            // Reusing cacheA still completes even though the server no longer has the bundles.
            Download("cacheA");
            Assert.Equal(ZeusAssetManifestManager.DownloadState.Complete, ZeusAssetManifestManager.Instance.CurrentState);

            // With an empty cache every download now fails.
            Download("cacheB");
            // cacheB has none of the bundles cached, and the server no longer has them to send.
            Assert.Equal(ZeusAssetManifestManager.DownloadState.Failed, ZeusAssetManifestManager.Instance.CurrentState);
        }
    }
}
