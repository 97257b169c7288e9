using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Letter spacing of the Text beside it: letterOffset extra units per character. The counts are
/// read from the Text, so they follow every change of its text.
/// </summary>
public class LetterSpacing : MonoBehaviour
{
    public float letterOffset;

    /// <summary>
    /// The characters of the longest line, whose spacing widens the text.
    /// </summary>
    public int charCount
    {
        get
        {
            int longest = 0;
            foreach (string line in GetText().Split('\n'))
            {
                longest = System.Math.Max(longest, line.Length);
            }
            return longest;
        }
    }

    /// <summary>
    /// Every character of the text, line breaks included.
    /// </summary>
    public int charCountUntouched
    {
        get { return GetText().Length; }
    }

    string GetText()
    {
        Text text = GetComponent<Text>();
        return (text != null && text.text != null) ? text.text : string.Empty;
    }
}
