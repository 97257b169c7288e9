// Stand-in: the host's side of the UI, audio, networking and asset bundle stand-ins (not Unity API): clicks and
// drags on UI objects, audio clips, and the per-frame work of those stand-ins.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Stubs
{
	public static partial class Host
	{
		// Names of the clips started by AudioSource.Play and PlayOneShot, in order.
		public static readonly List<string> PlayedClips = new List<string>();

		// A Button fires onClick, a Toggle flips, anything else gets pointer down, up and click up its
		// hierarchy; only on an active object, and an enabled, interactable control. The pointer then counts
		// as over the UI until the end of the next frame.
		public static bool Click(GameObject go)
		{
			if (go == null || !go.activeInHierarchy)
				return false;
			PointerOverUI = true;
			Button button = go.GetComponent<Button>();
			if (button != null)
			{
				if (!button.enabled || !button.interactable)
					return false;
				Safely(button.onClick.Invoke);
				return true;
			}
			Toggle toggle = go.GetComponent<Toggle>();
			if (toggle != null)
			{
				if (!toggle.enabled || !toggle.interactable)
					return false;
				Safely(() => toggle.isOn = !toggle.isOn);
				return true;
			}
			PointerEventData e = new PointerEventData(EventSystem.current);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
			return ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler) != null;
		}

		// One drag by delta pixels, in Unity's order: down, begin drag, drag, up, end drag.
		public static void Drag(GameObject go, Vector2 delta)
		{
			PointerOverUI = true;
			PointerEventData e = new PointerEventData(EventSystem.current) { delta = delta };
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.beginDragHandler);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.dragHandler);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.endDragHandler);
		}

		// As in Unity, an exception in app code called from the UI is logged, and the frame goes on.
		internal static void Safely(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static AudioClip CreateClip(string name, float length)
		{
			return new AudioClip { name = name, length = length };
		}

		// A mixer asset with its exposed parameters, each at 0 dB.
		public static AudioMixer CreateMixer(string name, params string[] exposed)
		{
			AudioMixer mixer = new AudioMixer { name = name };
			foreach (string parameter in exposed)
				mixer.m_Params[parameter] = 0f;
			return mixer;
		}

		// The layout pass: content size fitters size their objects.
		internal static void UpdateLayout()
		{
			foreach (ContentSizeFitter fitter in UnityEngine.Object.FindObjectsOfType<ContentSizeFitter>())
			{
				if (fitter.isActiveAndEnabled)
					Safely(() => { fitter.SetLayoutHorizontal(); fitter.SetLayoutVertical(); });
			}
		}

		static partial void ResetUI()
		{
			UnityWebRequest.s_Running.Clear();
			AssetBundle.s_Pending.Clear();
			EventSystem.ResetCurrent();
			PlayedClips.Clear();
		}

		static partial void TickUI()
		{
			foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
				if (source.isActiveAndEnabled)
					source.Tick(Time.deltaTime);
			foreach (UnityWebRequest request in UnityWebRequest.s_Running.ToArray())
				Safely(request.Tick);
			foreach (AsyncOperation op in AssetBundle.s_Pending)
				op.isDone = true;
			AssetBundle.s_Pending.Clear();
			foreach (ScrollRect scroll in UnityEngine.Object.FindObjectsOfType<ScrollRect>())
				if (scroll.isActiveAndEnabled)
					Safely(scroll.Tick);
			UpdateLayout();
		}
	}
}
