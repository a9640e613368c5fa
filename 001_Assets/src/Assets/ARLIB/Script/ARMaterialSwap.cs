/*
 * Temporarily puts a tinted replacement material on every SkinnedMeshRenderer under this
 * GameObject and restores the originals when time runs out. Awake builds one replacement per
 * renderer, copying the original's main texture, offset and scale. SwapMaterial starts a timed
 * swap, and LateUpdate animates or ends it each frame according to TYPE. Only sharedMaterial is
 * swapped, and OnDestroy destroys the replacements made here.
 */
using UnityEngine;

public class ARMaterialSwap : MonoBehaviour
{

    private MaterialSwap[] _MaterialSwap;
    bool _MaterialSwapEnabled = false;
    float _MaterialSwapStart = 0.0f;
    float _MaterialSwapDuration = 0.0f;
	TYPE	_MaterialSwapType = TYPE.FIXED;
	float _MaterialSwapMaxAlphaValue = 1f;
	
	public enum TYPE {
		FIXED,
		ALPHAFLOW,
		BLINK,
		CE,
		AMPLITUDE,
	};

    public void SwapMaterial(float duration, Color color, ARMaterialSwap.TYPE type, float alpha)
    {
        // A swap still running blocks a new one. Once its time has passed, a new call replaces it
        // even before LateUpdate restores the originals.
        if (_MaterialSwapEnabled && _MaterialSwapStart + _MaterialSwapDuration > Time.time)
            return;

        _MaterialSwapEnabled = true;
		_MaterialSwapType = type;
		_MaterialSwapMaxAlphaValue = alpha;

        _MaterialSwapDuration = duration;
        _MaterialSwapStart = Time.time;

		foreach(MaterialSwap sm in _MaterialSwap) {
			sm._Renderer.sharedMaterial = sm._CustomMaterials;

        	sm._CustomMaterials.color = new Color(color.r,color.g,color.b,alpha);
		}
    }

    public void RevertSwapMaterial()
    {
        _MaterialSwapEnabled = false;
        _MaterialSwapStart = Time.time;
        _MaterialSwapDuration = 0;
		foreach(MaterialSwap sm in _MaterialSwap) {
	        sm._Renderer.sharedMaterial = sm._OriginMaterials;
		}
    }

    private void UpdateMaterialSwap()
    {
        // Nothing is left to do after a swap has ended or been reverted. RevertSwapMaterial sets a
        // zero duration from now, so this check holds.
        if (!_MaterialSwapEnabled && Time.time >= _MaterialSwapStart + _MaterialSwapDuration)
            return;

        // Expiry is checked before the animations, so a zero duration never reaches the division
        // in ALPHAFLOW.
        if (_MaterialSwapEnabled && Time.time >= _MaterialSwapStart + _MaterialSwapDuration)
        {
            _MaterialSwapEnabled = false;
            foreach (MaterialSwap sm in _MaterialSwap)
            {
                sm._Renderer.sharedMaterial = sm._OriginMaterials;
            }
            return;
        }

		if( _MaterialSwapEnabled && _MaterialSwapType == TYPE.ALPHAFLOW ) {
			// Alpha falls linearly from the maximum to 0. With max 1 and duration 2, 0.5 s elapsed
			// gives 0.75.
			float a = _MaterialSwapMaxAlphaValue - _MaterialSwapMaxAlphaValue * (Time.time - _MaterialSwapStart) / _MaterialSwapDuration;
			foreach( MaterialSwap sm in _MaterialSwap ) {
				Color col = sm._CustomMaterials.color;
				col.a = a;
				sm._CustomMaterials.color = col;
			}
		}

		if( _MaterialSwapEnabled && _MaterialSwapType == TYPE.AMPLITUDE ) {
			// |sin| repeats every π, so alpha peaks four times a second and reaches the maximum at
			// 0.125 s. FIXED and CE get no per-frame change and keep the replacement until expiry.
			float a = _MaterialSwapMaxAlphaValue * Mathf.Abs(Mathf.Sin((Time.time - _MaterialSwapStart) * Mathf.PI * 4f));
			foreach( MaterialSwap sm in _MaterialSwap ) {
				Color col = sm._CustomMaterials.color;
				col.a = a;
				sm._CustomMaterials.color = col;
			}
		}

		if( _MaterialSwapEnabled && _MaterialSwapType == TYPE.BLINK ) {
			// Alternates every 0.1 s, showing the original material for the first 0.1 s.
			bool flg = ( (int)( (Time.time - _MaterialSwapStart)/0.1f ) % 2 ) == 0;
			foreach( MaterialSwap sm in _MaterialSwap ) {
				if( flg ) {
            		sm._Renderer.sharedMaterial = sm._OriginMaterials;
				} else {
            		sm._Renderer.sharedMaterial = sm._CustomMaterials;
				}
			}
		}
        
    }
    void OnDestroy()
    {
        foreach (MaterialSwap sm in _MaterialSwap)
        {
            UnityEngine.Object.Destroy(sm._CustomMaterials);
        }
    }

    void Awake()
    {
        SkinnedMeshRenderer[] Renderers = this.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        _MaterialSwap = new MaterialSwap[Renderers.Length];

        for (int i = 0; i < Renderers.Length; i++)
        {
            _MaterialSwap[i] = new MaterialSwap();
            _MaterialSwap[i]._Renderer = Renderers[i];
            _MaterialSwap[i]._OriginMaterials = Renderers[i].sharedMaterial;
            // The replacement shader depends on whether the original shader's name contains Decal.
            if (_MaterialSwap[i]._OriginMaterials.shader.name.Contains("Decal"))
            {
                _MaterialSwap[i]._CustomMaterials = new Material(Shader.Find("Custom01/Image/Silhouette2D"));
            }
            else
            {
                _MaterialSwap[i]._CustomMaterials = new Material(Shader.Find("Custom01/Image/Silhouette2DA"));
            }
            _MaterialSwap[i]._CustomMaterials.mainTexture = _MaterialSwap[i]._OriginMaterials.mainTexture;
            _MaterialSwap[i]._CustomMaterials.mainTextureOffset = _MaterialSwap[i]._OriginMaterials.mainTextureOffset;
            _MaterialSwap[i]._CustomMaterials.mainTextureScale = _MaterialSwap[i]._OriginMaterials.mainTextureScale;
        }
    }

    void LateUpdate()
    {

        UpdateMaterialSwap();

    }

	class MaterialSwap {
		public SkinnedMeshRenderer _Renderer;
	    public Material _OriginMaterials;
	    public Material _CustomMaterials;
	}
}
