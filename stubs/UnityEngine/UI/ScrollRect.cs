// Stand-in for UnityEngine.UI.ScrollRect: a normalized position moved by drags (delta / content size) and by
// inertia (velocity decaying each frame in Host.TickUI); onValueChanged fires on drag, inertia and sets.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		PostLayout,
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		const float kDecelerationRate = 0.135f;

		public RectTransform content;

		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_Position;
		Vector2 m_Velocity;
		bool m_Dragging;

		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }

		public Vector2 velocity { get { return m_Velocity; } }

		public Vector2 normalizedPosition { get { return m_Position; } set { SetPosition(value); } }

		public float horizontalNormalizedPosition
		{
			get { return m_Position.x; }
			set { SetPosition(new Vector2(value, m_Position.y)); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_Position.y; }
			set { SetPosition(new Vector2(m_Position.x, value)); }
		}

		public void StopMovement()
		{
			m_Velocity = Vector2.zero;
		}

		/// <summary>
		/// This method, SetLayoutVertical and Rebuild are empty here, while Unity's ScrollRect uses
		/// them to size the viewport and update its bounds and scrollbars.
		/// </summary>
		public void SetLayoutHorizontal()
		{
		}

		public void SetLayoutVertical()
		{
		}

		public void Rebuild(CanvasUpdate executing)
		{
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			m_Velocity = Vector2.zero;
			m_Dragging = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			float dt = Time.deltaTime > 0 ? Time.deltaTime : Stubs.Host.FrameStep;
			m_Velocity = eventData.delta * (1f / dt);
			Move(eventData.delta, false);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
		}

		// Inertia, once a frame from Host.TickUI.
		internal void Tick()
		{
			if (m_Dragging || (m_Velocity.x == 0 && m_Velocity.y == 0))
				return;
			float dt = Time.deltaTime;
			m_Velocity *= Mathf.Pow(kDecelerationRate, dt);
			// Unity zeroes each axis whose speed falls below 1 on its own; this stub zeroes both
			// only when the whole velocity's magnitude falls below 1.
			if (m_Velocity.magnitude < 1)
				m_Velocity = Vector2.zero;
			Move(m_Velocity * dt, true);
		}

		// Content moves with the pointer, so a positive delta scrolls back towards 0.
		void Move(Vector2 delta, bool stopAtEdge)
		{
			Vector2 size = content != null ? content.sizeDelta : Vector2.zero;
			Vector2 own = ((RectTransform)transform).sizeDelta;
			float x = Step(m_Position.x, delta.x, size.x > 0 ? size.x : own.x);
			float y = Step(m_Position.y, delta.y, size.y > 0 ? size.y : own.y);
			if (stopAtEdge && (x == 0 || x == 1))
				m_Velocity.x = 0;
			if (stopAtEdge && (y == 0 || y == 1))
				m_Velocity.y = 0;
			m_Position = new Vector2(x, y);
			m_OnValueChanged.Invoke(m_Position);
		}

		static float Step(float position, float delta, float size)
		{
			return size > 0 ? Mathf.Clamp(position - delta / size, 0f, 1f) : position;
		}

		void SetPosition(Vector2 value)
		{
			if (value.x == m_Position.x && value.y == m_Position.y)
				return;
			m_Position = value;
			m_OnValueChanged.Invoke(value);
		}
	}
}
