/*
 * Loads asset bundles by name, counts references to them and runs the asset operations that wait
 * on them. LoadAssetAsync adds a reference, and queues a bundle that is neither loaded nor pending
 * in _pendingReferences and _downloading. Each frame, Update starts queued downloads once
 * AssetBundleDownloadManager has its manifest and hands finished ones to Finish, which moves them
 * into _loaded or _errors. It then updates every queued operation. UnloadAssetBundle takes a
 * reference back from whichever of _loaded or _pendingReferences holds the name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// This component must be added to the scene. It loads asset bundles through the
    /// AssetBundleDownloadManager, counts references to them and loads assets out of them.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        /// <summary>
        /// Bundles in memory; m_ReferencedCount is the number of loads not yet matched by an
        /// unload.
        /// </summary>
        private Dictionary<string, LoadedAssetBundle> _loaded = new Dictionary<string, LoadedAssetBundle>();
        // References taken while a bundle is still being fetched; null operation = waiting for
        // the download manager.
        private Dictionary<string, int> _pendingReferences = new Dictionary<string, int>();
        private Dictionary<string, AssetBundleDownloadOperation> _downloading = new Dictionary<string, AssetBundleDownloadOperation>();
        private Dictionary<string, string> _errors = new Dictionary<string, string>();
        private List<AssetBundleLoadOperation> _operations = new List<AssetBundleLoadOperation>();

        /// <summary> Loads the asset bundle (one more reference to it), then the asset inside it. </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type)
        {
            // Runs before the operation is queued, so that operation's first Update finds the
            // bundle loaded, pending, or with an earlier error cleared.
            instance.LoadAssetBundle(assetBundleName);
            AssetBundleLoadAssetOperation operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            instance._operations.Add(operation);
            return operation;
        }

        /// <summary> Drops one reference; the bundle is unloaded when none are left. </summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
            AssetBundleManager manager = instance;
            LoadedAssetBundle bundle;
            if (manager._loaded.TryGetValue(assetBundleName, out bundle))
            {
                if (--bundle.m_ReferencedCount <= 0)
                {
                    manager._loaded.Remove(assetBundleName);
                    bundle.OnUnload(false);
                }
            }
            else if (manager._pendingReferences.ContainsKey(assetBundleName))
            {
                // A bundle still downloading only loses a pending reference; one load then one
                // unload leaves 1 - 1 = 0, and Finish then releases the bundle at once.
                manager._pendingReferences[assetBundleName]--;
            }
        }

        /// <summary> The loaded bundle, or null with the error set when loading it failed. </summary>
        internal static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            LoadedAssetBundle bundle;
            // Both outputs are null while the bundle is still downloading, which the asset
            // operation reads as keep waiting.
            instance._errors.TryGetValue(assetBundleName, out error);
            instance._loaded.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        private void LoadAssetBundle(string assetBundleName)
        {
            if (this._loaded.ContainsKey(assetBundleName))
            {
                this._loaded[assetBundleName].m_ReferencedCount++;
            }
            else if (this._pendingReferences.ContainsKey(assetBundleName))
            {
                this._pendingReferences[assetBundleName]++;
            }
            else
            {
                // A new request after a failure clears the old error, so operations created now
                // wait for the new download instead of failing at once.
                this._errors.Remove(assetBundleName);
                this._pendingReferences.Add(assetBundleName, 1);
                this._downloading.Add(assetBundleName, null);
            }
        }

        protected void Update()
        {
            AssetBundleDownloadManager downloadManager = AssetBundleDownloadManager.instance;
            // Iterates over a copy of the keys because both storing an operation and Finish change
            // the dictionary, which would invalidate an enumerator over it.
            foreach (string name in new List<string>(this._downloading.Keys))
            {
                AssetBundleDownloadOperation operation = this._downloading[name];
                if (operation == null)
                {
                    // Bundles can only be fetched once the manifest is known.
                    if (!downloadManager.IsDone)
                        continue;
                    if (!downloadManager.Success)
                    {
                        this.Finish(name, null, "No asset bundle manifest loaded");
                        continue;
                    }
                    operation = new AssetBundleDownloadFromManagerOperation(name, downloadManager.StartDownload(name, true));
                    this._downloading[name] = operation;
                }
                // Update returns false once the download has ended either way; a null assetBundle
                // tells Finish that it failed.
                if (!operation.Update())
                    this.Finish(name, operation.assetBundle, operation.error);
            }

            // i advances only when an operation is kept, since RemoveAt shifts the next one into
            // place; running after the downloads lets an operation see a bundle finished this same
            // frame.
            for (int i = 0; i < this._operations.Count;)
            {
                if (this._operations[i].Update())
                    ++i;
                else
                    this._operations.RemoveAt(i);
            }
        }

        private void Finish(string name, LoadedAssetBundle bundle, string error)
        {
            int references = this._pendingReferences[name];
            this._pendingReferences.Remove(name);
            this._downloading.Remove(name);
            if (bundle == null)
            {
                Debug.LogErrorFormat("[AssetBundleManager] Failed to load {0}: {1}", name, error);
                // A null error is stored as Failed so GetLoadedAssetBundle still reports the
                // failure.
                this._errors[name] = error ?? "Failed";
            }
            else if (references > 0)
            {
                // The pending count becomes the reference count: two loads and no unload during
                // the download give 2.
                bundle.m_ReferencedCount = references;
                this._loaded.Add(name, bundle);
            }
            else
            {
                // Every reference was dropped during the download, so the bundle is released
                // instead of kept.
                bundle.OnUnload(false);
            }
        }
    }
}
