using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AssetBundles
{
    /// <summary> A simple cache for storing data about locally saved AssetBundles. This is saved locally alongside
    /// the downloaded AssetBundles for persistency. </summary>
    [Serializable]
    public class AssetBundleLocalCache : ISerializationCallbackReceiver
    {
        /// <summary> A private class for storing data about AssetBundles in the cache. It stores if a 
        /// AssetBundle is preloaded (StreamingAssets) or if the bundle is downloaded (PersistantData).
        /// It also stores the AssetBundles hash so it can check to update AssetBundles based on the 
        /// remote AssetBundleManifest.
        /// </summary>
        [Serializable]
        private class AssetBundleCacheRef
        {
            /// <summary>
            /// Stored as text; the hash property parses it back on every read.
            /// </summary>
            [SerializeField] private string _hash;
            /// <summary>
            /// True means the file is read from StreamingAssets instead of the download folder.
            /// </summary>
            [SerializeField] private bool _isPreloaded;
            
            public AssetBundleCacheRef(bool preloaded, Hash128 hash)
            {
                this._isPreloaded = preloaded;
                this._hash = hash.ToString();
            }
            
            /// <summary> Gets a value indicating whether this AssetBundle is preloaded in StreamingAssets or not. </summary>
            public bool IsPreloaded
            {
                get { return this._isPreloaded; }
            }
            
            /// <summary> The file hash of this asset bundle. </summary>
            public Hash128 hash
            {
                get { return Hash128.Parse(this._hash); }
            }
        }
            
        /// <summary>
        /// JsonUtility does not serialise dictionaries, so the lookup is copied into these parallel
        /// lists around serialisation.
        /// </summary>
        [SerializeField] List<string> _keys = new List<string>();
        [SerializeField] List<AssetBundleCacheRef> _values = new List<AssetBundleCacheRef>();

        /// <summary>
        /// Not serialised, so after Load it stays null until CheckStreamingAssets sets it;
        /// preloaded paths need that call first.
        /// </summary>
        private string _preloadPath;
        private Dictionary<string, AssetBundleCacheRef> _lookup = new Dictionary<string, AssetBundleCacheRef>();

        public AssetBundleLocalCache()
        {

        }

        /// <summary>
        /// Must be called, otherwise the preloaded AssetBundles will not be checked.
        /// </summary>
        public IEnumerator CheckStreamingAssets()
        {
            // Set up dataPath for the streamed data check.
            this._preloadPath = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            // Read through UnityWebRequest because StreamingAssets can sit inside a compressed
            // package, for example on Android, where plain file reads do not work.
            string dataPath = Path.Combine(this._preloadPath, "preloaded.json");
            
            // Get preloaded AssetBundles.
            var request = UnityWebRequest.Get(dataPath);
            request.SendWebRequest();
            while (!request.isDone)
                yield return null;
            
            // Check for bad responses.
            if (request.isDone && string.IsNullOrEmpty(request.error))
            {
                // Load the data for the callback.
                PreloadedAssetBundles preloaded = JsonUtility.FromJson<PreloadedAssetBundles>(request.downloadHandler.text);
                
                // Store these too in cache as streaming assets are protected from editing and have no data.
                for (int i = 0, l = preloaded.Count; i < l; ++i)
                {
                    string assetBundle = preloaded.GetAssetBundle(i);
                    // Existing entries take priority: a bundle that was downloaded keeps its local
                    // entry instead of the preloaded copy.
                    if (!this.HasCache(assetBundle))
                    {
                        if (Debug.isDebugBuild)
                            Debug.LogFormat("[AssetBundleLocalCache] Has preloaded data for {0}", assetBundle);
                        this.AddToCache(assetBundle, preloaded.GetAssetBundleHash(i), true);
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("[AssetBundleLocalCache] CheckStreamingAssets failed: {0}, {1}", 
                    request.error, dataPath);
            }
            request.Dispose();
        }

        /// <summary> Gets the cached path for the given AssetBundle. Null if its missing. </summary>
        public string GetCachePath(string assetBundle, string localPath)
        {
            // Example: a preloaded bundle b resolves to the StreamingAssets AssetBundles folder
            // plus b; a downloaded one resolves to localPath plus b.
            return HasCache(assetBundle) ? (this._lookup[assetBundle].IsPreloaded ? 
                Path.Combine(this._preloadPath, assetBundle):
                Path.Combine(localPath, assetBundle)):
                null;
        }

        /// <summary> Check if there's cache for the given AssetBundle. </summary>
        public bool HasCache(string assetBundle)
        {
            return this._lookup.ContainsKey(assetBundle);
        }

        /// <summary> Check if the given AssetBundle needs updating based on the file hash from the remote AssetBundleManifest. </summary>
        public bool IsUpdatedRequired(string assetBundle, Hash128 hash)
        {
            // A bundle that is not cached always counts as needing an update.
            return !this.HasCache(assetBundle) || this._lookup[assetBundle].hash != hash;
        }

        /// <summary> Adds the given AssetBundle to the cache. If preloaded, it'll be downloaded straight from 
        /// StreamingAssets. If not, then from the downloaded data path. It also needs the file hash for when its
        /// space to update with the remote AssetBundleManifest. </summary>
        public void AddToCache(string assetBundle, Hash128 hash, bool isPreloaded)
        {
            // Replaces any existing entry, so a preloaded entry switches to local after a
            // download.
            if (!this.HasCache(assetBundle))
            {
                this._lookup.Add(assetBundle, new AssetBundleCacheRef(isPreloaded, hash));
            }
            else
            {
                this._lookup[assetBundle] = new AssetBundleCacheRef(isPreloaded, hash);
            }
        }

        /// <summary> Removes the given AssetBundle from the cache. </summary>
        public void RemoveFromCache(string assetBundle)
        {
            if (this._lookup.ContainsKey(assetBundle))
            {
                this._lookup.Remove(assetBundle);
            }
        }

        /// <summary> Gets a all cached AssetBundles. </summary>
        public IList<string> GetAllAssetBundles()
        {
            List<string> records = new List<string>();
            foreach (string record in this._lookup.Keys)
            {
                records.Add(record);
            }
            return records;
        }

        /// <summary> Gets all cached AssetBundles that are no longer used by the given AssetBundleManifest. 
        /// These can be safely deleted. </summary>
        public IList<string> GetAssetBundlesForDeletion(AssetBundleManifest manifest)
        {
            List<string> removals = new List<string>();
            // The manifest must not be null, because it is used directly.
            string[] recognised = manifest.GetAllAssetBundles();
            
            foreach (string record in this._lookup.Keys)
            {
                // A linear search per key, so the cost is cache size times manifest size.
                if(Array.IndexOf(recognised, record) == -1)
                    removals.Add(record);
            }

            return removals;
        }

        /// <summary> Reset list data before serialising. </summary>
        public void OnBeforeSerialize()
        {
            // Cleared first, so repeated saves do not duplicate entries.
            this._keys.Clear();
            this._values.Clear();

            foreach (KeyValuePair<string, AssetBundleCacheRef> item in this._lookup)
            {
                this._keys.Add(item.Key);
                this._values.Add(item.Value);
            }
        }

        /// <summary> Rebuild dictionary data after serialising for easy lookup. </summary>
        public void OnAfterDeserialize()
        {
            this._lookup = new Dictionary<string, AssetBundleCacheRef>();
            // Uses the shorter list, so a mismatched file cannot index past either list. A
            // duplicate key would make Add throw.
            for (int i = 0; i != Mathf.Min(this._keys.Count, this._values.Count); i++)
            {
                this._lookup.Add(this._keys[i], this._values[i]);
            }
        }

        /// <summary> Loads an AssetBundleCache object from file. If the file is not found, an empty cache is created. </summary>
        public static AssetBundleLocalCache Load(string path)
        {
            // A missing file or a read or parse error all give an empty cache, so every bundle
            // then counts as missing.
            if (File.Exists(path))
            {
                try
                {
                    string json = File.ReadAllText(path);
                    return JsonUtility.FromJson<AssetBundleLocalCache>(json);
                }
                catch
                {
                    return new AssetBundleLocalCache();
                }
            }
            return new AssetBundleLocalCache();
        }

        /// <summary> Saves the AssetBundleCache object to file. </summary>
        public static void Save(string path, AssetBundleLocalCache cache)
        {
            string json = JsonUtility.ToJson(cache);
            // Rewrites the whole file; IO exceptions reach the caller.
            File.WriteAllText(path, json);
        }
    }
}
