// Stand-in: the device side of the host API (not Unity API). The state the device stand-ins answer from (ARCore,
// Android permissions, screen reader, dialog answers) and what the plug-in stand-ins recorded; tweens and other
// later work advance once a frame in TickDevices.
using System;
using System.Collections.Generic;
using GoogleARCore;
using UnityEngine;

namespace Stubs
{
	public static partial class Host
	{
		// Defaults (also after Reset): ARCore installed and tracking a floor at y = 0, permissions granted.
		public static ApkAvailabilityStatus ArCoreApk = ApkAvailabilityStatus.SupportedInstalled;
		public static ApkInstallationStatus ArCoreInstallAnswer = ApkInstallationStatus.Success;
		public static bool ArCoreTracking = true;
		// When the app last resumed: ARCore tracks again a second after it.
		internal static float resumedAt = float.NegativeInfinity;
		// Height of the detected floor plane; null = no plane.
		public static float? FloorY = 0f;
		public static bool CameraPermission = true, StoragePermission = true;
		// What the user answers to the next permission request.
		public static bool PermissionAnswer = true;
		public static string PackageName = "com.example.museum";
		// Intents started, as "action data".
		public static readonly List<string> SettingsIntents = new List<string>();

		public static bool ScreenReader;
		public static GameObject Focus;

		// The open native dialog; DialogButtons is null when none is open.
		public static string DialogTitle, DialogMessage;
		public static string[] DialogButtons;
		internal static Action<string> dialogCallback;

		public static readonly List<string> Analytics = new List<string>();
		public static readonly List<string> SavedPhotos = new List<string>();

		static readonly List<(float, Action)> later = new List<(float, Action)>();

		// Presses a button of the open dialog: it closes and the app is told the label. False if no such button.
		public static bool AnswerDialog(string label)
		{
			if (DialogButtons == null || Array.IndexOf(DialogButtons, label) < 0) return false;
			Action<string> callback = dialogCallback;
			DialogTitle = DialogMessage = null;
			DialogButtons = null;
			dialogCallback = null;
			callback?.Invoke(label);
			return true;
		}

		// Runs action in TickDevices of a later frame.
		internal static void Later(Action action)
		{
			later.Add((Time.time, action));
		}

		// Where ray meets the floor plane, if there is one in front of it.
		internal static bool HitFloor(Ray ray, out Vector3 point)
		{
			point = Vector3.zero;
			if (FloorY == null || Math.Abs(ray.direction.y) < 1e-6f) return false;
			float distance = (FloorY.Value - ray.origin.y) / ray.direction.y;
			if (distance < 0f) return false;
			point = ray.origin + ray.direction * distance;
			return true;
		}

		static partial void ResetDevices()
		{
			ArCoreApk = ApkAvailabilityStatus.SupportedInstalled;
			ArCoreInstallAnswer = ApkInstallationStatus.Success;
			ArCoreTracking = true;
			resumedAt = float.NegativeInfinity;
			FloorY = 0f;
			CameraPermission = StoragePermission = PermissionAnswer = true;
			SettingsIntents.Clear();
			ScreenReader = false;
			Focus = null;
			DialogTitle = DialogMessage = null;
			DialogButtons = null;
			dialogCallback = null;
			Analytics.Clear();
			SavedPhotos.Clear();
			later.Clear();
			Motion.All.Clear();
			ScreenshotManager.Reset();
		}

		static partial void TickDevices()
		{
			Motion.Tick(Time.deltaTime);
			foreach ((float time, Action action) item in later.ToArray())
			{
				if (item.time < Time.time && later.Remove(item)) Safely(item.action);
			}
		}
	}
}
