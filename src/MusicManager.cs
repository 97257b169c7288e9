/*
 * Plays looping background music for each loaded artefact on a pooled AudioSource, fading in over
 * 2 seconds and out over 1.5. It remembers by clip name where each track stopped, so the next play
 * of the same clip resumes there.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class MusicManager : Singleton<MusicManager>
{
	Dictionary<string, float> _lastPlayTimes;
	AudioSource _activeAudio;

	protected void Start()
	{
		_lastPlayTimes = new Dictionary<string, float>();

		ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
	}

	public void PlayMusic(AudioClip clip)
	{
		if (_activeAudio != null)
		{
			StopMusic();
		}
		
		if (clip != null)
		{
			_activeAudio = AudioManager.instance.GetAudioSource(AudioManager.instance.musicGroup);
			_activeAudio.clip = clip;
			_activeAudio.loop = true;

			if (_lastPlayTimes.ContainsKey(clip.name)) 
			{
				_activeAudio.time = _lastPlayTimes[clip.name];
			}
			
			_activeAudio.Play();
			// Volume is zeroed so the fade starts from silence, and DOKill drops any fade left on
			// a reused pool source.
			_activeAudio.volume = 0;
			_activeAudio.DOKill();
			_activeAudio.DOFade(1f, 2.0f).SetEase(Ease.Linear);
		}
	}
	
	public void StopMusic()
	{
		if (_activeAudio != null && _activeAudio.clip != null)
		{
			// A local copy is kept because _activeAudio is cleared before the fade ends, and the
			// callback must stop and release the old source.
			AudioSource source = _activeAudio;
			
			string clipName = _activeAudio.clip.name;

			if (_lastPlayTimes.ContainsKey (clipName)) 
			{
				_lastPlayTimes [clipName] = source.time;
			}
			else
			{
				_lastPlayTimes.Add (clipName, source.time);
			}

			source.DOKill();

			source.DOFade(0f, 1.5f).SetEase(Ease.Linear).OnComplete(() => {
				source.Stop();
				// The source goes back to the pool only after its fade-out ends.
				AudioManager.instance.ReleaseAudioSource(source);
			});
		}
		
		// Cleared even when no clip was playing, so the next PlayMusic starts clean.
		_activeAudio = null;
	}

	void OnArtefactLoaded(Artefact artefact)
	{
		PlayMusic (artefact.audioBackground);
	}
}
