/*
 * Draws textured quads on screen with GL in normalized orthographic space, either at once through
 * DrawImage or batched per texture through PushImage and drawn later by FlushImages. Screen pixels
 * are mapped to reference units through the static scale and margin fields, which Update
 * recomputes every frame. The nested GUIFont lays glyph images out into its own per-texture
 * batches and keeps that geometry until the submitted text changes. The singleton component
 * created by GetManager owns the shared materials: DrawImage calls GetManager first so Awake has
 * created them, and OnDestroy releases them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static drawing helpers and a MonoBehaviour that exists only to own the materials and refresh the
/// screen scale; all public members are static.
/// </summary>
public class ARUtil : MonoBehaviour
{
    #region Static variables

    /// Shared instance
    private static ARUtil Instance = null;

    /// <summary>
    /// Materials built from custom shaders in Awake; only the image decal, alpha-blended and
    /// additive ones are set as passes here.
    /// </summary>
    private static Material mtlGUIImageD = null;
    private static Material mtlGUIImageA = null;
    private static Material mtlGUIImageAdd = null;
    private static Material mtlGUITextureD = null;
    private static Material mtlGUITextureA = null;
    private static Material mtlGUITextureVCA = null;

    /// <summary>
    /// Maps each Texture to its batch for lookup, while arrayGUIImageBlock keeps the same batches
    /// in creation order, which is the order FlushImages draws them in.
    /// </summary>
    private static Hashtable hashGUIImageBlock = new Hashtable();
    private static List<ARUtil_ImageStock> arrayGUIImageBlock = new List<ARUtil_ImageStock>();

    /// <summary>
    /// Pixels per reference unit vertically; Update sets sw to the same value, so scaling is
    /// uniform.
    /// </summary>
    public static float sh = 1;
    public static float sw = 1;
    public static float marginw = 0;

    /// <summary>
    /// Shared font created in Awake and drawn by FlushFonts and FlushImages.
    /// </summary>
    public static GUIFont Font1;

    /// <summary>
    /// Captured when the class's static fields are initialized, so Seconds counts from that moment.
    /// </summary>
    private static long _TicksStart = DateTime.Now.Ticks;

    #endregion

    #region === Main implementation ===

    #region === Seconds ===

    public static float Seconds
    {
        // DateTime ticks are 100 ns, so 10,000,000 ticks make one second; 15,000,000 elapsed ticks
        // give 1.5.
        get { return (DateTime.Now.Ticks - _TicksStart) / 10000000.0f; }
    }

    #endregion

    #region === Singleton Getter ===

    /// Returns the singleton manager instance.
    public static ARUtil GetManager()
    {
        // Only an instance this method created is cached here; one found on an existing object is
        // returned without being stored.
        if (Instance != null)
            return Instance;

        // The manager is identified by the object name, so any object with this name is reused or
        // replaced.
        GameObject go = GameObject.Find("SystemRenderUtil");
        ARUtil instance = null;

        if (go != null)
        {
            instance = go.GetComponent<ARUtil>();
        }

        if (go != null && instance != null)
            return instance;

        // An object with the name but without the component is destroyed so that only one such
        // object exists.
        if (go != null)
            GameObject.Destroy(go);

        // AddComponent on a new active object runs Awake at once, so the materials and Font1 exist
        // before this method returns.
        go = new GameObject("SystemRenderUtil");
        go.AddComponent<ARUtil>();
        instance = go.GetComponent<ARUtil>();

        // Cleared again in OnDestroy, so a destroyed manager is rebuilt on the next call.
        Instance = instance;

        return instance;
    }

    #endregion

    #region === Cordinate ===

    /// <summary>
    /// Turns screen pixels into reference units by dividing by the scale and removing the side
    /// margin; with sw 2, marginw 10 and x 300 the result is 140.
    /// </summary>
    public static Vector2 GetNormalizedScreenPoint(Vector2 _pt)
    {
        return new Vector2(_pt.x / sw - marginw, _pt.y / sh);
    }

    public static Vector3 GetNormalizedScreenPoint(Vector3 _pt)
    {
        return new Vector3(_pt.x / sw - marginw, _pt.y / sh, _pt.z);
    }

    /// <summary>
    /// The camera's depth in z passes through unchanged.
    /// </summary>
    public static Vector3 WorldToScreenPoint(Camera _camera, Vector3 _pos)
    {
        return GetNormalizedScreenPoint(_camera.WorldToScreenPoint(_pos));
    }

    /// <summary>
    /// Uses the camera's target texture size while that camera renders into one, else the screen
    /// size; all quad coordinates are divided by these.
    /// </summary>
    public static int RenderTargetWidth
    {
        get { return Camera.current != null && Camera.current.targetTexture != null ? Camera.current.targetTexture.width : Screen.width; }
    }

    public static int RenderTargetHeight
    {
        get { return Camera.current != null && Camera.current.targetTexture != null ? Camera.current.targetTexture.height : Screen.height; }
    }

    /// <summary>
    /// Coordinates are normalized 0..1 on both axes, so the x and y offsets are converted through
    /// the width to height ratio before and after rotation; without that a rotated quad on a
    /// non-square target would shear. Scaling also happens around the center, and z is kept.
    /// </summary>
    static Vector3 RotateVertex(Vector3 _p, Vector3 _center, float _cos, float _sin, float _scale)
    {
        Vector3 r = _p - _center;
        // A zero angle with scale 1 gives cos 1 and sin 0, so the vertex returns unchanged.
        return new Vector3
            (
                _scale * (_cos * r.x - _sin * r.y * RenderTargetHeight / (float)RenderTargetWidth),
                _scale * (_sin * r.x * RenderTargetWidth / (float)RenderTargetHeight + _cos * r.y),
                _p.z
            ) + _center;
    }

    #endregion

    #region === Draw&Push ===

    /// <summary>
    /// Convenience overload drawing in white.
    /// </summary>
    public static void DrawImage(Vector2 pos, ARGUITexture tex, bool alignCenter, float rot = 0.0f, float scale = 1.0f)
    {
        DrawImage(pos, tex, alignCenter, Color.white, rot, scale);
    }

    /// <summary>
    /// The position is in pixels, but the texture size is multiplied by sw and sh, so the texture's
    /// width and height are in reference units.
    /// </summary>
    public static void DrawImage(Vector2 pos, ARGUITexture tex, bool alignCenter, Color col, float rot = 0.0f, float scale = 1.0f)
    {
        // Missing textures are skipped silently rather than drawing an empty quad.
        if (tex == null || tex.image == null) return;

        float _w = sw;
        float _h = sh;

        Rect r;
        if (alignCenter)
        {
            // Centered mode moves the corner back by half the scaled size; a 100 by 50 texture at
            // sw 2 centered on (500, 300) gets the rect (400, 250, 200, 100).
            r = new Rect(pos.x - tex.width * 0.5f * _w, pos.y - tex.height * 0.5f * _h, tex.width * _w, tex.height * _h);
        }
        else
        {
            r = new Rect(pos.x, pos.y, tex.width * _w, tex.height * _h);
        }

        // The full texture is used as the source rect, with no rotation offset.
        DrawImage(r, tex.image, new Rect(0, 0, 1, 1), col, rot, scale, Vector2.zero);
    }

    public static void DrawImage(Rect dst, Texture tex)
    {
        DrawImage(dst, tex, new Rect(0, 0, 1, 1), Color.white, 0.0f, 1.0f, Vector2.zero);
    }

    public static void DrawImage(Rect dst, Texture tex, Rect src)
    {
        DrawImage(dst, tex, src, Color.white, 0.0f, 1.0f, Vector2.zero);
    }

    public static void DrawImage(Rect dst, Texture tex, Color color)
    {
        DrawImage(dst, tex, new Rect(0, 0, 1, 1), color, 0.0f, 1.0f, Vector2.zero);
    }

    public static void DrawImage(Rect dst, Texture tex, Rect src, Color color)
    {
        DrawImage(dst, tex, src, color, 0.0f, 1.0f, Vector2.zero);
    }

    public static void DrawImage(Rect dst, Texture tex, Rect src, Color color, float rotation)
    {
        DrawImage(dst, tex, src, color, rotation, 1.0f, Vector2.zero);
    }

    public static bool DebugMode = false;

    /// <summary>
    /// Draws one quad immediately: dst is in pixels with y growing downward, src is in UV units,
    /// rotation is in degrees about the rect center plus rot_offset, and scale is applied around
    /// that same center.
    /// </summary>
    public static void DrawImage(Rect dst, Texture tex, Rect src, Color color, float rotation, float scale, Vector2 rot_offset)
    {
        // Called for its side effect of making sure Awake has created the materials used below.
        GetManager();

        // Pixel coordinates are divided by the target size and y is flipped to fit GL.LoadOrtho,
        // whose origin is bottom-left; on a 1000 by 500 target the pixel (100, 50) becomes (0.1,
        // 0.9).
        float imgScaleX = 1.0f / RenderTargetWidth;
        float imgScaleY = 1.0f / RenderTargetHeight;
        // Center of the rect in pixels, shifted by rot_offset so rotation can pivot elsewhere.
        Vector2 center = 0.5f * new Vector2(dst.xMin + dst.xMax, dst.yMin + dst.yMax) + rot_offset;

        float rot_cos = Mathf.Cos(rotation * Mathf.Deg2Rad);
        float rot_sin = Mathf.Sin(rotation * Mathf.Deg2Rad);
        Vector3 center3 = new Vector3(center.x * imgScaleX, 1.0f - center.y * imgScaleY, 0.0f);

        // Corners in order top-left, top-right, bottom-right, bottom-left in screen terms,
        // matching the texture coordinates set below.
        Vector3 p1 = new Vector3(dst.x * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
        Vector3 p2 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
        Vector3 p3 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);
        Vector3 p4 = new Vector3(dst.x * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);

        // Pushed and popped so that LoadOrtho does not leave its matrix for other GL drawing.
        GL.PushMatrix();

        // set pass
        if (DebugMode)
        {
            // Debug mode draws every image as a faint red additive quad with no texture, keeping a
            // tenth of the caller's alpha, to show where quads land.
            color = new Color(1, 0.1f, 0.1f, 0.1f * color.a);
            mtlGUIImageAdd.mainTexture = null;
            mtlGUIImageAdd.SetPass(0);
        }
        else if (tex != null && tex.GetType() == typeof(Texture2D))
        {
            Texture2D texture2d = (Texture2D)tex;
            // A translucent tint or a texture format with an alpha channel selects the blended
            // material; opaque formats and tints use the decal material.
            if (color.a < 1.0f ||
                texture2d.format == TextureFormat.Alpha8 ||
                texture2d.format == TextureFormat.RGBA32 ||
                texture2d.format == TextureFormat.ARGB4444 ||
                texture2d.format == TextureFormat.ARGB32 ||
                texture2d.format == TextureFormat.PVRTC_RGBA2 ||
                texture2d.format == TextureFormat.PVRTC_RGBA4
                )
            {
                mtlGUIImageA.mainTexture = tex;
                mtlGUIImageA.SetPass(0);
            }
            else
            {
                mtlGUIImageD.mainTexture = tex;
                mtlGUIImageD.SetPass(0);
            }
        }
        else if (color.a < 1.0f)
        {
            // Textures other than Texture2D cannot be checked by format, so only the tint's alpha
            // decides the blending.
            mtlGUIImageA.mainTexture = tex;
            mtlGUIImageA.SetPass(0);
        }
        else
        {
            mtlGUIImageD.mainTexture = tex;
            mtlGUIImageD.SetPass(0);
        }

        // quad
        GL.LoadOrtho();
        // Four vertices per quad in the order built above.
        GL.Begin(GL.QUADS);

        GL.Color(color);
        // The top edge of dst samples the top of src, src.y plus its height, because texture v
        // grows upward while screen y grows downward.
        GL.TexCoord(new Vector3(src.x, src.y + src.height));
        GL.Vertex(RotateVertex(p1, center3, rot_cos, rot_sin, scale));

        GL.Color(color);
        GL.TexCoord(new Vector3(src.x + src.width, src.y + src.height));
        GL.Vertex(RotateVertex(p2, center3, rot_cos, rot_sin, scale));

        GL.Color(color);
        GL.TexCoord(new Vector3(src.x + src.width, src.y));
        GL.Vertex(RotateVertex(p3, center3, rot_cos, rot_sin, scale));

        GL.Color(color);
        GL.TexCoord(new Vector3(src.x, src.y));
        GL.Vertex(RotateVertex(p4, center3, rot_cos, rot_sin, scale));

        GL.End();

        GL.PopMatrix();
    }

    /// <summary>
    /// Batched version of the position-based DrawImage: nothing is drawn until FlushImages runs.
    /// </summary>
    public static void PushImage(Vector2 pos, ARGUITexture tex, bool alignCenter, float rot = 0.0f, float scale = 1.0f)
    {
        PushImage(pos, tex, alignCenter, Color.white, rot, scale);
    }

    /// <summary>
    /// bAdditive marks the whole batch of this texture as additive until it is cleared.
    /// </summary>
    public static void PushImage(Vector2 pos, ARGUITexture tex, bool alignCenter, Color col, float rot = 0.0f, float scale = 1.0f, bool bAdditive = false)
    {
        if (tex == null || tex.image == null) return;

        float _w = sw;
        float _h = sh;

        Rect r;
        if (alignCenter)
        {
            r = new Rect(pos.x - tex.width * 0.5f * _w, pos.y - tex.height * 0.5f * _h, tex.width * _w, tex.height * _h);
        }
        else
        {
            r = new Rect(pos.x, pos.y, tex.width * _w, tex.height * _h);
        }

        PushImage(r, tex.image, new Rect(0, 0, 1, 1), col, rot, scale, Vector2.zero, bAdditive);
    }

    public static void PushImage(Rect dst, Texture tex)
    {
        PushImage(dst, tex, new Rect(0, 0, 1, 1), new Color(1, 1, 1, 1), 0.0f, 1.0f, Vector2.zero, false);
    }

    public static void PushImage(Rect dst, Texture tex, Rect src)
    {
        PushImage(dst, tex, src, new Color(1, 1, 1, 1), 0.0f, 1.0f, Vector2.zero, false);
    }

    public static void PushImage(Rect dst, Texture tex, Color color)
    {
        PushImage(dst, tex, new Rect(0, 0, 1, 1), color, 0.0f, 1.0f, Vector2.zero, false);
    }

    public static void PushImage(Rect dst, Texture tex, Rect src, Color color)
    {
        PushImage(dst, tex, src, color, 0.0f, 1.0f, Vector2.zero, false);
    }

    public static void PushImage(Rect dst, Texture tex, Rect src, Color color, float rotation)
    {
        PushImage(dst, tex, src, color, rotation, 1.0f, Vector2.zero, false);
    }

    /// <summary>
    /// Appends one quad to the batch of this texture, creating the batch on first use; a batch
    /// created here goes to the end of the flush order.
    /// </summary>
    public static void PushImage(Rect dst, Texture tex, Rect src, Color color, float rotation, float scale, Vector2 rot_offset, bool bAdditive)
    {
        // Both collections must get the batch together, since lookup uses the table and drawing
        // walks the list.
        if (!hashGUIImageBlock.ContainsKey(tex))
        {
            ARUtil_ImageStock d = new ARUtil_ImageStock(tex);
            hashGUIImageBlock.Add(tex, d);
            arrayGUIImageBlock.Add(d);
        }

        ARUtil_ImageStock block = hashGUIImageBlock[tex] as ARUtil_ImageStock;
        block.AddImage(dst, tex, src, color, rotation, scale, rot_offset, bAdditive);
    }

    /// <summary>
    /// Null textures are ignored.
    /// </summary>
    public static void ReserveImage(ARGUITexture guitex)
    {
        if (guitex == null)
            return;
        ReserveImage(guitex.image);
    }

    /// <summary>
    /// Creating the batch before any quad is pushed fixes its place in the flush order, so textures
    /// reserved earlier are drawn first and lie underneath later ones.
    /// </summary>
    public static void ReserveImage(Texture tex)
    {
        if (tex == null)
            return;
        if (!hashGUIImageBlock.ContainsKey(tex))
        {
            ARUtil_ImageStock d = new ARUtil_ImageStock(tex);
            hashGUIImageBlock.Add(tex, d);
            arrayGUIImageBlock.Add(d);
        }
    }

    /// <summary>
    /// Holds all quads pushed for one texture during a frame as parallel color, vertex and texture
    /// coordinate arrays with four entries per quad.
    /// </summary>
    private class ARUtil_ImageStock
    {
        public Texture tex;
        public bool isAlphaBlend;
        public bool isAdditive;

        /// <summary>
        /// stockCount is the capacity in quads and usingCount the number filled; the arrays hold
        /// four times these.
        /// </summary>
        public int stockCount;
        public int usingCount;
        public Color[] _Color;
        public Vector3[] _Vertex;
        public Vector2[] _Texcoord;

        /// <summary>
        /// Starts with room for 10 quads, that is 40 entries per array.
        /// </summary>
        public ARUtil_ImageStock(Texture _tex)
        {
            tex = _tex;
            isAlphaBlend = false;
            isAdditive = false;
            // The arrays are kept across Clear calls and only grow.
            stockCount = 10;
            usingCount = 0;
            _Color = new Color[stockCount * 4];
            _Vertex = new Vector3[stockCount * 4];
            _Texcoord = new Vector2[stockCount * 4];
        }

        /// <summary>
        /// Grows the capacity by num quads, copying the filled part of each array into a new larger
        /// one.
        /// </summary>
        void AddStock(int num)
        {
            int size = stockCount;
            stockCount += num;
            Color[] _cl = _Color;
            _Color = new Color[stockCount * 4];
            Array.Copy(_cl, _Color, size * 4);
            Vector3[] _v = _Vertex;
            _Vertex = new Vector3[stockCount * 4];
            Array.Copy(_v, _Vertex, size * 4);
            Vector2[] _t = _Texcoord;
            _Texcoord = new Vector2[stockCount * 4];
            Array.Copy(_t, _Texcoord, size * 4);
        }

        /// <summary>
        /// Texture coordinates arrive as Vector3 and are stored into Vector2 arrays, dropping z.
        /// </summary>
        void AddQuad(Vector3 _tc1, Vector3 _vtx1, Vector3 _tc2, Vector3 _vtx2, Vector3 _tc3, Vector3 _vtx3, Vector3 _tc4, Vector3 _vtx4, Color _color, bool bAdditive)
        {
            // Grows by 20 quads when full; the 11th quad of a fresh batch raises capacity from 10
            // to 30 quads.
            if (stockCount <= usingCount)
            {
                AddStock(20);
            }

            // These flags only turn on until Clear, so one translucent or additive quad makes the
            // whole batch draw blended or additive.
            if (_color.a < 1 || bAdditive == true)
            {
                isAlphaBlend = true;
            }
            if (bAdditive == true)
            {
                isAdditive = true;
            }

            // The four entries for quad n sit at indices 4n to 4n+3.
            _Color[usingCount * 4 + 0] = _color;
            _Color[usingCount * 4 + 1] = _color;
            _Color[usingCount * 4 + 2] = _color;
            _Color[usingCount * 4 + 3] = _color;
            _Texcoord[usingCount * 4 + 0] = _tc1;
            _Texcoord[usingCount * 4 + 1] = _tc2;
            _Texcoord[usingCount * 4 + 2] = _tc3;
            _Texcoord[usingCount * 4 + 3] = _tc4;
            _Vertex[usingCount * 4 + 0] = _vtx1;
            _Vertex[usingCount * 4 + 1] = _vtx2;
            _Vertex[usingCount * 4 + 2] = _vtx3;
            _Vertex[usingCount * 4 + 3] = _vtx4;

            ++usingCount;
        }

        /// <summary>
        /// Variant without rotation, used by GUIFont for glyphs; it maps pixels to normalized space
        /// the same way as DrawImage.
        /// </summary>
        public void AddImage(Rect dst, Texture tex, Rect src, Color color, bool bAdditive)
        {
            float imgScaleX = 1.0f / RenderTargetWidth;
            float imgScaleY = 1.0f / RenderTargetHeight;
            Vector3 p1 = new Vector3(dst.x * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
            Vector3 p2 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
            Vector3 p3 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);
            Vector3 p4 = new Vector3(dst.x * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);
            // Texture coordinate corners are paired with vertices so the top of dst samples the
            // top of src.
            AddQuad(
                new Vector3(src.x, src.y + src.height, 0.0f), p1,
                new Vector3(src.x + src.width, src.y + src.height, 0.0f), p2,
                new Vector3(src.x + src.width, src.y, 0.0f), p3,
                new Vector3(src.x, src.y, 0.0f), p4,
                color, bAdditive);
        }

        /// <summary>
        /// Same geometry as DrawImage, with each corner rotated and scaled around the center before
        /// storage.
        /// </summary>
        public void AddImage(Rect dst, Texture tex, Rect src, Color color, float rotation, float scale, Vector2 rot_offset, bool bAdditive)
        {
            float imgScaleX = 1.0f / RenderTargetWidth;
            float imgScaleY = 1.0f / RenderTargetHeight;
            Vector2 center = 0.5f * new Vector2(dst.xMin + dst.xMax, dst.yMin + dst.yMax) + rot_offset;

            float rot_cos = Mathf.Cos(rotation * Mathf.Deg2Rad);
            float rot_sin = Mathf.Sin(rotation * Mathf.Deg2Rad);
            Vector3 center3 = new Vector3(center.x * imgScaleX, 1.0f - center.y * imgScaleY, 0.0f);

            Vector3 p1 = new Vector3(dst.x * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
            Vector3 p2 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - dst.y * imgScaleY, 0.0f);
            Vector3 p3 = new Vector3((dst.x + dst.width) * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);
            Vector3 p4 = new Vector3(dst.x * imgScaleX, 1.0f - (dst.y + dst.height) * imgScaleY, 0.0f);

            AddQuad(
                new Vector3(src.x, src.y + src.height, 0.0f), RotateVertex(p1, center3, rot_cos, rot_sin, scale),
                new Vector3(src.x + src.width, src.y + src.height, 0.0f), RotateVertex(p2, center3, rot_cos, rot_sin, scale),
                new Vector3(src.x + src.width, src.y, 0.0f), RotateVertex(p3, center3, rot_cos, rot_sin, scale),
                new Vector3(src.x, src.y, 0.0f), RotateVertex(p4, center3, rot_cos, rot_sin, scale),
                color, bAdditive);
        }

        /// <summary>
        /// Sets one material pass and sends every stored quad in one GL.QUADS block, so all quads
        /// of a batch share one blend mode.
        /// </summary>
        public void Draw()
        {
            GL.PushMatrix();
            GL.LoadOrtho();

            // set pass
            if (DebugMode)
            {
                // Debug mode draws untextured additive quads, tinted below.
                mtlGUIImageAdd.mainTexture = null;
                mtlGUIImageAdd.SetPass(0);
            }
            else if (tex.GetType() == typeof(Texture2D))
            {
                // The additive flag wins over alpha blending; after that a translucent quad or an
                // alpha texture format chooses the blended material.
                Texture2D texture2d = (Texture2D)tex;
                if (isAdditive)
                {
                    mtlGUIImageAdd.mainTexture = texture2d;
                    mtlGUIImageAdd.SetPass(0);
                }
                else if (
                    (isAlphaBlend == true) ||
                    texture2d.format == TextureFormat.Alpha8 ||
                    texture2d.format == TextureFormat.RGBA32 ||
                    texture2d.format == TextureFormat.ARGB4444 ||
                    texture2d.format == TextureFormat.ARGB32 ||
                    texture2d.format == TextureFormat.PVRTC_RGBA2 ||
                    texture2d.format == TextureFormat.PVRTC_RGBA4
                    )
                {
                    // Alpha blending applies to every quad in the batch, including opaque ones.
                    mtlGUIImageA.mainTexture = texture2d;
                    mtlGUIImageA.SetPass(0);
                }
                else
                {
                    mtlGUIImageD.mainTexture = texture2d;
                    mtlGUIImageD.SetPass(0);
                }
            }
            else
            {
                // Textures other than Texture2D are always drawn with the decal material here,
                // whatever the alpha of their colors.
                mtlGUIImageD.mainTexture = tex;
                mtlGUIImageD.SetPass(0);
            }

            GL.Begin(GL.QUADS);
            for (int i = 0; i < usingCount * 4; ++i)
            {
                // Same faint red debug tint as DrawImage, keeping a tenth of each vertex's alpha.
                GL.Color(DebugMode ? new Color(1, 0.1f, 0.1f, 0.1f * _Color[i].a) : _Color[i]);
                GL.TexCoord(_Texcoord[i]);
                GL.Vertex(_Vertex[i]);
            }
            GL.End();

            GL.PopMatrix();
        }

        /// <summary>
        /// Only resets counters and flags; the arrays stay allocated for the next frame.
        /// </summary>
        public void Clear()
        {
            usingCount = 0;
            isAlphaBlend = false;
            isAdditive = false;
        }
    }

    /// <summary>
    /// Draws the cached glyph batches of Font1 without touching the image batches.
    /// </summary>
    public static void FlushFonts()
    {
        Font1.Draw();
    }

    /// <summary>
    /// Draws every batch in first-use order and empties it, then draws the font last so text lies
    /// over the images unless onlyImages is set.
    /// </summary>
    public static void FlushImages(bool onlyImages = false)
    {
        // Each batch is cleared right after drawing, so quads must be pushed again each frame.
        foreach (ARUtil_ImageStock b in arrayGUIImageBlock)
        {
            b.Draw();
            b.Clear();
        }
        if (!onlyImages)
        {
            Font1.Draw();
        }
    }

    /// <summary>
    /// Bitmap font whose glyphs are images keyed by one-character strings; text is laid out into
    /// private batches that persist across frames and are rebuilt only when the submitted phrases
    /// change.
    /// </summary>
    public class GUIFont
    {
        /// <summary>
        /// Keyed by single-character strings, matching the Substring(i, 1) lookups in Rebuild.
        /// </summary>
        Dictionary<string, ARGUITexture> g_FontTexture = new Dictionary<string, ARGUITexture>();

        /// <summary>
        /// Separate from the static batches, so FlushImages' Clear never erases glyph geometry.
        /// </summary>
        Hashtable hashGUIImageBlock = new Hashtable();
        List<ARUtil_ImageStock> arrayGUIImageBlock = new List<ARUtil_ImageStock>();

        public GUIFont(string _filename)
        {
            ARGUIUtil manager = ARGUIUtil.GetManager();
            ARUtil renderManager = ARUtil.GetManager();

            g_FontTexture = new Dictionary<string, ARGUITexture>();

            // images
            ARGUIUtil.ResetGUITexture();
            // Fills the glyph table from the given resource path.
            ARGUIUtil.LoadGUIImages(g_FontTexture, _filename);
            ARGUIUtil.ResetGUITexture();
        }

        /// <summary>
        /// One text request: rc is in reference units, scaled by sw and sh during layout, and
        /// center asks for each line to be centered in rc.width.
        /// </summary>
        class TextPhrase
        {
            public Rect rc;
            public string text;
            public Color color;
            public float scale;
            public bool center;
        };

        /// <summary>
        /// Phrases laid out last time and phrases gathered for the next Draw; Draw compares the
        /// two.
        /// </summary>
        List<TextPhrase> TextPhraseArray_Prev = new List<TextPhrase>();
        List<TextPhrase> TextPhraseArray_Next = new List<TextPhrase>();

        /// <summary>
        /// Same batching as the static PushImage but into this font's own table and list, without
        /// rotation or additive blending.
        /// </summary>
        void PushImage(Rect dst, Texture tex, Rect src, Color color)
        {
            if (!hashGUIImageBlock.ContainsKey(tex))
            {
                ARUtil_ImageStock d = new ARUtil_ImageStock(tex);
                hashGUIImageBlock.Add(tex, d);
                arrayGUIImageBlock.Add(d);
            }

            ARUtil_ImageStock block = hashGUIImageBlock[tex] as ARUtil_ImageStock;
            block.AddImage(dst, tex, src, color, false);
        }


        /// <summary>
        /// Measured width of each line of the phrase being laid out, reused between phrases and
        /// overwritten by index.
        /// </summary>
        List<float> m_LineWidth = new List<float>(5);
        /// <summary>
        /// Clears all glyph batches and lays out every phrase again in two passes: one measuring
        /// line widths, one placing glyph quads.
        /// </summary>
        void Rebuild(List<TextPhrase> _Next)
        {
            foreach (ARUtil_ImageStock b in arrayGUIImageBlock)
            {
                b.Clear();
            }

            // Local:
            float lsh = ARUtil.sh;
            float lsw = ARUtil.sw;
            float marginw = ARUtil.marginw;
            // The "a" glyph supplies the line height and the fallback texture, so the font must
            // contain it; the dictionary indexer throws otherwise.
            ARGUITexture baseGlyph = g_FontTexture["a"];

            foreach (TextPhrase tp in _Next)
            {
                Rect rc = tp.rc;
                string txt = tp.text;
                Color color = tp.color;
                float scale = tp.scale;
                // Set by a newline so that the break happens before the next character rather than
                // at the newline itself.
                bool calcwidth = false;
                ARGUITexture curtex = baseGlyph;
                float tx = 0;
                float ty = rc.y * lsh;
                int charactor = 0;
                float maxlinewidth = 0;
                int lineindex = 0;
                // Every line advances by the height of the "a" glyph, whatever glyphs the line
                // holds.
                float lineheight = curtex.height;

                // First pass: measure only, storing the width of each line in m_LineWidth.
                for (int i = 0; i < txt.Length; i++)
                {
                    // Wrapping happens only once the pen has reached the box width and the phrase
                    // has at least one glyph, so a line can run one glyph past the edge and an
                    // over-wide first glyph still gets placed.
                    if (calcwidth || ((tx >= rc.width * lsw) && charactor > 0))
                    {
                        // A wrapped line is recorded as the full box width, a newline-ended line
                        // as its actual width.
                        float linewidth = calcwidth ? tx : rc.width * lsw;
                        maxlinewidth = Mathf.Max(maxlinewidth, linewidth);
                        if (lineindex >= m_LineWidth.Count)
                        {
                            m_LineWidth.Add(linewidth);
                        }
                        else
                        {
                            m_LineWidth[lineindex] = linewidth;
                        }
                        lineindex++;
                        tx = 0;
                        ty += lineheight * lsh * scale;
                        calcwidth = false;
                    }
                    // Characters are handled one at a time as one-character strings for the
                    // dictionary lookup.
                    string oneword = txt.Substring(i, 1);
                    if (oneword[0] == ' ')
                    {
                        // A space advances 10 reference units times the scale and draws nothing.
                        tx += 10 * lsw * scale;
                        continue;
                    }
                    if (oneword[0] == '\n')
                    {
                        calcwidth = true;
                        continue;
                    }
                    // Characters without a glyph take no space and are skipped.
                    if (!g_FontTexture.ContainsKey(oneword))
                    {
                        continue;
                    }
                    curtex = g_FontTexture[oneword];
                    tx += curtex.width * lsw * scale;
                    charactor++;
                }

                // The last line has no break after it, so its width is stored here.
                maxlinewidth = Mathf.Max(maxlinewidth, tx);
                if (lineindex >= m_LineWidth.Count)
                {
                    m_LineWidth.Add(tx);
                }
                else
                {
                    m_LineWidth[lineindex] = tx;
                }
                // Counters are reset so the second pass walks the same lines with the same
                // indices.
                charactor = 0;
                lineindex = 0;

                // For a centered line the pen starts half the spare width in; with rc.width 200,
                // sw 2 and a 300 pixel line the start moves right by 50 pixels.
                tx = marginw + rc.x * lsw + 0.5f * (tp.center ? (rc.width * lsw - m_LineWidth[lineindex]) : 0);
                ty = rc.y * lsh;
                // Second pass: place glyph quads using the same wrap rule, so line breaks fall
                // where the first pass measured them.
                for (int i = 0; i < txt.Length; i++)
                {
                    // The wrap test here uses absolute pen positions, so the box's right edge
                    // includes marginw and rc.x.
                    if (calcwidth || ((tx >= marginw + rc.xMax * lsw) && charactor > 0))
                    {
                        lineindex++;
                        // The count check keeps indexing inside m_LineWidth; without a measured
                        // width the line is left-aligned.
                        tx = marginw + rc.x * lsw + 0.5f * ((tp.center && m_LineWidth.Count > lineindex) ? (rc.width * lsw - m_LineWidth[lineindex]) : 0);
                        ty += lineheight * lsh * scale;
                        calcwidth = false;
                    }
                    string oneword = txt.Substring(i, 1);
                    // Reset so a skipped or unknown character does not carry the previous glyph
                    // forward.
                    curtex = baseGlyph;
                    if (oneword == " ")
                    {
                        tx += 10 * lsw * scale;
                        continue;
                    }
                    if (oneword[0] == '\n')
                    {
                        calcwidth = true;
                        continue;
                    }
                    if (!g_FontTexture.ContainsKey(oneword))
                    {
                        continue;
                    }
                    curtex = g_FontTexture[oneword];
                    // Each glyph is drawn from its region of the shared image, scaled by sw, sh
                    // and the phrase scale.
                    PushImage(new Rect(tx, ty, curtex.width * lsw * scale, curtex.height * lsh * scale), curtex.image, curtex.region, color);
                    tx += curtex.width * lsw * scale;
                    charactor++;
                }
            }
        }

        /// <summary>
        /// A change counts only when some edge or size moves by at least one unit.
        /// </summary>
        bool DiffRect(Rect _prev, Rect _next)
        {
            return Mathf.Abs(_next.width - _prev.width) >= 1.0f || Mathf.Abs(_next.height - _prev.height) >= 1.0f || Mathf.Abs(_next.x - _prev.x) >= 1.0f || Mathf.Abs(_next.y - _prev.y) >= 1.0f;
        }

        /// <summary>
        /// Rebuilds the glyph batches only when the phrase list differs from the last Draw, then
        /// draws the cached batches.
        /// </summary>
        public void Draw()
        {
            bool catched = false;

            // Any change in the number of phrases forces a rebuild; this covers a frame where no
            // text is submitted, which empties the batches.
            if (TextPhraseArray_Next.Count != TextPhraseArray_Prev.Count)
            {
                catched = true;
            }
            else
            {
                for (int i = 0; i < TextPhraseArray_Next.Count; ++i)
                {
                    TextPhrase tp = TextPhraseArray_Prev[i];
                    TextPhrase tn = TextPhraseArray_Next[i];
                    if (DiffRect(tp.rc, tn.rc) || tn.text != tp.text || tn.color != tp.color || tn.scale != tp.scale)
                    {
                        catched = true;
                        break;
                    }
                    // Carrying the laid-out rect forward makes slow movement add up: moving 0.4
                    // per frame shows no change at 0.4 and 0.8, then rebuilds at 1.2.
                    tn.rc = tp.rc;
                }
            }

            // The center flag is not compared, so changing it alone does not rebuild.
            if (catched)
            {
                Rebuild(TextPhraseArray_Next);
            }

            // The next list starts empty, so phrases must be submitted again before every Draw or
            // the text disappears.
            TextPhraseArray_Prev = TextPhraseArray_Next;
            TextPhraseArray_Next = new List<TextPhrase>();

            // Batches are drawn without clearing, so unchanged text reuses the geometry from its
            // last rebuild.
            foreach (ARUtil_ImageStock b in arrayGUIImageBlock)
            {
                b.Draw();
            }
        }
    }

    #endregion

    #endregion

    #region === MonoBehaviour functions ===

    /// <summary>
    /// Creates the materials, sets the scale and then builds Font1, whose layout depends on that
    /// scale.
    /// </summary>
    void Awake()
    {
        mtlGUIImageD = new Material(Shader.Find("Custom01/Image/Decal"));
        mtlGUIImageA = new Material(Shader.Find("Custom01/Image/AlphaBlended"));
        mtlGUIImageAdd = new Material(Shader.Find("Custom01/Image/Additive"));
        mtlGUITextureD = new Material(Shader.Find("Custom01/Image/TextureDecal"));
        mtlGUITextureA = new Material(Shader.Find("Custom01/Image/TextureAlphaBlended"));
        mtlGUITextureVCA = new Material(Shader.Find("Custom01/Image/TextureVtxColorAlphaBlended"));

        // Called here so sh, sw and marginw are set before the first Update runs.
        Update();

        Font1 = new ARUtil.GUIFont("FontImages/GUIText01");
    }

    /// <summary>
    /// Releases the materials this component created.
    /// </summary>
    void OnDestroy()
    {
        Destroy(mtlGUIImageD);
        Destroy(mtlGUIImageA);
        Destroy(mtlGUIImageAdd);
        Destroy(mtlGUITextureD);
        Destroy(mtlGUITextureA);
        Destroy(mtlGUITextureVCA);

        // Clear the dead reference
        Instance = null;
    }

    /// <summary>
    /// Recomputes the screen scale each frame: screens narrower than 9:16 scale by a reference
    /// height of 1136, others by 640.
    /// </summary>
    void Update()
    {
        // This ratio test uses integer arithmetic; 750 by 1334 gives 12000 / 1334 = 8, which is
        // below 9, so sh becomes 1334 / 1136.
        if (Screen.width * 16 / Screen.height < 9)
        {
            sh = Screen.height / 1136.0f;
            sw = sh;
            // Computed in integers before being stored: for 750 by 1334, 1334 * 9 / 16 is 750, so
            // marginw is 0.
            marginw = (Screen.width - Screen.height * 9 / 16) / 9;
        }
        else
        {
            sh = Screen.height / 640.0f;
            sw = sh;
            marginw = (Screen.width - Screen.height * 9 / 16) / 9;
        }
    }
    #endregion
}
