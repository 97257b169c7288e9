// Stand-in: the host's side of the Unity engine stand-in (not Unity API). player/ and tests/ use it to
// reset the engine, run frames, feed input and device answers, and read back what was recorded.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Stubs
{
	public static partial class Host
	{
		public static float FrameStep = 1f / 30f;
		public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool PointerOverUI;

		public static readonly List<string> Logs = new List<string>();
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitRequested;
		public static int Vibrations;

		internal static string persistentDataPath, temporaryCachePath;
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		static partial void ResetUI();
		static partial void ResetDevices();
		static partial void TickUI();
		static partial void TickDevices();

		static Host()
		{
			string temp = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
			SetDataFolders(Path.Combine(temp, "persistent"), Path.Combine(temp, "cache"));
		}

		// Destroys every object without messages and clears the state of every stand-in.
		public static void Reset()
		{
			Engine.Clear();
			Engine.deltaTime = FrameStep;
			prefabs.Clear();
			Input.Reset();
			SetScreen(1080, 1920);
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			lock (Logs) Logs.Clear();
			lock (OpenedURLs) OpenedURLs.Clear();
			QuitRequested = false;
			Vibrations = 0;
			PointerOverUI = false;
			Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Application.ClearCallbacks();
			UnityEngine.Random.rng = new System.Random(0);
			PlayerPrefs.Load();
			ResetUI();
			ResetDevices();
		}

		public static void SetDataFolders(string persistentDataPath, string temporaryCachePath)
		{
			Directory.CreateDirectory(persistentDataPath);
			Directory.CreateDirectory(temporaryCachePath);
			Host.persistentDataPath = persistentDataPath;
			Host.temporaryCachePath = temporaryCachePath;
			PlayerPrefs.Load();
		}

		// One frame: time, input, Start, Update, coroutines, Invoke, UI and device ticks, LateUpdate,
		// end-of-frame coroutines, deferred Destroy.
		public static void Frame()
		{
			Engine.frame++;
			Engine.deltaTime = FrameStep;
			Engine.time += FrameStep;
			Input.Latch();
			Engine.RunStarts();
			Engine.RunUpdates("Update");
			Engine.RunCoroutines(false);
			Engine.RunInvokes();
			TickUI();
			TickDevices();
			Engine.RunUpdates("LateUpdate");
			Engine.RunCoroutines(true);
			Engine.RunDestroys();
			PointerOverUI = false;
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void RunSeconds(float s) => Frames((int)Math.Ceiling(s / FrameStep - 1e-4));

		public static void SetScreen(int w, int h)
		{
			Screen.w = w;
			Screen.h = h;
		}

		public static void TouchDown(float x, float y) => SetTouches(new Vector2(x, y));

		public static void TouchMove(float x, float y)
		{
			if (Input.fingers.Count > 0) Input.fingers[0] = new Vector2(x, y);
		}

		// A touch released before any frame saw it still gives one frame down.
		public static void TouchUp()
		{
			if (Input.latched.Count == 0 && Input.fingers.Count > 0) Input.releaseAfterLatch = true;
			else Input.fingers.Clear();
		}

		public static void SetTouches(params Vector2[] p)
		{
			Input.fingers = new List<Vector2>(p);
			Input.releaseAfterLatch = false;
		}

		public static void KeyDown(KeyCode k) => Input.pendingKeys.Add(k);

		public static void Pause() => Engine.Pause(true);
		public static void Resume()
		{
			resumedAt = Time.time;
			Engine.Pause(false);
		}

		// An asset outside the scene: it and anything under it get no messages and are never found.
		public static GameObject CreatePrefab(string name) => new GameObject(name, true);

		public static void RegisterPrefab(string path, GameObject prefab) => prefabs[path] = prefab;

		internal static GameObject GetPrefab(string path) => prefabs.TryGetValue(path, out GameObject go) ? go : null;
	}
}
