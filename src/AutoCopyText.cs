/*
 * Sets the sibling Text to the copy string found under the serialized key, upper-cased if
 * isAllCaps; ExecuteInEditMode lets Awake fill it in the editor as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AutoCopyText : MonoBehaviour
{

    [SerializeField]
    private string _key;

    public bool isAllCaps;

    public string Key
    {
        get
        {
            return _key;
        }
        set
        {
            if (Key == value)
            {
                return;
            }

            _key = value;
        }
    }

    void Awake()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        Text text = GetComponent<Text>();
        if (text != null)
        {
            // A null or empty key gives empty text without a lookup.
            text.text = string.IsNullOrEmpty(_key) ? string.Empty : GlobalStrings.AppCopy[_key];
            if (isAllCaps)
            {
                text.text = text.text.ToUpper();
            }
        }
    }
}
