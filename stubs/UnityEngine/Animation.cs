// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Animation, AnimationState, AnimationClip, WrapMode.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public AnimationClip() { }
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float time;
		public float speed = 1f;
		public float weight = 1f;
		public WrapMode wrapMode;
		public float length { get { return null == clip ? 0f : clip.length; } }
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	// Each state advances its time by speed per second while enabled; a state that does not loop
	// stops, rewinds and disables itself at its end.
	public class Animation : Behaviour, IEnumerable
	{
		// The clips by name are what Instantiate copies; the copy makes its own states from them.
		List<string> m_Names = new List<string>();
		List<AnimationClip> m_Clips = new List<AnimationClip>();
		[NonSerialized] List<AnimationState> m_StateList;
		AnimationClip m_Clip;

		List<AnimationState> m_States
		{
			get
			{
				if (null == m_StateList)
				{
					m_StateList = new List<AnimationState>();
					for (int i = 0; i < m_Names.Count; i++)
						m_StateList.Add(new AnimationState { name = m_Names[i], clip = m_Clips[i], wrapMode = m_Clips[i].wrapMode });
				}
				return m_StateList;
			}
		}

		public WrapMode wrapMode = WrapMode.Default;

		// The default clip; setting it adds a state of the clip's name when there is none.
		public AnimationClip clip
		{
			get { return m_Clip; }
			set
			{
				m_Clip = value;
				if (null != value && null == this[value.name])
					AddClip(value, value.name);
			}
		}

		public AnimationState this[string name]
		{
			get { return m_States.Find(s => s.name == name); }
		}

		public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_States.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
			m_Names.Add(newName);
			m_Clips.Add(clip);
		}

		public void RemoveClip(string clipName) { RemoveWhere(i => m_Names[i] == clipName); }
		public void RemoveClip(AnimationClip clip) { RemoveWhere(i => m_Clips[i] == clip); }

		void RemoveWhere(Predicate<int> match)
		{
			for (int i = m_Names.Count - 1; i >= 0; i--)
				if (match(i)) { m_States.RemoveAll(s => s.name == m_Names[i]); m_Names.RemoveAt(i); m_Clips.RemoveAt(i); }
		}

		public bool Play()
		{
			if (null == m_Clip) return false;
			AnimationState state = m_States.Find(s => s.clip == m_Clip) ?? this[m_Clip.name];
			return null != state && Play(state.name);
		}

		// Stops the other states; a state already playing keeps its time, a stopped one starts
		// from where it was left (its start, as stopping rewinds).
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (null == state) return false;
			foreach (AnimationState other in m_States)
				if (other != state) StopState(other);
			state.enabled = true;
			return true;
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return null != state && state.enabled;
		}

		public void Stop() { foreach (AnimationState s in m_States) StopState(s); }
		public void Stop(string name) { AnimationState s = this[name]; if (null != s) StopState(s); }
		public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = this[name]; if (null != s) s.time = 0f; }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States).GetEnumerator(); }

		static void StopState(AnimationState s) { s.enabled = false; s.time = 0f; }

		void Update()
		{
			foreach (AnimationState s in m_States.ToArray())
			{
				if (!s.enabled) continue;
				s.time += s.speed * Time.deltaTime;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				float length = s.length;
				if (mode == WrapMode.Loop || mode == WrapMode.PingPong)
				{
					if (length > 0f) { s.time %= length; if (s.time < 0f) s.time += length; }
				}
				else if (mode == WrapMode.ClampForever)
				{
					s.time = Mathf.Clamp(s.time, 0f, length);
				}
				else if ((s.speed >= 0f && s.time >= length) || (s.speed < 0f && s.time <= 0f))
				{
					StopState(s);
				}
			}
		}
	}
}
