/*
 * Maps string keys to an audio clip with a play delay and volume. The inspector edits the
 * serialized list, and after loading, that list is turned into a dictionary for lookups; if a key
 * appears twice, the first entry wins. Before saving, the list is rebuilt from the dictionary, so
 * duplicate keys are lost.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Audio Library")]
public class AudioLibrary : ScriptableObject, ISerializationCallbackReceiver
{
	[Serializable]
	private class AudioLibraryItem
	{
		public string key;
		public AudioClip clip;
		public float delay;
		public float volume = 1.0f;
	}
	
	private Dictionary<string, AudioLibraryItem> _lookup = new Dictionary<string, AudioLibraryItem>();
	
	[SerializeField]
	private List<AudioLibraryItem> _values = new List<AudioLibraryItem>();
	
	public bool HasKey(string key)
	{
		return _lookup.ContainsKey(key);
	}

	public void ApplyClip(string key, AudioSource source)
	{
		if (HasKey(key))
		{
			AudioLibraryItem item = _lookup[key];
			source.clip = item.clip;
			source.volume = item.volume;
		}
	}

	public AudioClip GetClip(string key)
	{
		// Unknown keys give a null clip, zero delay and zero volume rather than an error.
		return HasKey(key) ? _lookup[key].clip : null;
	}
	
	public float GetDelay(string key)
	{
		return HasKey(key) ? _lookup[key].delay : 0.0f;
	}

	public float GetVolume(string key)
	{
		return HasKey(key) ? _lookup[key].volume : 0.0f;
	}
	
	public string GetRandomKey()
	{
		// Unity's integer Random.Range excludes the upper bound, so every list entry has the same
		// chance.
		int index = UnityEngine.Random.Range(0, _values.Count);
		return _values[index].key;
	}
	
	#region ISerializationCallbackReceiver implementation
	
	public void OnAfterDeserialize()
	{
		_lookup = new Dictionary<string, AudioLibraryItem>();
		for (int i = 0; i != _values.Count; ++i)
		{
			AudioLibraryItem value = _values[i];
			if (!_lookup.ContainsKey(value.key))
			{
				_lookup.Add(value.key, value);
			}
		}
	}
	
	public void OnBeforeSerialize()
	{
		_values.Clear();
		foreach (KeyValuePair<string, AudioLibraryItem> pair in _lookup)
		{
			_values.Add(pair.Value);
		}
	}
	
	#endregion
}
