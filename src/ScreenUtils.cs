using UnityEngine;
using UnityEngine.EventSystems;

public static class ScreenUtils
{
    public static bool IsLandscape()
    {
        return Screen.width > Screen.height;
    }

    /// <summary>
    /// True while the current pointer or touch is over a UI element.
    /// </summary>
    public static bool IsPointerOverUIObject()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
