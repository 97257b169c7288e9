using UnityEngine;
using UnityEngine.UI;

public static class VisibilityUtils
{
    /// <summary>
    /// With hideIfEmpty, an object whose Text is empty stays hidden even when asked to show, so a
    /// field hidden for having no content is not shown again.
    /// </summary>
    public static void ToggleVisibility(GameObject go, bool visible, bool hideIfEmpty = true)
    {
        if (hideIfEmpty)
        {
            Text text = go.GetComponent<Text>();
            if (text != null && string.IsNullOrEmpty(text.text))
            {
                visible = false;
            }
        }
        go.SetActive(visible);
    }
}
