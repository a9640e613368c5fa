/*
 * Holds a stage's walkability grid and bakes it from the scene. Reset resizes the flat Grid array
 * to GridSizeX by GridSizeZ, raycasts each cell against the bottom background and prop colliders,
 * then smooths the result with a neighbour pass. Cells are stored row by row at index z *
 * GridSizeX + x with one world unit per cell, so world x and z truncated to int are the cell
 * coordinates. The query and brush methods read and write the same array and rely on its length
 * matching the grid size that Reset last used.
 */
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

	/// <summary>
	/// Reads cell (x, y), with y as the z row; there is no bounds check, so out-of-range
	/// coordinates can throw or land on a cell in another row.
	/// </summary>
	public GridPathFinding.GridInfo GetGrid(int x, int y)
	{
		return Grid[y * GridSizeX + x];
	}

	/// <summary>
	/// Truncates x and z toward zero to the snap step and leaves y untouched; with step 1, x = 2.7
	/// gives 2 and x = -2.7 gives -2.
	/// </summary>
	public static Vector3 GetSnapPosition(Vector3 pos)
	{
		Vector3 result = new Vector3(pos.x, pos.y, pos.z);
		result.x = (int)(pos.x / grid_snap_X_value) * grid_snap_X_value;
		result.z = (int)(pos.z / grid_snap_Z_value) * grid_snap_Z_value;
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
		Vector2 offset = new Vector2(0f, 0f);
		// Each loop runs 2 * brush_width + 2 times, giving offsets from -brush_width to
		// brush_width + 1, and only offsets within brush_width * 0.5 of the centre are painted.
		// For brush_width 2 the radius is 1, so the centre cell and its four orthogonal neighbours
		// change; for brush_width 0 or 1, only the cell under pos changes.
		for (int i = 0; i <= brush_width * 2 + 1; i++)
		{
			for (int j = 0; j <= brush_width * 2 + 1; j++)
			{
				offset.x = (float)j - (float)brush_width;
				offset.y = (float)i - (float)brush_width;
				if (!(offset.magnitude > brush_width * 0.5f))
				{
					int gridX = (int)(pos.x + j - brush_width);
					int gridZ = (int)(pos.z + i - brush_width);
					// Cells outside the grid are skipped, so a brush at the edge paints only its
					// in-range part.
					if (gridX < GridSizeX && gridZ < GridSizeZ && gridX >= 0 && gridZ >= 0)
					{
						Grid[gridZ * GridSizeX + gridX].m_Movable = set;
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
		bool movable = true;
		// The int cast truncates toward zero, so positions between -1 and 0 map to cell 0 and
		// count as inside the grid.
		int gridX = (int)pos.x;
		int gridZ = (int)pos.z;
		// Any position off the grid counts as closed.
		if (gridX >= GridSizeX || gridZ >= GridSizeZ)
		{
			return false;
		}
		if (gridX < 0 || gridZ < 0)
		{
			return false;
		}
		return Grid[gridZ * GridSizeX + gridX].m_Movable == movable;
	}

	/// <summary>
	/// Scans the (2 * itcount + 1) squared cells around pos and returns the distance to the centre
	/// of the nearest closed cell; off-grid cells count as closed. When nothing closed is found,
	/// the result is the diagonal itcount * sqrt(2), about 7.07 for the default of 5. A pos outside
	/// the grid returns 0.
	/// </summary>
	public float GetNearestClosedPlace(Vector3 pos, int itcount = 5)
	{
		int gridX = (int)pos.x;
		int gridZ = (int)pos.z;
		if (gridX >= GridSizeX || gridZ >= GridSizeZ)
		{
			return 0f;
		}
		if (gridX < 0 || gridZ < 0)
		{
			return 0f;
		}
		Vector3 cellCenter = Vector3.zero;
		float nearest = Mathf.Sqrt(itcount * itcount + itcount * itcount);
		for (int i = -itcount; i <= itcount; i++)
		{
			for (int j = -itcount; j <= itcount; j++)
			{
				cellCenter.x = gridX + j;
				cellCenter.z = gridZ + i;
				cellCenter.x += 0.5f;
				cellCenter.z += 0.5f;
				if (!IsOpenPlace(cellCenter))
				{
					// cellCenter.y stays 0, so a nonzero pos.y adds to every distance.
					float magnitude = (cellCenter - pos).magnitude;
					if (magnitude < nearest)
					{
						nearest = magnitude;
					}
				}
			}
		}
		return nearest;
	}

	public void Reset()
	{
		// Keeps old cells by flat index, so after a width change the kept cells land on different
		// x, z coordinates; new slots get fresh cells.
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
		TestPropertyCarrier[] carriers = base.gameObject.GetComponentsInChildren<TestPropertyCarrier>();
		TestPropertyCarrier bottomCarrier = null;
		// Adds or enables a MeshCollider on the first child MeshRenderer of each bottom background
		// and on the first child MeshFilter of each prop, so the raycasts below have colliders to
		// hit; the final loop turns them off again.
		foreach (TestPropertyCarrier carrier in carriers)
		{
			if (carrier.m_Subject == TestPropertyCarrier.SUBJECT.BACKGROUNDBOTTOM)
			{
				// If several bottom carriers exist, the last one found is used for the bake.
				bottomCarrier = carrier;
				MeshRenderer bottomRenderer = carrier.gameObject.GetComponentInChildren<MeshRenderer>();
				MeshCollider meshCollider = bottomRenderer.gameObject.GetComponent<MeshCollider>();
				if (meshCollider == null)
				{
					meshCollider = bottomRenderer.gameObject.AddComponent<MeshCollider>();
				}
				meshCollider.enabled = true;
			}
			if (carrier.m_Subject == TestPropertyCarrier.SUBJECT.PROP)
			{
				MeshFilter propFilter = carrier.gameObject.GetComponentInChildren<MeshFilter>();
				if (propFilter != null)
				{
					MeshCollider propCollider = propFilter.gameObject.GetComponent<MeshCollider>();
					if (propCollider == null)
					{
						propCollider = propFilter.gameObject.AddComponent<MeshCollider>();
					}
					propCollider.enabled = true;
				}
			}
		}
		// With m_ManualGridSetting set, the bake and smoothing are skipped, and the painted cells
		// kept by the resize survive.
		if (!m_ManualGridSetting)
		{
			for (int j = 0; j < GridSizeZ; j++)
			{
				for (int k = 0; k < GridSizeX; k++)
				{
					Grid[j * GridSizeX + k] = new GridPathFinding.GridInfo();
					// Two rays pass through the cell centre: one goes up from just below y = 0 and
					// one goes down from y = 999.9, each reaching 1000 units. Together they cover
					// surfaces hit from either side within that height range.
					Ray rayUp = new Ray(new Vector3(k + 0.5f, -0.1f, j + 0.5f), Vector3.up);
					Ray rayDown = new Ray(new Vector3(k + 0.5f, 999.9f, j + 0.5f), Vector3.down);
					Grid[j * GridSizeX + k].m_BlankGrid = false;
					if (bottomCarrier != null)
					{
						MeshRenderer bottomRenderer = bottomCarrier.gameObject.GetComponentInChildren<MeshRenderer>();
						MeshCollider bottomCollider = bottomRenderer.gameObject.GetComponent<MeshCollider>();
						// With a bottom background, a cell is blank unless a ray hits its
						// collider; without one, every cell counts as ground.
						Grid[j * GridSizeX + k].m_BlankGrid = true;
						RaycastHit hitInfo;
						if (bottomCollider.Raycast(rayUp, out hitInfo, 1000f) || bottomCollider.Raycast(rayDown, out hitInfo, 1000f))
						{
							Grid[j * GridSizeX + k].m_BlankGrid = false;
						}
					}
					// A cell starts walkable exactly when it is not blank.
					Grid[j * GridSizeX + k].m_Movable = ((!Grid[j * GridSizeX + k].m_BlankGrid) ? true : false);
					foreach (TestPropertyCarrier propCarrier in carriers)
					{
						if (propCarrier.m_Subject == TestPropertyCarrier.SUBJECT.PROP)
						{
							if (!Grid[j * GridSizeX + k].m_Movable)
							{
								// Stops checking props once the cell is blocked, so blank cells
								// skip the prop tests.
								break;
							}
							// Props whose nocollision item is true do not block cells; the cast
							// requires that item to hold a bool.
							if (!propCarrier.Contains("nocollision") || !(bool)propCarrier.Get("nocollision"))
							{
								MeshRenderer propRenderer = propCarrier.gameObject.GetComponentInChildren<MeshRenderer>();
								MeshCollider propCollider = (propRenderer != null) ? propRenderer.gameObject.GetComponent<MeshCollider>() : null;
								RaycastHit propHitInfo;
								if (propCollider != null && (propCollider.Raycast(rayUp, out propHitInfo, 1000f) || propCollider.Raycast(rayDown, out propHitInfo, 1000f)))
								{
									Grid[j * GridSizeX + k].m_Movable = false;
								}
							}
						}
					}
				}
			}
			// The copy keeps only the blank, movable and pathway flags of each cell; other
			// GridInfo fields start fresh.
			GridPathFinding.GridInfo[] rawGrid = Grid;
			Grid = new GridPathFinding.GridInfo[GridSizeX * GridSizeZ];
			for (int l = 0; l < GridSizeZ; l++)
			{
				for (int m = 0; m < GridSizeX; m++)
				{
					Grid[l * GridSizeX + m] = new GridPathFinding.GridInfo();
					Grid[l * GridSizeX + m].m_BlankGrid = rawGrid[l * GridSizeX + m].m_BlankGrid;
					Grid[l * GridSizeX + m].m_Movable = rawGrid[l * GridSizeX + m].m_Movable;
					Grid[l * GridSizeX + m].m_OnPathway = rawGrid[l * GridSizeX + m].m_OnPathway;
				}
			}
			// Only interior cells are smoothed, and the counts read rawGrid so changes made in
			// this pass do not feed back into it. For example, a walkable cell whose north and
			// west neighbours are blocked becomes blocked, while one with a single blocked
			// neighbour stays walkable.
			for (int z = 1; z < GridSizeZ - 1; z++)
			{
				for (int x = 1; x < GridSizeX - 1; x++)
				{
					int neighbourCount = 0;
					if (!rawGrid[(z - 1) * GridSizeX + x].m_Movable)
					{
						neighbourCount++;
					}
					if (!rawGrid[(z + 1) * GridSizeX + x].m_Movable)
					{
						neighbourCount++;
					}
					if (!rawGrid[z * GridSizeX + (x - 1)].m_Movable)
					{
						neighbourCount++;
					}
					if (!rawGrid[z * GridSizeX + (x + 1)].m_Movable)
					{
						neighbourCount++;
					}
					if (neighbourCount >= 2)
					{
						Grid[z * GridSizeX + x].m_Movable = false;
					}
					neighbourCount = 0;
					if (rawGrid[(z - 1) * GridSizeX + x].m_OnPathway)
					{
						neighbourCount++;
					}
					if (rawGrid[(z + 1) * GridSizeX + x].m_OnPathway)
					{
						neighbourCount++;
					}
					if (rawGrid[z * GridSizeX + (x - 1)].m_OnPathway)
					{
						neighbourCount++;
					}
					if (rawGrid[z * GridSizeX + (x + 1)].m_OnPathway)
					{
						neighbourCount++;
					}
					// Likewise, a cell with at least two pathway neighbours joins the pathway.
					if (neighbourCount >= 2)
					{
						Grid[z * GridSizeX + x].m_OnPathway = true;
					}
				}
			}
		}
		// Removes the bake colliders again: they are disabled in the editor and destroyed in play
		// mode.
		foreach (TestPropertyCarrier carrier in carriers)
		{
			if (carrier.m_Subject == TestPropertyCarrier.SUBJECT.BACKGROUNDBOTTOM)
			{
				bottomCarrier = carrier;
				MeshRenderer bottomRenderer = carrier.gameObject.GetComponentInChildren<MeshRenderer>();
				MeshCollider bottomCollider = bottomRenderer.gameObject.GetComponent<MeshCollider>();
				if (!(bottomCollider != null))
				{
					continue;
				}
				if (!Application.isPlaying)
				{
					bottomCollider.enabled = false;
				}
				else
				{
					UnityEngine.Object.Destroy(bottomCollider);
				}
			}
			if (carrier.m_Subject != TestPropertyCarrier.SUBJECT.PROP)
			{
				continue;
			}
			MeshFilter propFilter = carrier.gameObject.GetComponentInChildren<MeshFilter>();
			if (!(propFilter != null))
			{
				continue;
			}
			MeshCollider propCollider = propFilter.gameObject.GetComponent<MeshCollider>();
			if (!(propCollider != null))
			{
				continue;
			}
			if (!Application.isPlaying)
			{
				propCollider.enabled = false;
			}
			else
			{
				UnityEngine.Object.Destroy(propCollider);
			}
		}
	}

	private void Start()
	{
		// Rebakes the grid when play starts, so the serialized cells are replaced unless
		// m_ManualGridSetting is on.
		Reset();
	}
}
