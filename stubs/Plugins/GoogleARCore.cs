// Stand-in for the GoogleARCore plug-in acting as the device: session state, APK check and install, and a floor
// plane that Frame.Raycast intersects, all from the host's device state (Stubs.Host, HostDevices.cs).
using System;
using Stubs;
using UnityEngine;

namespace GoogleARCore
{
	public enum SessionStatus
	{
		NotTracking, Tracking, ErrorApkNotAvailable, ErrorPermissionNotGranted, ErrorSessionConfigurationNotSupported, FatalError
	}

	public enum ApkAvailabilityStatus
	{
		UnsupportedDeviceNotCapable, SupportedInstalled, SupportedNotInstalled, SupportedApkTooOld
	}

	public enum ApkInstallationStatus
	{
		Success, ErrorUserDeclined, ErrorDeviceNotCompatible, ErrorAndroidVersionNotSupported
	}

	[Flags]
	public enum TrackableHitFlags
	{
		PlaneWithinPolygon = 1, PlaneWithinBounds = 2
	}

	public struct TrackableHit
	{
		public Pose Pose { get; internal set; }
	}

	public static class Session
	{
		public static SessionStatus Status
		{
			get
			{
				if (Host.ArCoreApk != ApkAvailabilityStatus.SupportedInstalled) return SessionStatus.ErrorApkNotAvailable;
				if (!Host.CameraPermission) return SessionStatus.ErrorPermissionNotGranted;
				// After a resume the session needs a moment to find its planes again.
				return Host.ArCoreTracking && Time.time >= Host.resumedAt + 1f ? SessionStatus.Tracking : SessionStatus.NotTracking;
			}
		}

		public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability()
		{
			return new AsyncTask<ApkAvailabilityStatus>(() => Host.ArCoreApk);
		}

		// On Success the APK counts as installed from then on.
		public static AsyncTask<ApkInstallationStatus> RequestApkInstallation(bool userRequested)
		{
			return new AsyncTask<ApkInstallationStatus>(() =>
			{
				if (Host.ArCoreInstallAnswer == ApkInstallationStatus.Success) Host.ArCoreApk = ApkAvailabilityStatus.SupportedInstalled;
				return Host.ArCoreInstallAnswer;
			});
		}
	}

	// The answer is read from the device a frame after the request; Result is valid once WaitForCompletion is done.
	public class AsyncTask<T>
	{
		readonly Func<T> answer;
		readonly float asked = Time.time;
		bool done;
		T result;

		internal AsyncTask(Func<T> answer)
		{
			this.answer = answer;
		}

		public T Result
		{
			get
			{
				Complete();
				return result;
			}
		}

		bool Complete()
		{
			if (!done && Time.time > asked)
			{
				result = answer();
				done = true;
			}
			return done;
		}

		public CustomYieldInstruction WaitForCompletion()
		{
			return new Wait(this);
		}

		class Wait : CustomYieldInstruction
		{
			readonly AsyncTask<T> task;

			internal Wait(AsyncTask<T> task)
			{
				this.task = task;
			}

			public override bool keepWaiting => !task.Complete();
		}
	}

	public static class Frame
	{
		// x, y in pixels; hits the host's floor plane while tracking.
		public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hit)
		{
			hit = default;
			Camera camera = Camera.main;
			if (Session.Status != SessionStatus.Tracking || camera == null) return false;
			if (!Host.HitFloor(camera.ScreenPointToRay(new Vector3(x, y, 0f)), out Vector3 point)) return false;
			hit.Pose = new Pose { position = point };
			return true;
		}
	}
}
