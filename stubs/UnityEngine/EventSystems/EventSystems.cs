// Stand-in for UnityEngine.EventSystems: handler interfaces, event data, ExecuteEvents and the EventSystem.
// There is no raycasting input module: the host sends events with Host.Click and Host.Drag.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		internal static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, e) => h.OnPointerClick((PointerEventData)e); } }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, e) => h.OnPointerDown((PointerEventData)e); } }
		internal static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, e) => h.OnPointerUp((PointerEventData)e); } }
		public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, e) => h.OnBeginDrag((PointerEventData)e); } }
		public static EventFunction<IDragHandler> dragHandler { get { return (h, e) => h.OnDrag((PointerEventData)e); } }
		public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, e) => h.OnEndDrag((PointerEventData)e); } }

		// Runs the handlers of the first object, from root up through its ancestors, that has an active one;
		// returns that object, or null.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				List<T> handlers = new List<T>();
				foreach (Component c in t.gameObject.GetComponents<Component>())
				{
					Behaviour b = c as Behaviour;
					if (c is T && t.gameObject.activeInHierarchy && (b == null || b.enabled))
						handlers.Add((T)(object)c);
				}
				foreach (T h in handlers)
					Stubs.Host.Safely(() => functor(h, eventData));
				if (handlers.Count > 0)
					return t.gameObject;
			}
			return null;
		}
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;

		// The app's scene always has one; the stand-in makes one on first use if the host built none.
		public static EventSystem current
		{
			get
			{
				if (s_Current == null)
					s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
				return s_Current;
			}
		}

		internal static void ResetCurrent() { s_Current = null; }

		void OnEnable() { s_Current = this; }

		public bool IsPointerOverGameObject()
		{
			return Stubs.Host.PointerOverUI;
		}
	}
}
