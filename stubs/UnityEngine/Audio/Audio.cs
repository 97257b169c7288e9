// Stand-in for Unity's audio: clips with a length (made by Host.CreateClip), sources whose playback position
// advances in Host.TickUI without producing sound, and a mixer that keeps its exposed float parameters (dB).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_Time;
		List<float> m_OneShots = new List<float>();

		AudioClip m_Clip;

		// A new clip stops the old one and starts from its beginning.
		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				if (value != m_Clip)
				{
					m_Playing = m_Paused = false;
					m_Time = 0;
				}
				m_Clip = value;
			}
		}
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		// Set before Play, it is where playback starts.
		public float time { get { return m_Time; } set { m_Time = value; } }

		public bool isPlaying { get { return m_Playing || m_OneShots.Count > 0; } }

		public void Play()
		{
			if (clip == null)
				return;
			// Play restarts a clip that is already playing.
			if (m_Playing || m_Time >= clip.length)
				m_Time = 0;
			m_Playing = true;
			m_Paused = false;
			Stubs.Host.PlayedClips.Add(clip.name);
		}

		public void Stop()
		{
			m_Playing = m_Paused = false;
			m_Time = 0;
			m_OneShots.Clear();
		}

		public void Pause()
		{
			m_Paused = m_Playing;
			m_Playing = false;
		}

		public void UnPause()
		{
			m_Playing = m_Playing || m_Paused;
			m_Paused = false;
		}

		// Overlaps whatever is playing.
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			m_OneShots.Add(clip.length);
			Stubs.Host.PlayedClips.Add(clip.name);
		}

		internal void Tick(float dt)
		{
			for (int i = m_OneShots.Count - 1; i >= 0; i--)
			{
				m_OneShots[i] -= dt;
				if (m_OneShots[i] <= 0)
					m_OneShots.RemoveAt(i);
			}
			if (!m_Playing || clip == null)
				return;
			m_Time += dt;
			if (m_Time < clip.length)
				return;
			if (loop && clip.length > 0)
				m_Time %= clip.length;
			else
				Stop();
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		// The exposed parameters, which the host declares (Host.CreateMixer).
		internal readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();

		public bool GetFloat(string name, out float value)
		{
			return m_Params.TryGetValue(name, out value);
		}

		public bool SetFloat(string name, float value)
		{
			if (!m_Params.ContainsKey(name))
				return false;
			m_Params[name] = value;
			return true;
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
