using UnityEngine;

// wall-sliding state of a character walking toward a target
public class GridTracingWall
{
    bool    m_Working   = false;
    Vector3 m_Target    = Vector3.zero;
    float   m_Direction = 0;

    public void Set(Vector3 target, float direction)
    {
        m_Working   = true;
        m_Target    = target;
        m_Direction = direction;
    }

    // bForget: also drop the target and the heading it was tracing toward
    public void Off(bool bForget)
    {
        m_Working = false;
        if (bForget)
        {
            m_Target    = Vector3.zero;
            m_Direction = 0;
        }
    }

    public bool IsWorking()
    {   return m_Working;   }
}
