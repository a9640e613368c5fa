// Stand-in for Unity's UnityEngine.RectTransform (see README): a UI rectangle laid out by anchors, pivot and size within its parent's.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_AnchoredPosition = Vector2.zero;
		float m_LocalZ;

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		// The pivot's offset from the point of the anchor rectangle that lies at the pivot's fraction; it stays put when the parent resizes.
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

		public Rect rect
		{
			get
			{
				Rect p = ParentRect();
				float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * p.width;
				float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * p.height;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = AnchorReference();
			return new Vector3(m_AnchoredPosition.x + r.x, m_AnchoredPosition.y + r.y, m_LocalZ);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 r = AnchorReference();
			m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
			m_LocalZ = value.z;
		}

		Vector2 AnchorReference()
		{
			Rect p = ParentRect();
			return new Vector2(p.x + p.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
				p.y + p.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
		}

		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			RectTransform rt = (RectTransform)other;
			m_AnchorMin = rt.m_AnchorMin;
			m_AnchorMax = rt.m_AnchorMax;
			m_Pivot = rt.m_Pivot;
			m_SizeDelta = rt.m_SizeDelta;
			m_AnchoredPosition = rt.m_AnchoredPosition;
			m_LocalZ = rt.m_LocalZ;
		}
	}
}
