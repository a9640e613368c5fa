// Stand-in for Unity's UnityEngine.AudioSource (see README): knows its clip and whether it plays (by the clip's length, in real time); makes no sound.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool m_Loop;
		float m_Volume = 1f;
		float m_SpatialBlend;
		bool m_Playing;
		float m_PlayStart;
		float m_OneShotEnd = float.NegativeInfinity;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }

		// The clip (until its end, or for ever when looping) or a one-shot is playing.
		public bool isPlaying
		{
			get
			{
				float now = Time.realtimeSinceStartup;
				bool clipPlaying = m_Playing && m_Clip != null && (m_Loop || now - m_PlayStart < m_Clip.length);
				return clipPlaying || now < m_OneShotEnd;
			}
		}

		public void Play()
		{
			m_Playing = m_Clip != null;
			m_PlayStart = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			m_Playing = false;
			m_OneShotEnd = float.NegativeInfinity;
		}

		/// <summary>
		/// volumeScale is ignored in this stub; in Unity it scales the one-shot's volume.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			float end = Time.realtimeSinceStartup + clip.length;
			if (end > m_OneShotEnd)
				m_OneShotEnd = end;
		}
	}
}
