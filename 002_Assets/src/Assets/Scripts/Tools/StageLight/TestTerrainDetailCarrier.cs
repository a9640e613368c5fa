using UnityEngine;

public class TestTerrainDetailCarrier : MonoBehaviour
{
	private Mesh m_Mesh;

	private Material m_Material;

	private Texture2D m_TextureDetail;

	[SerializeField]
	[HideInInspector]
	public byte[] m_TextureDetailJPG = new byte[0];

	public int TextureDetailWidth { get; private set; }

	public int TextureDetailHeight { get; private set; }

	public static Mesh CreateNewPlaneMeshAsset(string name, int _terrainSizeX, int _terrainSizeZ, float edge_height)
	{
		Mesh mesh = new Mesh();
		mesh.name = name;
		int num = _terrainSizeX / 4;
		int num2 = _terrainSizeZ / 4;
		int num3 = num + 1;
		int num4 = num2 + 1;
		Vector3[] array = new Vector3[num3 * num4];
		Vector3[] array2 = new Vector3[num3 * num4];
		Vector2[] array3 = new Vector2[num3 * num4];
		float num5 = Mathf.Max(num3, num4);
		Color[] array4 = new Color[num3 * num4];

		Vector2 zero;
		zero = new Vector2();
		Vector2 zero2;
		zero2 = new Vector2();
		for (int i = 0; i < num4; i++)
		{
			for (int j = 0; j < num3; j++)
			{
				zero.x = 4f * ((float)j - (float)num * 0.5f);
				zero.y = 4f * ((float)i - (float)num2 * 0.5f);
				zero2.x = Mathf.Pow(Mathf.Abs(zero.x) / ((float)num * 0.5f) / 4f, 1.5f);
				zero2.y = Mathf.Pow(Mathf.Abs(zero.y) / ((float)num2 * 0.5f) / 4f, 1.5f);
				float num6 = (zero2.magnitude - 0.9f) * 10f;
				num6 = ((!(edge_height >= 0f)) ? Mathf.Max(0f, num6) : Mathf.Clamp01(num6));
				array[j + i * num3] = new Vector3(zero.x, edge_height * num6, zero.y);
				array2[j + i * num3] = Vector3.up;
				array3[j + i * num3] = new Vector2((float)j / num5, 1f - (float)i / num5);
				array4[j + i * num3] = Color.white;
			}
		}
		mesh.vertices = array;
		mesh.normals = array2;
		mesh.uv = array3;
		mesh.colors = array4;
		mesh.subMeshCount = 1;
		int[] array5 = new int[num * num2 * 6];
		for (int k = 0; k < num4 - 1; k++)
		{
			for (int l = 0; l < num3 - 1; l++)
			{
				if ((k + l) % 2 == 0)
				{
					array5[(l + k * num) * 6] = k * num3 + (l + 1);
					array5[(l + k * num) * 6 + 1] = k * num3 + l;
					array5[(l + k * num) * 6 + 2] = (k + 1) * num3 + l;
					array5[(l + k * num) * 6 + 3] = k * num3 + (l + 1);
					array5[(l + k * num) * 6 + 4] = (k + 1) * num3 + l;
					array5[(l + k * num) * 6 + 5] = (k + 1) * num3 + (l + 1);
				}
				else
				{
					array5[(l + k * num) * 6] = k * num3 + l;
					array5[(l + k * num) * 6 + 1] = (k + 1) * num3 + l;
					array5[(l + k * num) * 6 + 2] = (k + 1) * num3 + (l + 1);
					array5[(l + k * num) * 6 + 3] = k * num3 + l;
					array5[(l + k * num) * 6 + 4] = (k + 1) * num3 + (l + 1);
					array5[(l + k * num) * 6 + 5] = k * num3 + (l + 1);
				}
			}
		}
		mesh.SetIndices(array5, MeshTopology.Triangles, 0);
		mesh.RecalculateNormals();
		return mesh;
	}

	public void LoadGround(bool AsCooked = true)
	{
		if (Application.isPlaying && !AsCooked)
		{
			return;
		}
		TestStageInfo componentInParent = base.gameObject.GetComponentInParent<TestStageInfo>();
		if (!(componentInParent == null))
		{
			if (m_Mesh != null)
			{
				if (Application.isPlaying)
				{
					Object.Destroy(m_Mesh);
				}
				else
				{
					Object.DestroyImmediate(m_Mesh);
				}
			}
			m_Mesh = CreateNewPlaneMeshAsset(base.name, componentInParent.TerrainSizeX, componentInParent.TerrainSizeZ, componentInParent.TerrainEdgeHeight);
			if (AsCooked)
			{
				if (m_TextureDetail != null)
				{
					if (Application.isPlaying)
					{
						Object.Destroy(m_TextureDetail);
					}
					else
					{
						Object.DestroyImmediate(m_TextureDetail);
					}
				}
				m_TextureDetail = new Texture2D(componentInParent.TerrainTextureWidth, componentInParent.TerrainTextureWidth, TextureFormat.RGB24, false);
				if (m_TextureDetailJPG != null)
				{
					m_TextureDetail.LoadImage(m_TextureDetailJPG);
					TextureDetailWidth = m_TextureDetail.width;
					TextureDetailHeight = m_TextureDetail.height;
				}
			}
			if (m_Material == null)
			{
				m_Material = new Material(Shader.Find("Custom01/Image/TextureDecal"));
			}
			m_Material.color = Color.white;
			m_Material.mainTexture = m_TextureDetail;
			MeshFilter meshFilter = base.gameObject.GetComponent<MeshFilter>();
			if (meshFilter == null)
			{
				meshFilter = base.gameObject.AddComponent<MeshFilter>();
			}
			meshFilter.sharedMesh = m_Mesh;
			MeshRenderer meshRenderer = base.gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer == null)
			{
				meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
			}
			meshRenderer.sharedMaterial = m_Material;
			MeshCollider meshCollider = base.gameObject.GetComponent<MeshCollider>();
			if (meshCollider != null)
			{
				meshCollider.sharedMesh = m_Mesh;
			}
			Vector3 position = base.transform.position;
			base.transform.position = new Vector3((float)componentInParent.GridSizeX * 0.5f, position.y, (float)componentInParent.GridSizeZ * 0.5f);
		}
	}

	public void ClearGround()
	{
		if (m_Mesh != null)
		{
			if (Application.isPlaying)
			{
				Object.Destroy(m_Mesh);
			}
			else
			{
				Object.DestroyImmediate(m_Mesh);
			}
		}
		if (m_TextureDetail != null)
		{
			if (Application.isPlaying)
			{
				Object.Destroy(m_TextureDetail);
			}
			else
			{
				Object.DestroyImmediate(m_TextureDetail);
			}
		}
		if (m_Material != null)
		{
			if (Application.isPlaying)
			{
				Object.Destroy(m_Material);
			}
			else
			{
				Object.DestroyImmediate(m_Material);
			}
		}
	}

	private void Awake()
	{
		LoadGround();
	}

	private void OnDestroy()
	{
		ClearGround();
	}
}
