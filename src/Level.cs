using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level: its bar (an asset whose EdgeCollider2D components, one per group, trace the bar's
/// top surface left to right in bar-local space), its challenges and optional art overrides. It
/// also builds the strips the bar's meshes are made from.
/// </summary>
[System.Serializable]
public class Level
{
	/// <summary>
	/// One quad of a strip under one bar segment (split where the island changes). The top corners
	/// lie on the edges the strip was built from and the bottom corners on its far side.
	/// </summary>
	public class Polygon
	{
		public int group;
		public int boostID = -1;
		public string objectType;
		public bool LeftPoly;
		public bool RightPoly;
		public Vector2 topLeft;
		public Vector2 topRight;
		public Vector2 bottomLeft;
		public Vector2 bottomRight;
	}

	private struct RowPoint
	{
		public Vector2 m_position;
		public Vector2 m_extrude;
		public bool m_key;
	}

	private const float k_epsilon = 0.0001f;

	public List<LevelChallenge> m_challenges = new List<LevelChallenge>();
	public GameObject m_bar;
	public GameObject m_backgroundPrefabOverride;
	public GameObject m_propsPrefabOverride;
	public GameObject m_propsBgPrefabOverride;
	public List<GameObject> m_barAttachments = new List<GameObject>();

	/// <summary>
	/// A group is a bar collider, which is also a movement index.
	/// </summary>
	public int GetGroupCount()
	{
		return m_bar.GetComponents<EdgeCollider2D>().Length;
	}

	/// <summary>
	/// Builds a strip `height` thick along the bar colliders' surface (edges null, one run per
	/// group) or along the given edge runs. A positive height lies below the edges, a negative one
	/// above. Each run is split into islands wherever the challenge's object type or boost jump
	/// changes; challenge -1 gives one plain island per run. Chunkiness jitters the far side by a
	/// fixed function of x, so every pass lines up. followNormals pushes the far side out along the
	/// surface normal (an even thickness on slopes); false pushes it straight down, keeping each
	/// bottom point under its top point.
	/// </summary>
	public GeometryResult CreateGeometry(LevelManager owner, int challenge, List<List<Edge>> edges, float height, float chunkiness, float chunkinessFrequency, bool followNormals = true)
	{
		GeometryResult result = new GeometryResult();
		LevelChallenge data = (challenge >= 0 && challenge < m_challenges.Count) ? m_challenges[challenge] : null;
		List<List<Vector2>> runs = (edges == null) ? GetBarRuns() : GetEdgeRuns(edges);
		bool chunky = chunkiness != 0 && chunkinessFrequency > 0;
		float jitter = chunky ? Mathf.Min(Mathf.Abs(chunkiness), 1f) * 0.3f * height : 0f;

		List<float> splits = new List<float>();
		if (data != null)
		{
			foreach (LevelChallenge.PlacedObject placed in data.m_objects)
			{
				splits.Add(placed.m_start);
				splits.Add(placed.m_end);
			}

			foreach (LevelChallengeBoostJump boost in data.m_boosts)
			{
				splits.Add(boost.m_start);
				splits.Add(boost.m_end);
			}
		}

		for (int group = 0; group < runs.Count; group++)
		{
			List<RowPoint> row = BuildRow(runs[group], splits, chunky ? chunkinessFrequency : 0f, followNormals);
			if (row.Count < 2)
			{
				continue;
			}

			List<Vector2> top = new List<Vector2>();
			List<Vector2> bottom = new List<Vector2>();
			foreach (RowPoint point in row)
			{
				float offset = height + (chunky ? jitter * Noise(point.m_position.x, chunkinessFrequency) : 0f);
				top.Add(point.m_position);
				bottom.Add(point.m_position + point.m_extrude * offset);
			}

			result.m_preIslandTopPoints.Add(top);
			result.m_preIslandBottomPoints.Add(bottom);
			result.m_bottomEdges.Add(Island.ToEdges(bottom));

			int pieces = row.Count - 1;
			int[] types = new int[pieces];
			int[] boosts = new int[pieces];
			for (int index = 0; index < pieces; index++)
			{
				float middle = (top[index].x + top[index + 1].x) / 2f;
				types[index] = TypeAt(data, middle);
				boosts[index] = BoostAt(data, middle);
			}

			Island island = null;
			int islandStart = 0;
			int keyStart = 0;
			for (int index = 0; index < pieces; index++)
			{
				if (index == 0 || types[index] != types[index - 1] || boosts[index] != boosts[index - 1])
				{
					island = new Island();
					island.m_group = group;
					island.m_objectType = owner.ObjectType(types[index]);
					island.m_boost = boosts[index];
					island.m_topPoints.Add(top[index]);
					island.m_bottomPoints.Add(bottom[index]);
					result.m_islands.Add(island);
					if (island.m_boost != -1)
					{
						result.m_boosts.Add(island);
					}

					islandStart = index;
				}

				island.m_topPoints.Add(top[index + 1]);
				island.m_bottomPoints.Add(bottom[index + 1]);

				bool islandEnds = index == pieces - 1 || types[index + 1] != types[index] || boosts[index + 1] != boosts[index];
				if (row[index + 1].m_key || islandEnds)
				{
					Polygon polygon = new Polygon();
					polygon.group = group;
					polygon.boostID = boosts[index];
					polygon.objectType = island.m_objectType.m_name;
					polygon.LeftPoly = keyStart == islandStart;
					polygon.RightPoly = islandEnds;
					polygon.topLeft = top[keyStart];
					polygon.topRight = top[index + 1];
					polygon.bottomLeft = bottom[keyStart];
					polygon.bottomRight = bottom[index + 1];
					result.m_soup.m_polygons.Add(polygon);
					keyStart = index + 1;
				}
			}
		}

		return result;
	}

	private List<List<Vector2>> GetBarRuns()
	{
		List<List<Vector2>> runs = new List<List<Vector2>>();
		foreach (EdgeCollider2D collider in m_bar.GetComponents<EdgeCollider2D>())
		{
			runs.Add(new List<Vector2>(collider.points));
		}

		return runs;
	}

	private static List<List<Vector2>> GetEdgeRuns(List<List<Edge>> edges)
	{
		List<List<Vector2>> runs = new List<List<Vector2>>();
		foreach (List<Edge> run in edges)
		{
			List<Vector2> points = new List<Vector2>();
			for (int index = 0; index < run.Count; index++)
			{
				if (index == 0)
				{
					points.Add(run[index].a);
				}

				points.Add(run[index].b);
			}

			runs.Add(points);
		}

		return runs;
	}

	/// <summary>
	/// The run's points plus the split points (key points, where quads and islands may end) and,
	/// when chunky, a point every 1/frequency in x, each with the direction its far point lies in.
	/// </summary>
	private static List<RowPoint> BuildRow(List<Vector2> run, List<float> splits, float frequency, bool followNormals)
	{
		List<RowPoint> row = new List<RowPoint>();
		for (int index = 0; index < run.Count; index++)
		{
			Vector2 start = run[index];
			row.Add(MakePoint(start, VertexDirection(run, index, followNormals), true));
			if (index == run.Count - 1)
			{
				break;
			}

			Edge edge = new Edge();
			edge.a = start;
			edge.b = run[index + 1];
			float min = Mathf.Min(edge.a.x, edge.b.x) + k_epsilon;
			float max = Mathf.Max(edge.a.x, edge.b.x) - k_epsilon;
			Vector2 direction = followNormals ? SegmentNormal(edge.a, edge.b) : new Vector2(0f, -1f);

			List<RowPoint> inner = new List<RowPoint>();
			foreach (float split in splits)
			{
				AddInner(inner, edge, split, min, max, direction, true);
			}

			if (frequency > 0f && frequency < 100f)
			{
				for (float step = (float) System.Math.Ceiling(min * frequency); step <= max * frequency; step++)
				{
					AddInner(inner, edge, step / frequency, min, max, direction, false);
				}
			}

			inner.Sort((left, right) => Mathf.Abs(left.m_position.x - start.x).CompareTo(Mathf.Abs(right.m_position.x - start.x)));
			row.AddRange(inner);
		}

		return row;
	}

	private static void AddInner(List<RowPoint> inner, Edge edge, float x, float min, float max, Vector2 direction, bool key)
	{
		if (x < min || x > max)
		{
			return;
		}

		foreach (RowPoint point in inner)
		{
			if (Mathf.Abs(point.m_position.x - x) < k_epsilon)
			{
				return;
			}
		}

		inner.Add(MakePoint(edge.LineIntersectionPoint(x), direction, key));
	}

	private static RowPoint MakePoint(Vector2 position, Vector2 extrude, bool key)
	{
		RowPoint point = new RowPoint();
		point.m_position = position;
		point.m_extrude = extrude;
		point.m_key = key;
		return point;
	}

	/// <summary>
	/// Downward normal of a left-to-right segment: (1, 0) gives (0, -1).
	/// </summary>
	private static Vector2 SegmentNormal(Vector2 a, Vector2 b)
	{
		Vector2 direction = b - a;
		if (direction.magnitude < 0.000001f)
		{
			return new Vector2(0f, -1f);
		}

		direction = direction.normalized;
		return new Vector2(direction.y, -direction.x);
	}

	/// <summary>
	/// At a corner the two segment normals are mitred, so the far side keeps its distance from both
	/// segments (capped at twice the height for sharp corners).
	/// </summary>
	private static Vector2 VertexDirection(List<Vector2> run, int index, bool followNormals)
	{
		if (!followNormals || run.Count < 2)
		{
			return new Vector2(0f, -1f);
		}

		if (index == 0)
		{
			return SegmentNormal(run[0], run[1]);
		}

		Vector2 before = SegmentNormal(run[index - 1], run[index]);
		if (index == run.Count - 1)
		{
			return before;
		}

		Vector2 mitre = before + SegmentNormal(run[index], run[index + 1]);
		if (mitre.magnitude < 0.0001f)
		{
			return before;
		}

		mitre = mitre.normalized;
		return mitre / Mathf.Max(Vector2.Dot(mitre, before), 0.5f);
	}

	/// <summary>
	/// A smooth value between -1 and 1 that depends only on x: random heights every 1/frequency
	/// units, joined by straight lines.
	/// </summary>
	private static float Noise(float x, float frequency)
	{
		float scaled = x * frequency;
		float cell = (float) System.Math.Floor(scaled);
		return Mathf.Lerp(Hash(cell), Hash(cell + 1f), scaled - cell);
	}

	private static float Hash(float cell)
	{
		float value = (float) System.Math.Sin(cell * 12.9898f + 78.233f) * 43758.5453f;
		return (value - (float) System.Math.Floor(value)) * 2f - 1f;
	}

	private static int TypeAt(LevelChallenge data, float x)
	{
		int type = 0;
		if (data != null)
		{
			foreach (LevelChallenge.PlacedObject placed in data.m_objects)
			{
				if (x >= Mathf.Min(placed.m_start, placed.m_end) && x <= Mathf.Max(placed.m_start, placed.m_end))
				{
					type = placed.m_objectType;
				}
			}
		}

		return type;
	}

	private static int BoostAt(LevelChallenge data, float x)
	{
		if (data != null)
		{
			for (int index = 0; index < data.m_boosts.Count; index++)
			{
				LevelChallengeBoostJump boost = data.m_boosts[index];
				if (x >= Mathf.Min(boost.m_start, boost.m_end) && x <= Mathf.Max(boost.m_start, boost.m_end))
				{
					return index;
				}
			}
		}

		return -1;
	}
}
