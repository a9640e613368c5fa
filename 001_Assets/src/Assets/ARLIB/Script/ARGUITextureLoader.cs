/*
 * Downloads queued textures one at a time from baseurl + assetname + ".png" and gives each result
 * to every queued entry with that asset name. Update must run each frame. On an error, the head
 * entry moves to the back and the next request starts. On arrival, a width or height of 1 is
 * replaced by the image's size.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARGUITextureLoader {
	WWW	www;
	string assetname = string.Empty;
	string url = string.Empty;
	
	List<ARGUITexture> list = new List<ARGUITexture>();
	
	public ARGUITextureLoader() {
	}
	
	public void Add( ARGUITexture obj ) {
		list.Add( obj );
	}
	
	public void Update () {
		ARGUITexture obj;
		if( www != null && www.error!=null && list.Count > 0 ) {
			assetname = string.Empty;
			obj = list[0];
			list.Remove( obj );
			list.Add( obj );	// 最後に回しとく
		}
		
		// データが揃ったか
		bool isReady = www!=null && www.progress>=1f && www.isDone;

		foreach( var o in list.ToArray() ) {
			obj = o;
			if( www!=null && assetname.Length > 0 && obj.assetname == assetname ) {
				obj.progress = www.progress;
				if( isReady ) {
					obj.image = www.texture;
					obj.width = ( obj.width == 1 ) ? obj.image.width :  obj.width;
					obj.height = ( obj.height == 1 ) ? obj.image.height :  obj.height;
					list.Remove( obj );
				}
			}
		}
		
		if( isReady || assetname.Length <= 0 ) {
			if( list.Count > 0 ) {
				obj = list[0];
				assetname = obj.assetname;
				url = obj.baseurl + obj.assetname + ".png";
				if( www != null ) www.Dispose();
				www = new WWW( url );
			}
		}
	}
}	
