// Stand-in for Unity's UnityEngine.Canvas (see README): only what the project calls.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		float m_ScaleFactor = 1f;
		Camera m_WorldCamera;

		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; FitScreen(); } }
		public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }

		// The screen area the canvas covers: its camera's viewport, or the whole screen without one.
		public Rect pixelRect
		{
			get { return m_WorldCamera != null ? m_WorldCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		void Awake()
		{
			FitScreen();
		}

		// A root canvas without a camera covers the screen, as Unity's overlay canvas does: its rectangle is the screen
		// divided by scaleFactor, scaled back up, centred, so that world positions under it are screen pixels.
		void FitScreen()
		{
			RectTransform rt = transform as RectTransform;
			if (rt == null || rt.parent != null || m_WorldCamera != null)
				return;
			rt.sizeDelta = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
			rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
			rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		}
	}
}
