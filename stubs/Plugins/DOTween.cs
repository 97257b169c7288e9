// Stand-in for the DOTween plug-in: frame-driven tweens killed by target or id (see Stubs.Motion).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Stubs;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease
	{
		Linear, InQuad, OutQuad, InOutQuad
	}

	public delegate void TweenCallback();

	public abstract class Tween
	{
		internal Motion m;
	}

	public class Tweener : Tween
	{
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.m.ease = ease == Ease.InQuad ? Motion.InQuad : ease == Ease.OutQuad ? Motion.OutQuad : ease == Ease.InOutQuad ? Motion.InOutQuad : Motion.Linear;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.m.onComplete = action == null ? null : new Action(action);
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.m.delay = delay;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.m.id = id;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		// The default ease is OutQuad, as in DOTween.
		internal static T Run<T>(T t, Component target, float duration, Action begin, Action<float> apply) where T : Tween
		{
			t.m = new Motion(target, target, duration, Motion.OutQuad, begin, apply);
			return t;
		}

		/// <summary>
		/// Passing complete as true changes nothing in this stub: the tweens just stop where they
		/// are. In DOTween, true sends them to their end values and runs their OnComplete
		/// callbacks.
		/// </summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			float from = 0f;
			return Run(new Tweener(), target, duration, () => from = target.volume, e => target.volume = Mathf.Lerp(from, endValue, e));
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero;
			return Run(new Tweener(), target, duration, () => from = target.localScale, e => target.localScale = Vector3.Lerp(from, endValue, e));
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			Quaternion from = Quaternion.identity, to = Quaternion.Euler(endValue.x, endValue.y, endValue.z);
			return Run(new Tweener(), target, duration, () => from = target.rotation, e => target.rotation = Quaternion.Slerp(from, to, e));
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			float from = 0f;
			return Run(new Tweener(), target, duration, () => from = target.anchoredPosition.y,
				e => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Mathf.Lerp(from, endValue, e)));
		}
	}

	public static class DOTween
	{
		// Kills, without completing, the tweens whose target or id is targetOrId.
		public static int Kill(object targetOrId, bool complete = false)
		{
			return Motion.Kill(m => targetOrId != null && (m.target == targetOrId || Equals(m.id, targetOrId)));
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			float from = 0f;
			TweenerCore<float, float, FloatOptions> t = new TweenerCore<float, float, FloatOptions>();
			t.m = new Motion(null, null, duration, Motion.OutQuad, () => from = getter(), e => setter(Mathf.Lerp(from, endValue, e)));
			return t;
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener
	{
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions
	{
	}
}
