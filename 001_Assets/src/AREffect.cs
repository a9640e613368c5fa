/*
 * Runs two kinds of short-lived effects from static state owned by one manager component, which
 * GetManager finds or creates on an object named SystemEffectManager. CreateInstance spawns prefab
 * effects. It reuses a pooled object with the same lowercased name or instantiates a cached
 * template, restarts its animations and particles, and records it under a generated name. Update
 * then moves each effect along its offset curves and, once its duration has passed, RemoveInstance
 * hides it and returns it to the pool. AddImageEffect stores number pop-ups in a keyed list;
 * Update prunes expired ones and FlushImages draws the rest glyph by glyph from a shared texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AREffect : MonoBehaviour
{
    /// <summary>
    /// Size and motion style of a number pop-up: AddImageEffect picks the glyph scale from it, and
    /// DrawImageEffect picks the zoom, rise and swing.
    /// </summary>
    public enum TYPE {
        SMALLHEALNUMBER,
        HEALNUMBER, 
        DAMAGENUMBER, 
        SUPERIORDAMAGENUMBER, 
        CRITICALDAMAGENUMBER,	
    };

    /// <summary>
    /// Cached manager, set when GetManager creates one and cleared in OnDestroy.
    /// </summary>
    private static AREffect Instance = null;

    /// <summary>
    /// Live prefab effects keyed by their generated object name (AR_effect_name_N), so
    /// RemoveInstance needs that object name, not the asset name.
    /// </summary>
    private static Dictionary<string, AREffectInstance> m_EffectClips = new Dictionary<string, AREffectInstance>();

    /// <summary>
    /// Bookkeeping for one live effect; _name holds the lowercased asset name, which is used to
    /// pool the object when it is removed.
    /// </summary>
    public class AREffectInstance {
        public string _name;
        public GameObject _object;
        public float _timeStart;
        /// <summary>
        /// Either the caller's duration or the longest play time found by ResumeEffectObject;
        /// Update removes the instance once _timeStart + _timeDuration has passed.
        /// </summary>
        public float _timeDuration;
        public Vector3 _position;
        /// <summary>
        /// When set, Update re-anchors the object to this transform every frame instead of to
        /// _position.
        /// </summary>
        public Transform _stuckBone;
        public Quaternion _rotation;
        public bool _alignCameraForward;
        /// <summary>
        /// Sampled by Update at normalized time (elapsed / duration); X moves sideways and Y
        /// forward after the yaw of _rotation is applied.
        /// </summary>
        public AnimationCurve _offsetX;
        public AnimationCurve _offsetY;
    };

    /// <summary>
    /// Incremented on every spawn so each spawned object's name, and so its m_EffectClips key,
    /// differs from the previous ones.
    /// </summary>
    private static int m_EffectCounter = 0;

    /// <summary>
    /// Inactive effect objects waiting for reuse, each tagged with its lowercased asset name;
    /// several items may share a name.
    /// </summary>
    private static List<EffectPoolItem> m_ObjectPool = new List<EffectPoolItem>();

    /// <summary>
    /// Loaded prefabs keyed by lowercased asset name, so ARResource.Load runs once per asset until
    /// ClearInstances empties this cache.
    /// </summary>
    private static Dictionary<string, GameObject> m_ObjectTemplatePool = new Dictionary<string, GameObject>();

    private class EffectPoolItem {
        public string name;
        public GameObject effect;
    }

    /// <summary>
    /// Returns the cached manager, or else the component on an existing SystemEffectManager object;
    /// an object with that name but no component is destroyed and replaced, and adding the new
    /// component runs Awake.
    /// </summary>
    static AREffect GetManager() {
        if(Instance != null) {
            return Instance;
        }

        var mngobj = GameObject.Find("SystemEffectManager");
        AREffect mng = null;
        if(mngobj != null) {
            mng = mngobj.GetComponent<AREffect>();
        }

        if(mngobj != null && mng != null) {
            return mng;
        }

        if(mngobj != null) {
            Destroy(mngobj);
        }

        mngobj = new GameObject("SystemEffectManager");
        mng = mngobj.AddComponent<AREffect>();
        Instance = mng;
        return mng;
    }

    /// <summary>
    /// Sprite sheet shared by all pop-ups: digits sit in ten columns across its top third, and the
    /// other glyphs sit in cells below them.
    /// </summary>
    static private Texture m_TextureForNumber;

    /// <summary>
    /// One number pop-up; _chWidth and _chHeight are the glyph size before ARUtil screen scaling
    /// and zoom are applied.
    /// </summary>
    private class ARImageEffect {
        public TYPE _type;
        public string _text;
        public float _starttime;
        public float _duration;
        public float _x;
        public float _y;
        public float _chWidth;
        public float _chHeight;
        public bool _useScroll;
        public bool _useFlickering;
        public bool _alignCenter;
        public Color _color;
    };

    /// <summary>
    /// Pop-ups keyed by a caller-chosen name; adding under an existing name replaces the old entry.
    /// </summary>
    private static Dictionary<string, ARImageEffect> m_ImageEffectList = new Dictionary<string, ARImageEffect>();
    
    public static void SetTextureForNumber(Texture _tex) {
        GetManager();
        m_TextureForNumber = _tex;
    }


    /// <summary>
    /// Drops all pop-ups only; prefab effects are cleared by ClearInstances.
    /// </summary>
    public static void Clear() {
        GetManager();
        m_ImageEffectList.Clear();
    }

    public static void RemoveImageEffect(string _name) {
        GetManager();
        if(m_ImageEffectList.ContainsKey(_name)) {
            m_ImageEffectList.Remove(_name);
        }
    }

    /// <summary>
    /// Builds a pop-up whose glyph is the base 36 x 56.25 cell times a per-type factor: 0.4 for
    /// small heal, 0.6 for heal, 0.5 for damage, 0.7 for superior and 0.99 for critical. For
    /// example, DAMAGENUMBER gives 18 x 28.125. Every type scrolls, is centred and does not
    /// flicker, and each pop-up starts timing at Time.time.
    /// </summary>
    public static void AddImageEffect(string _name, TYPE _type, string _text, float _duration, float _x, float _y, Color col) {
        GetManager();
        if(m_ImageEffectList.ContainsKey(_name)) {
            m_ImageEffectList.Remove(_name);
        }
        if(_type == TYPE.SMALLHEALNUMBER) {
            ARImageEffect e = new ARImageEffect();
            e._type = _type;
            e._text = _text;
            e._starttime = Time.time;
            e._duration = _duration;
            e._x = _x;
            e._y = _y;
            e._chWidth = 36.0f * 0.4f;
            e._chHeight = 56.25f * 0.4f;
            e._useScroll = true;
            e._useFlickering = false;
            e._alignCenter = true;
            e._color = col;
            m_ImageEffectList.Add(_name, e);
        }
        if(_type == TYPE.HEALNUMBER) {
            ARImageEffect e = new ARImageEffect();
            e._type = _type;
            e._text = _text;
            e._starttime = Time.time;
            e._duration = _duration;
            e._x = _x;
            e._y = _y;
            e._chWidth = 36.0f * 0.6f;
            e._chHeight = 56.25f * 0.6f;
            e._useScroll = true;
            e._useFlickering = false;
            e._alignCenter = true;
            e._color = col;
            m_ImageEffectList.Add(_name, e);
        }

        if(_type == TYPE.DAMAGENUMBER) {
            ARImageEffect e = new ARImageEffect();
            e._type = _type;
            e._text = _text;
            e._starttime = Time.time;
            e._duration = _duration;
            e._x = _x;
            e._y = _y;
            e._chWidth = 36.0f * 0.5f;
            e._chHeight = 56.25f * 0.5f;
            e._useScroll = true;
            e._useFlickering = false;
            e._alignCenter = true;
            e._color = col;
            m_ImageEffectList.Add(_name, e);
        }

        if(_type == TYPE.SUPERIORDAMAGENUMBER) {
            ARImageEffect e = new ARImageEffect();
            e._type = _type;
            e._text = _text;
            e._starttime = Time.time;
            e._duration = _duration;
            e._x = _x;
            e._y = _y;
            e._chWidth = 36.0f * 0.7f;
            e._chHeight = 56.25f * 0.7f;
            e._useScroll = true;
            e._useFlickering = false;
            e._alignCenter = true;
            e._color = col;
            m_ImageEffectList.Add(_name, e);
        }

        if(_type == TYPE.CRITICALDAMAGENUMBER) {
            ARImageEffect e = new ARImageEffect();
            e._type = _type;
            e._text = _text;
            e._starttime = Time.time;
            e._duration = _duration;
            e._x = _x;
            e._y = _y;
            e._chWidth = 36.0f * 0.99f;
            e._chHeight = 56.25f * 0.99f;
            e._useScroll = true;
            e._useFlickering = false;
            e._alignCenter = true;
            e._color = col;
            m_ImageEffectList.Add(_name, e);

        }

    }

    /// <summary>
    /// Lays out one pop-up left to right and pushes one quad per glyph to ARUtil; the rise,
    /// sideways swing, zoom and alpha all depend on the time since _starttime.
    /// </summary>
    static void DrawImageEffect(ARImageEffect _elem) {
        // Flickering hides the text during the half-periods where sin(16 t) is negative, which
        // gives about 0.2 s on and 0.2 s off.
        if(_elem._useFlickering && Mathf.Sin(16f * (Time.time - _elem._starttime)) < 0f) {
            return;
        }

        float scaleh = ARUtil.sh;
        float scalew = ARUtil.sw;
        float marginw = ARUtil.marginw;

        float zoom = 1f;
        float fluctuation = 0f;
        float offset_x = 0f;
        float alpha = 1f;

        
        if(_elem._type == TYPE.SMALLHEALNUMBER) {
            zoom = 1f;
            // fluctuation grows linearly with elapsed time, 0.45 per second here, and later sets
            // how far the text rises.
            fluctuation = Mathf.Max(Time.time - _elem._starttime - _elem._duration * 0.0f, 0f) * 0.45f;

        }
        // Heal adds a sideways swing to the small-heal rise; its amplitude, 40 * (duration -
        // elapsed), shrinks to zero at the end, and its phase follows Time.time modulo 2 rather
        // than elapsed time.
        if(_elem._type == TYPE.HEALNUMBER) {
            zoom = 1f;
            fluctuation = Mathf.Max(Time.time - _elem._starttime - _elem._duration * 0.0f, 0f) * 0.45f;
            // string-swing 
            offset_x = Mathf.Sin((Time.time % 2.0f) * 3f * Mathf.PI)* 40f * Mathf.Max(_elem._duration * 1f - (Time.time - _elem._starttime), 0f);
        }
        // sin(clamp(1.5 t, 0, 0.7) * pi) grows from 0 to 1 at t ≈ 0.33 s, then settles at sin(0.7
        // pi) ≈ 0.81 from t ≈ 0.47 s onward.
        if(_elem._type == TYPE.CRITICALDAMAGENUMBER) {
            // expand-then-back effect, and it started from beginning
            zoom = Mathf.Sin(Mathf.Clamp( (Time.time - _elem._starttime) * 1.5f, 0, 0.7f) * Mathf.PI);
            
            // digitroll starts from at 35% of effect playing
            fluctuation = Mathf.Max(Time.time - _elem._starttime - _elem._duration * 0.35f, 0f) * 0.75f;
        }
        // The swing oscillates at 25 cycles per second with an amplitude of 30 * (0.25 d - t), so
        // it dies out exactly when the rise begins.
        if(_elem._type == TYPE.SUPERIORDAMAGENUMBER) {
            zoom = 1f;
            // digitroll starts from at 25% of effect playing
            fluctuation = Mathf.Max(Time.time - _elem._starttime - _elem._duration * 0.25f, 0f) * 0.75f;
            // string-swing, and it started from beginning
            offset_x = Mathf.Sin((Time.time - _elem._starttime) * 50f * Mathf.PI)* 30f * Mathf.Max(_elem._duration * 0.25f - (Time.time - _elem._starttime), 0f);
        }
        // Same scheme as superior at 15%; for example, with d = 2 the swing stops and the rise
        // starts at t = 0.3 s.
        if(_elem._type == TYPE.DAMAGENUMBER) {
            zoom = 1.0f;
            // digitroll starts from at 15% of effect playing
            fluctuation = Mathf.Max(Time.time - _elem._starttime - _elem._duration * 0.15f, 0f) * 0.75f;
            // string-swing, and it started from beginning
            offset_x = Mathf.Sin((Time.time - _elem._starttime) * 50f * Mathf.PI)* 30f * Mathf.Max(_elem._duration * 0.15f - (Time.time - _elem._starttime), 0f);
        }

        // Alpha is the product of two clamped ramps. With scrolling, (1.25 d - t) / d stays at 1
        // until t = 0.25 d and falls to 0.25 at t = d, while (1.25 - t/d) * 4 stays at 1 up to t =
        // d. For example, d = 2 and t = 1 give 0.75 * 1 = 0.75.
        alpha = Mathf.Clamp01((_elem._useScroll) ? (_elem._duration * 1.25f - (Time.time - _elem._starttime)) / (_elem._duration) : 1f);
        alpha *= Mathf.Clamp01((1.25f - (Time.time - _elem._starttime) / (_elem._duration)) * 4f);
        float chwidth = _elem._chWidth * zoom;
        float chheight = _elem._chHeight * zoom;
        string text = _elem._text;
        bool negativeExist = false;
        int datalen = (negativeExist) ? _elem._text.Length - 1 : _elem._text.Length;
        float ypos = _elem._y * scaleh - 0.5f * chheight * scaleh;
        // Glyph lookup: indices 0-9 are digits, index 10 is a space that only advances the pen,
        // and indices from 11 map to texture cells in rows of nine; characters not in the list are
        // skipped.
        string characterList = "0123456789 xxaxxAblkxxdxxDCRIxxhxxHxmixtuxTUSMN";
        // Counts consecutive digits just drawn, so that the next non-digit glyph can pull back
        // toward them.
        int numlen = 0;

        // The pen starts at the margin plus the scaled x plus the swing; centring moves it left by
        // half of datalen * chwidth.
        float xpos = marginw + _elem._x * scalew + offset_x;
        if(_elem._alignCenter) {
            xpos -= 0.5f * datalen * chwidth * scalew;
        }

        for(int i = 0; i < datalen; i++) {
            if(text.Substring(i, 1) == "-") {
                negativeExist = true;
            }
            if(!characterList.Contains(text.Substring(i, 1))) {
                continue;
            }
            // IndexOf returns the first match, so a character that appears more than once in the
            // list always resolves to its first position.
            int num = characterList.IndexOf(text[i]);
            if(num < 10) {
                numlen++;
                // When scrolling, the rise is 190 * scaleh * fluctuation / duration. For example,
                // DAMAGENUMBER with d = 2 at t = 2 has fluctuation (2 - 0.3) * 0.75 = 1.275, which
                // gives a rise of about 121 * scaleh.
                float ypos1 = Screen.height - chheight * 1f - ypos - 190f * scaleh * ((_elem._useScroll)? ((fluctuation) / _elem._duration) : (0));
                // The UV rect picks column num of ten across the top third of the texture; the
                // colour comes from the caller and the alpha from the ramps.
                ARUtil.PushImage(new Rect(xpos, ypos1, chwidth * scalew, chheight * scaleh), m_TextureForNumber, new Rect((float)num / 10.0f, 0.66666f, 0.1f, 0.33333f), new Color(_elem._color.r, _elem._color.g, _elem._color.b, alpha));
                // Digits overlap, because the pen advances only 80% of a glyph width.
                xpos += chwidth * 0.80f * scalew;
            } else if(num == 10) {
                xpos += chwidth * 1f * scalew;
            } else {
                if(numlen > 0) {
                    // After digits, the pen backs up 0.2 of the wider (10/9) glyph so the letter
                    // sits close to the number.
                    xpos -= 0.2f * chwidth * 10f / 9 * scalew;
                }
                numlen = 0;
                // For k = num - 11, the cell is column k % 9 (width 1/9) in row k / 9 (integer
                // division), stepping down by 1/6 from 0.66666. For example, num = 20 gives k = 9,
                // column 0, top 0.5, and the drawn rect starts one more 1/6 lower, at 0.3333.
                float left = ((((num) - 11) % 9) * 0.33333f * 0.33333f);
                float top = 0.66666f - ((((num) - 11) / 9) / 6f);
                float fineTunedYPos = Screen.height - chheight * 1f - ypos - 190f * scaleh * ((_elem._useScroll)? ((fluctuation) / _elem._duration) : (1));
                // Non-digit glyphs are drawn half height, 0.6 of a glyph height lower, 10/9 as
                // wide as a digit, and in white tinted only by alpha.
                ARUtil.PushImage(new Rect(xpos, fineTunedYPos + chheight * 0.6f * scaleh, chwidth * 10 / 9 * scalew, chheight * 0.5f * scaleh), m_TextureForNumber, new Rect(left , top - (1f/6f), 0.33333f * 0.33333f, 1f/4f * 2f/3f), new Color(1,1,1, alpha));
                xpos += chwidth * 10/9 * scalew;
            }
        }
    }

    /// <summary>
    /// Destroys every live and pooled effect object and forgets the cached templates, so later
    /// spawns reload them through ARResource.
    /// </summary>
    public static void ClearInstances() {
        GetManager();
        foreach(AREffectInstance elem in m_EffectClips.Values) {
            GameObject.Destroy(elem._object);
        }
        m_EffectClips.Clear();

        foreach(EffectPoolItem elem in m_ObjectPool) {
            GameObject.Destroy(elem.effect);
        }
        m_ObjectPool.Clear();
        m_ObjectTemplatePool.Clear();
    }

    /// <summary>
    /// Restarts every animation, emitter, particle system and helper under obj and returns the
    /// longest play time found, which serves as the default lifetime. For example, a 1.2 s clip and
    /// an emitter with maxEnergy 2 give 2.
    /// </summary>
    static float ResumeEffectObject(GameObject obj) {
        float max_time = 0;
        var anims = obj.GetComponentsInChildren<Animation>();
        foreach(var anim in anims) {
            if(anim.clip == null) continue;
            // Rewinding before Play makes a reused object replay its clip from the beginning.
            anim.Rewind();
            anim.Play();
            if(max_time < anim.clip.length) max_time = anim.clip.length;
        }

        var emitters = obj.GetComponentsInChildren<ParticleEmitter>();
        foreach(var emitter in emitters) {
            emitter.ClearParticles();
            // Old particles are cleared, then the emitter is pre-simulated for its maxEnergy
            // seconds.
            emitter.Simulate(emitter.maxEnergy);
            if(max_time < emitter.maxEnergy) max_time = emitter.maxEnergy;
        }

        var particles = obj.GetComponentsInChildren<ParticleSystem>();
        foreach(var particle in particles) {
            particle.Stop();
            particle.Clear();
            // Play(false) starts only this system, because GetComponentsInChildren already visits
            // each child system separately.
            particle.Play(false);
            if(max_time < particle.duration) max_time = (particle.duration + particle.startLifetime);
        }

        var helpers = obj.GetComponentsInChildren<AnimationHelperBase>();
        foreach(var helper in helpers) {
            helper.Restart(Time.time);
        }

        return max_time;
    }

    /// <summary>
    /// Spawns at the bone's current position plus position_offset and passes the bone on. Update
    /// then keeps the effect attached at the bone position plus the curve offsets, so
    /// position_offset affects only the spawn frame.
    /// </summary>
    public static AREffectInstance CreateInstance(string _name, Transform _stuckbone, Vector3 position_offset, float _rotation, float _duration = 0.0f, bool _alignCameraForward = false, AnimationCurve _offsetX = null, AnimationCurve _offsetY = null)  {
        return CreateInstance(_name, _stuckbone.position + position_offset, _rotation, _duration, _alignCameraForward, _offsetX, _offsetY, _stuckbone);
    }
    /// <summary>
    /// Turns a yaw in degrees into a rotation about the Y axis.
    /// </summary>
    public static AREffectInstance CreateInstance(string _name, Vector3 _position, float _rotation, float _duration = 0.0f, bool _alignCameraForward = false, AnimationCurve _offsetX = null, AnimationCurve _offsetY = null, Transform _stuckbone = null) {
        return CreateInstance(_name, _position, Quaternion.Euler(0, _rotation, 0), _duration, _alignCameraForward, _offsetX, _offsetY, _stuckbone);
    }
    /// <summary>
    /// Takes a pooled object with the same lowercased name if there is one. Otherwise it
    /// instantiates the cached or newly loaded template, and returns null if the asset cannot be
    /// loaded. It then places, renames, restarts and registers the effect; names that differ only
    /// in case share templates and pool entries.
    /// </summary>
    public static AREffectInstance CreateInstance(string _name, Vector3 _position, Quaternion _rotation, float _duration = 0.0f, bool _alignCameraForward = false, AnimationCurve _offsetX = null, AnimationCurve _offsetY = null, Transform _stuckbone = null) {
        GetManager();

        GameObject effect;
        int p = m_ObjectPool.FindIndex(a => a.name.Equals(_name.ToLower()));
        if(p >= 0) {
            effect = m_ObjectPool[p].effect;
            // Detaches the object from the manager, under which RemoveInstance parked it.
            effect.transform.parent = null; // recoup
            m_ObjectPool.RemoveAt(p);
        }
        else {
            if(!m_ObjectTemplatePool.ContainsKey(_name.ToLower())) {
                var templ = ARResource.Load(_name.ToLower(), typeof(GameObject)) as GameObject;
                if(templ == null)  {
                    return null;
                }
                m_ObjectTemplatePool.Add(_name.ToLower(), templ);
            }
            var obj = m_ObjectTemplatePool[_name.ToLower()];

            var prop = obj.GetComponent<AREffectProperty>();
            // AREffectProperty.m_DisableRotation keeps the prefab's own rotation instead of the
            // requested one.
            effect = GameObject.Instantiate(obj, _position, ((prop == null || !prop.m_DisableRotation) ? _rotation : obj.transform.rotation))  as GameObject;
        }
        var _prop = effect.GetComponent<AREffectProperty>();
        // Applied again here because a pooled object keeps its last transform; with rotation
        // disabled, it keeps whatever rotation it had.
        effect.transform.position = _position;
        effect.transform.rotation = ((_prop == null || !_prop.m_DisableRotation) ? _rotation : effect.transform.rotation);
        effect.SetActive(true);
        effect.name = "AR_effect_name_" + m_EffectCounter;
        m_EffectCounter++;

        var play_duration = ResumeEffectObject(effect);

        // add to queue
        AREffectInstance inst = new AREffectInstance();
        inst._name = _name.ToLower();
        inst._object = effect;
        inst._timeStart = Time.time;
        // A positive _duration overrides the measured play time, while zero or a negative value
        // keeps the measured time.
        inst._timeDuration = (_duration > 0f) ? _duration : play_duration;
        inst._position = _position;
        inst._rotation = _rotation;
        inst._alignCameraForward = _alignCameraForward;
        inst._offsetX = _offsetX;
        inst._offsetY = _offsetY;
        inst._stuckBone = _stuckbone;

        // Keyed by the generated object name, which callers need later for RemoveInstance.
        m_EffectClips.Add(effect.name, inst);

        return inst;
    }


    /// <summary>
    /// Unknown names are ignored. The object is restarted once more to reset it, hidden, parented
    /// under the manager and pooled under its asset name for CreateInstance to reuse.
    /// </summary>
    public static void RemoveInstance(string _name) {
        GetManager();
        if(!m_EffectClips.ContainsKey(_name)) return;
        AREffectInstance inst = m_EffectClips[_name];

        EffectPoolItem item = new EffectPoolItem();
        item.name = inst._name;
        item.effect = inst._object;

        ResumeEffectObject(inst._object);
        inst._object.SetActive(false);
        // Parenting pooled objects under the manager means they are destroyed along with it, which
        // matches OnDestroy clearing the pool list.
        inst._object.transform.parent = GetManager().transform; // retreat
        m_ObjectPool.Add(item);

        m_EffectClips.Remove(_name);
    }

    /// <summary>
    /// Draws each pop-up still inside its duration; Update removes expired ones separately.
    /// </summary>
    public static void FlushImages() {
        GetManager();

        foreach(var elem in m_ImageEffectList.Values) {
            if(elem._starttime + elem._duration > Time.time )
                DrawImageEffect(elem);
        }
    }

    /// <summary>
    /// Starts with empty clip and pop-up lists and loads the number texture; the object pool and
    /// templates are left as they are.
    /// </summary>
    void Awake() {
        m_EffectClips.Clear();
        m_ImageEffectList.Clear();
        SetTextureForNumber(ARResource.Load("GUI/UINumber002", typeof(Texture)) as Texture);
    }

    /// <summary>
    /// Clearing Instance makes the next GetManager call create a new manager; pool entries are
    /// dropped, while m_EffectClips and the templates remain until the next Awake or
    /// ClearInstances.
    /// </summary>
    void OnDestroy() {
        m_TextureForNumber = null;
        m_ObjectPool.Clear();
        Instance = null;
    }

    /// <summary>
    /// Keys to remove are collected first because the dictionaries cannot be changed while they are
    /// being enumerated.
    /// </summary>
    void Update() {
        List<string> rmKey = new List<string>();
        // GameObjcts
        foreach(AREffectInstance inst in m_EffectClips.Values) {
            // Normalized lifetime; for example, 0.5 s into a 2 s effect gives 0.25.
            float elemtime = (Time.time - inst._timeStart)/inst._timeDuration;
            float offsetx = (inst._offsetX == null) ? 0 : inst._offsetX.Evaluate(elemtime);
            float offsety = (inst._offsetY == null) ? 0 : inst._offsetY.Evaluate(elemtime);
            if(inst._stuckBone != null) {
                // Curve offsets are rotated by the spawn yaw only, so X is sideways and Y is
                // forward relative to the initial facing.
                inst._object.transform.position = inst._stuckBone.position + Quaternion.Euler(0, inst._rotation.eulerAngles.y, 0) * new Vector3(offsetx, 0, offsety);
            }
            else {
                inst._object.transform.position = inst._position + Quaternion.Euler(0, inst._rotation.eulerAngles.y, 0) * new Vector3(offsetx, 0, offsety);
            }

            // Camera-aligned effects copy the camera's yaw, preferring Camera.current and falling
            // back to Camera.main.
            if(inst._alignCameraForward && Camera.current != null) {
                inst._object.transform.rotation = Quaternion.Euler(0, Camera.current.transform.rotation.eulerAngles.y, 0);
            }
            else
            if(inst._alignCameraForward && Camera.main != null) {
                inst._object.transform.rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
            }

            if(inst._timeStart + inst._timeDuration < Time.time) {
                rmKey.Add(inst._object.name);
            }
        }

        foreach(string key in rmKey) {
            // The key is the object name, which matches the m_EffectClips key set in
            // CreateInstance.
            RemoveInstance(key);
        }
        rmKey.Clear();

        // Images
        foreach(string key in m_ImageEffectList.Keys) {
            ARImageEffect elem = m_ImageEffectList[key];
            // Strict comparison keeps a pop-up exactly at its end time, but FlushImages already
            // stops drawing it then.
            if(elem._starttime + elem._duration < Time.time) {
                rmKey.Add(key);
            }
        }
        foreach(string key in rmKey) {
            m_ImageEffectList.Remove(key);
        }
        
    }

}
