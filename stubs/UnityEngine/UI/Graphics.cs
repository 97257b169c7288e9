// Stand-in for UnityEngine.UI's graphics: colour, sprite, texture and text holders; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] float m_FillAmount = 1;

		public Sprite sprite { get; set; }

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp(value, 0f, 1f); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public void SetNativeSize()
		{
			// Unity's RawImage also scales the size by uvRect and sets anchorMax to anchorMin;
			// this stub only copies the texture's width and height.
			if (texture != null)
				rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}
}
