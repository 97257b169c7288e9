/*
 * Plays a keyed library sound while the user drags its ScrollRect fast. It borrows a pooled source
 * while enabled and returns it when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectAudio : MonoBehaviour
{
	public const float kScrollThreshold = 10.0f;

	[SerializeField]
	private string _key;

	[SerializeField]
	private AudioLibrary _library;

	private AudioSource _source;

	private ScrollRect _scroll;

	protected void Awake()
	{
		_scroll = GetComponent<ScrollRect>();
	}

	protected void OnEnable()
	{
		_source = AudioManager.instance.GetAudioSource(AudioManager.instance.sfxGroup);
		// ApplyClip sets clip and volume; an unknown key leaves the source without a clip.
		_library.ApplyClip(_key, _source);
	}

	protected void OnDisable()
	{
		AudioManager.instance.ReleaseAudioSource(_source);
		_source = null;
	}

	protected void OnDestroy()
	{
		// After OnDisable, _source is null and ReleaseAudioSource ignores null, so the source is
		// never returned twice.
		AudioManager.instance.ReleaseAudioSource(_source);
		_source = null;
	}

	protected void LateUpdate()
	{
		if (_scroll.isActiveAndEnabled)
		{
			// Needs a speed over 10 units per second with the primary button held, and it does not
			// restart a sound that is already playing.
			if (_scroll.velocity.magnitude > kScrollThreshold && Input.GetMouseButton(0) && !_source.isPlaying)
			{
				_source.Play();
			}
		}
	}
}
