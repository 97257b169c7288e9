// Stand-in for Unity's device-facing statics: Screen, Input (touches/mouse/keys fed by Stubs.Host), Time,
// Handheld, Debug (recorded into Stubs.Host.Logs) and Application (Android player, URLs/Quit recorded).
using System;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
	/// <summary>
	/// Input sees the host's fingers only through Latch, once per frame. Latch turns the fingers
	/// now and at the previous latch into Unity-style touches and first-finger mouse state. Keys
	/// queued since the last latch become that frame's keys. Log calls go to Host.Logs and then to
	/// logMessageReceivedThreaded.
	/// </summary>
	public static class Screen
	{
		internal static int w = 1080, h = 1920;

		public static int width => w;
		public static int height => h;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		internal const int SystemSetting = -2;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended
	}

	/// <summary>
	/// Only position and phase exist; Unity's Touch also has fingerId, deltaPosition and more.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		// The host's fingers now, and as latched at the last frame.
		internal static List<Vector2> fingers = new List<Vector2>(), latched = new List<Vector2>();
		internal static bool releaseAfterLatch;
		internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static Touch[] touches = new Touch[0];
		static Vector3 mouse;
		static bool held, down, up;

		internal static void Reset()
		{
			fingers.Clear();
			latched.Clear();
			releaseAfterLatch = false;
			pendingKeys.Clear();
			keys.Clear();
			touches = new Touch[0];
			mouse = Vector3.zero;
			held = down = up = false;
		}

		internal static void Latch()
		{
			var list = new List<Touch>();
			for (int i = 0; i < fingers.Count; i++)
			{
				TouchPhase phase = i >= latched.Count ? TouchPhase.Began
					: fingers[i].x == latched[i].x && fingers[i].y == latched[i].y ? TouchPhase.Stationary : TouchPhase.Moved;
				list.Add(new Touch { position = fingers[i], phase = phase });
			}
			for (int i = fingers.Count; i < latched.Count; i++)
			{
				list.Add(new Touch { position = latched[i], phase = TouchPhase.Ended });
			}
			touches = list.ToArray();
			down = fingers.Count > 0 && latched.Count == 0;
			up = fingers.Count == 0 && latched.Count > 0;
			held = fingers.Count > 0;
			if (held) mouse = fingers[0];
			latched = new List<Vector2>(fingers);
			if (releaseAfterLatch) fingers.Clear();
			releaseAfterLatch = false;
			keys = pendingKeys;
			pendingKeys = new HashSet<KeyCode>();
		}

		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static Vector3 mousePosition => mouse;
		public static bool GetMouseButton(int button) => button == 0 && held;
		public static bool GetMouseButtonDown(int button) => button == 0 && down;
		public static bool GetMouseButtonUp(int button) => button == 0 && up;
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
	}

	public static class Time
	{
		public static float time => (float)Engine.time;
		public static float deltaTime => Engine.deltaTime;
		/// <summary>
		/// This follows the simulated clock, whereas in Unity it is wall-clock time, unaffected by
		/// time scale or pauses.
		/// </summary>
		public static float realtimeSinceStartup => (float)Engine.time;
	}

	public static class Handheld
	{
		public static void Vibrate() => Host.Vibrations++;
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static bool isDebugBuild => false;

		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) =>
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

		static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message?.ToString() ?? "Null";
			string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : "[Error] ";
			lock (Host.Logs) Host.Logs.Add(prefix + text);
			Application.Raise(text, stackTrace, type);
		}
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceivedThreaded;

		internal static void Raise(string condition, string stackTrace, LogType type) =>
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);

		internal static void ClearCallbacks() => logMessageReceivedThreaded = null;

		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string streamingAssetsPath => Host.StreamingAssetsPath;
		public static string persistentDataPath => Host.persistentDataPath;
		public static string temporaryCachePath => Host.temporaryCachePath;
		public static NetworkReachability internetReachability => Host.Reachability;

		public static void OpenURL(string url)
		{
			lock (Host.OpenedURLs) Host.OpenedURLs.Add(url);
		}

		public static void Quit() => Host.QuitRequested = true;
	}
}
