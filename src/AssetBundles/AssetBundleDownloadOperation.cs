/*
 * Subclasses report completion through downloadIsDone and produce their result in FinishDownload.
 * Update latches the first completion into _done, after which IsDone stays true and coroutine
 * enumeration ends.
 */
namespace AssetBundles
{
    /// <summary>
    /// Fetches one asset bundle; FinishDownload runs once, the first time downloadIsDone holds.
    /// </summary>
    public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation
    {
        private bool _done;

        public string assetBundleName { get; private set; }
        public LoadedAssetBundle assetBundle { get; protected set; }
        public string error { get; protected set; }

        protected abstract bool downloadIsDone { get; }
        protected abstract void FinishDownload();
        public abstract string GetSourceURL();

        public AssetBundleDownloadOperation(string assetBundleName)
        {
            this.assetBundleName = assetBundleName;
        }

        public override bool Update()
        {
            if (!this._done && this.downloadIsDone)
            {
                this.FinishDownload();
                this._done = true;
            }
            // True while unfinished; false from the call that runs FinishDownload onward, so the
            // driver stops updating it.
            return !this._done;
        }

        public override bool IsDone()
        {
            return this._done;
        }
    }
}
