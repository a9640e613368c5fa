// Stand-in for Unity's UnityEngine.Material and Shader (see README): keeps what is set; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		// Every shader the game names is taken to be in the build: one Shader per name.
		public static Shader Find(string name)
		{
			// Find never gives null here; Unity gives null for a shader missing from the build.
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		Color m_Color = new Color(1f, 1f, 1f, 1f);
		Texture m_MainTexture;
		Vector2 m_MainTextureOffset = new Vector2(0f, 0f);
		Vector2 m_MainTextureScale = new Vector2(1f, 1f);

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
		public Vector2 mainTextureOffset { get { return m_MainTextureOffset; } set { m_MainTextureOffset = value; } }
		public Vector2 mainTextureScale { get { return m_MainTextureScale; } set { m_MainTextureScale = value; } }

		// Nothing is drawn: there is one pass to set.
		public bool SetPass(int pass)
		{
			return pass == 0;
		}
	}
}
