// Stand-in for the UI Accessibility Plugin (UAP): the screen reader's state and focus come from the host
// (Host.ScreenReader, Host.Focus); the elements only carry their fields.
using Stubs;
using UnityEngine;

public static class UAP_AccessibilityManager
{
	public static bool IsEnabled()
	{
		return Host.ScreenReader;
	}

	public static GameObject GetCurrentFocusObject()
	{
		return Host.Focus;
	}
}

public abstract class UAP_BaseElement : MonoBehaviour
{
	public int m_ManualPositionOrder = -1;
	public GameObject m_ManualPositionParent;
	public string m_Text = "";
}

public class AccessibleButton : UAP_BaseElement
{
}

public class AccessibleLabel : UAP_BaseElement
{
}

public class AccessibleUIGroupRoot : MonoBehaviour
{
}
