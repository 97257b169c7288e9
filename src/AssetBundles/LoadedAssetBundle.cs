/*
 * Wraps a loaded AssetBundle with a reference count that starts at one. OnUnload unloads the
 * bundle, then raises the unload event.
 */
using System;
using UnityEngine;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public int m_ReferencedCount;
		
		internal event Action unload;

		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}
		
		internal void OnUnload(bool unloadAssets)
		{
			m_AssetBundle.Unload(unloadAssets);
			if(unload != null)
				unload();
		}
	}
}
