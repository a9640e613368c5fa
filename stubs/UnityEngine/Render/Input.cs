// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (see README): the host sets keys, axes, buttons and the mouse; there are no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		A = 97,
		B = 98,
		C = 99,
		V = 118,
		X = 120,
		Z = 122,
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly HashSet<string> s_Buttons = new HashSet<string>();
		static readonly HashSet<int> s_MouseButtons = new HashSet<int>();
		static Vector3 s_MousePosition;

		// Keys as sampled in the frame being run and in the frame sampled before it.
		static HashSet<KeyCode> s_KeysThisFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysLastFrame = new HashSet<KeyCode>();
		static int s_SampledFrame = -1;

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				s_KeysHeld.Add(key);
			else
				s_KeysHeld.Remove(key);
		}

		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		public static void SetButton(string buttonName, bool down)
		{
			if (down)
				s_Buttons.Add(buttonName);
			else
				s_Buttons.Remove(buttonName);
		}

		public static void SetMouseButton(int button, bool down)
		{
			if (down)
				s_MouseButtons.Add(button);
			else
				s_MouseButtons.Remove(button);
		}

		// Pixels from the screen's lower left.
		public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

		public static bool GetKey(KeyCode key)
		{
			Sample();
			return s_KeysThisFrame.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			Sample();
			return s_KeysThisFrame.Contains(key) && !s_KeysLastFrame.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			Sample();
			return !s_KeysThisFrame.Contains(key) && s_KeysLastFrame.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static bool GetButton(string buttonName) { return s_Buttons.Contains(buttonName); }

		public static bool GetMouseButton(int button) { return s_MouseButtons.Contains(button); }

		public static Vector3 mousePosition { get { return s_MousePosition; } }

		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }

		// The held keys are read once a frame, so a whole frame sees one state.
		static void Sample()
		{
			if (s_SampledFrame == Time.frameCount)
				return;
			s_KeysLastFrame = s_KeysThisFrame;
			s_KeysThisFrame = new HashSet<KeyCode>(s_KeysHeld);
			s_SampledFrame = Time.frameCount;
		}
	}
}
