// Stand-in for Unity's UnityEngine.Mesh, MeshTopology and MeshFilter (see README): vertex and index data with real normals; draws nothing.
namespace UnityEngine
{
	public enum MeshTopology
	{
		Triangles = 0,
	}

	public sealed class Mesh : Object
	{
		[SerializeField] Vector3[] m_Vertices = new Vector3[0];
		[SerializeField] Vector3[] m_Normals = new Vector3[0];
		[SerializeField] Vector2[] m_UV = new Vector2[0];
		[SerializeField] Color[] m_Colors = new Color[0];
		[SerializeField] int[] m_Triangles = new int[0];
		int m_SubMeshCount = 1;

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }
		public int subMeshCount { get { return m_SubMeshCount; } set { m_SubMeshCount = value; } }

		// Triangle indices, three per triangle (read by MeshCollider).
		internal int[] Triangles { get { return m_Triangles; } }
		internal Vector3[] Vertices { get { return m_Vertices; } }

		/// <summary>
		/// The topology and submesh arguments are ignored in this stub, which keeps one index list
		/// and checks no index against the vertex count; Unity sets the indices of the given
		/// submesh and rejects out-of-range indices.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			m_Triangles = (int[])indices.Clone();
		}

		// Each vertex normal: the area-weighted sum of the faces around it, normalized.
		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				normals[a] = normals[a] + face;
				normals[b] = normals[b] + face;
				normals[c] = normals[c] + face;
			}
			for (int i = 0; i < normals.Length; i++)
				normals[i] = normals[i].normalized;
			m_Normals = normals;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_SharedMesh;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }
	}
}
