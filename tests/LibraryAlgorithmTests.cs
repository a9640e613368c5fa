using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

// The 001 library's plain classes: no engine objects, no frames.
public class LibraryAlgorithmTests
{
	/// <summary>
	/// Covers each field kind the serializer handles: number, float, string, enum, nested class,
	/// list, array and dictionary.
	/// </summary>
	class SaveData
	{
		public enum Kind { NONE, FAST, SLOW }
		public class Inner { public int level; public string tag; }

		public int id;
		public float speed;
		public string title;
		public Kind kind;
		public Inner inner = new Inner();
		public List<int> items = new List<int>();
		public string[] names;
		public Dictionary<string, int> counts = new Dictionary<string, int>();
	}

	[Fact]
	public void ARSerializeRoundTripsAnObjectThroughJson()
	{
		var saved = new SaveData { id = 7, speed = 2.5f, title = "hero", kind = SaveData.Kind.SLOW, names = new[] { "a", "b" } };
		saved.inner.level = 3;
		saved.inner.tag = "x";
		saved.items.AddRange(new[] { 4, 5 });
		saved.counts["gold"] = 12;
		saved.counts["gem"] = 1;

		// The round trip goes through JSON text, so types that JSON loses, such as enums and
		// floats, must be rebuilt on load.
		string json = MiniJSON.Json.Serialize(ARSerialize.Serialize(saved));
		// Deserialize fills the instance passed by ref.
		object loaded = new SaveData();
		ARSerialize.Deserialize(ref loaded, (Dictionary<string, object>)MiniJSON.Json.Deserialize(json));

		var s = (SaveData)loaded;
		Assert.Equal((7, 2.5f, "hero", SaveData.Kind.SLOW), (s.id, s.speed, s.title, s.kind));
		Assert.Equal((3, "x"), (s.inner.level, s.inner.tag));
		Assert.Equal(new[] { 4, 5 }, s.items);
		Assert.Equal(new[] { "a", "b" }, s.names);
		Assert.Equal(new Dictionary<string, int> { { "gold", 12 }, { "gem", 1 } }, s.counts);
	}

	class Outline
	{
		public class Part { public int level; public List<int> marks; public Dictionary<string, int> tally; public Part sub; }

		public Part[] parts;
		public List<Part> spares = new List<Part>();
		public List<string> words = new List<string>();
		public Dictionary<string, object> extra = new Dictionary<string, object>();
	}

	[Fact]
	public void ARSerializeRoundTripsNullsAndFillsNullNestedFields()
	{
		var part = new Outline.Part { level = 1, marks = new List<int> { 2, 3 }, tally = new Dictionary<string, int> { { "x", 5 } }, sub = new Outline.Part { level = 4 } };
		// The null array element must survive and keep the length at 2.
		var saved = new Outline { parts = new[] { part, null } };
		saved.spares.Add(null);
		saved.words.AddRange(new[] { "a", null });
		saved.extra["gold"] = 12;
		saved.extra["none"] = null;

		string json = MiniJSON.Json.Serialize(ARSerialize.Serialize(saved));
		object loaded = new Outline();
		ARSerialize.Deserialize(ref loaded, (Dictionary<string, object>)MiniJSON.Json.Deserialize(json));

		var s = (Outline)loaded;
		Assert.Equal(2, s.parts.Length);
		Assert.Null(s.parts[1]);
		Assert.Equal((1, 4), (s.parts[0].level, s.parts[0].sub.level));
		Assert.Equal(new[] { 2, 3 }, s.parts[0].marks);
		Assert.Equal(new Dictionary<string, int> { { "x", 5 } }, s.parts[0].tally);
		Assert.Equal(new Outline.Part[] { null }, s.spares);
		Assert.Equal(new[] { "a", null }, s.words);
		// A null dictionary value is dropped: "none" is absent after the round trip, while null
		// list and array entries are kept.
		Assert.Equal(new Dictionary<string, object> { { "gold", 12 } }, s.extra);
	}

	[Fact]
	public void ARCompressionDecompressRestoresGzipData()
	{
		byte[] original = Encoding.UTF8.GetBytes(new string('a', 5000) + "end");
		var packed = new MemoryStream();
		// leaveOpen keeps packed usable, and disposing the GZipStream writes the gzip trailer
		// before ToArray.
		using (var gz = new GZipStream(packed, CompressionLevel.Optimal, true))
			gz.Write(original, 0, original.Length);

		Assert.Equal(original, ARCompression.Decompress(packed.ToArray()));
	}

	// 30 x 20 cells with a wall at x = 15 from z = 0 to 14; the way round is over its end.
	static GridPathFinding.GridInfo[] WalledGrid()
	{
		// Row-major layout: the cell (x, z) sits at z × 30 + x.
		var grid = new GridPathFinding.GridInfo[30 * 20];
		for (int z = 0; z < 20; z++)
			for (int x = 0; x < 30; x++)
				grid[z * 30 + x] = new GridPathFinding.GridInfo { m_Movable = !(x == 15 && z < 15) };
		return grid;
	}

	[Fact]
	public void GridPathFindingTestsCellsAndLinesOnTheGrid()
	{
		var pf = new GridPathFinding();
		pf.SetGridInfo(30, 20, WalledGrid());

		Assert.False(pf.IsOpenPlace(15, 3));
		Assert.True(pf.IsOpenPlace(15, 17));
		Assert.False(pf.IsOpenPlace(-1, 3));
		// x = 30.2 lies past the last column, 29.
		Assert.False(pf.IsOpenPlace(new Vector3(30.2f, 0f, 1f)));
		// 14.9 falls in cell 14, just short of the wall.
		Assert.True(pf.IsOpenPlace(new Vector3(14.9f, 0f, 1f)));

		Assert.True(pf.IsOpenRoute(new Vector3(5.5f, 0f, 5.5f), new Vector3(12.3f, 0f, 18.9f)));
		// Crosses x = 15 at z above 15, past the wall's end.
		Assert.True(pf.IsOpenRoute(new Vector3(14.5f, 0f, 16.5f), new Vector3(16.5f, 0f, 15.2f)));
		Assert.False(pf.IsOpenRoute(new Vector3(5.5f, 0f, 5.5f), new Vector3(25.5f, 0f, 5.5f)));
		// grazes the wall's last cell (15, 14) on the way up
		Assert.False(pf.IsOpenRoute(new Vector3(13.5f, 0f, 12.5f), new Vector3(16.5f, 0f, 15.5f)));
	}

	[Fact]
	public void GatePathFindingFindsAWayRoundTheWall()
	{
		var pf = new GatePathFinding();
		pf.SetGridInfo(30, 20, WalledGrid());
		Assert.True(pf.GetGateCount() > 0);
		Vector3 start = new Vector3(5.5f, 0f, 5.5f), finish = new Vector3(25.5f, 0f, 5.5f);

		pf.SetStartPosition(start);
		pf.SetFinishPosition(finish);
		// The cap of 100 ticks turns a search that never ends into a failure instead of a hang.
		for (int tick = 0; tick < 100 && !pf.UpdateFind(); tick++) { }
		List<Vector3> path = pf.GetFoundPath();

		Assert.True(path.Count >= 3);
		Assert.Equal(start, path[0]);
		Assert.Equal(finish, path[path.Count - 1]);
		for (int i = 1; i < path.Count; i++)
			Assert.True(pf.IsOpenRoute(path[i - 1], path[i]), "leg " + i + " crosses the wall");
		// A point at z ≥ 15 shows the path goes over the wall's end.
		Assert.Contains(path, p => p.z >= 15f);

		// a finish in plain sight is reached straight away
		pf.SetFinishPosition(new Vector3(10.5f, 0f, 12.5f));
		Assert.True(pf.UpdateFind());
		Assert.Equal(new[] { start, new Vector3(10.5f, 0f, 12.5f) }, pf.GetFoundPath());
	}

	[Fact]
	public void ComputeTrackWayFollowsTheRouteAndFindsTheNearestProgress()
	{
		var track = new ComputeTrackWay();
		float progress;
		Vector3 pos, dir, forward, norm;

		// no route yet
		Assert.Equal(0f, track.GetDistance(new Vector3(1f, 0f, 1f), out progress, out forward, out norm));
		Assert.Equal(0f, progress);
		Near(Vector3.forward, forward);

		// A limit of -1 sets no cap: the full route length becomes the last progress.
		track.Reset(-1f);
		track.AddRoute(new[] { new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f) });
		// The 0.1 gap between the routes counts toward length: 10 + 0.1 + 9.9 = 20.
		track.AddRoute(new[] { new Vector3(10f, 0f, 0.1f), new Vector3(10f, 0f, 10f) });
		Assert.Equal(20f, track.GetLastProgress(), 3);
		Near(new Vector3(10f, 0f, 10f), track.GetLastPosition());

		// Progress 15 is 4.9 along the second leg, which starts at z = 0.1, giving z = 5.
		track.ComputePosition(15f, false, out pos, out dir);
		Near(new Vector3(10f, 0f, 5f), pos);
		Near(new Vector3(0f, 0f, 1f), dir);
		track.ComputePosition(4f, false, out pos, out dir);
		Near(new Vector3(4f, 0f, 0f), pos);
		Near(new Vector3(1f, 0f, 0f), dir);

		Assert.Equal(3f, track.GetDistance(new Vector3(4f, 0f, 3f), out progress, out forward, out norm), 3);
		Assert.Equal(4f, progress, 3);
		// The nearest point to (12, 0, 6) is (10, 0, 6), at distance 2 and progress 10 + 0.1 + 5.9
		// = 16.
		Assert.Equal(2f, track.GetDistance(new Vector3(12f, 0f, 6f), out progress, out forward, out norm), 3);
		Assert.Equal(16f, progress, 3);
		Near(new Vector3(0f, 0f, 1f), forward);

		// a limit holds the end short of the route's
		track.Reset(5f);
		track.AddRoute(new[] { new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f) });
		Assert.Equal(5f, track.GetLastProgress());
		Near(new Vector3(5f, 0f, 0f), track.GetLastPosition());
	}

	internal static void Near(Vector3 expected, Vector3 actual)
	{
		// Allows float rounding up to 1e-3 in length.
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + Show(expected) + ", got " + Show(actual));
	}

	static string Show(Vector3 v)
	{
		return "(" + v.x + ", " + v.y + ", " + v.z + ")";
	}
}
