/*
 * Singleton that plays narration clips on one pooled AudioSource routed to the voice-over mixer
 * group. It plays only when voice-over is enabled in Settings or the call forces it. It reports
 * playback progress and raises OnClipRemoved when a different clip replaces the current one.
 */
using UnityEngine;
using UnityEngine.Audio;

public class VoiceOverManager : Singleton<VoiceOverManager>
{
	[SerializeField]
	private AudioMixerGroup _voiceOverGroup;

	private AudioSource _audioSource;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Needs AudioManager.instance to exist; GetAudioSource builds the pool itself if
		// AudioManager's Awake has not run yet.
		_audioSource = AudioManager.instance.GetAudioSource(_voiceOverGroup);
	}

	public delegate void ClipRemoved(AudioClip clip);

	public event ClipRemoved OnClipRemoved;

	#region PROPERTIES

	public AudioClip current
	{
		get
		{
			return _audioSource.clip;
		}
	}
	
	public bool isPlaying
	{
		get
		{
			return _audioSource.isPlaying;
		}
	}

	public float progress
	{
		get
		{
			// 30 seconds into a 120-second clip gives 0.25; with no clip it gives 0.
			return _audioSource.clip != null ? _audioSource.time / _audioSource.clip.length : 0.0f;
		}
	}

	public float VoiceOverVolume
	{
		get
		{
			if (AudioManager.instance.audioMixer == null)
				return -1;
			
			float value = 0f;
			AudioManager.instance.audioMixer.GetFloat("VoiceOverVolume", out value);
			return AudioManager.DBToLinear(value);
		}
		
		set
		{
			if (AudioManager.instance.audioMixer == null)
				return;
			
			AudioManager.instance.audioMixer.SetFloat("VoiceOverVolume", AudioManager.LinearToDB(value));
		}
	}

	#endregion

	#region INTERFACE

	public void Play(AudioClip clip, bool force = false)
	{
		// force plays the clip even when voice-over is disabled.
		if (force || Settings.Instance.IsVoiceOverEnabled())
		{
			// The event fires only when a different clip replaces one that is set; replaying the
			// same clip or calling Stop does not fire it.
			if (_audioSource.clip != null && clip != _audioSource.clip)
			{
				DispatchOnClipRemoved(_audioSource.clip);
			}
			
			_audioSource.clip = clip;
			_audioSource.Play();
		}
	}
	
	public void Pause()
	{
		_audioSource.Pause();
	}
	
	public void Resume()
	{
		_audioSource.UnPause();
	}
	
	public void Stop()
	{
		_audioSource.Stop();
		_audioSource.clip = null;
	}

	private void DispatchOnClipRemoved(AudioClip clip)
	{
		if (OnClipRemoved != null)
		{
			OnClipRemoved(clip);
		}
	}
	
	#endregion
}
