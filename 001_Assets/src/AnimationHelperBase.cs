/*
 * Base for components that step an effect by a clock, also in edit mode. Each LateUpdate passes
 * the time of a ParticleSystem on the same object, or Time.time when there is none, to Simulate.
 * The first Simulate call stores the time and calls Initialize once, so the first Advance sees a
 * delta of 0. Later calls set m_TimeDelta before Advance.
 */
using UnityEngine;



[ExecuteInEditMode]
public abstract class AnimationHelperBase : MonoBehaviour
{
    private ParticleSystem m_ParticleSystem;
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
        m_ParticleSystem = this.gameObject.GetComponent<ParticleSystem>();

        // The start time matches the clock source: Time.time, or 0 for the particle system's own
        // time.
        this.m_TimeStarted = m_ParticleSystem == null ? Time.time : 0;
    }
    void LateUpdate()
    {
        this.Simulate( m_ParticleSystem == null ? Time.time : m_ParticleSystem.time);
    }

    public void Simulate(float time)
    {
        if (m_Initialized == false)
        {
            m_Initialized = true;
            m_Time = time;
            Initialize();
        }
        // If the clock goes backwards, for example when a particle system restarts, the delta is
        // negative.
        m_TimeDelta = time - m_Time;
        m_Time = time;
        Advance();
    }
}
