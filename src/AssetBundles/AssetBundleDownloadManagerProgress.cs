/*
 * Reports preload progress as the share of the starting count no longer queued in the manager. For
 * example, a start of 4 with 1 left gives 0.75, and a start of 0 or less gives 1.
 */
namespace AssetBundles
{
    public class AssetBundleDownloadManagerProgress
    {
        private readonly int _startCount;
        private readonly AssetBundleDownloadManager _manager;

        public float progress
        {
            get
            {
                if (this._startCount <= 0)
                    return 1f;
                return 1f - ((float) this._manager.downloadQueueCount / this._startCount);
            } 
        }

        public AssetBundleDownloadManagerProgress(int startCount, AssetBundleDownloadManager manager)
        {
            this._startCount = startCount;
            this._manager = manager;
        }
    }
}
