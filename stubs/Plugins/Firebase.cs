// Stand-in for the Firebase Analytics plug-in: records screens and events (with their parameters and types) into
// Host.Analytics and logs them.
using System.Globalization;
using System.Linq;
using Stubs;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		internal readonly string text;

		public Parameter(string parameterName, string parameterValue)
		{
			text = parameterName + "=" + parameterValue;
		}

		public Parameter(string parameterName, double parameterValue)
		{
			text = parameterName + "=" + parameterValue.ToString("0.###", CultureInfo.InvariantCulture) + ":double";
		}

		public Parameter(string parameterName, long parameterValue)
		{
			text = parameterName + "=" + parameterValue + ":long";
		}
	}

	public static class FirebaseAnalytics
	{
		/// <summary>
		/// screenClass is ignored here, unlike Firebase, which reports it as the class of the
		/// screen.
		/// </summary>
		public static void SetCurrentScreen(string screenName, string screenClass)
		{
			Record("screen " + screenName);
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			Record(string.Join(" ", new[] { "event", name }.Concat(parameters.Select(p => p.text))));
		}

		static void Record(string entry)
		{
			Host.Analytics.Add(entry);
			Debug.Log("Analytics: " + entry);
		}
	}
}
