using UnityEngine;



[ExecuteInEditMode]
public abstract class AnimationHelperBase : MonoBehaviour
{
    private ParticleSystem m_ParticleAdjacency;
    bool m_Initialized = false;
    protected virtual float m_Time{
        get;
        private set;
    }
    
    protected virtual float m_TimeDelta{
        get;
        private set;
    }

    protected virtual float m_TimeStarted{
        get;
        private set;
    }

    protected abstract void Initialize();

    protected abstract void Advance();
    
    public virtual void Restart(float _time)
    {
        m_TimeStarted = _time;
    }


    void Awake() { 
        m_Initialized = false;
        m_ParticleAdjacency = this.gameObject.GetComponent<ParticleSystem>();

        this.m_TimeStarted = m_ParticleAdjacency == null ? Time.time : 0;
    }
    void LateUpdate()
    {
        this.Simulate( m_ParticleAdjacency == null ? Time.time : m_ParticleAdjacency.time);
    }

    public void Simulate(float time)
    {
        if (m_Initialized == false)
        {
            m_Initialized = true;
            m_Time = time;
            Initialize();
        }
        m_TimeDelta = time - m_Time;
        m_Time = time;
        Advance();
    }
}
