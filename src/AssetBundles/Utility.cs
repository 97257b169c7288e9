using UnityEngine;

namespace AssetBundles
{
    public class Utility
    {
        /// <summary> The folder name of this platform's bundles on the server. </summary>
        public static string GetPlatformName()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
        }
    }
}
