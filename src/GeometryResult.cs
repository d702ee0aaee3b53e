using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What Level.CreateGeometry builds: the islands of a strip, the boost islands among them, one
/// quad per bar segment (the soup), the far side as edge runs for the next pass, and each group's
/// whole top and bottom rows.
/// </summary>
public class GeometryResult
{
	public class PolygonSoup
	{
		public List<Level.Polygon> m_polygons = new List<Level.Polygon>();
	}

	public List<Island> m_islands = new List<Island>();
	public List<Island> m_boosts = new List<Island>();
	public PolygonSoup m_soup = new PolygonSoup();
	public List<List<Edge>> m_bottomEdges = new List<List<Edge>>();
	public List<List<Vector2>> m_preIslandTopPoints = new List<List<Vector2>>();
	public List<List<Vector2>> m_preIslandBottomPoints = new List<List<Vector2>>();
}
