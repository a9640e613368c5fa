/*
 * Builds a polyline track from one or more point arrays, stores the cumulative arc length at each
 * vertex, and maps between distance along the track and world position. AddRoute rebuilds every
 * per-vertex table on each call, and ComputePosition and GetDistance read those tables, so routes
 * must be added before either query returns track results. Reset clears the route and sets an
 * optional cap on the usable end of the track, which AddRoute applies when it computes the end
 * progress and end position.
 */
using UnityEngine;

public class ComputeTrackWay {

    private Vector3[] m_TrackRoute;
    private Vector3[] m_TrackDirection2D;
    /// <summary>
    /// Cumulative length from the first vertex to each vertex, never decreasing; for points
    /// (0,0,0), (2,0,0), (2,0,3) it holds 0, 2, 5.
    /// </summary>
    private float[] m_TrackProgress;
    private float m_LastTrackProgress;
    private Vector3 m_LastTrackPosition;
    private Vector3 m_LastTrackDirection;
    /// <summary>
    /// A value at or below zero means no cap, so the end of the track is the last vertex.
    /// </summary>
    private float m_MaxLimitTrackProgress = -1.0f;

    public ComputeTrackWay() {}

    /// <summary>
    /// The last position is left as it was here and is recomputed by the next AddRoute.
    /// </summary>
    public void Reset(float limit) {
        m_TrackRoute = null;
        m_TrackDirection2D = null;
        m_TrackProgress = null;
        m_MaxLimitTrackProgress = limit;
        m_LastTrackProgress =0.0f;
    }

    public void AddRoute(Vector3[] _route) {

        if ( m_TrackRoute == null || m_TrackRoute.Length <= 0 ) {

            m_TrackRoute = new Vector3[_route.Length];
            System.Array.Copy(_route, 0, m_TrackRoute, 0, _route.Length);

        } else {

            var org = m_TrackRoute;
            // When the new route starts within 0.3 units of the current end, its first point is
            // treated as a duplicate of the join and dropped.
            if ((m_TrackRoute[m_TrackRoute.Length-1] - _route[0]).magnitude < 0.3f) {
                var newRoute = new Vector3[_route.Length-1];
                System.Array.Copy(_route, 1, newRoute, 0, _route.Length-1);
                _route = newRoute;
            }

            m_TrackRoute = new Vector3[org.Length + _route.Length];
            System.Array.Copy(org, 0, m_TrackRoute, 0, org.Length);
            System.Array.Copy(_route, 0, m_TrackRoute, org.Length, _route.Length);
            
        }

        // The tables are rebuilt over the whole combined route, so each call costs time
        // proportional to the total point count.
        m_TrackDirection2D = new Vector3[m_TrackRoute.Length-1];
        m_TrackProgress = new float[m_TrackRoute.Length];

        // 各区切りの進捗数値を作る
        float progress = 0.0f;        
        Vector3 d2 = new Vector3();
        for ( int i = 0; i < m_TrackRoute.Length-1; i++ ) {
            m_TrackProgress[i] = progress;
            Vector3 dir = m_TrackRoute[i+1]-m_TrackRoute[i];
            d2.x = dir.x;
            d2.y = 0.0f;
            d2.z = dir.z;
            // Heading is flattened onto the XZ plane, so slope does not affect it.
            m_TrackDirection2D[i] = d2.normalized;
            // Progress uses the full 3D segment length, including any height change.
            progress += dir.magnitude;
        }
        m_TrackProgress[m_TrackRoute.Length-1] = progress;

        if ( m_MaxLimitTrackProgress <= 0.0f )
            m_LastTrackProgress = m_TrackProgress[m_TrackProgress.Length-1];
        else
            m_LastTrackProgress = System.Math.Min( m_TrackProgress[m_TrackProgress.Length-1], m_MaxLimitTrackProgress );

        // 終端の座標・方向を計算しておく
        if ( m_MaxLimitTrackProgress <= 0.0f ) {
            m_LastTrackPosition = m_TrackRoute[m_TrackRoute.Length-1];
        } else {
            Vector3 p, d;
            float lp = GetLastProgress();
            // A linear lookup at the capped progress gives the point where the usable track stops,
            // e.g. (2,0,2) for progress 4 in the example.
            ComputePosition( lp, false, out p, out d);
            m_LastTrackPosition = p;
            m_LastTrackDirection = d;
        }
    }

    private void ComputeLinearSpot( int p0, int p1, float fac, out Vector3 _pos, out Vector3 _dir ) {
        _pos =  (1-fac)*m_TrackRoute[p0] + fac*m_TrackRoute[p1];
        _dir = m_TrackRoute[p1]-m_TrackRoute[p0];
        _dir.Normalize();
    }

    /// <summary>
    /// Cubic Hermite interpolation between the two vertices, with each tangent taken as half the
    /// vector between that vertex's neighbours; the first and last segments lack a neighbour on one
    /// side, so they keep the linear result.
    /// </summary>
    private void ComputeCurvedSpot( int _p0, int _p1, float _fac, out Vector3 _pos, out Vector3 _dir ) {
        ComputeLinearSpot( _p0, _p1, _fac, out _pos, out _dir );
        if ( _p0 <= 0 || _p1 >= m_TrackRoute.Length-1 )
            return;
        float y = _pos.y;
        Vector3 pos0 = m_TrackRoute[_p0];
        Vector3 pos1 = m_TrackRoute[_p1];    
        Vector3 dir0 = 0.5f*(m_TrackRoute[_p0+1]-m_TrackRoute[_p0-1]);
        Vector3 dir1 = 0.5f*(m_TrackRoute[_p1+1]-m_TrackRoute[_p1-1]);
        _pos = (2*_fac*_fac*_fac-3*_fac*_fac+1)*pos0+(_fac*_fac*_fac-2*_fac*_fac+_fac)*dir0+(-2*_fac*_fac*_fac+3*_fac*_fac)*pos1+(_fac*_fac*_fac-_fac*_fac)*dir1;
        // Height stays at the linear value, so the curve bends only in the horizontal plane.
        _pos.y = y;
        // Direction blends the two vertex tangents rather than following the curve's derivative.
        _dir = Vector3.Slerp( dir0, dir1, _fac );
        _dir.Normalize();
    }

    public void ComputePosition( float progress, bool useCurve, out Vector3 _npos, out Vector3 _direction ) {
        if ( m_TrackProgress == null || m_TrackProgress.Length <= 0 ) {
            _npos = Vector3.zero;
            _direction = Vector3.left;
            return;
        }
        // どの区間内なのかを探す
        for ( int i = 0; i < m_TrackProgress.Length-1; i++ ) {
            // The lower bound is inclusive and the upper bound exclusive, so a zero-length segment
            // never matches and the division below never divides by zero; with progress 0, 2, 5
            // and a query of 3.5, segment 1 is chosen and fac is 0.5.
            if (m_TrackProgress[i]<=progress && m_TrackProgress[i+1]>progress) {
                float fac = (progress-m_TrackProgress[i]) / (m_TrackProgress[i+1]-m_TrackProgress[i]);
                if ( !useCurve ){
                    ComputeLinearSpot( i, i+1, fac, out _npos, out _direction );
                } else {
                    ComputeCurvedSpot( i, i+1, fac, out _npos, out _direction );
                }
                return;
            }
        }
        // 区間外なので終端に 
        _npos = m_TrackRoute[m_TrackProgress.Length-1];
        _direction = m_TrackRoute[m_TrackProgress.Length-1] - m_TrackRoute[Mathf.Max(m_TrackProgress.Length-2, 0)];
        _direction.Normalize();
    }

    /// <summary>
    /// Returns the distance from pos to the track and outputs the progress of the closest point
    /// found and the heading of its segment.
    /// </summary>
    public float GetDistance( Vector3 pos, out float outprogress, out Vector3 forward, out Vector3 norm ) {

        if ( m_TrackProgress == null || m_TrackProgress.Length <= 1 ) {
            outprogress = 0.0f;
            forward = Vector3.forward;
            norm = Vector3.up;
            return 0.0f;
        }

        float _mindis = 1e16f;
        int candidate = 0;
        outprogress = 0;

        forward = (m_TrackRoute[1]-m_TrackRoute[0]).normalized;
        norm = Vector3.up;

        // The first pass finds the nearest vertex by squared distance; the last vertex is not
        // among the candidates.
        for ( int i = 0; i < m_TrackRoute.Length-1; i++ ) {
            float lsq = (m_TrackRoute[i]-pos).sqrMagnitude;
            if ( _mindis > lsq ) {
                candidate = i;
                _mindis = lsq;
                outprogress = m_TrackProgress[i];
                forward = (m_TrackRoute[i+1]-m_TrackRoute[i]).normalized;
                norm = (pos-m_TrackRoute[i]).normalized;
            }
        }

        _mindis = Mathf.Sqrt(_mindis);
        
        // check the polygon nearby
        int sta = Mathf.Clamp(candidate-1, 0, m_TrackRoute.Length-1);
        int end = Mathf.Clamp(candidate+1, 0, m_TrackRoute.Length-1);
        for ( int i = sta; i < end; i++ ) {
            // candidate is only one polygon, so need to check the other polygon.
            Vector3 s = m_TrackRoute[i];
            Vector3 e = m_TrackRoute[i+1];
            float t1  = Vector3.Dot(s-e, pos-s);
            float t2  = Vector3.Dot(s-e, pos-e);
            Vector3 l  = e-s;
            Vector3 p  = pos-s;
            Vector3 cr = Vector3.Cross(p.normalized,l.normalized).normalized;
            // cr2 lies in the plane of the segment and pos and is perpendicular to the segment, so
            // stepping along it from pos reaches the foot of the perpendicular.
            Vector3 cr2 = Vector3.Cross(cr, l.normalized).normalized;
            // t1 and t2 have opposite signs exactly when the projection of pos falls strictly
            // between s and e.
            if ( t1*t2<0) {
                //線分と点が交差している
                float cossita = Vector3.Dot( (s - pos).normalized, cr2.normalized);            
                float len = cossita*(s-pos).magnitude;
                Vector3 cr2pv = pos + len*cr2;
                float ps = (pos-cr2pv).magnitude;
                if ( _mindis > ps ) {
                    _mindis = ps;
                    // Progress at the foot is the start vertex's progress plus the distance along
                    // the segment to the foot.
                    outprogress = m_TrackProgress[i] + (cr2pv-m_TrackRoute[i]).magnitude;
                    forward = (m_TrackRoute[i+1]-m_TrackRoute[i]).normalized;
                    norm = (cr2pv-s).normalized;
                }
            } else {
                // 点が線と交差していない
                float ms = (s-pos).magnitude;
                float me = (e-pos).magnitude;
                if ( _mindis > ms ) {
                    _mindis = ms;
                    outprogress = m_TrackProgress[i];
                    forward = (m_TrackRoute[i+1]-m_TrackRoute[i]).normalized;
                    norm = (pos-s).normalized;
                }
                if ( _mindis > me ) {
                    _mindis = me;
                    outprogress = m_TrackProgress[i+1];
                    forward = (m_TrackRoute[i+1]-m_TrackRoute[i]).normalized;
                    norm = (pos-e).normalized;
                }
            }
        }

        return _mindis;
    }

    public float GetLastProgress() {
        return m_LastTrackProgress;
    }

    public Vector3 GetLastPosition() {
        return m_LastTrackPosition;
    }
}
