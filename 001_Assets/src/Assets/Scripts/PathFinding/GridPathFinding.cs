using UnityEngine;
using System;

public class GridPathFinding
{
	[Serializable]
	public class GridInfo
	{
		public bool m_Movable;
		public bool m_BlankGrid;
		public bool m_OnPathway;
	}

	private int m_GridWidth;
	private int m_GridHeight;
	private GridInfo[] m_Grid = new GridInfo[0];

	public int GridWidth
	{
		get
		{
			return m_GridWidth;
		}
	}

	public int GridHeight
	{
		get
		{
			return m_GridHeight;
		}
	}

	public void SetGridInfo(int width, int height, GridInfo[] gridinfo)
	{
		m_GridWidth = width;
		m_GridHeight = height;
		m_Grid = gridinfo;
	}

	public bool IsOpenPlace(int x, int y)
	{
		if (x < 0 || y < 0 || x >= m_GridWidth || y >= m_GridHeight)
			return false;

		// Cells are stored row by row, so gridinfo must hold at least width * height entries; with
		// width 10, cell (3,2) is entry 23.
		return m_Grid[y * m_GridWidth + x].m_Movable;
	}

	public bool IsOpenPlace(Vector3 pos)
	{
		// Floor rather than a cast, so -0.5 maps to -1 and is rejected as outside the grid instead
		// of landing in cell 0.
		return IsOpenPlace((int)Math.Floor(pos.x), (int)Math.Floor(pos.z));
	}

	// every cell that the segment p1-p2 (on x/z) passes through must be open
	public bool IsOpenRoute(Vector3 p1, Vector3 p2)
	{
		float dx = p2.x - p1.x;
		float dz = p2.z - p1.z;
		int x = (int)Math.Floor(p1.x);
		int z = (int)Math.Floor(p1.z);
		int ex = (int)Math.Floor(p2.x);
		int ez = (int)Math.Floor(p2.z);
		int sx = dx > 0 ? 1 : -1;
		int sz = dz > 0 ? 1 : -1;
		// deltaX is how far along the segment one whole cell in x takes; for dx = 2 it is 0.5.
		float deltaX = dx != 0 ? 1f / Math.Abs(dx) : float.MaxValue;
		float deltaZ = dz != 0 ? 1f / Math.Abs(dz) : float.MaxValue;
		// Fraction of the segment at which the first x cell edge is crossed; for p1.x = 2.25 and
		// dx = 2 it is (3 - 2.25) * 0.5 = 0.375.
		float nextX = dx != 0 ? (dx > 0 ? x + 1 - p1.x : p1.x - x) * deltaX : float.MaxValue;
		float nextZ = dz != 0 ? (dz > 0 ? z + 1 - p1.z : p1.z - z) * deltaZ : float.MaxValue;

		while (true)
		{
			if (!IsOpenPlace(x, z))
				return false;

			if (x == ex && z == ez)
				return true;

			// Once one axis has reached its end cell, only the other axis steps, so the walk
			// cannot overshoot; an exact tie steps both at once.
			bool stepX = z == ez || (x != ex && nextX <= nextZ);
			bool stepZ = x == ex || (z != ez && nextZ <= nextX);

			// through a corner: both side cells must be open
			if (stepX && stepZ && (!IsOpenPlace(x + sx, z) || !IsOpenPlace(x, z + sz)))
				return false;

			if (stepX)
			{
				x += sx;
				nextX += deltaX;
			}
			if (stepZ)
			{
				z += sz;
				nextZ += deltaZ;
			}
		}
	}
}
