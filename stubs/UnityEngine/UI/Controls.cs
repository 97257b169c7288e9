// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle and Slider with their events.
// Buttons and toggles are pressed by the host through Host.Click; values fire their events only on a change.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		public Graphic targetGraphic { get; set; }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }

		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }

		public float value { get { return m_Value; } set { Set(value); } }

		void Set(float v)
		{
			// Unlike Unity's Slider, which can round to whole numbers and redraws its fill and
			// handle, this stub only clamps the value to the range.
			v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
			if (m_Value == v)
				return;
			m_Value = v;
			m_OnValueChanged.Invoke(v);
		}
	}
}
