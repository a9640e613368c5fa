// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState, AnimationClip and WrapMode (see README): knows its clips, which play, and their time; moves no bones.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		ClampForever = 8,
	}

	// A function of the animated object's components, called when the clip's time passes time.
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		[SerializeField] float m_Length = 0f;
		[SerializeField] WrapMode m_WrapMode;
		[SerializeField] AnimationEvent[] m_Events = new AnimationEvent[0];

		public float length { get { return m_Length; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public AnimationEvent[] events { get { return m_Events; } set { m_Events = value; } }
	}

	public sealed class AnimationState
	{
		internal bool m_Playing;

		internal AnimationState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
			speed = 1f;
		}

		public string name { get; private set; }
		public AnimationClip clip { get; private set; }
		public float speed { get; set; }
		public float time { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		// As Unity's TrackedReference: a state stands for true when it exists.
		public static implicit operator bool(AnimationState state) { return !ReferenceEquals(state, null); }
	}

	public sealed class Animation : Behaviour
	{
		[SerializeField] AnimationClip m_Animation;                           // the default clip
		[SerializeField] AnimationClip[] m_Animations = new AnimationClip[0]; // the clips, each under its own name
		Dictionary<string, AnimationState> m_States;
		string m_Queued;

		public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				return name != null && States.TryGetValue(name, out state) ? state : null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in States.Values)
				{
					if (state.m_Playing)
						return true;
				}
				return false;
			}
		}

		// The states are made from the clips on first use.
		Dictionary<string, AnimationState> States
		{
			get
			{
				if (m_States != null)
					return m_States;
				m_States = new Dictionary<string, AnimationState>();
				if (m_Animation != null)
					m_States[m_Animation.name] = new AnimationState(m_Animation.name, m_Animation);
				foreach (AnimationClip c in m_Animations)
				{
					if (c != null)
						m_States[c.name] = new AnimationState(c.name, c);
				}
				return m_States;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			States[newName] = new AnimationState(newName, clip);
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.m_Playing;
		}

		// Plays the default clip.
		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name);
		}

		// Stops the others; a clip already playing goes on from where it is.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
				return false;
			m_Queued = null;
			foreach (AnimationState other in States.Values)
			{
				if (other != state)
					StopState(other);
			}
			state.m_Playing = true;
			return true;
		}

		// No blending: the fade ends at once.
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// Starts once nothing else plays.
		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state == null)
				return null;
			if (isPlaying)
				m_Queued = animation;
			else
				Play(animation);
			return state;
		}

		public void Stop()
		{
			m_Queued = null;
			foreach (AnimationState state in States.Values)
				StopState(state);
		}

		public void Rewind()
		{
			foreach (AnimationState state in States.Values)
				state.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState state = this[name];
			if (state != null)
				state.time = 0f;
		}

		static void StopState(AnimationState state)
		{
			state.m_Playing = false;
			state.time = 0f;
		}

		// Advances the playing clips by scaled time, calling the events passed; a clip that does not loop stops at its end.
		void Update()
		{
			foreach (AnimationState state in States.Values)
			{
				if (!state.m_Playing)
					continue;
				float from = state.time;
				state.time += Time.deltaTime * state.speed;
				foreach (AnimationEvent e in state.clip.events)
				{
					if (e.time >= from && e.time < state.time)
					{
						// As Unity's SendMessage: every behaviour of this object that has the method, private ones too.
						foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
							EngineLoop.Send(b, e.functionName);
					}
				}
				WrapMode mode = state.clip.wrapMode;
				if (mode == WrapMode.Loop || state.time < state.length)
					continue;
				if (mode == WrapMode.ClampForever)
					state.time = state.length;
				else
					StopState(state);
			}
			if (m_Queued != null && !isPlaying)
			{
				string queued = m_Queued;
				m_Queued = null;
				Play(queued);
			}
		}
	}
}
