// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: AudioSource, AudioClip, AudioListener.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }

		/// <summary>
		/// Unlike Unity's AudioClip.Create, which takes a sample count, channels and frequency,
		/// this stub takes the clip's length in seconds directly.
		/// </summary>
		public static AudioClip Create(string name, float lengthSeconds)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = lengthSeconds;
			return clip;
		}
	}

	// Plays for its clip's length (forever when looping); the engine's per-frame Update advances time.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float pitch = 1f;
		[NonSerialized] public float time;

		[NonSerialized] bool m_Playing;
		[NonSerialized] bool m_Paused;

		public bool isPlaying { get { return m_Playing; } }

		public void Play()
		{
			if (null == clip) return;
			if (!m_Paused) time = 0f;
			m_Paused = false;
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			time = 0f;
		}

		public void Pause()
		{
			if (!m_Playing) return;
			m_Playing = false;
			m_Paused = true;
		}

		void Awake()
		{
			if (playOnAwake) Play();
		}

		void Update()
		{
			float step = Time.deltaTime * Mathf.Abs(pitch);
			if (!m_Playing) return;
			time += step;
			float length = null == clip ? 0f : clip.length;
			if (time >= length)
			{
				if (loop && length > 0f) time %= length;
				else Stop();
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;

		static AudioListener() { Engine.Resetting += () => { volume = 1f; pause = false; }; }
	}
}
