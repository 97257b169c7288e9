/*
 * Checks and requests the Android camera permission through a Java plugin, and reports the outcome
 * through the static OnCameraPermissionFinished event. The component is a singleton, created on
 * first access and kept across scene loads. AskCameraPermissions fires the event at once when the
 * permission is already granted. Otherwise it hands the plugin an AndroidPermissionCallback proxy,
 * whose granted and denied callbacks fire the event with true or false. Outside the editor,
 * AndroidPermissionsManager caches the current activity and the plugin object in statics. In the
 * editor, checks report granted, and requests and OpenSettings only print a message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AllowCameraPlugin : MonoBehaviour
{

	private const string ANDROID_CAMERA_PERMISSION_NAME = "android.permission.CAMERA";

	private static AllowCameraPlugin instance;
	public static AllowCameraPlugin Instance
	{
		get
		{
			// `!instance` uses Unity's object-to-bool conversion, so a destroyed instance also
			// counts as missing and a fresh GameObject and component are made.
			if (!instance)
			{

				GameObject allowCameraPluginObj = new GameObject("AllowCameraPlugin");
				instance = allowCameraPluginObj.AddComponent<AllowCameraPlugin>();
				// Keeps the singleton's GameObject alive when scenes change, so subscribers and
				// the cached instance stay valid.
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

    public delegate void CameraPermissionFinished(bool allowed);
    /// <summary>
    /// Static, so listeners can subscribe before the singleton exists; it carries true for granted
    /// and false for denied.
    /// </summary>
    public static event CameraPermissionFinished OnCameraPermissionFinished;

    public bool HasCameraPermissions()
    {
        if (!Application.isEditor)
        {
            return AndroidPermissionsManager.IsPermissionGranted(ANDROID_CAMERA_PERMISSION_NAME);
        }
        print("No camera set up for this platform. Default set to HAS CAMERA PERMISSIONS");
        return true;
    }

    /// <summary>
    /// Maps the permission to an int: 1 when granted, 0 when not; in the editor it is always 1.
    /// </summary>
    public int GetCameraPermissionsType()
    {
        if (!Application.isEditor)
        {
            return HasCameraPermissions() ? 1 : 0;
        }
        print("No camera set up for this platform. Default set to HAS CAMERA PERMISSIONS");
        return 1;
    }

	public void AskCameraPermissions()
	{

        if (!Application.isEditor) {

            // When the permission is already granted, the event fires synchronously inside this
            // call, before AskCameraPermissions returns.
            if (HasCameraPermissions()) {
                DispatchOnCameraPermissionFinished(HasCameraPermissions());

            } else {
                Debug.Log("AskCameraPermissions NO PERMISSION");
                // Asynchronous: the event fires later from whichever lambda the plugin invokes,
                // receiving the permission name, which is ignored here.
                AndroidPermissionsManager.RequestPermission(new [] { ANDROID_CAMERA_PERMISSION_NAME },  new AndroidPermissionCallback(
                 (grantedPermission) => {
                     Debug.Log("AskCameraPermissions GRANTED");
                     DispatchOnCameraPermissionFinished(true);
                 }, 
                 (deniedPermission) => {
                     Debug.Log("AskCameraPermissions NOT GRANTED");
                     DispatchOnCameraPermissionFinished(false);
                 })
             );
            }
        } else {
            // In the editor no event is dispatched, so code waiting on OnCameraPermissionFinished
            // gets no answer.
            print("Can't ask permissions for this platform.");
        }
    }

    public void OnAskCameraPermissionsFinished(string message)
    {
        bool allowed = false;
        // Exact, case-sensitive match: "true" gives allowed, while "True", "1" or any other string
        // gives false; a null message throws NullReferenceException.
        if (message.Equals("true"))
        {
            allowed = true;
        }
        DispatchOnCameraPermissionFinished(allowed);
    }

    void DispatchOnCameraPermissionFinished(bool allowed)
    {
        // The null check skips the call when nobody has subscribed, avoiding a
        // NullReferenceException.
        if (OnCameraPermissionFinished != null) OnCameraPermissionFinished(allowed);
    }

	/// <summary>
	/// Builds an APPLICATION_DETAILS_SETTINGS intent whose data is a "package:" URI for this app's
	/// package, made by Uri.fromParts, and starts it from the current activity so the user can
	/// grant the permission by hand.
	/// </summary>
	public void OpenSettings(){
        if (!Application.isEditor) {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

            AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName");

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", "android.settings.APPLICATION_DETAILS_SETTINGS");

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);

            intentObject.Call<AndroidJavaObject>("setData", uriObject);
            currentActivity.Call("startActivity", intentObject);
        } else {
            print("Can't open settings for this platform.");
        }
    }

    /// <summary>
    /// AndroidJavaProxy implementing the Java interface named in the base call; Java invokes
    /// OnPermissionGranted and OnPermissionDenied by name, so those method names must match the
    /// interface.
    /// </summary>
    public class AndroidPermissionCallback : AndroidJavaProxy
    {
        private event Action<string> OnPermissionGrantedAction;
        private event Action<string> OnPermissionDeniedAction;

        public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback) :
            base("com.unity3d.plugin.UnityAndroidPermissionsPlugin$IPermissionRequestResult")
        {
            // A null callback is never added, so its event stays null and the matching invoke
            // method does nothing.
            if (onGrantedCallback != null)
                OnPermissionGrantedAction += onGrantedCallback;

            if (onDeniedCallback != null)
                OnPermissionDeniedAction += onDeniedCallback;
        }

        public virtual void OnPermissionGranted(string permissionName)
        {
            if (OnPermissionGrantedAction != null)
                OnPermissionGrantedAction(permissionName);
        }

        public virtual void OnPermissionDenied(string permissionName)
        {
            if (OnPermissionDeniedAction != null)
                OnPermissionDeniedAction(permissionName);
        }
    }

    public class AndroidPermissionsManager
    {
        

        /// <summary>
        /// Fetched from UnityPlayer.currentActivity on first use and then reused for the life of
        /// the process.
        /// </summary>
        private static AndroidJavaObject m_Activity;

		private static AndroidJavaObject GetActivity()
        {
            if (m_Activity == null)
            {
				var activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				m_Activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            }

            return m_Activity;
        }
        
		private static AndroidJavaObject m_PermissionService;

        private static AndroidJavaObject GetPermissionsService()
        {
			// Creates the plugin object once, on first call, and returns the cached instance
			// afterwards.
			return m_PermissionService ??
                   (m_PermissionService = new AndroidJavaObject("com.unity3d.plugin.UnityAndroidPermissionsPlugin"));
        }

        public static bool IsPermissionGranted(string permissionName)
        {
            return GetPermissionsService().Call<bool>("IsPermissionGranted", GetActivity(), permissionName);
        }

        public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
        {
            // The result arrives through the callback proxy rather than as a return value.
            GetPermissionsService().Call("RequestPermissionAsync", GetActivity(), permissionNames, callback);
        }
    }

}
