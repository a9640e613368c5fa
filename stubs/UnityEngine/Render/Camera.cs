// Stand-in for Unity's UnityEngine.Camera (see README): viewport and perspective projection maths over the 1164x640 screen; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_Enabled = new List<Camera>();

		float m_FieldOfView = 60f;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		RenderTexture m_TargetTexture;
		int m_CullingMask = -1;
		float m_NearClipPlane = 0.3f;

		// The first enabled camera on the object named "Main Camera" (Unity's camera tagged MainCamera; tags are not kept).
		public static Camera main
		{
			get
			{
				foreach (Camera cam in s_Enabled)
				{
					if (cam != null && cam.gameObject.name == "Main Camera")
						return cam;
				}
				return null;
			}
		}

		// The camera that is rendering right now: none, since nothing renders outside Render().
		public static Camera current { get { return null; } }

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		// Normalized viewport rectangle on the target.
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth, h = TargetHeight;
				return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
			}
			set
			{
				float w = TargetWidth, h = TargetHeight;
				m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		float TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
		float TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

		// Nothing is drawn.
		public void Render()
		{
		}

		// Pixels from the viewport's lower left; z = distance in front of the camera along its forward axis.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			Rect pr = pixelRect;
			float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = pr.width / pr.height;
			float nx = local.x / (local.z * tanHalf * aspect);
			float ny = local.y / (local.z * tanHalf);
			return new Vector3(pr.x + (nx + 1f) * 0.5f * pr.width, pr.y + (ny + 1f) * 0.5f * pr.height, local.z);
		}

		// The ray through a screen pixel, starting on the near plane (z of the argument is ignored).
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect pr = pixelRect;
			float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = pr.width / pr.height;
			float nx = (position.x - pr.x) / pr.width * 2f - 1f;
			float ny = (position.y - pr.y) / pr.height * 2f - 1f;
			Vector3 dir = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
			Vector3 worldDir = transform.rotation * dir;
			return new Ray(transform.position + worldDir * m_NearClipPlane, worldDir);
		}

		void OnEnable() { s_Enabled.Add(this); }
		void OnDisable() { s_Enabled.Remove(this); }
	}
}
