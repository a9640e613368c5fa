using UnityEngine;
using System.Collections.Generic;

public class TestPathwayCarrier : MonoBehaviour {

    public enum TYPE { PATH = 0, POINT = 1 };

    public TYPE m_Type = TYPE.PATH;
    public List<Vector3> m_ListPath = new List<Vector3>();

    int m_UnitIncrementalIndex;

    // each unit put on this pathway takes the next slot (Character01 spreads them sideways by it)
    public int UnitIncrementalIndex
    {
        get { return m_UnitIncrementalIndex++; }
    }

    ComputeTrackWay GetTrack()
    {
        ComputeTrackWay track = new ComputeTrackWay();
        track.Reset(-1.0f);
        track.AddRoute(m_ListPath.ToArray());
        return track;
    }

    // progress is the distance walked from the first point; false once it is past the end
    public bool ComputePosition(float progress, bool useCurve, out Vector3 pos, out Vector3 dir)
    {
        if (m_ListPath.Count < 2)
        {
            pos = m_ListPath.Count > 0 ? m_ListPath[0] : transform.position;
            dir = transform.forward;
            return false;
        }
        ComputeTrackWay track = GetTrack();
        track.ComputePosition(progress, useCurve, out pos, out dir);
        return progress < track.GetLastProgress();
    }

    public float GetLastProgress()
    {
        if (m_ListPath.Count < 2) return 0.0f;
        return GetTrack().GetLastProgress();
    }
}
