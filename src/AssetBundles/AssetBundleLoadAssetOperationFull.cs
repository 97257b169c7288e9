using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Waits for its asset bundle to be loaded by AssetBundleManager, then loads one asset from it.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        private readonly string _assetBundleName;
        private readonly string _assetName;
        private readonly System.Type _type;
        private AssetBundleRequest _request;
        private string _error;

        public AssetBundleLoadAssetOperationFull(string assetBundleName, string assetName, System.Type type)
        {
            this._assetBundleName = assetBundleName;
            this._assetName = assetName;
            this._type = type;
        }

        /// <summary> Null until done, or when the asset is missing or the bundle failed. </summary>
        public override T GetAsset<T>()
        {
            return (this._request != null && this._request.isDone) ? this._request.asset as T : null;
        }

        public override bool Update()
        {
            if (this._request != null || this._error != null)
                return false;

            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(this._assetBundleName, out this._error);
            if (bundle != null)
            {
                this._request = bundle.m_AssetBundle.LoadAssetAsync(this._assetName, this._type);
                return false;
            }
            return this._error == null;
        }

        public override bool IsDone()
        {
            return this._error != null || (this._request != null && this._request.isDone);
        }
    }
}
