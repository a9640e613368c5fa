// Stand-in for Unity's immediate-mode drawing: UnityEngine.GUI, GUISkin, GUIStyle, Graphics, GL and Gizmos (see README). Nothing is drawn; draw calls record nothing.
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public sealed class GUISkin
	{
		readonly GUIStyle m_Button = new GUIStyle();

		public GUIStyle button { get { return m_Button; } }
	}

	public static class GUI
	{
		static readonly GUISkin s_Skin = new GUISkin();

		public static GUISkin skin { get { return s_Skin; } }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
		{
		}
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord(Vector3 v) { }
		public static void Vertex(Vector3 v) { }
	}

	public static class Gizmos
	{
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
