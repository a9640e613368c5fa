// Stand-in for Unity's UnityEngine.RectTransformUtility (see README): screen <-> world for UI rectangles.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// A canvas without a camera lays its rectangles out in screen pixels.
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		// Where the screen point's ray meets the rectangle's plane.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * -Vector3.forward;
			float denom = Vector3.Dot(ray.direction, normal);
			if (denom == 0f)
				return false;
			float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			if (enter <= 0f)
				return false;
			worldPoint = ray.GetPoint(enter);
			return true;
		}

		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
				return cam.ScreenPointToRay(screenPos);
			Vector3 pos = screenPos;
			pos.z -= 100f;
			return new Ray(pos, Vector3.forward);
		}
	}
}
