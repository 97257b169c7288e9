/*
 * Filled from JSON. The index-based getters read the name and hash of the same entry, so one index
 * pairs a bundle's name with its hash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    /// <summary> The list of asset bundles shipped in StreamingAssets/AssetBundles (preloaded.json). </summary>
    [Serializable]
    public class PreloadedAssetBundles
    {
        [Serializable]
        private class Entry
        {
            public string name;
            public string hash;
        }

        [SerializeField] private List<Entry> bundles = new List<Entry>();

        public int Count
        {
            get { return this.bundles.Count; }
        }

        public string GetAssetBundle(int i)
        {
            return this.bundles[i].name;
        }

        public Hash128 GetAssetBundleHash(int i)
        {
            // Hash128.Parse reads the stored hex text; an index outside 0 to Count-1 throws from
            // the list.
            return Hash128.Parse(this.bundles[i].hash);
        }
    }
}
