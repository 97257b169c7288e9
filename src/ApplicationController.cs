/*
 * Holds app-wide device state: a cached main camera, a floor height that depends on AR, per-frame
 * screen-size change detection and ARCore availability. CheckARCoreSupport runs a coroutine that
 * queries the ARCore APK, requests installation when it is missing or too old, and reports whether
 * AR can be used. On resume from pause, when onboarding is over, the tutorial is done and AR is
 * on, it returns the state machine to surface detection, stops voice-over and raises
 * OnDetectionReset.
 */
using GoogleARCore;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApplicationController : Singleton<ApplicationController> {
	
	public delegate void DisplayOrientationChanged();
	public event DisplayOrientationChanged EventOrientationChanged;

	public delegate void DetectionReset();
	public static event DetectionReset OnDetectionReset;

	Camera _cameraMain;
	public Camera cameraMain {
		get {
			// Camera.main is only looked up while the cache is null or destroyed; a setter value
			// replaces it.
			if (_cameraMain == null) {
				_cameraMain = Camera.main;
			}
			return _cameraMain;
		}
		set {
			_cameraMain = value;
		}
	}
	
	public float floorY {
		get {
			// 0 when AR is both usable and enabled in settings, otherwise 0.3.
			return IsARSupported && Settings.Instance.IsAREnabled() ? 0f : 0.3f;
		}
	}


	int _lastWidth;
	int _lastHeight;

	bool _isARSupportedAndroid;
	public bool IsARSupported {
		get {
			// The cached flag is set only by the support coroutine, while the status checks read
			// the live session, so a later session error also makes this false.
			return _isARSupportedAndroid 
			&& Session.Status != SessionStatus.ErrorApkNotAvailable
			&& Session.Status != SessionStatus.ErrorPermissionNotGranted
			&& Session.Status != SessionStatus.ErrorSessionConfigurationNotSupported
			&& Session.Status != SessionStatus.FatalError;
		}
	}

	protected override void Awake() {
		base.Awake();

		_lastWidth = Screen.width;
		_lastHeight = Screen.height;
	}

	void Start() {
		// With AR saved on, the support check runs once at launch, and a failed one turns AR off.
		if (Settings.Instance.IsAREnabled()) {
			CheckARCoreSupport(false, delegate (bool supported) { if (!supported) Settings.Instance.SetAREnabled(false); });
		}
	}

	protected void Update() {
		
		// Any width or height change, including a rotation, fires EventOrientationChanged once
		// before the new size is stored.
		if (_lastWidth != Screen.width || _lastHeight != Screen.height) {
			if(EventOrientationChanged!=null) EventOrientationChanged();
			
			_lastWidth = Screen.width;
			_lastHeight = Screen.height;
		}
	}

	public void CheckARCoreSupport(bool userRequest, System.Action<bool> onComplete) {
		StartCoroutine(RoutineCheckARCoreSupport(userRequest, onComplete));
	}

	IEnumerator RoutineCheckARCoreSupport(bool userRequest, System.Action<bool> onComplete) {

		// Cleared before the asynchronous check, so IsARSupported reads false until the coroutine
		// finishes.
		_isARSupportedAndroid = false;
		bool isAREnabled = false;
		bool requiresUpdate = false;

		var status = Session.CheckApkAvailability();
		yield return status.WaitForCompletion();

		switch (status.Result) {
			case ApkAvailabilityStatus.SupportedInstalled:
				isAREnabled = true;
				_isARSupportedAndroid = true;
				break;
				
			// Supported but missing or outdated: the device counts as supported, but AR stays off
			// unless the installation below succeeds.
			case ApkAvailabilityStatus.SupportedNotInstalled:
			case ApkAvailabilityStatus.SupportedApkTooOld:
				_isARSupportedAndroid = true;
				isAREnabled = false;
				requiresUpdate = true;
				break;
				
			default:
				isAREnabled = false;
				_isARSupportedAndroid = false;
				break;
		}
		if (requiresUpdate) {
			// userRequest is passed straight through to the installation request.
			var statusInstall = Session.RequestApkInstallation(userRequest);
			yield return statusInstall.WaitForCompletion();
			// An incompatible device or Android version clears support; success enables AR; any
			// other result keeps support but leaves AR off.
			switch (statusInstall.Result) {
				case ApkInstallationStatus.ErrorDeviceNotCompatible:
				case ApkInstallationStatus.ErrorAndroidVersionNotSupported:
					isAREnabled = false;
					_isARSupportedAndroid = false;
					break;
				case ApkInstallationStatus.Success:
					isAREnabled = true;
					break;
				default:
					isAREnabled = false;
					break;
			}
		}
		// Waits one frame before reporting the result.
		yield return null;

		// The reported value also requires IsARSupported, so a session error status can turn a
		// successful install into false.
		if (onComplete != null) onComplete(isAREnabled && IsARSupported);
	}

	private void OnApplicationPause(bool pauseStatus) {

		// Acts only on resume (pauseStatus false), never on pause.
		if (pauseStatus == false) {
			if (StateMachine.Instance.currentState != StateMachine.State.OnBoarding
		&& Settings.Instance.IsTutorialDone()
		&& Settings.Instance.IsAREnabled() 
				&& !StateMachine.Instance.IsCurrentState(StateMachine.State.SurfaceDetection)
				&& !StateMachine.Instance.IsCurrentState(StateMachine.State.Camera)) {
				
				StateMachine.Instance.ChangeState(StateMachine.State.SurfaceDetection);
				VoiceOverManager.instance.Stop();
				DispatchOnDetectionReset();
			}
		}
	}

	void DispatchOnDetectionReset() {
		if (OnDetectionReset != null) OnDetectionReset();
	}
}
