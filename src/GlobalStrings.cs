using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's copy by key, read on first use from Resources/AppCopy.json.
/// </summary>
public static class GlobalStrings
{
    // JsonUtility reads no dictionaries, so the file holds a list of key/value pairs.
    [Serializable]
    private class CopyItem
    {
        public string key;
        public string value;
    }

    [Serializable]
    private class CopyFile
    {
        public List<CopyItem> items;
    }

    private static Dictionary<string, string> _appCopy;

    public static Dictionary<string, string> AppCopy
    {
        get
        {
            if (_appCopy == null)
            {
                TextAsset asset = Resources.Load("AppCopy") as TextAsset;
                _appCopy = new Dictionary<string, string>();
                foreach (CopyItem item in JsonUtility.FromJson<CopyFile>(asset.text).items)
                {
                    _appCopy[item.key] = item.value;
                }
            }
            return _appCopy;
        }
    }
}
