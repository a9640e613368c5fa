/*
 * Builds and shows a terrain plane for the stage, with its border raised by the stage's edge
 * height, and textures it with a detail image stored as encoded bytes. Awake calls LoadGround,
 * which reads sizes from the TestStageInfo on this object or a parent. It rebuilds the mesh and
 * texture, attaches them through MeshFilter and MeshRenderer, and centres the object over the
 * grid. OnDestroy calls ClearGround to free the mesh, texture and material it created.
 */
using UnityEngine;

public class TestTerrainDetailCarrier : MonoBehaviour
{
	private Mesh m_Mesh;

	private Material m_Material;

	private Texture2D m_TextureDetail;

	[SerializeField]
	[HideInInspector]
	public byte[] m_TextureDetailJPG = new byte[0];

	/// <summary>
	/// Set from the decoded texture, so they follow the image's own size.
	/// </summary>
	public int TextureDetailWidth { get; private set; }

	public int TextureDetailHeight { get; private set; }

	public static Mesh CreateNewPlaneMeshAsset(string name, int _terrainSizeX, int _terrainSizeZ, float edge_height)
	{
		Mesh mesh = new Mesh();
		mesh.name = name;
		// Each cell spans 4 units and integer division drops the remainder: a terrain size of 100
		// gives 25 cells and 26 vertices per row, centred so x runs from -50 to 50.
		int cellsX = _terrainSizeX / 4;
		int cellsZ = _terrainSizeZ / 4;
		int vertsX = cellsX + 1;
		int vertsZ = cellsZ + 1;
		Vector3[] vertices = new Vector3[vertsX * vertsZ];
		Vector3[] normals = new Vector3[vertsX * vertsZ];
		Vector2[] uvs = new Vector2[vertsX * vertsZ];
		float maxVerts = Mathf.Max(vertsX, vertsZ);
		Color[] colors = new Color[vertsX * vertsZ];

		Vector2 planePos = new Vector2();
		Vector2 edgeRatio = new Vector2();
		for (int i = 0; i < vertsZ; i++)
		{
			for (int j = 0; j < vertsX; j++)
			{
				planePos.x = 4f * (j - cellsX * 0.5f);
				planePos.y = 4f * (i - cellsZ * 0.5f);
				// Each axis ratio is 0 at the centre and 1 at the mesh border, raised to the power
				// 1.5.
				edgeRatio.x = Mathf.Pow(Mathf.Abs(planePos.x) / (cellsX * 0.5f) / 4f, 1.5f);
				edgeRatio.y = Mathf.Pow(Mathf.Abs(planePos.y) / (cellsZ * 0.5f) / 4f, 1.5f);
				// The lift is below 0 until the combined ratio passes 0.9 and reaches 1 at a ratio
				// of 1.0. At a border midpoint it is exactly 1; at a corner the ratio is about
				// 1.414, giving about 5.14.
				float edgeLift = (edgeRatio.magnitude - 0.9f) * 10f;
				// For an edge_height of zero or above, the lift is clamped to the range 0 to 1, so
				// the border rises to edge_height. For a negative height only the lower bound
				// applies, so corners sink to about 5.14 times edge_height.
				edgeLift = ((!(edge_height >= 0f)) ? Mathf.Max(0f, edgeLift) : Mathf.Clamp01(edgeLift));
				vertices[j + i * vertsX] = new Vector3(planePos.x, edge_height * edgeLift, planePos.y);
				normals[j + i * vertsX] = Vector3.up;
				// Both axes divide by the larger vertex count so they share one UV scale; the last
				// vertex reaches (n - 1) / n, e.g. 25/26, not 1.
				uvs[j + i * vertsX] = new Vector2(j / maxVerts, 1f - i / maxVerts);
				colors[j + i * vertsX] = Color.white;
			}
		}
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.subMeshCount = 1;
		// Six indices per cell, stored at slot (column + row * cellsX) * 6.
		int[] indices = new int[cellsX * cellsZ * 6];
		for (int k = 0; k < vertsZ - 1; k++)
		{
			for (int l = 0; l < vertsX - 1; l++)
			{
				// The diagonal that splits each quad alternates in a checkerboard, so the
				// triangulation has no single slant across the plane.
				if ((k + l) % 2 == 0)
				{
					indices[(l + k * cellsX) * 6] = k * vertsX + (l + 1);
					indices[(l + k * cellsX) * 6 + 1] = k * vertsX + l;
					indices[(l + k * cellsX) * 6 + 2] = (k + 1) * vertsX + l;
					indices[(l + k * cellsX) * 6 + 3] = k * vertsX + (l + 1);
					indices[(l + k * cellsX) * 6 + 4] = (k + 1) * vertsX + l;
					indices[(l + k * cellsX) * 6 + 5] = (k + 1) * vertsX + (l + 1);
				}
				else
				{
					indices[(l + k * cellsX) * 6] = k * vertsX + l;
					indices[(l + k * cellsX) * 6 + 1] = (k + 1) * vertsX + l;
					indices[(l + k * cellsX) * 6 + 2] = (k + 1) * vertsX + (l + 1);
					indices[(l + k * cellsX) * 6 + 3] = k * vertsX + l;
					indices[(l + k * cellsX) * 6 + 4] = (k + 1) * vertsX + (l + 1);
					indices[(l + k * cellsX) * 6 + 5] = k * vertsX + (l + 1);
				}
			}
		}
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		// The recalculated normals replace the upward normals set above, so the raised border
		// shades by its slope.
		mesh.RecalculateNormals();
		return mesh;
	}

	public void LoadGround(bool AsCooked = true)
	{
		// In play mode only a cooked load runs; without a TestStageInfo on this object or a
		// parent, nothing changes.
		if (Application.isPlaying && !AsCooked)
		{
			return;
		}
		TestStageInfo stageInfo = base.gameObject.GetComponentInParent<TestStageInfo>();
		if (!(stageInfo == null))
		{
			if (m_Mesh != null)
			{
				// Uses Destroy in play mode and DestroyImmediate in the editor, where deferred
				// Destroy is not allowed; the same pattern appears below and in ClearGround.
				if (Application.isPlaying)
				{
					Object.Destroy(m_Mesh);
				}
				else
				{
					Object.DestroyImmediate(m_Mesh);
				}
			}
			m_Mesh = CreateNewPlaneMeshAsset(base.name, stageInfo.TerrainSizeX, stageInfo.TerrainSizeZ, stageInfo.TerrainEdgeHeight);
			// Only a cooked load rebuilds the texture; otherwise the previous m_TextureDetail,
			// possibly null, goes on the material.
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
				// The initial size comes from TerrainTextureWidth, but LoadImage replaces it with
				// the decoded image's size.
				m_TextureDetail = new Texture2D(stageInfo.TerrainTextureWidth, stageInfo.TerrainTextureWidth, TextureFormat.RGB24, false);
				if (m_TextureDetailJPG != null)
				{
					m_TextureDetail.LoadImage(m_TextureDetailJPG);
					TextureDetailWidth = m_TextureDetail.width;
					TextureDetailHeight = m_TextureDetail.height;
				}
			}
			// The material is created once and reused across loads; only its colour and texture
			// are refreshed.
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
			// An existing MeshCollider gets the new mesh, but none is added.
			if (meshCollider != null)
			{
				meshCollider.sharedMesh = m_Mesh;
			}
			Vector3 position = base.transform.position;
			// The mesh is centred on its own origin, so placing the object at half the grid size
			// lines it up with grid cells from 0 to GridSizeX and GridSizeZ, keeping the current
			// height.
			base.transform.position = new Vector3(stageInfo.GridSizeX * 0.5f, position.y, stageInfo.GridSizeZ * 0.5f);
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
