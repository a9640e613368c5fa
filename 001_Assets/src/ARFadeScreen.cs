/*
 * Snapshots a camera into a screen-sized render texture, then draws that snapshot full screen
 * during a time window while interpolating its alpha, scale and rotation. GetManager finds or
 * creates one persistent manager. Grab fills the texture, and SetFadeTime sets the window and
 * activates the object. OnGUI then draws on each repaint and deactivates the object once the
 * window ends.
 */
using UnityEngine;
using System;

public class ARFadeScreen : MonoBehaviour
{
    public RenderTexture m_RenderTexture;
    bool m_OnGrabRender;
    float m_FadeStart, m_FadeEnd;
    /// <summary>
    /// m_FadeMin is the alpha at the start of the fade and m_FadeMax the alpha at the end.
    /// </summary>
    float m_FadeMin, m_FadeMax = 1f;
    float m_FadeScaleStart = 1f, m_FadeScaleEnd = 1f;
    float m_FadeRotationStart, m_FadeRotationEnd;

    private static ARFadeScreen Instance = null;
    public static ARFadeScreen GetManager() {
        if(Instance != null) {
            return Instance;
        }

        var mngobj = GameObject.Find("SystemFadeScreenManager");
        ARFadeScreen mng = null;
        if(mngobj != null) {
            mng = mngobj.GetComponent<ARFadeScreen>();
        }

        if(mngobj != null && mng != null) {
            Instance = mng;
            return mng;
        }

        if(mngobj != null) {
            Destroy(mngobj);
        }

        mngobj = new GameObject("SystemFadeScreenManager");
        mngobj.AddComponent<ARFadeScreen>();
        DontDestroyOnLoad(mngobj);
        mng = mngobj.GetComponent<ARFadeScreen>();
        Instance = mng;
        return mng;
    }
    /// <summary>
    /// Renders the camera once into the shared texture, converting its viewport rect to fractions
    /// of the texture size, then restores the camera's target, rect and culling mask. An object
    /// without a Camera is ignored.
    /// </summary>
    public static void Grab(GameObject _cam) {
        ARFadeScreen mng = GetManager();

        var cam = _cam.GetComponent<Camera>();
        if(cam == null) {
            return;
        }
        var rect = cam.rect;
        var texture = cam.targetTexture;
        var cullingMask = cam.cullingMask;
        cam.targetTexture = mng.m_RenderTexture;
        cam.rect = new Rect(rect.x * Screen.width / mng.m_RenderTexture.width, rect.y * Screen.height / mng.m_RenderTexture.height, rect.width * Screen.width / mng.m_RenderTexture.width, rect.height * Screen.height / mng.m_RenderTexture.height) ;
        // Keeps OnDraw from drawing while the snapshot is being rendered.
        mng.m_OnGrabRender = true;
        cam.Render();
        mng.m_OnGrabRender = false;
        cam.targetTexture = texture;
        cam.rect = rect;
        cam.cullingMask = cullingMask;
    }

    public static void SetFadeTime(float _start, float _duration) {
        // Short form: alpha goes from 1 to 0 with no change in scale or rotation, which fades out
        // the snapshot.
        SetFadeTime(_start, _duration, 1.0f, 0.0f, 1.0f, 1.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// _start is an absolute Time.time value in seconds.
    /// </summary>
    public static void SetFadeTime(float _start, float _duration, float _min, float _max, float _startscale, float _endscale, float _startrot, float _endrot) {
        ARFadeScreen mng = GetManager();

        mng.m_FadeStart = _start;
        mng.m_FadeEnd = _start + _duration;
        mng.m_FadeMin = _min;
        mng.m_FadeMax = _max;
        mng.m_FadeScaleStart = _startscale;
        mng.m_FadeScaleEnd = _endscale;
        mng.m_FadeRotationStart = _startrot;
        mng.m_FadeRotationEnd = _endrot;

        mng.gameObject.SetActive(true);
    }


    private static void OnDraw() {
        ARFadeScreen mng = GetManager();
        if(Time.time > mng.m_FadeEnd) {
            return;
        }
        if(Time.time < mng.m_FadeStart) {
            return;
        }
        if(mng.m_OnGrabRender) {
            return;
        }
        // decay runs from 1 at m_FadeStart to 0 at m_FadeEnd. For example, start 10, duration 2
        // and Time.time 10.5 give decay 0.75, and with the short form an alpha of 0.75.
        float decay = 1.0f - (Time.time - mng.m_FadeStart) / (mng.m_FadeEnd - mng.m_FadeStart);
        
        float fade = (1.0f - decay) * mng.m_FadeMax + decay * mng.m_FadeMin;
        float scale = (1.0f - decay) * mng.m_FadeScaleEnd + decay * mng.m_FadeScaleStart;
        float rot = (1.0f - decay) * mng.m_FadeRotationEnd + decay * mng.m_FadeRotationStart;
        // The source rect covers only the screen-sized part of the texture.
        ARUtil.DrawImage(new Rect(0, 0, Screen.width, Screen.height), mng.m_RenderTexture, new Rect(0, 0, 1f * Screen.width / mng.m_RenderTexture.width , 1f * Screen.height / mng.m_RenderTexture.height ), new Color(1, 1, 1, fade), rot, scale, Vector2.zero);
    }


    void Awake() {
        var scrw = Screen.width;
        var scrh = Screen.height;
        m_RenderTexture = new RenderTexture(scrw, scrh, 24, RenderTextureFormat.Default);
    }

    void OnDestroy() {
        Destroy(m_RenderTexture);
        Instance = null;
    }

    void OnGUI() {
        // Drawing only during the Repaint event pushes the image once per frame.
        if (Event.current.type.Equals (EventType.Repaint) == false ) {
            return;
        }

        OnDraw();
        // Deactivating stops further OnGUI calls until SetFadeTime activates the object again.
        if(Time.time > m_FadeEnd) {
            gameObject.SetActive(false);
        }
    }

}
