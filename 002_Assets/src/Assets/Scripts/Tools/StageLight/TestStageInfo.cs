using UnityEngine;

public class TestStageInfo : MonoBehaviour
{
	public const float grid_snap_X_value = 1f;

	public const float grid_snap_Z_value = 1f;

	public const int StageGridSizeMinX = 10;

	public const int StageGridSizeMaxX = 1000;

	public const int StageGridSizeMinZ = 10;

	public const int StageGridSizeMaxZ = 1000;

	public bool m_EditMode;

	public bool m_ManualGridSetting;

	public int m_ManualGridSettingWidth;

	public int GridSizeX;

	public int GridSizeZ;

	[HideInInspector]
	public GatePathFinding.ExportingGate ExportedGateInfo;

	public int TerrainSizeX;

	public int TerrainSizeZ;

	public int TerrainEdgeHeight;

	public int TerrainTextureWidth;

	public GameObject m_DecoGround;

	public ARPGRenderSetting m_RenderSetting = new ARPGRenderSetting();

	public bool m_ShadowDirectional;

	public float m_ShadowMaxMod = 0.75f;

	public int m_ShadowIteration = 1;

	[HideInInspector]
	public GridPathFinding.GridInfo[] Grid = new GridPathFinding.GridInfo[1600];

	public GridPathFinding.GridInfo GetGrid(int x, int y)
	{
		return Grid[y * GridSizeX + x];
	}

	public static Vector3 GetSnapPosition(Vector3 pos)
	{
		Vector3 result = new Vector3(pos.x, pos.y, pos.z);
		result.x = (float)(int)(pos.x / 1f) * 1f;
		result.z = (float)(int)(pos.z / 1f) * 1f;
		return result;
	}

	public void ClearAllPlace(bool set)
	{
		for (int i = 0; i < GridSizeZ; i++)
		{
			for (int j = 0; j < GridSizeX; j++)
			{
				Grid[i * GridSizeX + j].m_Movable = set;
			}
		}
	}

	public void SetOpenPlace(Vector3 pos, bool set, int brush_width)
	{
		Vector2 zero = new Vector2(0f, 0f);
		for (int i = 0; i <= brush_width * 2 + 1; i++)
		{
			for (int j = 0; j <= brush_width * 2 + 1; j++)
			{
				zero.x = (float)j - (float)brush_width;
				zero.y = (float)i - (float)brush_width;
				if (!(zero.magnitude > (float)brush_width * 0.5f))
				{
					int num = (int)(pos.x + (float)j - (float)brush_width);
					int num2 = (int)(pos.z + (float)i - (float)brush_width);
					if (num < GridSizeX && num2 < GridSizeZ && num >= 0 && num2 >= 0)
					{
						Grid[num2 * GridSizeX + num].m_Movable = set;
					}
				}
			}
		}
	}

	public int GetGridIndexX(float x)
	{
		return (int)x;
	}

	public int GetGridIndexY(float y)
	{
		return (int)y;
	}

	public bool IsOpenPlace(Vector3 pos)
	{
		bool flag = true;
		int num = (int)pos.x;
		int num2 = (int)pos.z;
		if (num >= GridSizeX || num2 >= GridSizeZ)
		{
			return false;
		}
		if (num < 0 || num2 < 0)
		{
			return false;
		}
		return Grid[num2 * GridSizeX + num].m_Movable == flag;
	}

	public float GetNearestClosedPlace(Vector3 pos, int itcount = 5)
	{
		int num = (int)pos.x;
		int num2 = (int)pos.z;
		if (num >= GridSizeX || num2 >= GridSizeZ)
		{
			return 0f;
		}
		if (num < 0 || num2 < 0)
		{
			return 0f;
		}
		Vector3 zero = Vector3.zero;
		float num3 = Mathf.Sqrt((float)(itcount * itcount + itcount * itcount));
		for (int i = -itcount; i <= itcount; i++)
		{
			for (int j = -itcount; j <= itcount; j++)
			{
				zero.x = num + j;
				zero.z = num2 + i;
				zero.x += 0.5f;
				zero.z += 0.5f;
				if (!IsOpenPlace(zero))
				{
					float magnitude = (zero - pos).magnitude;
					if (magnitude < num3)
					{
						num3 = magnitude;
					}
				}
			}
		}
		return num3;
	}

	public void Reset()
	{
		GridPathFinding.GridInfo[] grid = Grid;
		Grid = new GridPathFinding.GridInfo[GridSizeX * GridSizeZ];
		for (int i = 0; i < GridSizeX * GridSizeZ; i++)
		{
			if (grid.Length > i)
			{
				Grid[i] = grid[i];
			}
			else
			{
				Grid[i] = new GridPathFinding.GridInfo();
			}
		}
		TestPropertyCarrier[] componentsInChildren = base.gameObject.GetComponentsInChildren<TestPropertyCarrier>();
		TestPropertyCarrier testPropertyCarrier = null;
		TestPropertyCarrier[] array = componentsInChildren;
		foreach (TestPropertyCarrier testPropertyCarrier2 in array)
		{
			if (testPropertyCarrier2.m_Subject == TestPropertyCarrier.SUBJECT.BACKGROUNDBOTTOM)
			{
				testPropertyCarrier = testPropertyCarrier2;
				MeshRenderer componentInChildren = testPropertyCarrier2.gameObject.GetComponentInChildren<MeshRenderer>();
				MeshCollider meshCollider = componentInChildren.gameObject.GetComponent<MeshCollider>();
				if (meshCollider == null)
				{
					meshCollider = componentInChildren.gameObject.AddComponent<MeshCollider>();
				}
				meshCollider.enabled = true;
			}
			if (testPropertyCarrier2.m_Subject == TestPropertyCarrier.SUBJECT.PROP)
			{
				MeshFilter componentInChildren2 = testPropertyCarrier2.gameObject.GetComponentInChildren<MeshFilter>();
				if (componentInChildren2 != null)
				{
					MeshCollider meshCollider2 = componentInChildren2.gameObject.GetComponent<MeshCollider>();
					if (meshCollider2 == null)
					{
						meshCollider2 = componentInChildren2.gameObject.AddComponent<MeshCollider>();
					}
					meshCollider2.enabled = true;
				}
			}
		}
		if (!m_ManualGridSetting)
		{
			for (int j = 0; j < GridSizeZ; j++)
			{
				for (int k = 0; k < GridSizeX; k++)
				{
					Grid[j * GridSizeX + k] = new GridPathFinding.GridInfo();
					Ray ray = new Ray(new Vector3((float)k + 0.5f, -0.1f, (float)j + 0.5f), Vector3.up);
					Ray ray2 = new Ray(new Vector3((float)k + 0.5f, 999.9f, (float)j + 0.5f), Vector3.down);
					Grid[j * GridSizeX + k].m_BlankGrid = false;
					if (testPropertyCarrier != null)
					{
						MeshRenderer componentInChildren3 = testPropertyCarrier.gameObject.GetComponentInChildren<MeshRenderer>();
						MeshCollider component = componentInChildren3.gameObject.GetComponent<MeshCollider>();
						Grid[j * GridSizeX + k].m_BlankGrid = true;
						RaycastHit hitInfo;
						if (component.Raycast(ray, out hitInfo, 1000f) || component.Raycast(ray2, out hitInfo, 1000f))
						{
							Grid[j * GridSizeX + k].m_BlankGrid = false;
						}
					}
					Grid[j * GridSizeX + k].m_Movable = ((!Grid[j * GridSizeX + k].m_BlankGrid) ? true : false);
					TestPropertyCarrier[] array2 = componentsInChildren;
					foreach (TestPropertyCarrier testPropertyCarrier3 in array2)
					{
						if (testPropertyCarrier3.m_Subject == TestPropertyCarrier.SUBJECT.PROP)
						{
							if (!Grid[j * GridSizeX + k].m_Movable)
							{
								break;
							}
							if (!testPropertyCarrier3.Contains("nocollision") || !(bool)testPropertyCarrier3.Get("nocollision"))
							{
								MeshRenderer componentInChildren4 = testPropertyCarrier3.gameObject.GetComponentInChildren<MeshRenderer>();
								MeshCollider component2 = (componentInChildren4 != null) ? componentInChildren4.gameObject.GetComponent<MeshCollider>() : null;
								RaycastHit hitInfo2;
								if (component2 != null && (component2.Raycast(ray, out hitInfo2, 1000f) || component2.Raycast(ray2, out hitInfo2, 1000f)))
								{
									Grid[j * GridSizeX + k].m_Movable = false;
								}
							}
						}
					}
				}
			}
			GridPathFinding.GridInfo[] grid2 = Grid;
			Grid = new GridPathFinding.GridInfo[GridSizeX * GridSizeZ];
			for (int l = 0; l < GridSizeZ; l++)
			{
				for (int m = 0; m < GridSizeX; m++)
				{
					Grid[l * GridSizeX + m] = new GridPathFinding.GridInfo();
					Grid[l * GridSizeX + m].m_BlankGrid = grid2[l * GridSizeX + m].m_BlankGrid;
					Grid[l * GridSizeX + m].m_Movable = grid2[l * GridSizeX + m].m_Movable;
					Grid[l * GridSizeX + m].m_OnPathway = grid2[l * GridSizeX + m].m_OnPathway;
				}
			}
			for (int n = 1; n < GridSizeZ - 1; n++)
			{
				for (int num = 1; num < GridSizeX - 1; num++)
				{
					int num2 = 0;
					if (!grid2[(n - 1) * GridSizeX + num].m_Movable)
					{
						num2++;
					}
					if (!grid2[(n + 1) * GridSizeX + num].m_Movable)
					{
						num2++;
					}
					if (!grid2[n * GridSizeX + (num - 1)].m_Movable)
					{
						num2++;
					}
					if (!grid2[n * GridSizeX + (num + 1)].m_Movable)
					{
						num2++;
					}
					if (num2 >= 2)
					{
						Grid[n * GridSizeX + num].m_Movable = false;
					}
					num2 = 0;
					if (grid2[(n - 1) * GridSizeX + num].m_OnPathway)
					{
						num2++;
					}
					if (grid2[(n + 1) * GridSizeX + num].m_OnPathway)
					{
						num2++;
					}
					if (grid2[n * GridSizeX + (num - 1)].m_OnPathway)
					{
						num2++;
					}
					if (grid2[n * GridSizeX + (num + 1)].m_OnPathway)
					{
						num2++;
					}
					if (num2 >= 2)
					{
						Grid[n * GridSizeX + num].m_OnPathway = true;
					}
				}
			}
		}
		TestPropertyCarrier[] array3 = componentsInChildren;
		foreach (TestPropertyCarrier testPropertyCarrier4 in array3)
		{
			if (testPropertyCarrier4.m_Subject == TestPropertyCarrier.SUBJECT.BACKGROUNDBOTTOM)
			{
				testPropertyCarrier = testPropertyCarrier4;
				MeshRenderer componentInChildren5 = testPropertyCarrier4.gameObject.GetComponentInChildren<MeshRenderer>();
				MeshCollider component3 = componentInChildren5.gameObject.GetComponent<MeshCollider>();
				if (!(component3 != null))
				{
					continue;
				}
				if (!Application.isPlaying)
				{
					component3.enabled = false;
				}
				else
				{
					UnityEngine.Object.Destroy(component3);
				}
			}
			if (testPropertyCarrier4.m_Subject != TestPropertyCarrier.SUBJECT.PROP)
			{
				continue;
			}
			MeshFilter componentInChildren6 = testPropertyCarrier4.gameObject.GetComponentInChildren<MeshFilter>();
			if (!(componentInChildren6 != null))
			{
				continue;
			}
			MeshCollider component4 = componentInChildren6.gameObject.GetComponent<MeshCollider>();
			if (!(component4 != null))
			{
				continue;
			}
			if (!Application.isPlaying)
			{
				component4.enabled = false;
			}
			else
			{
				UnityEngine.Object.Destroy(component4);
			}
		}
	}

	private void Start()
	{
		Reset();
	}
}
