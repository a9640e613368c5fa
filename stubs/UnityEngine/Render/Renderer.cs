// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer (see README): keep what is set; draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_SharedMaterial;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}
}
