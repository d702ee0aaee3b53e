using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stretch of a strip with a single group, object type and boost. m_topPoints follow the
/// edges the strip was built from and m_bottomPoints its far side; both run left to right and
/// hold the same number of points.
/// </summary>
public class Island
{
	public int m_group;
	public LevelChallengeObjectType m_objectType;
	public int m_boost = -1;
	public List<Vector2> m_topPoints = new List<Vector2>();
	public List<Vector2> m_bottomPoints = new List<Vector2>();

	/// <summary>
	/// The closed outline: the top row left to right, then the bottom row right to left, so the
	/// first half is the top row and the second half the bottom row.
	/// </summary>
	public Vector2[] GetFullPoints()
	{
		List<Vector2> points = new List<Vector2>(m_topPoints);
		for (int index = m_bottomPoints.Count - 1; index >= 0; index--)
		{
			points.Add(m_bottomPoints[index]);
		}

		return points.ToArray();
	}

	public List<List<Edge>> GetTopEdgeList()
	{
		return new List<List<Edge>> { ToEdges(m_topPoints) };
	}

	public List<List<Edge>> GetBottomEdgeList()
	{
		return new List<List<Edge>> { ToEdges(m_bottomPoints) };
	}

	/// <summary>
	/// The top edge covering x; x beyond either end gives the end edge. The result is a copy.
	/// </summary>
	public Edge GetMatchingTopX(float x)
	{
		return MatchingX(m_topPoints, x);
	}

	public Edge GetMatchingBottomX(float x)
	{
		return MatchingX(m_bottomPoints, x);
	}

	public static List<Edge> ToEdges(List<Vector2> points)
	{
		List<Edge> edges = new List<Edge>();
		for (int index = 0; index < points.Count - 1; index++)
		{
			Edge edge = new Edge();
			edge.a = points[index];
			edge.b = points[index + 1];
			edges.Add(edge);
		}

		return edges;
	}

	private static Edge MatchingX(List<Vector2> points, float x)
	{
		int index = 0;
		while (index < points.Count - 2 && x > points[index + 1].x)
		{
			index++;
		}

		Edge edge = new Edge();
		edge.a = points[index];
		edge.b = points[System.Math.Min(index + 1, points.Count - 1)];
		return edge;
	}
}
