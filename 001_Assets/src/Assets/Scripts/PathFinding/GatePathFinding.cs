/*
 * Picks a sparse set of "gate" cells on a walkable grid, then finds routes by hopping from gate to
 * gate instead of cell by cell. SetGridInfo either loads gates and per-cell adjacency from an
 * ExportingGate, or builds them itself: FindGate passes, then rounds of FindMissingGate,
 * RemoveOverlappedGate and ConnectBrokenGate, then a table of the gates each cell can reach in a
 * straight grid route. A search needs SetGridInfo first, then SetStartPosition and
 * SetFinishPosition, then UpdateFind called until it returns true, then GetFoundPath. Each
 * UpdateFind call expands one layer of the frontier in m_ListPath, using m_GatePicked to mark
 * gates already visited.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



/// <summary>
/// 이 알고리즘을 이용하면 다음과 같은 장점을 얻을 수 있습니다.
/// 
/// 1. 다른 알고리즘에 비해 경로 탐색이 가벼움
/// 2. 그에 비해 베스트는 아니지만 reather good route 를 찾음. 실제 유닛들이 이동하는 route 상에 반드시 하나의 camping 이 있다면 베스트로 이동한다.
///    그렇지 않으면 up close route 를 선택.
/// </summary>

	
public class GatePathFinding
{
	/// <summary>
	/// Serialized gate data. After decompression the ints are laid out as the gate count N, then N
	/// gate hashes, then records of [count, cellHash, adjacent gates...], where count includes the
	/// cell hash. For example [2, g1, g2, 3, c, g1, g2] gives two gates and one cell c next to
	/// both.
	/// </summary>
	[Serializable]
	public class ExportingGate
	{
		/// <summary>
		/// Import rejects the data unless GridWidth and GridHeight are positive and equal to PF's
		/// grid size.
		/// </summary>
		public int GridWidth;
		public int GridHeight;
		/// <summary>
		/// Byte length of the decompressed data; it is divided by 4 to size the int array.
		/// </summary>
		public int SizeGataData;
		public byte[] CompressedGateData;
	}
	
    /// <summary>
    /// Half-width in cells of the square a gate can reach, so at most a 41x41 area.
    /// RemoveOverlappedGate and the adjacency build both use it.
    /// </summary>
    private const int GateCoverage = 20;
	private GridPathFinding m_pf = new GridPathFinding();
	public GridPathFinding PF
	{
		get
		{
			return m_pf;
		}
	}
    /// <summary>
    /// The straight start-to-finish check in StartFind is on by default.
    /// </summary>
    public GatePathFinding()
    {
        CheckDirectCourse = true;
    }

    /// <summary>
    /// Resets only the search flags and results; the gates and the adjacency table stay. The next
    /// UpdateFind starts over through StartFind.
    /// </summary>
    public void Clear()
    {
        m_IsInitialized = false;
        m_IsValidPathFinding = false;
        m_IsPathFound = false;
        m_PathFound.Clear();
        m_PathVectorFound.Clear();
    }

    public bool CheckDirectCourse // 기본 경로 검사해서 직선 경로 체크할지
    {
        get;
        set;
    }
    
	/// <summary>
	/// Hashes of every gate cell; GetGateCount and StartFind read its size.
	/// </summary>
	private HashSet<int> m_HashSetGate = new HashSet<int>();
    /// <summary>
    /// Keyed by cell hash. A cell is stored only when at least one gate other than itself is
    /// visible from it.
    /// </summary>
    private Dictionary<int, Grid> m_HashGridAdjacentGate = new Dictionary<int, Grid>();
    /// <summary>
    /// Partial routes to expand on the current UpdateFind call; it is replaced by the next layer
    /// after each call.
    /// </summary>
    private List<PathFinding> m_ListPath = new List<PathFinding>();
    
    private bool m_IsInitialized;
    private bool m_IsValidPathFinding; // 시작 지점 도달 못하는 등등...
    
    Vector3 m_FindingStartPosition;    
    int m_FindingStartGridHash;
    Vector3 m_FindingFinishPosition;
    int m_FindingFinishGridHash;
    /// <summary>
    /// Adjacency entry for the finish cell; null when no gate reaches that cell, which makes the
    /// search invalid.
    /// </summary>
    Grid m_FindingFinishGridObject;

    #region result
    private bool m_IsPathFound;
    /// <summary>
    /// Cell hashes of the found route: the start cell, the gates passed, then the finish cell.
    /// </summary>
    private List<int> m_PathFound = new List<int>();
    #endregion

    #region vector list result
    /// <summary>
    /// Counts the gates visited by the current search; StartFind resets it and CheckRoute
    /// increments it.
    /// </summary>
    private int m_ProceedTickCount;
    /// <summary>
    /// Length of the best route so far. It starts at float.MaxValue so that the first route closed
    /// is always kept.
    /// </summary>
    private float m_PathFoundDistance;
    /// <summary>
    /// Set once GetFoundPath or a shortcut has filled m_PathVectorFound, so the list is built only
    /// once per result.
    /// </summary>
    private bool m_IsVectorPathCreated;
    private List<Vector3> m_PathVectorFound = new List<Vector3>();
    #endregion
   
    /// <summary>
    /// Copies length elements from index onward; Array.Copy throws if that range goes past the end
    /// of the array.
    /// </summary>
    T[] ClipArray<T>(T[] array, int index, int length)
    {
        var values = new T[length];
        Array.Copy(array, index, values, 0, length);
        return values;
    }

	/// <summary>
	/// Returns false for null, empty or wrongly sized data, and SetGridInfo then builds the gates
	/// itself. On success it replaces both the gate set and the adjacency table.
	/// </summary>
	bool Import(ExportingGate exp)
	{
		if (exp == null 
		    || exp.GridWidth <= 0 || exp.GridHeight <= 0
		    || exp.GridWidth != PF.GridWidth || exp.GridHeight != PF.GridHeight)
			return false;

		m_HashSetGate.Clear();
		byte[] byteGateData = ARCompression.Decompress(exp.CompressedGateData);
		int[] gateData = new int[exp.SizeGataData / 4];
		// Copies byteGateData.Length bytes, so the decompressed data must be no longer than
		// SizeGataData.
		Buffer.BlockCopy(byteGateData, 0, gateData, 0, byteGateData.Length);

		// The first int is the gate count; the next hashsetcount ints are the gate hashes.
		int hashsetcount = gateData[0];
		for (int i = 1; i < hashsetcount + 1; i++)
		{
			m_HashSetGate.Add(gateData[i]);
		}

		m_HashGridAdjacentGate.Clear();
		int ix = hashsetcount + 1;
		// Each record starts with its length, so ix jumps count + 1 ints to reach the next record.
		while(ix < gateData.Length)
		{
			int count = gateData[ix];
			var values = ClipArray(gateData, ix + 1, count);
			// Dictionary.Add throws if the same cell hash appears in two records.
			m_HashGridAdjacentGate.Add(values[0], new Grid(values));
			ix += count + 1;
		}
    
		return true;
	}
    /// <summary>
    /// Adds (x,y) as a gate only if it is open, is not already a gate, and has an open square of
    /// radius iteration-1 around it that holds no gate and stays inside the grid. For iteration 13
    /// that square is 25x25.
    /// </summary>
    void FindGate(List<int> point_candidates, int x, int y, int iteration, bool test_connection = false)
    {
        // 0. 해당 위치가 장애물로 막혀있지는 않은지 확인
        if (!PF.IsOpenPlace(x, y))
            return;

        // 테스트할 대상이 선택된 게이트 대상에 이미 포함되어 있는지 확인
        int hash_xy = Grid.CreateHashCode(x, y);
        // Returning early here keeps the candidate list free of duplicates.
        if (point_candidates.Contains(hash_xy))
            return;

        // 주변이 이미 모두 다른 게이트로 연결되어 있으면 스킵
        int count = 0;
        // With test_connection set, the cell is skipped when every cell in its square of radius
        // iteration can already see some gate. For iteration 3 that takes all 7x7 = 49 cells.
        if (test_connection)
        {
            for (int zt = -iteration; zt <= iteration; zt++)
            {
                for (int xt = -iteration; xt <= iteration; xt++)
                {
                    Vector3 pos = new Vector3(x + xt + 0.5f, 0, y + zt + 0.5f);
                    foreach (int hash in point_candidates)
                    {
                        Vector3 pos_test = Grid.ComputePosition(hash);
                        if (!IsOpenGridRoute(pos, pos_test))
                            continue;

                        count++;
                        // One visible gate is enough to count a cell, so the scan stops at the
                        // first one.
                        break;
                    }
                }
            }

            if (count >= ((iteration * 2) + 1) * ((iteration * 2) + 1))
            {
                return;
            }
        }
        
        // 1. 해당 위치의 게이트 주변 4각지역에 이미 게이트가 설치되었는지 확인
        int iter_inner = (iteration - 1);
        // Anything in the inner square that is out of bounds, blocked, or already a gate makes
        // count non-zero, and then no gate is placed.
        count = 0;

        for (int zt = -iter_inner; zt <= iter_inner; zt++)
        {
            for (int xt = -iter_inner; xt <= iter_inner; xt++)
            {
                if (y + zt < 0 || y + zt >= PF.GridHeight)
                {
                    count++;
                    continue;
                }

                if (x + xt < 0 || x + xt >= PF.GridWidth)
                {
                    count++;
                    continue;
                }

                if (!PF.IsOpenPlace(x + xt, y + zt))    // 애초에 오픈 게이트가 아니면 카운트
                {
                    count++;
                    continue;
                }

                if (point_candidates.Contains(Grid.CreateHashCode(x + xt, y + zt)))
                {
                    count++;
                    continue;
                }
            }
        }

        // 이미 게이트가 설치되어 있을 경우 return
        if (count <= 0 && !point_candidates.Contains(hash_xy))
            point_candidates.Add(hash_xy);
    }

    /// <summary>
    /// Adds (x,y) as a bridge gate when two nearby gates cannot see each other, both can see (x,y),
    /// and no third gate sees them both. Each call adds at most one gate.
    /// </summary>
    void ConnectBrokenGate(List<int> point_candidates, List<int> point_candidates_new, int x, int y)
    {
        // 1. 2x2 타일이 모두 막혀있으면 무시
        if (!PF.IsOpenPlace(x, y))
            return;
        
        // 테스트할 대상이 선택된 게이트 대상에 이미 포함되어 있는지 확인
        int hash_xy = Grid.CreateHashCode(x, y);
        if (point_candidates.Contains(hash_xy))
            return;

        // These four checks skip any cell where two neighbouring sides, such as left and below,
        // are both blocked. For example, a cell with open left and right sides passes all four.
        if (!(IsOpenPlace(x - 1, y) || IsOpenPlace(x, y - 1)))
            return;
        if (!(IsOpenPlace(x, y - 1) || IsOpenPlace(x + 1, y)))
            return;
        if (!(IsOpenPlace(x + 1, y) || IsOpenPlace(x, y + 1)))
            return;
        if (!(IsOpenPlace(x, y + 1) || IsOpenPlace(x - 1, y)))
            return;

        Vector3 pos = new Vector3(x + 0.5f, 0, y + 0.5f);
        Vector3 pos_next;
        List<int> open_node = new List<int>();
        
        // 너무 멀리있는 게이트는 연결할 필요가 없음
        foreach (int hash in point_candidates)
        {
            pos_next = Grid.ComputePosition(hash);
            // Only gates within 15 units that have a clear grid route to (x,y) are considered.
            if ((pos - pos_next).magnitude > 15)
                continue;

            if(!IsOpenGridRoute(pos, pos_next))
                continue;
            
            open_node.Add(hash);
        }

        for (int i = 0; i < open_node.Count; i++)
        {
            // 이미 잇는 ndoe 라면
            //   node A - B - C 의 연결상황에서
            //   설치하려는 것이 node B 라면 open_node 에서 B 는 이미 제외되어 있겠지
            if (point_candidates_new.Contains(open_node[i]))
                continue;

            pos = Grid.ComputePosition(open_node[i]);

            for (int j = i + 1; j < open_node.Count; j++)
            {
                if (open_node[i] == open_node[j])
                    continue;

                // 이미 잇는 ndoe 라면
                //   node A - B - C 의 연결상황에서
                //   설치하려는 것이 node B 라면 open_node 에서 B 는 이미 제외되어 있겠지
                if (point_candidates_new.Contains(open_node[j]))
                    continue;

                pos_next = Grid.ComputePosition(open_node[j]);
                if ((pos - pos_next).magnitude > 15)
                    continue;

                // A pair that can already see each other needs no bridge.
                if (IsOpenGridRoute(pos, pos_next))
                    continue;

                // If a third gate in open_node sees both ends of the pair, the pair is already
                // linked through it.
                bool fail = false;
                foreach (int hash in open_node)
                {
                    if (hash == open_node[i] || hash == open_node[j])
                        continue;

                    Vector3 v = Grid.ComputePosition(hash);
                    if(IsOpenGridRoute(pos, v) 
                        && IsOpenGridRoute(pos_next, v))
                    {
                        fail = true;
                        break;
                    }
                }

                if (fail)
                    continue;
                
                // The new gate also goes into point_candidates_new, so later calls in the same
                // pass skip pairs that involve it.
                point_candidates.Add(hash_xy);
                point_candidates_new.Add(hash_xy);
                return;
            }
        }
    }
    
    /// <summary>
    /// Adds (x,y) as a gate when it is open and sees no existing gate. Cells are scanned in order,
    /// so a newly added gate covers the cells scanned after it.
    /// </summary>
    void FindMissingGate(List<int> point_candidates, int x, int y)
    {        
        // 1. 비어진 공간 근처에 다른 게이트가 존재할 경우 그게 중아니면 무시
        if (!PF.IsOpenPlace(x, y))
            return;
        
        // 테스트할 대상이 선택된 게이트 대상에 이미 포함되어 있는지 확인
        int hash_xy = Grid.CreateHashCode(x, y);
        if (point_candidates.Contains(hash_xy))
            return;
        
        Vector3 pos = new Vector3(x + 0.5f, 0, y + 0.5f);
        foreach (int gate in point_candidates)
        {
            // 자기실링등 이미 있는 인덱스라면
            if (hash_xy == gate)
                continue;

            Vector3 posOther = Grid.ComputePosition(gate);
            if (IsOpenGridRoute(pos, posOther))
            {
                return;
            }
        }
        
        // 2. 다른 게이트와 연결되지 않은 위치라면 게이트 설치
        point_candidates.Add(hash_xy);
    }

    /// <summary>
    /// Step 1 drops every gate whose full 3x3 block, itself included, is made of gates. Removal
    /// happens after the scan, so neighbouring gates in such a block can all go. Step 3 then drops
    /// gates whose reach is a subset of another gate's reach.
    /// </summary>
    void RemoveOverlappedGate(List<int> point_candidates)
    {
        // 1. 차지할 수 없는 공간에 게이트가 커버하는 X*X 공간이 모두 차있다면 제거 대상
        List<int> remove_candidates = new List<int>();
        foreach (int gate in point_candidates)
        {
            int x = Grid.ComputeX(gate);
            int y = Grid.ComputeY(gate);

            bool not_covered = true;
            for (int h = -1; h <= 1; h++)
            {
                for (int w = -1; w <= 1; w++)
                {
                    int hash = Grid.CreateHashCode(x + w, y + h);

                    if (!point_candidates.Contains(hash))
                    {
                        not_covered = false;
                        break;
                    }
                }

                if (!not_covered)
                    break;
            }

            if (not_covered)
            {
                remove_candidates.Add(gate);
            }
        }
        foreach (int remove_candidate in remove_candidates)
        {
            point_candidates.Remove(remove_candidate);
        }

        // 2. 겹치는 커버리지가 있다면 제거
        Dictionary<int, List<int>> dict_coverage = new Dictionary<int, List<int>>();

        // A gate's coverage is each cell within GateCoverage that has a clear grid route to it,
        // not counting its own cell.
        for (int i = 0; i < point_candidates.Count; i++)
        {
            int x = Grid.ComputeX(point_candidates[i]);
            int y = Grid.ComputeY(point_candidates[i]);
            
            List<int> coverage = new List<int>();
            
            for (int zt = -GateCoverage; zt <= GateCoverage; zt++)
            {
                int z = y + zt;
                if (z < 0 || z >= PF.GridHeight)
                    continue;

                for (int xt = -GateCoverage; xt <= GateCoverage; xt++)
                {
                    int xx = x + xt;
                    if (xx < 0 || xx >= PF.GridWidth)
                        continue;

                    if (xx == x && z == y)
                        continue;

                    Vector3 center = new Vector3(xx + 0.5f, 0, z + 0.5f);
                    Vector3 outer = new Vector3(x + 0.5f, 0, y + 0.5f);

                    if (!IsOpenGridRoute(center, outer))
                        continue;

                    coverage.Add(Grid.CreateHashCode(xx, z));
                }
            }

            dict_coverage.Add(point_candidates[i], coverage);
        }

        List<int> remover = new List<int>();

        // 3-1. 다른 게이트의 커버리지에서 완전히 커버되는 게이트 대상
        for (int t = 0; t < point_candidates.Count; t++)
        {
            if (remover.Contains(point_candidates[t]))
                continue;

            List<int> coveredMe = dict_coverage[point_candidates[t]];

            for (int c = 0; c < point_candidates.Count; c++)
            {
                if (t == c)
                    continue;

                if (remover.Contains(point_candidates[c]))
                    continue;

                bool cover = true;
                List<int> coveredOther = dict_coverage[point_candidates[c]];
                foreach (int key in coveredOther)
                {
                    if (coveredMe.Contains(key))
                        continue;

                    cover = false;
                    break;
                }

                if (cover)
                    remover.Add(point_candidates[c]);
            }
        }

        foreach (int rm in remover)
            point_candidates.Remove(rm);
    }

    /// <summary>
    /// Builds the gate data unless a matching export is given. When Import succeeds, none of the
    /// generation below runs.
    /// </summary>
    public void SetGridInfo(int GridSizeX, int GridSizeZ, GridPathFinding.GridInfo[] gridinfo, ExportingGate exported = null)
	{
		PF.SetGridInfo(GridSizeX, GridSizeZ, gridinfo);

		// Serialize 된것이 있을 때만 이를 써야 한다.
		if (!Import(exported))
		{

        List<int> point_candidates = new List<int>();
        List<int> new_point_candidates = new List<int>();

        ///////// 진행 시작 //////////

        // GridWay 초기화
        int iteration_max = 13;
        int iteration_min = 2;
        // Gates are placed on grid strides of 13, 11, 9, 7, 5 and 3, largest first. The connection
        // test runs only for strides 5 and 3, and the loop stops after 3 because 1 is below
        // iteration_min.
        for (int iteration = iteration_max; iteration >= iteration_min; iteration -= 2)
        {
            // 1. 3칸 옆에 두고 안되면 5칸 옆에 두는 원리
            //    5칸 옆에 두게 되었을 떄는 경로 상의 2 tile 짜리 좁은 경로의 게이트 셋 검색에도 필요하게 되서 추가하게 되었다.
            for (int z = iteration; z < GridSizeZ; z += iteration)
            {
                for (int x = iteration; x < GridSizeX; x += iteration)
                {
                    FindGate(point_candidates, x, z, iteration, iteration <= 5);
                }
            }
            
            new_point_candidates.Clear();
        }


        // Three rounds, each filling cells no gate can see, pruning redundant gates, then bridging
        // gates that cannot see each other.
        for (int refind = 0; refind < 3; refind++)
        {
            for (int y = 0; y < GridSizeZ; y++)
            {
                for (int x = 0; x < GridSizeX; x++)
                {
                    FindMissingGate(point_candidates, x, y);
                }
            }

            RemoveOverlappedGate(point_candidates);

            new_point_candidates.Clear();
            for (int y = 0; y < GridSizeZ; y++)
            {
                for (int x = 0; x < GridSizeX; x++)
                {
                    ConnectBrokenGate(point_candidates, new_point_candidates, x, y);
                }
            }
        }

		///////// 기본 진행 완료 //////////
        point_candidates.Sort((int a, int b) =>
        {
            int ax = Grid.ComputeX(a);
            int ay = Grid.ComputeY(a);

            int bx = Grid.ComputeX(b);
            int by = Grid.ComputeY(b);

            return (Mathf.Sqrt(ax * ax + ay * ay).CompareTo(Mathf.Sqrt(bx * bx + by * by)));
        });

        int adjacentGateCount = 0;
        m_HashSetGate.Clear();
        for (int i = 0; i < point_candidates.Count; i++)
        {
            m_HashSetGate.Add(point_candidates[i]);
        }
        
        m_HashGridAdjacentGate.Clear();
        // For each cell, collects gates within GateCoverage on both axes that have a clear grid
        // route to it. A gate's own cell is skipped, so a gate lists only other gates. The cost
        // grows with the number of cells times the number of gates.
        for (int y = 0; y < GridSizeZ; y++)
        {
            for (int x = 0; x < GridSizeX; x++)
            {
                Grid g = new Grid(x, y);
                
                for (int i = 0; i < point_candidates.Count; i++)
                {
                    int x2 = Grid.ComputeX(point_candidates[i]);
                    int y2 = Grid.ComputeY(point_candidates[i]);

                    if (x == x2 && y == y2)
                        continue;

                    if (Mathf.Abs(y - y2) > GateCoverage || Mathf.Abs(x - x2) > GateCoverage)
                        continue;

                    Vector3 pos = new Vector3(x + 0.5f, 0, y + 0.5f);
                    Vector3 pos2 = new Vector3(x2 + 0.5f, 0, y2 + 0.5f);

                    if (!IsOpenGridRoute(pos, pos2))
                        continue;

                    g.HashSetAdjacentGate.Add(Grid.CreateHashCode(x2, y2));
                }

                adjacentGateCount += g.HashSetAdjacentGate.Count;

                if (g.HashSetAdjacentGate.Count > 0)
                    m_HashGridAdjacentGate.Add(g.hash, g);
            }
        }
        // A rough memory estimate: four bytes per adjacency entry and per gate, converted to MB.
        Debug.Log("GatePathFinding.SetGridInfo consumes : " 
            + ((adjacentGateCount * sizeof(int) + sizeof(int) + m_HashSetGate.Count * sizeof(int)) / 1024 / 1024f) + "MB");
		}
    }

    public int GetGateCount()
    {        
        return m_HashSetGate.Count;
    }

    /// <summary>
    /// Grid hashes keep y in the upper 16 bits and x in the lower 16, so x must lie in 0..65535.
    /// For example, x=3 and y=2 give 131075, which ComputeX and ComputeY split back into 3 and 2.
    /// </summary>
    const int HashShiftY = 16;

    #region sorted gate find
    /// <summary>
    /// Gates visited by the current search, cleared in StartFind, so each gate joins at most one
    /// route per search.
    /// </summary>
    HashSet<int> m_GatePicked = new HashSet<int>();
    void PickGate(int gate)
    {
        m_GatePicked.Add(gate);
    }
    
    bool IsPickedGate(int gate)
    {
        return m_GatePicked.Contains(gate);
    }

    /// <summary>
    /// Euclidean distance between two cells, in cell units.
    /// </summary>
    float GetGridHashDistance(int gate1, int gate2)
    {
        int x1 = Grid.ComputeX(gate1);
        int y1 = Grid.ComputeY(gate1);

        int x2 = Grid.ComputeX(gate2);
        int y2 = Grid.ComputeY(gate2);

        return Mathf.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
    }

    /// <summary>
    /// Runs once per search. With no gates it returns without setting m_IsInitialized, so every
    /// UpdateFind call tries it again.
    /// </summary>
    void StartFind()
    {
        if (m_HashSetGate == null || m_HashSetGate.Count <= 0 || m_IsInitialized)
            return;

        m_IsInitialized = true;

        // A clear straight line gives a finished two-point route at once, and the vector path is
        // filled here as well.
        if (CheckDirectCourse && PF.IsOpenRoute(m_FindingStartPosition, m_FindingFinishPosition))
        {
            m_IsValidPathFinding = true;
            m_IsPathFound = true;
            m_PathFound.Clear();
            m_PathFound.Add(m_FindingStartGridHash);
            m_PathFound.Add(m_FindingFinishGridHash);
            m_PathFoundDistance = (m_FindingStartPosition - m_FindingFinishPosition).magnitude;

            // 이미 경로 검색 결과로 바로 얻어낼수 있으면 그 리스트에 바로 추가해놓자.
            m_IsVectorPathCreated = true;
            m_PathVectorFound = new List<Vector3>();
            m_PathVectorFound.Add(m_FindingStartPosition);
            m_PathVectorFound.Add(m_FindingFinishPosition);
            return;
        }
        
        m_GatePicked.Clear();

        int x1 = (int)m_FindingStartPosition.x;
        int y1 = (int)m_FindingStartPosition.z;
        int x2 = (int)m_FindingFinishPosition.x;
        int y2 = (int)m_FindingFinishPosition.z;
        
        m_IsPathFound = false;
        m_PathFoundDistance = float.MaxValue;
        m_IsVectorPathCreated = false;

        // The frontier starts as one route holding only the start cell. The adjacency table then
        // gives the gates visible from that cell.
        m_ListPath.Clear();
        var node = new PathFinding();
        node.route_gate.Add(m_FindingStartGridHash);
        m_ListPath.Add(node);

        ////////// 유효성 체크 //////////

        if (x1 < 0 || y1 < 0 || x1 >= PF.GridWidth || y1 >= PF.GridHeight)
        {
            m_IsValidPathFinding = false;
        }
        else if (x2 < 0 || y2 < 0 || x2 >= PF.GridWidth || y2 >= PF.GridHeight)
        {
            m_IsValidPathFinding = false;
        }
        else if (m_FindingFinishGridObject == null)
        {
            // 도착 위치 주변에 게이트가 없을 경우
            m_IsValidPathFinding = false;
        }
        else if(!PF.IsOpenPlace(m_FindingStartPosition) || !PF.IsOpenPlace(m_FindingFinishPosition))
        {
            m_IsValidPathFinding = false;
        }        
        else
        {
            m_IsValidPathFinding = true;
        }

        // An invalid search is closed with an empty route, but UpdateFind still returns false
        // because m_IsValidPathFinding is false.
        if (!m_IsValidPathFinding)
        {
            // 자리 점유 등으로 불가능할 경우
            CloseRoute(null, 0);
        }

        m_ProceedTickCount = 0;
    }

    /// <summary>
    /// A null route, or one with a single entry, records "no route" with an empty vector path.
    /// Otherwise the route is kept only if it is shorter, and this takes over the caller's list and
    /// appends the finish cell.
    /// </summary>
    void CloseRoute(List<int> route_gate, float distance)
    {
        m_IsPathFound = true;

        if (route_gate == null || route_gate.Count <= 1)
        {
            // 루트 없음
            m_PathFoundDistance = distance;
            m_PathFound.Clear();
            
            m_IsVectorPathCreated = true;
            m_PathVectorFound = new List<Vector3>();
        }
        else if(distance < m_PathFoundDistance)
        {
            m_PathFound = route_gate;
            m_PathFound.Add(m_FindingFinishGridHash);
            m_PathFoundDistance = distance;
        }
    }
    
    /// <summary>
    /// Marks the gate visited before anything else, so only the first route to reach a gate
    /// continues. If the finish cell can see the gate, the route is closed with its length plus the
    /// straight distance from gate to finish.
    /// </summary>
    bool CheckRoute(int gate, PathFinding pf, ref List<PathFinding> toAdd)
    {
        // 이미 파인딩 중에 방문한 곳은 무시.
        if (IsPickedGate(gate))
            return false;

        m_ProceedTickCount++;

        PickGate(gate);
        PathFinding next = pf.CreateNode(gate);

        if (m_FindingFinishGridObject.HashSetAdjacentGate.Contains(gate))
        {
            float final_distance = next.distance + GetGridHashDistance(next.route_gate[next.route_gate.Count - 1], m_FindingFinishGridHash);
            CloseRoute(next.route_gate, final_distance);

            return true;
        }
        
        toAdd.Add(next);
        return false;
    }

    /// <summary>
    /// Expands one frontier layer per call. It returns true once a route is closed, including the
    /// "no route" case when the frontier runs empty; in that case GetFoundPath returns an empty
    /// list.
    /// </summary>
    public bool UpdateFind()
    {
        if (!m_IsInitialized)
        {
            StartFind();
        }

        if (!m_IsValidPathFinding)
        {
            return false;
        }

        if(m_IsPathFound)
        {
            return true;
        }

        List<PathFinding> addToNextTickList = new List<PathFinding>();
        
        // 현재 Tick list 에 넣은 gate 순서대로 검색 시작
        foreach (PathFinding pf in m_ListPath)
        {
            // Expansion continues from the last cell of each partial route.
            int gate = pf.route_gate[pf.route_gate.Count - 1];
            
            // 팔방에 있는 gate 테스트
            if (m_HashGridAdjacentGate.ContainsKey(gate))
            {
                Grid g = m_HashGridAdjacentGate[gate];
                foreach (int gateadjacent in g.HashSetAdjacentGate)
                {
                    // 게이트가 찾아지면 확인해 볼 필요도 없음.
                    if(CheckRoute(gateadjacent, pf, ref addToNextTickList))
                    {
                        // 가는 최선 루트를 찾아낸 경우
                        break;
                    }
                }
            } // 해당 그리드 오브젝트가 있는지 없음.

            if (m_IsPathFound)
                break;
        }

        if(!m_IsPathFound)
        {
			m_ListPath = addToNextTickList;
			if (addToNextTickList.Count <= 0)
			{
                // 다음 tick list 가 없을 경우
                CloseRoute(null, 0);
			}
			else
			{
				// The next layer is sorted by each route's straight distance to the finish, so
				// routes ending closer are expanded first and are more likely to give the first
				// hit.
				m_ListPath.Sort
					((PathFinding a, PathFinding b) =>
						{
							int ag = a.route_gate[a.route_gate.Count - 1];
							float ag_d = GetGridHashDistance(m_FindingFinishGridHash, ag);
							int bg = b.route_gate[b.route_gate.Count - 1];
							float bg_d = GetGridHashDistance(m_FindingFinishGridHash, bg);
							
							return (ag_d.CompareTo(bg_d));
						}
				);
			}
        }
               
        return m_IsPathFound;
    }

    /// <summary>
    /// Every call restarts the search, even when the position is unchanged.
    /// </summary>
    public void SetStartPosition(Vector3 pos)
    {
        m_FindingStartPosition = pos;

        int x = (int)m_FindingStartPosition.x;
        int y = (int)m_FindingStartPosition.z;

        m_FindingStartGridHash = Grid.CreateHashCode(x, y);

        m_IsInitialized = false;
    }


    /// <summary>
    /// A move of under 0.1 units (sqrMagnitude below 0.01) is ignored and does not restart the
    /// search. The lookup reads the adjacency table, so call this after SetGridInfo.
    /// </summary>
    public void SetFinishPosition(Vector3 pos)
    {        
        if ((m_FindingFinishPosition - pos).sqrMagnitude < 0.01f)
            return;

        m_FindingFinishPosition = pos;

        int x = (int)m_FindingFinishPosition.x;
        int y = (int)m_FindingFinishPosition.z;

        m_FindingFinishGridHash = Grid.CreateHashCode(x, y);
        m_FindingFinishGridObject = m_HashGridAdjacentGate.ContainsKey(m_FindingFinishGridHash) ? m_HashGridAdjacentGate[m_FindingFinishGridHash] : null;

        m_IsInitialized = false;
    }

    /// <summary>
    /// Builds the point list the first time: the start position, the centres of the interior gates,
    /// then the finish position. For example [s,g1,g2,f] becomes [start, centre g1, centre g2,
    /// finish]. It returns null until a route is found.
    /// </summary>
    public List<Vector3> GetFoundPath()
    {
        if (!m_IsVectorPathCreated)
        {
            m_IsVectorPathCreated = true;

            m_PathVectorFound = new List<Vector3>();
            m_PathVectorFound.Add(m_FindingStartPosition);
            
            for (int i = 1; i < m_PathFound.Count - 1; i++)
            {
                m_PathVectorFound.Add(Grid.ComputePosition(m_PathFound[i]));
            }
            
            m_PathVectorFound.Add(m_FindingFinishPosition);
        }
        
        return m_IsPathFound ? m_PathVectorFound : null;
    }
    #endregion

    #region bresenham2d
    public bool IsOpenPlace(Vector3 p1)
    {
        return PF.IsOpenPlace(p1);
    }

    public bool IsOpenPlace(int ix1, int iy1)
    {
        return PF.IsOpenPlace(ix1, iy1);
    }
    
    public bool IsOpenRoute(Vector3 p1, Vector3 p2)
    {
        return PF.IsOpenRoute(p1, p2);
    }
    
    /// <summary>
    /// Truncates both points to their cell corners and checks five parallel lines, one through the
    /// cell centres and one through each corner inset by 0.001. All five must be open, so the route
    /// is clear for a full cell width.
    /// </summary>
    bool IsOpenGridRoute(Vector3 p1, Vector3 p2)
    {
        Vector3 a = new Vector3((int)p1.x, (int)p1.y, (int)p1.z);
        Vector3 b = new Vector3((int)p2.x, (int)p2.y, (int)p2.z);
        
        // 그리드 센터 스팟 체크
        Vector3 min = new Vector3(0.5f, 0, 0.5f);

        if (!IsOpenRoute(a + min, b + min))
            return false;

        min = new Vector3(0.001f, 0, 0.001f);
        
        if (!IsOpenRoute(a + min, b + min))
            return false;

        min = new Vector3(0.999f, 0, 0.001f);
        
        if (!IsOpenRoute(a + min, b + min))
            return false;

        min = new Vector3(0.999f, 0, 0.999f);
        
        if (!IsOpenRoute(a + min, b + min))
            return false;

        min = new Vector3(0.001f, 0, 0.999f);
        
        if (!IsOpenRoute(a + min, b + min))
            return false;

        return true;
    }

    /// <summary>
    /// True when both points truncate to the same x and z cell.
    /// </summary>
    public bool IsEqualGrid(Vector3 p1, Vector3 p2)
    {
        return((int)p1.x == (int)p2.x && (int)p1.z == (int)p2.z);
    }
    #endregion

    #region Grid
    /// <summary>
    /// A cell hash paired with the set of gates visible from that cell.
    /// </summary>
    class Grid
    {
        public int hash;
        public HashSet<int> HashSetAdjacentGate = new HashSet<int>();

        public Grid(int _x, int _y)
        {
            hash = CreateHashCode(_x, _y);
        }

		/// <summary>
		/// values[0] is the cell hash and the rest are its adjacent gates, matching one Import
		/// record without its leading count.
		/// </summary>
		public Grid(int[] values)
		{
			hash = values[0];
			for (int i = 1; i < values.Length; i++)
				HashSetAdjacentGate.Add(values[i]);
		}

        // 상위 16bit : y, 하위 16bit : x
        public static int CreateHashCode(int x, int y)
        {
            return (y << HashShiftY) + x;
        }

        public static int ComputeX(int gate)
        {
            return (gate & 0x0000FFFF);
        }

        public static int ComputeY(int gate)
        {
            return (gate >> HashShiftY);
        }

        public static Vector3 ComputePosition(int gate)
        {
            return new Vector3(ComputeX(gate) + 0.5f, 0, ComputeY(gate) + 0.5f);
        }


    }
    #endregion


    /// <summary>
    /// One partial route: the cells visited so far and the sum of the Euclidean distances between
    /// them.
    /// </summary>
    class PathFinding
    {
        public float distance;
        public List<int> route_gate = new List<int>();

        /// <summary>
        /// Copies the route before adding nextgate, so branches from the same parent never share a
        /// list.
        /// </summary>
        public PathFinding CreateNode(int nextgate)
        {
            float nextdistance = GetGateDistance(route_gate[route_gate.Count - 1], nextgate);

            PathFinding pf = new PathFinding();
            pf.route_gate.AddRange(route_gate);
            pf.route_gate.Add(nextgate);
            pf.distance = distance + nextdistance;
            return pf;
        }

        float GetGateDistance(int gate1, int gate2)
            {
                int ax = Grid.ComputeX(gate1);
                int ay = Grid.ComputeY(gate1);

                int bx = Grid.ComputeX(gate2);
                int by = Grid.ComputeY(gate2);

                return Mathf.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
            }
    }
}
