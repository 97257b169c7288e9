/*
 * Wraps a manager-owned downloader as a download operation. The downloadIsDone property is polled
 * until the downloader finishes. If the bundle ends up available, it starts an asynchronous load
 * from the local cache and keeps reporting not done until that load completes. FinishDownload then
 * either copies the downloader's error or wraps the loaded bundle, and clears both references.
 */
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleDownloadFromManagerOperation : AssetBundleDownloadOperation
    {
        protected AssetBundleDownloader _downloader;
        protected AssetBundleCreateRequest _createRequest;

        public AssetBundleDownloadFromManagerOperation(string assetBundleName, AssetBundleDownloader downloader)
                : base(assetBundleName)
        {
            this._downloader = downloader;
        }

        protected override bool downloadIsDone
        {
            get
            {
                // FinishDownload sets the downloader to null, so every later poll reports done.
                if (this._downloader == null)
                    return true;

                if (this._downloader.IsDone)
                {
                    if (this._downloader.status == AssetBundleDownloader.DownloadStatus.Available)
                    {
                        // Downloader is downloaded now start the AssetBundle loading.
                        if (this._createRequest == null)
                        {
                            this._createRequest = AssetBundleDownloadManager.instance
                                .LoadAssetBundleAsync(this._downloader.assetBundle);
                            // Returning false here gives the new load request at least one more
                            // poll before completion is reported.
                            return false;
                        }
                        
                        return this._createRequest.isDone;
                    }
                    
                    // Downloader is complete but not fully downloaded.
                    return true;
                }
                
                // Not yet done.
                return false;
            }
        }
        
        protected override void FinishDownload()
        {
            // A non-empty error returns before the bundle is read and before the references below
            // are cleared.
            this.error = this._downloader.error;
            if(!string.IsNullOrEmpty(this.error))
                return;

            // Load the data from the createRequest.
            AssetBundle bundle = this._createRequest.assetBundle;
            // A load that yields no bundle becomes an error naming the bundle instead of a wrapped
            // result.
            if (bundle == null)
                this.error = string.Format("{0} is not a valid asset bundle.", this.assetBundleName);
            else
                this.assetBundle = new LoadedAssetBundle(this._createRequest.assetBundle);
            
            // Reset.
            this._createRequest = null;
            this._downloader = null;
        }

        public override string GetSourceURL()
        {
            // Empty once FinishDownload has cleared the downloader.
            return this._downloader != null ? this._downloader.remotePath : string.Empty;
        }
    }
}
