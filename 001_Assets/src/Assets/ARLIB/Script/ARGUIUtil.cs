/*
 * Fills dictionaries of named ARGUITexture entries from resources: a space-separated list file, a
 * layer JSON with an optional motion JSON, or single images loaded at once or queued for download.
 * The static methods reach one component on a GameObject named SystemGUIUtil through GetManager,
 * which creates it when missing. That component caches textures by path in g_DupPool until
 * ResetGUITexture. Its Update drives the shared download queue, so queued downloads advance only
 * while it runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ARGUIUtil : MonoBehaviour{
	private Dictionary<string, Texture>		g_DupPool = new Dictionary<string, Texture>();
	private ARGUITextureLoader g_Loader = new ARGUITextureLoader();
	
	public static ARGUIUtil GetManager() {
		GameObject go = GameObject.Find("SystemGUIUtil");
		ARGUIUtil	util = null;
		if( go != null ) {
			util = go.GetComponent<ARGUIUtil>();
		}
		if( go != null && util != null ) {
			return util;
		}

		// A GameObject with this name but no ARGUIUtil is destroyed and replaced by a fresh one
		// that carries the component.
		if( go != null ) {
			Object.Destroy( go );
		}
		go = new GameObject("SystemGUIUtil");
		go.AddComponent< ARGUIUtil >();
		util = go.GetComponent<ARGUIUtil>();
		
		return util;
	}
	
	void Update() {
		g_Loader.Update();
	}
	
    public static void ResetGUITexture() {
		ARGUIUtil instance = ARGUIUtil.GetManager();
		instance.g_DupPool.Clear();
	}

    /// <summary>
    /// Each path is loaded once, and later calls are served from g_DupPool. A failed load is not
    /// cached, so it is retried on the next call.
    /// </summary>
    private Texture GetTexture( string _filename ) {
        if (g_DupPool.ContainsKey(_filename)) {
            return g_DupPool[_filename];
        }
        Texture retImage = ARResource.Load( _filename, typeof(Texture) ) as Texture;
        if( retImage!=null ) {
            g_DupPool.Add(_filename, retImage);
        }
        return retImage;
    }
	
    static private string[] AdjustColumns( string[] _column ) {
        List<string> list = new List<string>();
        list.Clear();

        for (int i = 0; i < _column.Length; i++) {
			// Splitting on single spaces leaves empty strings wherever spaces repeat. These are
			// dropped, so "a  b" yields two columns.
			if( _column[i].Length > 0 && _column[i][0]!=' ' ) {
                list.Add( _column[i] );
            }
        }
        return list.ToArray();
    }
    
    
    //--------------------------------------
    public static void LoadGUIImages(Dictionary<string, ARGUITexture> _result, string _filename) {
        // Each line reads: key, image file, then optional draw width and height, then an optional
        // pixel region (left, top, right, bottom). The image comes from the list file's folder
        // with its extension removed, and a line whose image fails to load is dropped. A key
        // already in _result makes Add throw, and a non-numeric field makes Convert.ToSingle
        // throw.
        ARGUIUtil instance = ARGUIUtil.GetManager();
		string basedir = Path.GetDirectoryName( _filename );
		
        TextAsset textAsset = ARResource.Load( _filename, typeof(TextAsset) ) as TextAsset;

		// データないから何もしない
        if (textAsset == null) {
            return;
        }

        StringReader sr = new StringReader(textAsset.text);

        for (; ; ) {
            string line = sr.ReadLine();
            if (line == null) {
                break;
            }

            // 空白区切りで分割して配列で返す
            string[] column = AdjustColumns(line.Split(char.Parse(" ")));
            if (column.Length < 2) {
                continue;
            }

            // A first column containing // skips the line. Only lines with at least two columns
            // reach this check.
            if( column[0].Contains("//") ) continue;	// コメント行は飛ばす

            {
                string result = column[0];
                ARGUITexture GUIObject = new ARGUITexture();
                _result.Add(result,GUIObject);

				// 不要な拡張子を取る
				string asname = Path.GetFileNameWithoutExtension(column[1]);
                GUIObject.image = instance.GetTexture( basedir + "/"+asname);
                if( GUIObject.image == null ) {
                    _result.Remove(result);
                    continue;
                }
                GUIObject.assetname = column[1];
                GUIObject.width = GUIObject.image.width;
                GUIObject.height = GUIObject.image.height;
                GUIObject.region = new Rect(0f,0f,1f,1f);
                GUIObject.progress = 1f;
                GUIObject.pos = Vector2.zero;
                GUIObject.opacity = 1f;
               	// 描画幅
               	if( column.Length <= 2 ) {
               		continue;
              	}
                // A width or height of zero or less keeps the image size here, and the region
                // below may replace it.
                if (System.Convert.ToSingle(column[2]) > 0f ) {
	                GUIObject.width = System.Convert.ToSingle(column[2]);
                }
                if (column.Length > 3 && System.Convert.ToSingle(column[3]) > 0f ) {
	                GUIObject.height = System.Convert.ToSingle(column[3]);
	            }
	            // 領域
	            if (column.Length <= 7) {
	                continue;
	            }
                // Pixel coordinates become normalized texture coordinates with y flipped. For a
                // 256x256 image with region 0 0 128 64, this gives xMin 0, yMin 0.75, xMax 0.5 and
                // yMax 1, and a non-positive width becomes 0.5 * 256 = 128.
                GUIObject.region = Rect.MinMaxRect(
                    System.Convert.ToSingle(column[4])/ GUIObject.image.width,
                    1.0f - System.Convert.ToSingle(column[7])/ GUIObject.image.height,
                    System.Convert.ToSingle(column[6])/ GUIObject.image.width,
                    1.0f - System.Convert.ToSingle(column[5])/ GUIObject.image.height
                );
	            if( System.Convert.ToSingle(column[2]) <= 0f ) {
              	  GUIObject.width = GUIObject.region.width * GUIObject.image.width;
				}
                if( System.Convert.ToSingle(column[3]) <= 0f ) {
                	GUIObject.height = GUIObject.region.height * GUIObject.image.height;
				}
            }
        }
    }
    
	/// <summary>
	/// Turns a deserialized JSON number held as long or double into float. Any other type gives 0.
	/// </summary>
	static float GetNumber( object o ) {
		if( o.GetType() == typeof( long ) ) {
			return (long)o;
		}
		if( o.GetType() == typeof( double ) ) {
			return (float)((double)o);
		}
		return 0f;
	}
	
    //--------------------------------------
    public static void LoadGUIPSD(Dictionary<string, ARGUITexture> _result, string _basedir, string _filename, float baseW = 960, float baseH=640) {
        // Reads <basedir><filename>/_json for layers keyed "0" to count-1, each with name,
        // optional pathname, x, y, w, h and percent opacity. Keyframes come from the optional
        // /_motion_json. Positions and sizes scale by baseW and baseH over the file's w and h, and
        // a non-positive base turns scaling off on that axis.
        ARGUIUtil instance = ARGUIUtil.GetManager();
		
		// PSD GUI
        System.Type type = typeof(TextAsset);
        TextAsset asset = ARResource.Load( _basedir + _filename + "/_json", type ) as TextAsset;
		if( asset == null ) {
			return ;
		}
		var json = MiniJSON.Json.Deserialize( asset.text ) as Dictionary<string,object>;
		int count = (int)(long)json["count"];
		float wScale = ( baseW <= 0 ) ? 1f : baseW / (long)json["w"];
		float hScale = ( baseH <= 0 ) ? 1f : baseH / (long)json["h"];
		for( int i = 0; i < count; i++ ) {
			// 個別パラメータ
			var inf = json[""+i] as Dictionary<string,object>;
			ARGUITexture tex = new ARGUITexture();
			tex.assetname = (string)inf["name"];
			tex.pathname  = inf.ContainsKey( "pathname" ) ? (string)inf["pathname"] : (string)inf["name"];
			tex.pos = new Vector2( (int)((long)inf["x"]*wScale), (int)((long)inf["y"]*hScale) );
            // Adding just under 1 before truncating rounds a fractional size up. For example, w 33
            // at scale 1.5 gives 49.5 + 0.99999, which truncates to 50, while whole results stay
            // unchanged.
            tex.width = (int)((long)inf["w"]*wScale+0.99999f);	// zおサイズで表示の都合上（ちらつく）
            tex.height = (int)((long)inf["h"]*hScale+0.99999f);
			tex.opacity = (int)((long)inf["opacity"]) * 0.01f;
			
			tex.region = new Rect(0f,0f,1f,1f);
			tex.progress = 1f;
			tex.baseurl = string.Empty;
			tex.image = instance.GetTexture(_basedir + tex.assetname);
            // On a repeated layer name, the first layer is kept and the later one is only logged.
            if( !_result.ContainsKey( tex.assetname ) ) {
				_result.Add( tex.assetname, tex );
			} else {
				Debug.Log( "PSD layer name conflict : " + tex.assetname );
			}
		}

		// モーション情報
		asset = ARResource.Load( _basedir + _filename + "/_motion_json", type ) as TextAsset;

		if( asset == null ) {
			return ;
		}
		var motion_json = MiniJSON.Json.Deserialize( asset.text ) as Dictionary<string,object>;

		count = (int)(long)motion_json["count"];
		wScale = ( baseW <= 0 ) ? 1f : baseW / (long)motion_json["w"];
		hScale = ( baseH <= 0 ) ? 1f : baseH / (long)motion_json["h"];
		for( int i = 0; i < count; i++ ) {
			if( !motion_json.ContainsKey( ""+i ) ) continue;
			// 個別パラメータ
			var inf = motion_json[""+i] as Dictionary<string,object>;
			var name = (string)inf["Name"];
			// Each motion entry must name a layer already in _result, or the indexer throws.
			ARGUITexture tex = _result[name];
			tex.motionDuration = GetNumber(inf["MotionDuration"]);
			tex.motionCurve    = GetNumber(inf["MotionCurve"]);
			int mCount = (int)(long)inf["MotionCount"];
			for( int mc = 0; mc < mCount; mc++ ) {
				if( !inf.ContainsKey( "" +mc)) continue;
				var info = inf[""+mc] as Dictionary<string,object>;
				ARGUITexture.Motion.TYPE	motionType;
				// Type holds the flag bits of ARGUITexture.Motion.TYPE. Without it, the key sets
				// all four channels.
				if( info.ContainsKey( "Type" ) ) {
					motionType	= (ARGUITexture.Motion.TYPE)(int)(long)info["Type"];
				} else {
					motionType = ARGUITexture.Motion.TYPE.ALL;
				}
				float time		= GetNumber(info["Time"]);
				// Only positions are scaled to the base size. Scale, rotation and opacity are used
				// as given.
				float posX		= GetNumber(info["PosX"])*wScale;
				float posY		= GetNumber(info["PosY"])*hScale;
				float wscale	= GetNumber(info["wScale"]);
				float hscale	= GetNumber(info["hScale"]);
				float rotation	= GetNumber(info["Rotation"]);
				float opacity	= GetNumber(info["Opacity"]);
				if( ( motionType & ARGUITexture.Motion.TYPE.POSITION ) == ARGUITexture.Motion.TYPE.POSITION ) {
					tex.AddMotionPosition(time, posX, posY);
				}
				if( ( motionType & ARGUITexture.Motion.TYPE.SCALE ) == ARGUITexture.Motion.TYPE.SCALE ) {
					tex.AddMotionScale(time, wscale, hscale);
				}
				if( ( motionType & ARGUITexture.Motion.TYPE.ROTATION ) == ARGUITexture.Motion.TYPE.ROTATION ) {
					tex.AddMotionRotation(time, rotation);
				}
				if( ( motionType & ARGUITexture.Motion.TYPE.OPACITY ) == ARGUITexture.Motion.TYPE.OPACITY ) {
					tex.AddMotionOpacity(time, opacity);
				}
			}
			
		}
	}
	
	public static void SaveGUIMotion( Dictionary<string, ARGUITexture> _result, string _basedir, string _filename, float baseW=640f, float baseH=960f) {
	}
	
    //--------------------------------------
    public static void ReloadImage( Dictionary<string, ARGUITexture> _result, string name, string _basedir , string assetname, int fixedWidth=0, int fixedHeight=0 ) {
		// An entry whose asset name already matches is kept. Otherwise the old entry is removed
		// and the new image is loaded at once from _basedir + assetname, bypassing g_DupPool. If
		// that load fails, name is left absent. A positive fixed size overrides the image size.
		if( _result.ContainsKey( name ) == true ) {
			ARGUITexture tex = _result[ name ];
			if( tex.assetname == assetname ) {
				return;
			}
		}
		if( _result.ContainsKey( name ) == true ) {
			ARGUITexture tex = _result[ name ];
			if( tex.assetname != assetname ) {
				_result.Remove( name );
			}else {
				// 同じだから何もしない
				return ;
			}
		}
	
		Texture texdata = ARResource.Load(_basedir + assetname, typeof(Texture) ) as Texture;
		if( texdata != null ) {
			ARGUITexture tex = new ARGUITexture();
			tex.assetname = assetname;
			tex.image = texdata;
				_result.Add( name, tex );
			{
				ARGUITexture GUIObject = tex;
				GUIObject.assetname = assetname;
				GUIObject.width = ( fixedWidth > 0 )?fixedWidth:GUIObject.image.width;
				GUIObject.height = ( fixedHeight > 0 )?fixedHeight:GUIObject.image.height;
				GUIObject.region = new Rect(0f,0f,1f,1f);
				GUIObject.progress = 1f;
				GUIObject.pos = Vector2.zero;
				GUIObject.opacity = 1f;
			}			
		}		
    }

    //--------------------------------------
    public static void ReloadImageWWW( Dictionary<string, ARGUITexture> _result, string name, string _baseurl , string assetname, int fixedWidth=0, int fixedHeight=0 ) {
		// A null asset name leaves _result untouched.
		if( assetname == null ) {
			return;
		}

        ARGUIUtil instance = ARGUIUtil.GetManager();
		if( _result.ContainsKey( name ) == true ) {
			ARGUITexture tex = _result[ name ];
			if( tex.assetname == assetname ) {
				return;
			}
		}
		if( _result.ContainsKey( name ) == true ) {
			ARGUITexture tex = _result[ name ];
			if( tex.assetname != assetname ) {
				_result.Remove( name );
			}else {
				// 同じだから何もしない
				return ;
			}
		}
	
		// The placeholder has no image, progress 0, and a size of 1 unless fixed. The loader swaps
		// a size of exactly 1 for the downloaded image's size, so a fixed size of 1 is swapped
		// too.
		var tex_ = new ARGUITexture();
		tex_.assetname = assetname;
		tex_.image = null;
		_result.Add( name, tex_ );
		{
			ARGUITexture GUIObject = tex_;
			GUIObject.assetname = assetname;
			GUIObject.width = ( fixedWidth > 0 )?fixedWidth:1;
			GUIObject.height = ( fixedHeight > 0 )?fixedHeight:1;
			GUIObject.region = new Rect(0f,0f,1f,1f);
			GUIObject.progress = 0f;
			GUIObject.baseurl = _baseurl;
			GUIObject.pos = Vector2.zero;
			GUIObject.opacity = 1f;

			instance.g_Loader.Add(GUIObject);
		}			
    }

}
