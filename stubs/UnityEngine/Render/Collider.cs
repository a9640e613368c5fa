// Stand-in for Unity's UnityEngine.Collider, MeshCollider and RaycastHit (see README): a real ray-triangle test against the mesh in world space.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public sealed class MeshCollider : Collider
	{
		Mesh m_SharedMesh;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

		// As in Unity, a new MeshCollider takes the mesh of the MeshFilter beside it.
		void Awake()
		{
			if (m_SharedMesh == null)
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter != null)
					m_SharedMesh = filter.sharedMesh;
			}
		}

		// The nearest front face (clockwise as seen, Unity's winding) that the ray meets within maxDistance.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || m_SharedMesh == null)
				return false;
			Vector3[] local = m_SharedMesh.Vertices;
			Vector3[] world = new Vector3[local.Length];
			for (int i = 0; i < local.Length; i++)
				world[i] = transform.TransformPoint(local[i]);
			int[] tris = m_SharedMesh.Triangles;
			Vector3 dir = ray.direction;
			bool hit = false;
			float nearest = maxDistance;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = world[tris[i]], b = world[tris[i + 1]], c = world[tris[i + 2]];
				Vector3 e1 = b - a, e2 = c - a;
				Vector3 p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				if (det <= 1e-8f)
					continue; // back face or parallel
				Vector3 s = ray.origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(dir, q) / det;
				if (v < 0f || u + v > 1f)
					continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t < 0f || t > nearest)
					continue;
				nearest = t;
				hit = true;
				hitInfo.distance = t;
				hitInfo.point = ray.origin + dir * t;
				hitInfo.normal = Vector3.Cross(e1, e2).normalized;
			}
			return hit;
		}
	}
}
