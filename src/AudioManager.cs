/*
 * Singleton that lives across scene loads and owns the audio mixer and a pool of child
 * AudioSources. Awake makes one shared SFX source and fills a queue of pooled sources. It also
 * records the mixer volumes so the Settings toggle can mute them and later restore them. Keyed
 * sounds resolve through an AudioLibrary and play as one-shots, and other components borrow pooled
 * sources with GetAudioSource and return them with ReleaseAudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class AudioManager : Singleton<AudioManager>
{
	[SerializeField]
	private AudioMixer _audioMixer;

	[SerializeField]
	private AudioMixerGroup _musicGroup;

	[SerializeField]
	private AudioMixerGroup _sfxGroup;

	[SerializeField]
	private AudioMixerGroup _artefactGroup;

	[SerializeField]
	private AudioLibrary _audioLibrary;

	private AudioSource _sourceSFX;

	private Queue<AudioSource> _sourcePool;

	[SerializeField]
	private int _audioSourceCacheSize = 4;

    public AudioMixer audioMixer { get { return _audioMixer; } }

	public AudioMixerGroup sfxGroup { get { return _sfxGroup; } }

	public AudioMixerGroup musicGroup { get { return _musicGroup; } }

	public AudioMixerGroup artefactGroup { get { return _artefactGroup; } }
	
	public AudioLibrary library { get { return _audioLibrary; } }

	protected override void Awake()
	{
		// A pool that already exists means Awake has run, since GetAudioSource calls Awake if it
		// is used first; this keeps setup from running twice.
		if (_sourcePool != null)
			return;

		base.Awake();
		
		_sourceSFX = CreateAudioSource("AudioSource SFX");
		_sourceSFX.outputAudioMixerGroup = _sfxGroup;

		_sourcePool = new Queue<AudioSource>();
		for (int i = 0; i < _audioSourceCacheSize; i++)
		{
			_sourcePool.Enqueue(CreateAudioSource(string.Format("AudioSource ({0})", i)));
		}

		if (Application.isPlaying)
		{
			DontDestroyOnLoad(gameObject);
		}

		// Startup mixer volumes are kept so re-enabling sound restores them rather than full
		// volume.
		initSFXVolume = SFXVolume;
		initMusicVolume = MusicVolume;
		initArtefactVolume = ArtefactVolume;

		Settings.OnMusicAndSFXEnabled += OnMusicAndSFXEnabled;
	}

	void Start()
	{
		// Applies the saved setting once at start; later changes arrive through the event.
		OnMusicAndSFXEnabled(Settings.Instance.IsMusicAndSFXEnabled());
	}

	void OnMusicAndSFXEnabled(bool e)
	{
		if(e)
		{
			SFXVolume = initSFXVolume;
			MusicVolume = initMusicVolume;
			ArtefactVolume = initArtefactVolume;
		}
		else
		{
			SFXVolume = 0f;
			MusicVolume = 0f;
			ArtefactVolume = 0f;
		}
	}

	void OnDestroy()
	{
		Settings.OnMusicAndSFXEnabled -= OnMusicAndSFXEnabled;
	}

	#region MIXER

	public float MasterVolume
	{
		get
		{
			// -1 is outside the 0..1 range, so callers can tell that no mixer is set.
			if (_audioMixer == null)
				return -1;
			
			float value = 0f;
			_audioMixer.GetFloat("MasterVolume", out value);
			return DBToLinear(value);
		}

		set
		{
			if (_audioMixer == null)
				return;
			
			_audioMixer.SetFloat("MasterVolume", LinearToDB(value));
		}
	}

	float initSFXVolume, initMusicVolume, initArtefactVolume;

	public float SFXVolume
	{
		get
		{
			if (_audioMixer == null)
				return -1;
			
			float value = 0f;
			_audioMixer.GetFloat("SFXVolume", out value);
			return DBToLinear(value);
		}

		set
		{
			if (_audioMixer == null)
				return;
			
			_audioMixer.SetFloat("SFXVolume", LinearToDB(value));
		}
	}

	public float MusicVolume
	{
		get
		{
			if (_audioMixer == null)
				return -1;
			
			float value = 0f;
			_audioMixer.GetFloat("MusicVolume", out value);
			return DBToLinear(value);
		}

		set
		{
			if (_audioMixer == null)
				return;

			_audioMixer.SetFloat("MusicVolume", LinearToDB(value));
		}
	}

	public float ArtefactVolume
	{
		get
		{
			if (_audioMixer == null)
				return -1;
			
			float value = 0f;
			_audioMixer.GetFloat("ArtefactVolume", out value);
			return DBToLinear(value);
		}

		set
		{
			if (_audioMixer == null)
				return;

			_audioMixer.SetFloat("ArtefactVolume", LinearToDB(value));
		}
	}

	#endregion

	#region SFX

	public void PlaySFX(string key)
	{
		PlaySFX(key, _audioLibrary);
	}
	
	public void PlaySFX(string key, AudioLibrary library)
	{
		if (library.HasKey(key))
		{
			// Delay and volume come from the same library entry as the clip.
			PlaySFX(library.GetClip(key), library.GetDelay(key), library.GetVolume(key));
		}
	}
	
	public void PlaySFX(AudioClip clip, float delay = 0.0f, float volumeScale = 1.0f)
	{
		if (clip == null)
			return;
		
		StartCoroutine(RoutinePlay(clip, delay, volumeScale));
	}
	
	public void PlayAndRelease(AudioClip clip, AudioMixerGroup group = null)
	{
		StartCoroutine(RoutinePlayAndRelease(clip, (group != null ? group : sfxGroup)));
	}
	
	private System.Collections.IEnumerator RoutinePlay(AudioClip clip, float delay, float volumeScale)
	{
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		
		// One shared source plays every SFX as a one-shot, so sounds may overlap, and volumeScale
		// multiplies the source volume.
		_sourceSFX.PlayOneShot(clip, volumeScale);
	}
	
	private System.Collections.IEnumerator RoutinePlayAndRelease(AudioClip clip, AudioMixerGroup group)
	{
		AudioSource source = GetAudioSource(group);
		source.clip = clip;
		source.Play();
		
		// Checks once per frame until the clip ends, then returns the source to the pool.
		while (source.isPlaying)
		{
			yield return null;
		}
		
		ReleaseAudioSource(source);
	}

	#endregion

	#region AUDIO SOURCE

	public AudioSource GetAudioSource(AudioMixerGroup group = null)
	{
		if (_sourcePool == null)
		{
			Awake();
		}
		
		// An empty pool makes a new source, and releasing it later adds it to the pool, so the
		// pool can grow.
		AudioSource source = _sourcePool.Count > 0 ? _sourcePool.Dequeue() : CreateAudioSource("AudioSource");
		source.outputAudioMixerGroup = group;
		source.volume = 1.0f;
		// Resets settings a previous borrower may have changed.
		source.time = 0.0f;
		source.playOnAwake = false;
		source.loop = false;
		
		return source;
	}
	
	public void ReleaseAudioSource(AudioSource source)
	{
		if (source == null)
			return;
		
		source.Stop();
		source.clip = null;
		// Each release enqueues the source again, so each borrowed source must be released once.
		_sourcePool.Enqueue(source);
	}

	#endregion
	
	#region 'PRIVATE'

	private AudioSource CreateAudioSource(string sourceName)
	{
		GameObject sourceObject = new GameObject(sourceName);
		sourceObject.transform.SetParent(transform, false);
		
		AudioSource source = sourceObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		
		return source;
	}

	public static float LinearToDB(float linear)
	{
		// 0.5 gives about -6.02 dB, and zero or less maps to -144 dB as silence.
		return linear <= 0 ? -144.0f : 20.0f * Mathf.Log10(linear);
	}

	public static float DBToLinear(float dB)
	{
		// -6.02 dB gives 0.5; any positive dB is clamped to 1.
		return Mathf.Clamp01(Mathf.Pow(10.0f, dB / 20.0f));
	}
	
	#endregion
}
