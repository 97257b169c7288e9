// Stand-in core shared by the LeanTween and DOTween stand-ins: a tween driven by the frame loop (Host.TickDevices).
using System;
using System.Collections.Generic;

namespace Stubs
{
	internal class Motion
	{
		internal static readonly List<Motion> All = new List<Motion>();

		internal object target, id;
		internal UnityEngine.Object owner;
		internal float time, delay, elapsed;
		internal int legs = 1;
		internal Func<float, float> ease;
		internal Action onStart, onComplete;
		readonly Action begin;
		readonly Action<float> apply;
		bool started, back;

		internal Motion(object target, UnityEngine.Object owner, float time, Func<float, float> ease, Action begin, Action<float> apply)
		{
			this.target = target;
			this.owner = owner;
			this.time = time;
			this.ease = ease;
			this.begin = begin;
			this.apply = apply;
			All.Add(this);
			// A time of 0 applies at once; the next tick still runs the callbacks.
			if (time <= 0f)
			{
				begin();
				apply(1f);
			}
		}

		internal static float Linear(float t) => t;
		internal static float InQuad(float t) => t * t;
		internal static float OutQuad(float t) => t * (2f - t);
		internal static float InOutQuad(float t) => t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		internal static float InOutSine(float t) => (1f - (float)Math.Cos(Math.PI * t)) / 2f;
		internal static float OutSine(float t) => (float)Math.Sin(Math.PI * t / 2);

		internal static int Kill(Predicate<Motion> match)
		{
			return All.RemoveAll(match);
		}

		internal static void Tick(float dt)
		{
			foreach (Motion m in All.ToArray())
			{
				if (All.Contains(m)) Host.Safely(() => m.Step(dt));
			}
		}

		void Step(float dt)
		{
			// Tweens on a destroyed target just stop.
			if ((object)owner != null && owner == null)
			{
				All.Remove(this);
				return;
			}
			if (delay > 0f)
			{
				delay -= dt;
				if (delay > 1e-4f) return;
				dt = Math.Max(-delay, 0f);
				delay = 0f;
			}
			if (!started)
			{
				started = true;
				begin();
				onStart?.Invoke();
				if (!All.Contains(this)) return;
			}
			elapsed += dt;
			float t = elapsed < time - 1e-4f ? elapsed / time : 1f;
			apply(ease(back ? 1f - t : t));
			if (t < 1f || !All.Contains(this)) return;
			if (--legs > 0)
			{
				// Ping-pong: the next leg runs the other way.
				back = !back;
				elapsed = 0f;
				return;
			}
			All.Remove(this);
			onComplete?.Invoke();
		}
	}
}
