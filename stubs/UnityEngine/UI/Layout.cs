// Stand-in for UnityEngine.UI's layout: ContentSizeFitter (run from Host.TickUI and Canvas.ForceUpdateCanvases),
// layout groups holding their settings (no child layout), and LayoutUtility with a plain text-size estimate.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize,
		}

		[SerializeField] FitMode m_HorizontalFit;
		[SerializeField] FitMode m_VerticalFit;

		public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }

		public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

		public virtual void SetLayoutHorizontal()
		{
			Fit(0, m_HorizontalFit);
		}

		public virtual void SetLayoutVertical()
		{
			Fit(1, m_VerticalFit);
		}

		void Fit(int axis, FitMode mode)
		{
			RectTransform rt = (RectTransform)transform;
			if (mode == FitMode.MinSize)
				rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetMinSize(rt, axis));
			else if (mode == FitMode.PreferredSize)
				rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(rt, axis));
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset m_Padding = new RectOffset();

		public RectOffset padding { get { return m_Padding; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public static class LayoutUtility
	{
		const float kGlyphWidth = 20;
		const float kLineHeight = 40;

		public static float GetMinSize(RectTransform rect, int axis)
		{
			return GetPreferredSize(rect, axis);
		}

		// A Text is sized from its characters at a fixed glyph size, wrapping at its width for the height;
		// anything else keeps its size.
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			Text text = rect.GetComponent<Text>();
			if (text == null)
				return axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
			float width = 0, lines = 0;
			foreach (string line in text.text.Split('\n'))
			{
				float w = line.Length * kGlyphWidth;
				width = Mathf.Max(width, w);
				lines += rect.rect.width > 0 ? Mathf.Max(1f, Mathf.CeilToInt(w / rect.rect.width)) : 1;
			}
			return axis == 0 ? width : lines * kLineHeight;
		}
	}
}
