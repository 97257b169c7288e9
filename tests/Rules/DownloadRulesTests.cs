using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AssetBundles;
using Stubs;
using UnityEngine;
using Xunit;
using Status = AssetBundles.AssetBundleDownloader.DownloadStatus;

namespace Rules
{
    public class DownloadRulesTests : RulesTest
    {
        /// <summary>
        /// Bundle names are paths relative to the platform folder, so Local and the remote copy
        /// both resolve them under it.
        /// </summary>
        const string Coffin = "artefacts/egyptian_coffin", Scarab = "artefacts/heart_scarab", Globe = "artefacts/globe";
        /// <summary>
        /// The server folder under the test binaries is never changed; Remote copies it before any
        /// test alters files.
        /// </summary>
        static readonly string Server = Path.Combine(AppContext.BaseDirectory, "server", "Android");

        /// <summary>
        /// Local is where the manager is expected to write a bundle, and also the cache.json beside
        /// it.
        /// </summary>
        string Local(string bundle) => Path.Combine(data, "persistent", "AssetBundles", bundle);

        // A copy of the content server under the test's folder, so files can go missing.
        string Remote()
        {
            // The relative layout is preserved, including the nested "artefacts" folder. File.Copy
            // without overwrite throws if a target exists, so each test calls Remote once; data is
            // a new Guid folder per test instance.
            foreach (string file in Directory.GetFiles(Server, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(data, "remote", "Android", Path.GetRelativePath(Server, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The URL ends in a slash and points at the folder above "Android".
            return "file://" + Path.Combine(data, "remote") + "/";
        }

        static bool? Init(AssetBundleDownloadManager m, string remote)
        {
            // A null result means the callback has not fired yet. The nullable type separates "not
            // yet" from false, which is a failed Init.
            bool? result = null;
            m.Init(remote, ok => result = ok);
            FramesUntil(() => result != null);
            return result;
        }

        /// <summary>
        /// A plain GameObject is active, so the manager's Awake runs during AddComponent, unlike
        /// objects built with Make.
        /// </summary>
        static AssetBundleDownloadManager Manager() => new GameObject("downloads").AddComponent<AssetBundleDownloadManager>();

        static AssetBundleDownloadManager Started(string remote)
        {
            AssetBundleDownloadManager m = Manager();
            Assert.True(Init(m, remote));
            return m;
        }

        static void Finish(AssetBundleDownloadManager m) => FramesUntil(() => !m.IsDownloading);

        [Fact]
        public void PreloadedBundlesAreAvailableAndPreloadingFollowsTheOptionAndNetwork()
        {
            AssetBundleDownloadManager m = Started(Remote());
            string[] all = m.manifest.GetAllAssetBundles();
            // Globe ships in the streaming assets, so it is Available without a local file; Coffin
            // is Missing. An unknown name does not count as a pending download.
            Assert.Equal((Status.Available, Status.Missing), (m.GetDownloader(Globe).status, m.GetDownloader(Coffin).status));
            Assert.True(File.Exists(Local("Android")) && !File.Exists(Local(Globe)));
            Assert.False(m.HasDownloads(new[] { Globe, "artefacts/unknown" }));

            // Option 1 (the default per StateRulesTests) queues nothing on mobile data, and option
            // 0 queues nothing even on the local network.
            Host.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            m.StartPreloading(all);
            Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.SetInt("AutoDownloadOption", 0);
            m.StartPreloading(all);
            Assert.Equal(0, m.downloadQueueCount);

            Host.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            PlayerPrefs.SetInt("AutoDownloadOption", 2);
            AssetBundleDownloadManagerProgress progress = m.StartPreloading(all);
            // Option 2 queues on mobile data. The queue holds all bundles but the already
            // available globe, so all.Length − 1, and progress starts at 0 and reaches 1 once
            // finished.
            Assert.Equal((all.Length - 1, 0f), (m.downloadQueueCount, progress.progress));
            Finish(m);
            Assert.Equal(1f, progress.progress);
            Assert.False(m.HasDownloads(all));
            Assert.True(File.Exists(Local(Coffin)) && !File.Exists(Local(Globe)));
        }

        [Fact]
        public void QueueRunsInOrderAndMoveToTopRestartsTheRunningDownloadBehind()
        {
            AssetBundleDownloadManager m = Started(Remote());
            List<string> done = new List<string>();
            m.EventDownloadComplete += d => done.Add(d.assetBundle);
            const string Helmet = "artefacts/bronze_helmet", Mask = "artefacts/stone_mask";

            // Five start requests leave four entries, because the second Coffin request adds
            // nothing.
            m.StartDownload(Coffin);
            m.StartDownload(Scarab);
            m.StartDownload(Helmet);
            m.StartDownload(Coffin);
            // The done order shows that a bundle moved to the top runs before whatever had
            // started, and the running one is restarted behind it. The true flag on Mask has the
            // same effect on the running Helmet.
            m.MoveDownloadToTop(Helmet);
            Host.Frame();
            m.StartDownload(Mask, true);
            Assert.Equal(4, m.downloadQueueCount);
            Finish(m);
            Assert.Equal(new[] { Mask, Helmet, Coffin, Scarab }, done);
        }

        [Fact]
        public void FailedDownloadsCanBeQueuedAgain()
        {
            string remote = Remote();
            AssetBundleDownloadManager m = Started(remote);
            List<string> failed = new List<string>();
            m.EventDownloadFailed += d => failed.Add(d.assetBundle + " " + d.error);
            string remoteCoffin = Path.Combine(data, "remote", "Android", Coffin);
            // With the remote coffin renamed, the request fails, and the stub host reports it with
            // the text checked below.
            File.Move(remoteCoffin, remoteCoffin + ".away");

            AssetBundleDownloader coffin = m.StartDownload(Coffin);
            Finish(m);
            Assert.Equal(new[] { Coffin + " HTTP/1.1 404 Not Found" }, failed);
            // A failed downloader is done but not successful, stays Missing, and leaves no partial
            // local file.
            Assert.Equal((true, false, Status.Missing), (coffin.IsDone, coffin.Success, coffin.status));
            Assert.False(File.Exists(Local(Coffin)));

            File.Move(remoteCoffin + ".away", remoteCoffin);
            // The retry reuses the same downloader object, because the earlier reference coffin
            // reports the later success.
            m.StartDownload(Coffin);
            Finish(m);
            Assert.Equal((true, Status.Available), (coffin.Success, coffin.status));
            Assert.True(File.Exists(Local(Coffin)));
        }

        [Fact]
        public void InitFailsWithoutAnyManifestCanBeRetriedAndLaterFallsBackToTheCachedOne()
        {
            string remote = Remote();
            Host.Reachability = NetworkReachability.NotReachable;
            Host.StreamingAssetsPath = Path.Combine(data, "nothing");
            AssetBundleDownloadManager m = Manager();
            // With no network and no streaming-asset manifest, Init reports false and leaves
            // manifest null. The same manager can then Init again once the network is back.
            Assert.False(Init(m, remote));
            Assert.Null(m.manifest);
            Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.True(Init(m, remote));
            // The streaming-assets path still points at an empty folder, so even the globe is
            // Missing at this point.
            Assert.Equal(Status.Missing, m.GetDownloader(Globe).status);

            Host.Reset();
            Host.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Host.Reachability = NetworkReachability.NotReachable;
            // After Host.Reset, offline with the real streaming assets, Init still succeeds. The
            // test name attributes this to the manifest cached by the earlier successful Init.
            m = Started(remote);
            Assert.Equal((Status.Available, Status.Missing), (m.GetDownloader(Globe).status, m.GetDownloader(Coffin).status));
        }

        [Fact]
        public void CachedBundlesAreCheckedAgainstManifestHashesAndUnlistedOnesCleaned()
        {
            string remote = Remote();
            Directory.CreateDirectory(Local("artefacts"));
            File.Copy(Path.Combine(Server, Coffin), Local(Coffin));
            File.Copy(Path.Combine(Server, Scarab), Local(Scarab));
            File.WriteAllText(Local("artefacts/retired"), "{}");
            AssetBundleLocalCache seeded = new AssetBundleLocalCache();
            // Coffin's seeded hash differs from the manifest's, so it comes out UpdateRequired;
            // Scarab's seeded hash matches, so it stays Available. "retired" is not in the
            // manifest.
            seeded.AddToCache(Coffin, Hash128.Parse("00000000000000000000000000000001"), false);
            seeded.AddToCache(Scarab, Hash128.Parse("51f30301266a20e0d6eac6953d13172f"), false);
            seeded.AddToCache("artefacts/retired", default(Hash128), false);
            AssetBundleLocalCache.Save(Local("cache.json"), seeded);

            AssetBundleDownloadManager m = Started(remote);
            Assert.Equal((Status.UpdateRequired, Status.Available), (m.GetDownloader(Coffin).status, m.GetDownloader(Scarab).status));
            // Cleanup removes the unlisted file but keeps the local manifest and the listed,
            // current Scarab.
            m.CleanupCache();
            Assert.True(!File.Exists(Local("artefacts/retired")) && File.Exists(Local("Android")) && File.Exists(Local(Scarab)));

            // With the true flag only Coffin, the bundle needing an update, is queued; the current
            // Scarab is not.
            m.StartPreloading(new[] { Coffin, Scarab }, true);
            Assert.Equal(1, m.downloadQueueCount);
            Finish(m);
            AssetBundleLocalCache saved = AssetBundleLocalCache.Load(Local("cache.json"));
            // After the download, the saved cache holds the manifest's hash for Coffin, and the
            // retired entry is gone.
            Assert.False(saved.IsUpdatedRequired(Coffin, m.manifest.GetAssetBundleHash(Coffin)));
            Assert.False(saved.HasCache("artefacts/retired"));
        }

        [Fact]
        public void DeleteLocalCacheRemovesTheFolderAndBundlesAreFetchedAgain()
        {
            AssetBundleDownloadManager m = Started(Remote());
            m.StartDownload(Coffin);
            Finish(m);
            Assert.True(File.Exists(Local(Coffin)));
            // One frame starts Scarab, so it is already running when the cache is deleted.
            m.StartDownload(Scarab);
            Host.Frame();

            m.DeleteLocalCache();
            Assert.False(File.Exists(Local(Coffin)));
            // Deleting resets statuses to Missing, including the globe that was Available before,
            // and leaves an empty cache.json.
            Assert.Equal((Status.Missing, Status.Missing), (m.GetDownloader(Coffin).status, m.GetDownloader(Globe).status));
            Assert.Empty(AssetBundleLocalCache.Load(Local("cache.json")).GetAllAssetBundles());

            // The download running during the delete finishes too.
            AssetBundleDownloader coffin = m.StartDownload(Coffin);
            Finish(m);
            // Scarab's file exists although its folder was deleted mid-download.
            Assert.True(coffin.Success && File.Exists(Local(Coffin)) && File.Exists(Local(Scarab)));
        }

        [Fact]
        public void LocalCacheRoundTripsThroughItsFileAndKeepsLocalEntriesOverPreloaded()
        {
            string path = Path.Combine(data, "cache.json"), local = Path.Combine(data, "local");
            Hash128 hash = Hash128.Parse("a333cb0a3f5002be4760b83f1e5dbc9e");
            AssetBundleLocalCache cache = new AssetBundleLocalCache();
            cache.AddToCache(Coffin, hash, false);
            cache.AddToCache(Globe, hash, false);
            AssetBundleLocalCache.Save(path, cache);
            // Saving twice to the same path must overwrite rather than fail or append.
            AssetBundleLocalCache.Save(path, cache);

            cache = AssetBundleLocalCache.Load(path);
            // CheckStreamingAssets is a coroutine; it is stepped by hand, running one host frame
            // per MoveNext.
            IEnumerator check = cache.CheckStreamingAssets();
            while (check.MoveNext()) Host.Frame();
            // An identical hash needs no update, while a default Hash128 differs from the stored
            // one and does.
            Assert.Equal((false, true), (cache.IsUpdatedRequired(Coffin, hash), cache.IsUpdatedRequired(Coffin, default(Hash128))));
            // Globe also ships in the streaming assets, but its local entry wins. The manifest
            // "Android" has no entry, so it resolves to the streaming-assets copy.
            Assert.Equal(Path.Combine(local, Globe), cache.GetCachePath(Globe, local));
            Assert.Equal(Path.Combine(Host.StreamingAssetsPath, "AssetBundles", "Android"), cache.GetCachePath("Android", local));

            // A file with a duplicated key loads as an empty cache rather than throwing.
            File.WriteAllText(path, "{\"_keys\":[\"a\",\"a\"],\"_values\":[{},{}]}");
            Assert.Empty(AssetBundleLocalCache.Load(path).GetAllAssetBundles());
        }
    }
}
