using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AssetBundles
{
    /// <summary>
    /// This component must be added to the scene. This is the AssetBundle download manager. It downloads the 
    /// AssetBundles from the remote path as discribed in the AssetBundleManifest. This manager also determines which 
    /// AssetBundles are available or missing and which are in need of updates. It controls the downloading of 
    /// AssetBundles and storing them locally.
    /// </summary>
    public class AssetBundleDownloadManager : Singleton<AssetBundleDownloadManager>
    {
        public delegate void AssetBundleDownloadManagerEvent(AssetBundleDownloader download);

        /// <summary>
        /// Raised from Update in the frame a download finishes, before _currentDownload is cleared.
        /// </summary>
        public event AssetBundleDownloadManagerEvent EventDownloadComplete;     // Event triggered by a successful download.
        public event AssetBundleDownloadManagerEvent EventDownloadFailed;       // Event triggered by a failed downaload.
        
        /// <summary>
        /// Set once manifest loading ends, whatever the outcome; Success tells whether a manifest
        /// was loaded.
        /// </summary>
        public bool IsDone { get; private set; }                                // Is the manager ready for downloading.
        public bool Success { get; private set; }                               // Is the manager working.

        private string _remotePath;                                             // The remote path for the AssetBundles.
        private string _localPath;                                              // The local path for the AssetBundles.
        private string _tempPath;                                               // Temporary file path for in-progress 
                                                                                // downloading data.
        private string _cachePath;                                              // Cache data path.
        
        /// <summary>
        /// One downloader per bundle name. Entries are never removed, so a downloader's status
        /// carries over between downloads.
        /// </summary>
        private Dictionary<string, AssetBundleDownloader> _lookup;              // Asset bundle loader lookup table
        /// <summary>
        /// Index 0 starts next. Only one download runs at a time, held in _currentDownload.
        /// </summary>
        private List<AssetBundleDownloader> _downloadQueue;                     // Downloads are queued up by priority.
        private AssetBundleDownloader _currentDownload;                         // The download that has been started.

        private AssetBundleLocalCache _cache;                                   // Local bundle cache lookup table
        private AssetBundleManifest _manifest;                                  // Our manifest for quickly checking stored 
                                                                                // asset bundles.

        public bool IsDownloading
        {
            // Init must run first; before it the queue is null.
            get { return _currentDownload != null || _downloadQueue.Count > 0; }
        }

        /// <summary> Gets the downloading queue length. Includes waiting and currently downloading asset bundles. </summary>
        public int downloadQueueCount
        {
            get
            {
                // Example: 3 waiting and 1 running gives 4.
                return _downloadQueue.Count + ((_currentDownload != null) ? 1 : 0);
            }
        }

        /// <summary> The loaded AssetBundleManifest. </summary>
        public AssetBundleManifest manifest
        {
            get { return _manifest; }
        }

        // Initialsation - Must be called before use, otherwise nothing really happens here.
        public void Init(string remoteServerURL, System.Action<bool> onComplete = null)
        {
            // A successful Init runs only once. After a failed one, Init may be called again and
            // rebuilds the queue and lookup.
            if (IsDone && Success)
                return;
            
            IsDone = false;

            // Setup our paths that'll be used for storing AssetBundles.
            this._remotePath = remoteServerURL + Utility.GetPlatformName() + "/";
            // The local and temp paths end in "/" because bundle paths are built by joining
            // strings, not with Path.Combine.
            this._localPath = Path.Combine(AssetLoader.GetOfflineDataPath(), "AssetBundles/");
            this._tempPath = Path.Combine(Application.temporaryCachePath, "AssetBundles/Temp/");
            this._cachePath = Path.Combine(this._localPath, "cache.json");
            if (!Directory.Exists(this._localPath))
            {
                Directory.CreateDirectory(this._localPath);
            }

            // Setup bundle queuing and lookup data.
            this._downloadQueue = new List<AssetBundleDownloader>();
            this._lookup = new Dictionary<string, AssetBundleDownloader>();
            
            // Start things off.
            StartCoroutine(this.RoutineLoadManifest(onComplete));
        }
        
        /// <summary>
        /// Order matters: GetDownloaderInternal reads the cache, so the cache and its preloaded
        /// entries must be ready before any downloader is created.
        /// </summary>
        private IEnumerator RoutineLoadManifest(System.Action<bool> onComplete)
        {
            // Load the cache that links avaible local AssetBundles and checks StreamingAssets for preload bundles.
            _cache = AssetBundleLocalCache.Load(this._cachePath);
            // Preloaded bundles enter the cache here, so their downloaders start out Available
            // rather than Missing.
            yield return StartCoroutine(this._cache.CheckStreamingAssets());
            AssetBundleLocalCache.Save(this._cachePath, this._cache);

            // Get the manifest AssetBundle, this is stored under the OS name.
            string manifestBundle = Utility.GetPlatformName();
            // force makes the manifest downloader start as Missing, so the manifest is fetched
            // again on every Init even when a copy is cached.
            AssetBundleDownloader manifestDownloader = this.StartDownload(manifestBundle, false, true);
            while (!manifestDownloader.IsDone)
                yield return null;

            // If the download fails, for example when offline, the cached manifest bundle is used
            // instead.
            if (manifestDownloader.Success || this._cache.HasCache(manifestDownloader.assetBundle))
            {
                // Load the AssetBundle, and load the manifest inside that.
                AssetBundleCreateRequest request = this.LoadAssetBundleAsync(manifestBundle);
                yield return request;
                this._manifest = request.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                
                // Create downloaders for all the AssetBundles that are in the manifest.
                string[] assetBundles = this._manifest.GetAllAssetBundles();
                // Downloaders are created only after _manifest is set, so cached bundles are
                // checked against the manifest hashes.
                int i = 0, l = assetBundles.Length;
                while (i < l)
                {
                    this.GetDownloaderInternal(assetBundles[i]);
                    ++i;
                }

                // Done.
                this.IsDone = true;
                this.Success = true;
            }
            else
            {
                // Clears the failed attempt and its temp file, leaving the downloader ready for a
                // later retry.
                manifestDownloader.Reset();
                
                // Done.
                this.IsDone = true;
                this.Success = false;
            }
            
            // Called on both outcomes with the final Success value.
            if (onComplete != null)
                onComplete(this.Success);
        }
        
        /// <summary> Returns true if there are AssetBundles downloaded from the given list that need updates. </summary>
        public bool HasDownloads(string[] assetBundles)
        {
            // Names without a downloader are skipped, and an empty array gives false.
            AssetBundleDownloader downloader;
            int i = 0, l = assetBundles.Length;
            while (i < l)
            {
                downloader = this.GetDownloader(assetBundles[i]);
                if (downloader != null && downloader.status != AssetBundleDownloader.DownloadStatus.Available)
                    return true;
                ++i;
            }
            return false;
        }

        /// <summary> Preloads the given list of asset bundles. Only starts downloads of asset bundles that are 
        /// missing or outdated. Use AssetBundleDownloadManagerProgress to check completion. </summary>
        public AssetBundleDownloadManagerProgress StartPreloading(string[] assetBundles, bool force = false)
        {
            // If the manager is still working, then its already preloading.
            if (this.IsDownloading)
                return new AssetBundleDownloadManagerProgress(downloadQueueCount, this);

            // Not connected to the internet or conf for this.
            if(!force && (!this.Success || Application.internetReachability == NetworkReachability.NotReachable))
                return new AssetBundleDownloadManagerProgress(0, this);
            
            // Option for the players to decide on
            if(!force && Settings.Instance.GetAutoDownloadOption() == (int)AutoDownloadOption.Never)
                return new AssetBundleDownloadManagerProgress(0, this);
            
            // Don't download unless on WiFI
            if (!force && Settings.Instance.GetAutoDownloadOption() == (int)AutoDownloadOption.WiFi &&
                Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                return new AssetBundleDownloadManagerProgress(0, this);

            // Queue up downloads for data that need them.
            AssetBundleDownloader downloader;
            // Getting here means force was set or the checks passed: option 0 never
            // auto-downloads, and option 1 skips mobile data. A preload already under way returns
            // progress for the whole queue, not for this list.
            int startCount = 0, i = 0, l = assetBundles.Length;
            while (i < l)
            {
                // Bundles that are not in the manifest have no downloader and are skipped.
                downloader = this.GetDownloader(assetBundles[i]);
                if (downloader != null && downloader.status != AssetBundleDownloader.DownloadStatus.Available)
                {
                    ++startCount;
                    // Added to the end of the queue; a bundle already queued keeps its place.
                    this.StartDownload(downloader.assetBundle, false);
                }
                ++i;
            }

            // Create a progress class for checking this preload.
            if (Debug.isDebugBuild)
                Debug.LogFormat("[AssetBundleDownloadManager] Starting preload for {0} asset bundles", startCount);
            // Progress is measured on the whole queue, so downloads queued by others also affect
            // it.
            return new AssetBundleDownloadManagerProgress(startCount, this);
        }

        /// <summary> Moves the asset bundle to download to the top of the queue. Does nothing if its already the top. </summary>
        public void MoveDownloadToTop(string assetBundle)
        {
            // Unknown names and the bundle that is currently running are left alone; only waiting
            // downloads move.
            if (this._lookup.ContainsKey(assetBundle))
            {
                AssetBundleDownloader downloader = this._lookup[assetBundle];
                if (this._downloadQueue.Contains(downloader))
                {
						this._downloadQueue.Remove (downloader);
						this._downloadQueue.Insert (0, downloader);
                }
            }
        }

        /// <summary> Starts a download on the given asset bundle. If moveToTop is set to true, the asset bundle will 
        /// be moved to top of the download queue. </summary>
        public AssetBundleDownloader StartDownload(string assetBundle, bool moveToTop = false, bool force = false)
        {
            // Find the downloader, and if its downloading or downloaded return quickly.
            AssetBundleDownloader downloader = this.GetDownloaderInternal(assetBundle, force);
            // Running downloads and successful or Available ones are returned without queuing,
            // since SetStatus(Available) marks a downloader done and successful.
            if (downloader == this._currentDownload || (downloader.IsDone && downloader.Success))
                return downloader;
            
            // Reset the downloder. This will either do nothing or it will be remarked as available.
            if (downloader.IsDone)
                downloader.Reset();
            
            // Queue the downloading.
            if (moveToTop)
            {
                // The running download loses its progress: Reset aborts it and deletes its temp
                // file. It restarts from the start, directly behind the requested bundle.
                if (this._currentDownload != null)
                {
					// move the current actve download to the top of the queue. We'll restart it itself.
					this._currentDownload.Reset ();
					this._downloadQueue.Insert (0, this._currentDownload);
					this._currentDownload = null;
                }
                // Removed first so the downloader never appears in the queue twice.
                if (this._downloadQueue.Contains(downloader))
                {
                	this._downloadQueue.Remove (downloader);
                }
                this._downloadQueue.Insert (0, downloader);
            }
            else
            {
                // A downloader that is already queued keeps its position.
                if (!this._downloadQueue.Contains(downloader))
                    this._downloadQueue.Add(downloader);
            }
            return downloader;
        }

        /// <summary> Stops all downloads and clears the queue. </summary>
        public void StopAllDownloads()
        {
            // Only the running download is reset. Queued downloaders keep their status and can be
            // queued again.
            if (this._currentDownload != null)
            {
                this._currentDownload.Reset();
                this._currentDownload = null;
            }
            this._downloadQueue.Clear();
        }

        /// <summary> Deletes all the local cached AssetBundles, this does not affect AssetBundles in StreamingAssets. </summary>
        public void DeleteLocalCache()
        {
            // Has no effect until a manifest has loaded.
            if (!Success)
                return;
            
            // Delete all local asset bundles on disk.
            if (Directory.Exists(this._localPath))
            {
                Directory.Delete(this._localPath, true);
            }
            Directory.CreateDirectory(this._localPath);

            // Mark as missing.
            foreach (AssetBundleDownloader downloader in this._lookup.Values)
            {
                // Every known downloader goes back to Missing, including those served from
                // StreamingAssets. The running download is not reset, so it finishes into the new folder.
                if (downloader.IsDone)
                    downloader.Reset();
                downloader.SetStatus(AssetBundleDownloader.DownloadStatus.Missing);
            }

            // Clear the cache and save it.
            this._cache = new AssetBundleLocalCache();
            // The new cache is empty, so preloaded entries are gone as well until
            // CheckStreamingAssets runs again.
            AssetBundleLocalCache.Save(this._cachePath, this._cache);
        }

        /// <summary> Deletes all the local cached AssetBundles that are no longer used. </summary>
        public void CleanupCache()
        {
            // The deletion list is computed from the manifest, so a loaded manifest is required.
            if (!Success)
                return;
            
            // The manifest bundle is not listed among its own bundles, so it is skipped here to
            // keep it from being deleted.
            string manifestBundle = Utility.GetPlatformName();
            IList<string> removals = this._cache.GetAssetBundlesForDeletion(this._manifest);
            
            int i = 0, l = removals.Count;
            while (i < l)
            {
                string assetBundle = removals[i];
                if (assetBundle != manifestBundle)
                {
                    // Joined directly, which relies on _localPath ending in "/".
                    string assetBundlePath = this._localPath + assetBundle;
                    // The entry is dropped even if the delete below fails. The cache is not saved
                    // here, so this change stays in memory until the next Save.
                    this._cache.RemoveFromCache(assetBundle);
                    try
                    {
                        if (File.Exists(assetBundlePath))
                        {
                            File.Delete(assetBundlePath);
                        }
                    }
                    catch
                    {
                        Debug.LogErrorFormat("Failed to delete from {0}", assetBundlePath);
                    }
                }
                ++i;
            }
        }
        
        // Loads an asset bundle fram file.
        public AssetBundle LoadAssetBundle(string assetBundle)
        {
            // Fetch the data path.
            string assetBundlePath = this._cache.GetCachePath(assetBundle, this._localPath);
            // Throws, rather than returning null, for bundles that are not in the cache. The load
            // below is synchronous.
            if (string.IsNullOrEmpty(assetBundlePath))
                throw new System.Exception(string.Format("Asset bundle {0} is not downloaded", assetBundle));
				
            // Otherwise load from file.
            return AssetBundle.LoadFromFile(assetBundlePath);
        }
        
        // Loads an asset bundle fram file async. Note: This does not wait for the threaded work to complete. Use .isDone,
        // when you want to access the AssetBundle.
        public AssetBundleCreateRequest LoadAssetBundleAsync(string assetBundle)
        {
            // Fetch the data path.
            string assetBundlePath = this._cache.GetCachePath(assetBundle, this._localPath);
            // The log runs before the check, so a missing bundle is logged with an empty path.
            if (Debug.isDebugBuild)
                Debug.LogFormat("[AssetBundleDownloadManager] Loading {1} from {0}", assetBundlePath, assetBundle);
            if (string.IsNullOrEmpty(assetBundlePath))
                throw new System.Exception(string.Format("Asset bundle {0} is not downloaded", assetBundle));

            // The file read runs in the background. Poll isDone or yield the request before
            // reading assetBundle.
            return AssetBundle.LoadFromFileAsync(assetBundlePath);
        }

        /// <summary> Returns downloader instance for the given asset bundle, null if it does not exist. </summary>
        public AssetBundleDownloader GetDownloader(string assetBundle)
        {
            // Never creates a downloader, unlike GetDownloaderInternal.
            return this._lookup.ContainsKey(assetBundle) ? this._lookup[assetBundle] : null;
        }

        private AssetBundleDownloader GetDownloaderInternal(string assetBundle, bool force = false)
        {
            // An existing downloader is returned unchanged; force only matters when the downloader
            // is first created.
            if (this._lookup.ContainsKey(assetBundle))
                return this._lookup[assetBundle];

            // Downloaders don't have their manifest data, so don't need to recreate it if we need this AssetBundle later.

		    AssetBundleDownloader downloader = new AssetBundleDownloader(
			    assetBundle, 
			    this._remotePath + assetBundle, 
			    this._localPath + assetBundle, 
			    this._tempPath + assetBundle
		    );
            
            // Determine status for this downloder.
            if (this._cache.HasCache(assetBundle) && !force)
            {
                // Without a manifest, as while the manifest itself is being fetched, a cached
                // bundle counts as Available and no hash is checked.
                if (this._manifest != null && 
                    this._cache.IsUpdatedRequired(assetBundle, this._manifest.GetAssetBundleHash(assetBundle)))
                {
                    // UpdateRequired leaves IsDone false, so StartDownload will queue it.
                    downloader.SetStatus(AssetBundleDownloader.DownloadStatus.UpdateRequired);
                    if (Debug.isDebugBuild)
                        Debug.LogFormat("[AssetBundleDownloadManager] {0} requires update", assetBundle);
                }
                else
                {
                    // Available also marks the downloader done and successful, so StartDownload
                    // returns it without queuing.
                    downloader.SetStatus(AssetBundleDownloader.DownloadStatus.Available);
                }
            }
            else
            {
                // Also taken when force is set, so the bundle is fetched even if it is cached.
                downloader.SetStatus(AssetBundleDownloader.DownloadStatus.Missing);
            }
            
            // Save downloader for next time.
            this._lookup.Add(assetBundle, downloader);
            return downloader;
        }

        // Unity Mono Update.
        protected void Update()
        {
            // One download advances each frame, through one MoveNext call.
            if (this._currentDownload != null)
            {
                // Download update.
                this._currentDownload.MoveNext();
                if (this._currentDownload.IsDone)
                {
                    if (this._currentDownload.Success)
                    {
                        // isPreloaded is false below, so GetCachePath now resolves this bundle to
                        // the downloaded file, even if it was once preloaded.
                        this._currentDownload.SetStatus(AssetBundleDownloader.DownloadStatus.Available);
                        if (this._manifest != null)
                        {
                            this._cache.AddToCache(this._currentDownload.assetBundle, 
                                this._manifest.GetAssetBundleHash(this._currentDownload.assetBundle), false);
                        }
                        else
                        {
                            // There is no manifest yet, as when the manifest bundle itself is
                            // fetched, so the default Hash128 is stored.
                            this._cache.AddToCache(this._currentDownload.assetBundle, default(Hash128), false);
                        }
                        // Saved after every completed download, so the cache file matches the disk
                        // if the app stops partway through the queue.
                        AssetBundleLocalCache.Save(this._cachePath, this._cache);
                        
                        if (Debug.isDebugBuild)
                            Debug.LogFormat("[AssetBundleDownloadManager] Completed {0}", 
                                this._currentDownload.assetBundle);

                        if (this.EventDownloadComplete != null)
                            this.EventDownloadComplete(this._currentDownload);
                    }
                    else
                    {
                        Debug.LogErrorFormat("[AssetBundleDownloadManager] Failed {0}, {1}", 
                            this._currentDownload.assetBundle, this._currentDownload.error);
                        if (this.EventDownloadFailed != null)
                            this.EventDownloadFailed(this._currentDownload);
                    }
                    this._currentDownload = null;
                }
            }

            // The next queued download can start in the same frame the previous one finished.
            if (this._currentDownload == null && this._downloadQueue.Count > 0)
            {
                this._currentDownload = this._downloadQueue[0];
                this._downloadQueue.RemoveAt(0);
                if (Debug.isDebugBuild)
                    Debug.LogFormat("[AssetBundleDownloadManager] Starting {0} from {1}", 
                        this._currentDownload.assetBundle, this._currentDownload.remotePath);
                this._currentDownload.StartDownload();
            }
        }

    }
}
