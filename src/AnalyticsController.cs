/*
 * Sends Firebase Analytics events for screens, buttons, links, options, hotspots and artefact
 * loading. Awake subscribes to artefact load start and completion and to Unity's threaded log
 * messages, and OnDestroy removes the same handlers. Load start records the realtime clock; load
 * completion reports the elapsed time and stores the loaded artefact's data, whose title later
 * hotspot events include. Every typed helper builds a name-to-value dictionary and passes it
 * through TrackEvent, which converts the values into Firebase parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using AssetBundles;

public class AnalyticsController : Singleton<AnalyticsController> {

	[SerializeField]
	private bool _enableLogging = false;

	float _loadStartTime;
	string _lastScreen;
	ArtefactData _artefact;

	protected override void Awake() {
		base.Awake();

		ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
		AssetLoader.instance.EventLoadStart += OnArtefactLoadStart;
		Application.logMessageReceivedThreaded += OnLogMessageRecieved;
	}

	protected void OnDestroy() {
		ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
		AssetLoader.instance.EventLoadStart -= OnArtefactLoadStart;
		Application.logMessageReceivedThreaded -= OnLogMessageRecieved;
	}

	public void TrackScreen(string screenName) {
		// Repeats of the last screen are dropped, so only screen changes are sent; the name is
		// passed as both screen name and screen class.
		if (screenName == _lastScreen) return;
        FirebaseAnalytics.SetCurrentScreen(screenName, screenName);
		_lastScreen = screenName;
	}

	public void TrackButton(string buttonName, string info = null) {
		
		string eventName = "button";
		Dictionary<string, object> data = new Dictionary<string, object>(){
            {"name", buttonName },
			{"info", info }
        };
		TrackEvent(eventName, data);
	}

	public void TrackLink(string linkName, string URL) {
		string eventName = "link";
		Dictionary<string, object> data = new Dictionary<string, object>(){
			{"name", linkName},
			{"target", URL }
		};
		TrackEvent(eventName, data);
	}
	
	public void TrackOption(string optionName, string optionValue) {
		string eventName = "option";
		Dictionary<string, object> data = new Dictionary<string, object>(){
			{"name", optionName},
			{"value", optionValue }
		};
		TrackEvent(eventName, data);
	}

	public void TrackHotspot(HotspotType type, string hotspotID) {
		string eventName = "hotspot";
		Dictionary<string, object> data = new Dictionary<string, object>(){
            {"type", type.ToString()},
			{"id", hotspotID },
			{"artefact", _artefact?.title }
		};

		TrackEvent(eventName, data);
	}

	/// <summary>
	/// Fills one Parameter slot per dictionary entry, in enumeration order. An int is widened to
	/// long, and floats and doubles stay numeric. Any other non-null value is sent through
	/// ToString, and null is sent as "". Example: {"loadDuration", 2.5f} becomes a float parameter
	/// and {"info", null} becomes info="". A null dictionary throws.
	/// </summary>
	public void TrackEvent(string eventName, Dictionary<string, object> data) {

		int index = 0;
		Parameter[] parameters = new Parameter[data.Count];
		
		foreach(KeyValuePair<string, object> dataEntry in data) {
			if(dataEntry.Value is int) {
				parameters[index] = new Parameter(dataEntry.Key, (long)((int)dataEntry.Value));
			} else if(dataEntry.Value is float) {
				parameters[index] = new Parameter(dataEntry.Key, (float)dataEntry.Value);
			} else if (dataEntry.Value is double) {
				parameters[index] = new Parameter(dataEntry.Key, (double)dataEntry.Value);
			} else if(dataEntry.Value != null) {
				parameters[index] = new Parameter(dataEntry.Key, dataEntry.Value.ToString());
			} else {
               parameters[index] = new Parameter(dataEntry.Key, "");
			}

            index++;
		}

        FirebaseAnalytics.LogEvent(eventName, parameters);
	}

	void OnArtefactLoaded(Artefact artefact) {
		// A null artefact clears the stored data, and the event reports the name "Globe".
		_artefact = artefact != null ? artefact.artefactData : null;
		string eventName = "artefactLoadComplete";
		Dictionary<string, object> data = new Dictionary<string, object>(){
			{"name", _artefact != null ? _artefact.title : "Globe"},
			{"loadDuration", Time.realtimeSinceStartup - _loadStartTime}
		};
		TrackEvent(eventName, data);
	}

	void OnArtefactLoadStart(ArtefactData artefact, AssetBundleLoadAssetOperation load) {
		// realtimeSinceStartup ignores Time.timeScale, so durations stay correct while the game is
		// paused or slowed.
		_loadStartTime = Time.realtimeSinceStartup;
		string eventName = "artefactLoadStart";
		Dictionary<string, object> data = new Dictionary<string, object>(){
			{"name", artefact != null ? artefact.title : "Globe"}
		};
		TrackEvent(eventName, data);
	}

	void OnLogMessageRecieved(string condition, string stackTrace, LogType type) {
	}
}
