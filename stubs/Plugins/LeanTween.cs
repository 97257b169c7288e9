// Stand-in for the LeanTween plug-in: frame-driven tweens tied to a GameObject (see Stubs.Motion).
using System;
using Stubs;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	easeInQuad, easeInOutQuad, easeInOutSine
}

public class LTDescr
{
	internal Motion m;
	internal Action<float> onUpdate;
	internal Action<Vector2> onUpdateVector2;

	public LTDescr setEase(LeanTweenType type)
	{
		m.ease = type == LeanTweenType.easeInQuad ? Motion.InQuad : type == LeanTweenType.easeInOutQuad ? Motion.InOutQuad : Motion.InOutSine;
		return this;
	}

	public LTDescr setEaseOutSine() { m.ease = Motion.OutSine; return this; }
	public LTDescr setEaseOutQuad() { m.ease = Motion.OutQuad; return this; }
	public LTDescr setDelay(float delay) { m.delay = delay; return this; }
	public LTDescr setOnComplete(Action onComplete) { m.onComplete = onComplete; return this; }
	public LTDescr setOnStart(Action onStart) { m.onStart = onStart; return this; }
	public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
	public LTDescr setOnUpdateVector2(Action<Vector2> onUpdate) { onUpdateVector2 = onUpdate; return this; }

	// There and back `loops` times, then onComplete once.
	public LTDescr setLoopPingPong(int loops) { m.legs = 2 * loops; return this; }
}

public static class LeanTween
{
	// Kills every tween tied to go, without calling onComplete.
	public static void cancel(GameObject go)
	{
		Motion.Kill(m => m.target != null && m.target == (object)go);
	}

	static LTDescr Run(GameObject go, UnityEngine.Object owner, float time, Action begin, Action<LTDescr, float> apply)
	{
		LTDescr d = new LTDescr();
		d.m = new Motion(go, owner, time, Motion.Linear, begin, e => apply(d, e));
		return d;
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		float from = 0f;
		return Run(canvasGroup.gameObject, canvasGroup, time, () => from = canvasGroup.alpha,
			(d, e) => canvasGroup.alpha = Mathf.Lerp(from, to, e));
	}

	static LTDescr Fade(Graphic graphic, float to, float time)
	{
		float from = 0f;
		return Run(graphic.gameObject, graphic, time, () => from = graphic.color.a, (d, e) =>
		{
			Color c = graphic.color;
			c.a = Mathf.Lerp(from, to, e);
			graphic.color = c;
		});
	}

	public static LTDescr alphaText(RectTransform rectTransform, float to, float time)
	{
		return Fade(rectTransform.GetComponent<Text>(), to, time);
	}

	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		return Fade(rectTransform.GetComponent<Image>(), to, time);
	}

	public static LTDescr moveY(RectTransform rectTransform, float to, float time)
	{
		float from = 0f;
		return Run(rectTransform.gameObject, rectTransform, time, () => from = rectTransform.anchoredPosition.y, (d, e) =>
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Mathf.Lerp(from, to, e)));
	}

	public static LTDescr scale(GameObject go, Vector3 to, float time)
	{
		Vector3 from = Vector3.zero;
		return Run(go, go, time, () => from = go.transform.localScale, (d, e) => go.transform.localScale = Vector3.Lerp(from, to, e));
	}

	// A value tween also serves as a cancellable timer on go.
	public static LTDescr value(GameObject go, float from, float to, float time)
	{
		return Run(go, go, time, () => { }, (d, e) => d.onUpdate?.Invoke(Mathf.Lerp(from, to, e)));
	}

	public static LTDescr value(GameObject go, Vector2 from, Vector2 to, float time)
	{
		return Run(go, go, time, () => { }, (d, e) => d.onUpdateVector2?.Invoke(from + (to - from) * e));
	}
}
