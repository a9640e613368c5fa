// Stand-in for Unity's UnityEngine.ParticleSystem and the legacy ParticleEmitter (see README): keep their timing; emit nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float m_Duration = 5f;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] bool m_Loop = true;
		bool m_Playing;
		float m_PlayStart;

		public float duration { get { return m_Duration; } }
		public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }

		// Seconds into the cycle: scaled time since Play, wrapped when looping, held at the end otherwise; 0 when stopped.
		public float time
		{
			get
			{
				if (!m_Playing)
					return 0f;
				float t = Time.time - m_PlayStart;
				if (m_Loop)
					return m_Duration > 0f ? t % m_Duration : 0f;
				return Mathf.Min(t, m_Duration);
			}
		}

		/// <summary>
		/// withChildren is ignored; Unity also plays child systems when it is true.
		/// </summary>
		public void Play(bool withChildren)
		{
			if (m_Playing)
				return;
			m_PlayStart = Time.time;
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
		}

		public void Clear()
		{
		}
	}

	public sealed class ParticleEmitter : Component
	{
		[SerializeField] float m_MaxEnergy = 3f;

		public float maxEnergy { get { return m_MaxEnergy; } set { m_MaxEnergy = value; } }

		public void ClearParticles() { }
		public void Simulate(float deltaTime) { }
	}
}
