// Stand-in for Unity's Android bridge acting as the device: it answers, by method name, the Java calls that
// AllowCameraPlugin makes (the permission plug-in, the activity, intents), from the host's device state.
using System;
using System.Reflection;
using Stubs;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className;
		// A java String's or Uri's text; an Intent's action.
		string value;
		// An Intent's data.
		string data;

		/// <summary>
		/// The constructor arguments are ignored in this stub, unlike Unity, which passes them to
		/// the Java constructor; the object keeps only its class name.
		/// </summary>
		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		AndroidJavaObject(string className, string value) : this(className)
		{
			this.value = value;
		}

		static string Text(object arg)
		{
			return arg is AndroidJavaObject o ? o.value : (string)arg;
		}

		static T Cast<T>(object result)
		{
			return result == null ? default : (T)result;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Cast<T>(Invoke(methodName, args));
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (methodName == "fromParts") return Cast<T>(new AndroidJavaObject("android.net.Uri", Text(args[0]) + ":" + Text(args[1])));
			throw new NotSupportedException(className + "." + methodName);
		}

		public T GetStatic<T>(string fieldName)
		{
			if (fieldName == "currentActivity") return Cast<T>(new AndroidJavaObject("android.app.Activity"));
			throw new NotSupportedException(className + "." + fieldName);
		}

		object Invoke(string methodName, object[] args)
		{
			switch (methodName)
			{
				case "getApplicationContext":
					return new AndroidJavaObject("android.content.Context");
				case "getPackageName":
					return new AndroidJavaObject("java.lang.String", Host.PackageName);
				case "setAction":
					value = Text(args[0]);
					return this;
				case "setData":
					data = Text(args[0]);
					return this;
				case "startActivity":
					AndroidJavaObject intent = (AndroidJavaObject)args[0];
					Host.SettingsIntents.Add(intent.value + " " + intent.data);
					return null;
				case "IsPermissionGranted":
					return Granted(Text(args[1]));
				case "RequestPermissionAsync":
					string[] names = (string[])args[1];
					AndroidJavaProxy callback = (AndroidJavaProxy)args[2];
					// The user's answer (Host.PermissionAnswer) arrives in a later frame through the proxy.
					Host.Later(() =>
					{
						foreach (string name in names)
						{
							bool granted = Granted(name) || Host.PermissionAnswer;
							if (name.EndsWith(".CAMERA")) Host.CameraPermission = granted;
							else Host.StoragePermission = granted;
							callback.Invoke(granted ? "OnPermissionGranted" : "OnPermissionDenied", name);
						}
					});
					return null;
			}
			// A method name not answered above throws NotSupportedException in this stub, whereas
			// Unity calls the Java method of that name.
			throw new NotSupportedException(className + "." + methodName);
		}

		static bool Granted(string permission)
		{
			return permission.EndsWith(".CAMERA") ? Host.CameraPermission : Host.StoragePermission;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface)
		{
		}

		// Java calls the proxy's methods by name.
		internal void Invoke(string methodName, params object[] args)
		{
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, args);
		}
	}
}
