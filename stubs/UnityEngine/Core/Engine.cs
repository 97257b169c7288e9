// Stand-in for Unity's player loop: MonoBehaviour messages (by reflection, any access level), coroutines and
// their yield types, Invoke, deferred Destroy. Stubs.Host.Frame drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Simulates Unity's per-frame lifecycle. Behaviours are woken and enabled through Engine when
	/// their object becomes live, get Start once and then the update message each frame. Coroutines
	/// advance in Step until they yield something that Ready checks on later frames. Destroy only
	/// queues an object; RunDestroys later runs OnDisable and OnDestroy, stops its coroutines and
	/// drops it from Engine's lists. Messages are found by reflection on types below MonoBehaviour
	/// and cached per type and name.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = this, frame = Engine.frame };
			co.stack.Push(routine);
			Engine.coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Engine.Find(GetType(), methodName, Type.EmptyTypes);
			Coroutine co = StartCoroutine((IEnumerator)m.Invoke(this, null));
			if (co != null) co.name = methodName;
			return co;
		}

		public void StopCoroutine(string methodName) => Engine.Stop(c => ReferenceEquals(c.owner, this) && c.name == methodName);
		public void StopAllCoroutines() => Engine.Stop(c => ReferenceEquals(c.owner, this));

		public void Invoke(string methodName, float time) =>
			Engine.invokes.Add(new Engine.Pending { target = this, method = methodName, due = Engine.time + time });

		public void CancelInvoke() => Engine.invokes.RemoveAll(p => ReferenceEquals(p.target, this));

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string name;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double waitUntil;
		internal int frame;
		internal bool done;

		internal Coroutine()
		{
		}

		internal bool Ready(bool endOfFrame)
		{
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || frame == Engine.frame) return false;
			if (wait is Coroutine c) return c.done;
			if (wait is AsyncOperation op) return op.isDone;
			if (wait is WaitForSeconds) return Engine.time >= waitUntil - 1e-6;
			return true;
		}

		// Runs the routine up to its next yield, entering nested enumerators.
		internal void Step()
		{
			frame = Engine.frame;
			wait = null;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					done = true;
					Debug.LogException(e);
					break;
				}
				if (done) break;
				if (!more)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				wait = y;
				if (y is WaitForSeconds w) waitUntil = Engine.time + w.seconds;
				break;
			}
			if (!done) return;
			Engine.coroutines.Remove(this);
			// Whoever waits on this one resumes at once.
			foreach (Coroutine c in Engine.coroutines.ToArray())
			{
				if (c.wait == this && !c.done) c.Step();
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset()
		{
		}
	}

	/// <summary>
	/// Unlike Unity's AsyncOperation, this one has only isDone; there is no progress, priority,
	/// allowSceneActivation or completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; protected internal set; }
	}

	internal static class Engine
	{
		internal sealed class Pending
		{
			internal MonoBehaviour target;
			internal string method;
			internal double due;
		}

		internal static GameObject pendingOwner;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Pending> invokes = new List<Pending>();
		internal static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
		internal static double time;
		internal static float deltaTime = 1f / 30f;
		internal static int frame;

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static void Clear()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			time = 0;
			frame = 0;
		}

		internal static MethodInfo Find(Type type, string name, Type[] args)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				}
				return methods[(type, name)] = m;
			}
		}

		internal static object Send(MonoBehaviour b, string message, params object[] args)
		{
			MethodInfo m = Find(b.GetType(), message, args.Length == 0 ? Type.EmptyTypes : new[] { typeof(bool) });
			if (m == null) return null;
			try
			{
				return m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void Wake(MonoBehaviour b)
		{
			b.awoken = true;
			Send(b, "Awake");
			if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.Live) Enable(b);
		}

		internal static void Enable(MonoBehaviour b)
		{
			b.onEnabled = true;
			Send(b, "OnEnable");
		}

		internal static void Disable(MonoBehaviour b)
		{
			b.onEnabled = false;
			Send(b, "OnDisable");
		}

		internal static void ActivationChanged(GameObject go, bool was)
		{
			bool now = go.Live;
			if (now && !was) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.destroyed || !go.Live) continue;
				if (!b.awoken) Wake(b);
				else if (b.enabled && !b.onEnabled) Enable(b);
			}
			foreach (Transform t in go.transform.children.ToArray())
			{
				if (t.gameObject.Live) Activate(t.gameObject);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour b)) continue;
				if (b.onEnabled) Disable(b);
				Stop(x => ReferenceEquals(x.owner, b));
			}
			foreach (Transform t in go.transform.children.ToArray())
			{
				if (t.gameObject.activeSelf) Deactivate(t.gameObject);
			}
		}

		internal static void Stop(Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (match(c))
				{
					c.done = true;
					coroutines.Remove(c);
				}
			}
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started || !b.awoken || b.destroyed || !b.enabled || !b.gameObject.Live) continue;
				b.started = true;
				if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
			}
		}

		internal static void RunUpdates(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started && !b.destroyed && b.enabled && b.gameObject.Live) Send(b, message);
			}
		}

		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.Ready(endOfFrame)) c.Step();
			}
		}

		internal static void RunInvokes()
		{
			foreach (Pending p in invokes.ToArray())
			{
				if (p.due > time + 1e-6 || !invokes.Remove(p)) continue;
				if (!p.target.destroyed) Send(p.target, p.method);
			}
		}

		internal static void RunDestroys()
		{
			for (;;)
			{
				List<(Object obj, double due)> due = destroyQueue.FindAll(d => d.due <= time + 1e-6);
				if (due.Count == 0) return;
				destroyQueue.RemoveAll(d => d.due <= time + 1e-6);
				foreach ((Object obj, double _) in due) DestroyNow(obj);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			// Destroying a Transform does nothing here and logs nothing, whereas Unity logs an
			// error telling the caller to destroy the game object instead.
			if (o is GameObject go)
			{
				if (go.Live) Deactivate(go);
				DestroyTree(go);
				go.transform.Detach();
			}
			else if (o is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour b) DestroyBehaviour(b);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else if (!(o is Component))
			{
				o.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour b) DestroyBehaviour(b);
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
			foreach (Transform t in go.transform.children.ToArray())
			{
				DestroyTree(t.gameObject);
			}
		}

		static void DestroyBehaviour(MonoBehaviour b)
		{
			if (b.onEnabled) Disable(b);
			Stop(x => ReferenceEquals(x.owner, b));
			if (b.awoken) Send(b, "OnDestroy");
			behaviours.Remove(b);
		}

		internal static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.awoken && !b.destroyed && b.gameObject.Live) Send(b, "OnApplicationPause", paused);
			}
		}
	}
}
