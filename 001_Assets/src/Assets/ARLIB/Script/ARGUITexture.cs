/*
 * Holds one GUI image with its placement and an optional keyframe track, and samples that track at
 * a given time. Keys sit in one list kept in ascending time order by AllocKey, and each key
 * carries flags for the channels it defines: position, scale, rotation or opacity. Because of
 * these flags, the four AddMotion methods can share one key per time. GetMotion blends the nearest
 * flagged keys on either side of a time, and SampleMotionInfo runs it once per channel to build a
 * draw rectangle.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARGUITexture {
	public Texture image;
	public string assetname;
	public string pathname;
	public Vector2 pos;
	public float width;	// 描画サイズ
	public float height;
	public Rect region;
	public float opacity;
	public float progress;

	// loader用
	public string baseurl;

	public float motionDuration;
	public float motionCurve  = 1f;
	public class Motion {
		public Motion() {
		}

		[System.Flags]
		public enum TYPE {
			NONE = 0,
			POSITION	= (1 << 0),
			SCALE		= (1 << 1),
			ROTATION	= (1 << 2),
			OPACITY		= (1 << 3),
			ALL			= (0x0f),
		}
		public static Motion Lerp(Motion a, Motion b, float time, float curvePow) {
			// When the query lands exactly on a key, GetMotion passes that key as both a and b, so
			// a is returned without dividing by zero.
			if( a._time==b._time ) return a;
			// t is the fraction of the way from a to b. With a at 0, b at 2 and time 0.5, t is
			// 0.25, and a curvePow of 2 makes it 0.0625. The exponent is held to 0.01..100.
			float t = ( a._time - time ) / ( a._time - b._time );
			t = Mathf.Pow( t, Mathf.Clamp( curvePow, 0.01f, 100 ) );
			return new Motion {
				_time = time,
				_posX = Mathf.Lerp( a._posX, b._posX, t ),
				_posY = Mathf.Lerp( a._posY, b._posY, t ),
				_wscale = Mathf.Lerp( a._wscale, b._wscale, t ),
				_hscale = Mathf.Lerp( a._hscale, b._hscale, t ),
				_rotation = Mathf.Lerp( a._rotation, b._rotation, t ),
				_opacity = Mathf.Lerp( a._opacity, b._opacity, t ),
			};
		}

		// profile
		public TYPE _type = TYPE.NONE;
		public float _time;
		public float _posX;
		public float _posY;
		public float _wscale;
		public float _hscale;
		public float _rotation;
		public float _opacity;
	}
	List<Motion> motion = new List<Motion>();
	

	/// <summary>
	/// Truncates toward zero: pos.x 3.7 gives 3, and -3.7 gives -3. SampleMotionInfo uses these
	/// when no position key exists.
	/// </summary>
	public float x { get { return (int)pos.x; } }
	public float y { get { return (int)pos.y; } }
	
	/// <summary>
	/// Returns the key at exactly this time if there is one. Otherwise it inserts a new key before
	/// the first later key, or appends one, so times stay sorted and distinct for GetMotion's
	/// searches.
	/// </summary>
	Motion AllocKey(float time) {
		Motion m = null;
		
		for( int i = 0; i < motion.Count; i++ ) {
			if( motion[i]._time > time ) {
				m = new Motion();
				motion.Insert( i, m );
				break;
			}
			if( motion[i]._time == time ) {
				m = motion[i];
				break;
			}
		}
		if( m == null ) {
			m = new Motion();
			motion.Add( m );
		}
		return m;
	}
	
	public void AddMotionPosition ( float time, float x, float y ) {
		Motion m = AllocKey( time );
		m._type |= Motion.TYPE.POSITION;
		m._time	= time;
		m._posX	= x;
		m._posY	= y;
	}

	public void AddMotionScale ( float time, float wScale, float hScale ) {
		Motion m = AllocKey( time );
		m._type	|= Motion.TYPE.SCALE;
		m._time		= time;
		m._wscale	= wScale;
		m._hscale	= hScale;
	}

	public void AddMotionRotation ( float time, float rot ) {
		Motion m = AllocKey( time );
		m._type 	|= Motion.TYPE.ROTATION;
		m._time   	 = time;
		m._rotation 	 = rot;
	}

	public void AddMotionOpacity ( float time, float opa ) {
		Motion m = AllocKey( time );
		m._type   |= Motion.TYPE.OPACITY;
		m._time    = time;
		m._opacity = opa;
	}

	public Motion GetMotion( float time, Motion.TYPE type ) {

		// find motion
		int foundMotions = 0;
		Motion prevM = null;
		{
			float latestTime = -1f;
			for( int i = 0; i < motion.Count; i++ ) {
				if( ( type & motion[i]._type ) == 0 ) continue;
				// Counts flagged keys not taken as prevM, which in the sorted list are those later
				// than time (and any at or below -1). The count's parity picks motionCurve or its
				// reciprocal for the blend.
				if( motion[i]._time > time || motion[i]._time <= latestTime ) {
					foundMotions++;
					continue;
				}
				latestTime = motion[i]._time;
				prevM = motion[i];
			}
		}

		Motion nextM = null;
		{
			float oldTime = 1e+10f;
			// Walking from the end leaves nextM as the earliest flagged key at or after time. On
			// an exact hit, this is the same key as prevM.
			for( int i = motion.Count-1; i >= 0; i-- ) {
				if( motion[i]._time < time || motion[i]._time >= oldTime ) continue;
				if( ( type & motion[i]._type ) == 0 ) continue;

				oldTime = motion[i]._time;
				nextM	= motion[i];
			}
		}
		
		// 補間
		if( prevM==null && nextM == null ) {
			return null;
		}
		// Before the first flagged key, nextM is held. After the last one, prevM is held. With no
		// flagged key, null leaves the caller's defaults.
		if( prevM==null && nextM != null ) {
			return nextM;
		}
		if( prevM!=null && nextM == null ) {
			return prevM;
		}

		return Motion.Lerp( prevM, nextM, time, ( foundMotions % 2 == 0 ) ? motionCurve : ( 1f/motionCurve ) );
	}
	
	public Rect SampleMotionInfo(float time, out float _posX, out float _posY, out float _wScale, out float _hScale, out float _rotation, out float _opacity) {
		_posX = x;
		_posY = y;
		_wScale = 1f;
		_hScale = 1f;
		_rotation = 0f;
		_opacity = 1f;
		{
			var m = GetMotion( time, Motion.TYPE.POSITION );
			if( m != null ) {
				_posX = m._posX;
				_posY = m._posY;
			}
		}
		{
			var m = GetMotion( time, Motion.TYPE.SCALE );
			if( m != null ) {
				_wScale = m._wscale;
				_hScale = m._hscale;
			}
		}
		{
			var m = GetMotion( time, Motion.TYPE.ROTATION );
			if( m != null ) {
				_rotation = m._rotation;
			}
		}
		{
			var m = GetMotion( time, Motion.TYPE.OPACITY );
			if( m != null ) {
				_opacity = m._opacity;
			}
		}

		// Scales around the center: width 100 with _wScale 2 gives a rect 200 wide that starts 50
		// left of _posX.
		return new Rect(
			_posX + 0.5f * ( 1f - _wScale ) * width, 
			_posY + 0.5f * ( 1f - _hScale ) * height,
			_wScale*width,
			_hScale*height
		);
	}
	
	public Rect SampleMotionInfo(float time, out float _rotation, out float _opacity) {
		float _posX, _posY, _wScale, _hScale;
		return SampleMotionInfo( time, out _posX, out _posY, out _wScale, out _hScale, out _rotation,out _opacity );
	}
}
