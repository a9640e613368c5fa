/*
 * Keeps objects registered by path. The first object per path wins, null objects are ignored, and
 * an unknown path returns null. On Awake, it registers itself with ARResource and renames its
 * GameObject to SystemName.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARImageCarrier : MonoBehaviour {
	public const string SystemName = "SystemImageCarrier";
	
   	public List<Object> m_ImageCarrier = new List<Object>();
    public Dictionary<string,Object> m_ImageCarrierHash = new Dictionary<string,Object>();
    

	
	/// <summary>
	/// Replaces both collections with new empty ones.
	/// </summary>
	public void Reset() {
		m_ImageCarrier = new List<Object>();
    	m_ImageCarrierHash = new Dictionary<string,Object>();
	}

	
	public void Add( string path, Object tex ) {
		if( tex == null ) return;
		if( m_ImageCarrierHash.ContainsKey( path ) ) return;

    	m_ImageCarrier.Add(tex);
		m_ImageCarrierHash.Add( path,tex);
    }

 	public bool Contains(string path) {
		return m_ImageCarrierHash.ContainsKey(path);
	}
	
	public Object Get( string path ) {
		return Contains(path)?m_ImageCarrierHash[path]:null;
	}


	void Awake () {
		ARResource.SetImageCarrier(this);
		this.gameObject.name = SystemName;
	}
}
