using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a closed outline (either winding) into a mesh. Ear clipping handles any simple polygon;
/// the custom clipper instead treats the outline as a strip whose first half is the top row and
/// whose second half is the bottom row in reverse, and joins point i of one row to point i of the
/// other, which keeps strip UVs straight and copes with a far side that folds over itself.
/// Triangles are emitted clockwise, the front face in Unity.
/// </summary>
public class Triangulator
{
	private Vector2[] m_points;

	public Triangulator(Vector2[] points)
	{
		m_points = points ?? new Vector2[0];
	}

	/// <summary>
	/// colors gives one colour per point (null: every vertex gets color). uvs is the first UV set
	/// (null: the points themselves) and uvs1 the second (null: none).
	/// </summary>
	public Mesh ToMesh(Color color, Color[] colors, Vector2[] uvs, bool customClipper, Vector2[] uvs1)
	{
		Vector3[] vertices = new Vector3[m_points.Length];
		Color[] vertexColors = new Color[m_points.Length];
		for (int index = 0; index < m_points.Length; index++)
		{
			vertices[index] = new Vector3(m_points[index].x, m_points[index].y, 0f);
			vertexColors[index] = (colors != null && index < colors.Length) ? colors[index] : color;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = (customClipper && m_points.Length >= 4 && m_points.Length % 2 == 0) ? TriangulateStrip() : Triangulate();
		mesh.colors = vertexColors;
		mesh.uv = uvs ?? (Vector2[]) m_points.Clone();
		if (uvs1 != null)
		{
			mesh.uv2 = uvs1;
		}

		return mesh;
	}

	private int[] TriangulateStrip()
	{
		List<int> triangles = new List<int>();
		int count = m_points.Length;
		for (int index = 0; index < count / 2 - 1; index++)
		{
			int topLeft = index;
			int topRight = index + 1;
			int bottomRight = count - 2 - index;
			int bottomLeft = count - 1 - index;
			AddClockwise(triangles, topLeft, topRight, bottomRight);
			AddClockwise(triangles, topLeft, bottomRight, bottomLeft);
		}

		return triangles.ToArray();
	}

	private int[] Triangulate()
	{
		List<int> triangles = new List<int>();
		List<int> remaining = new List<int>();
		for (int index = 0; index < m_points.Length; index++)
		{
			remaining.Add(index);
		}

		// Work counter-clockwise, so a convex corner has a positive cross product.
		if (Area() < 0f)
		{
			remaining.Reverse();
		}

		while (remaining.Count > 3)
		{
			int ear = -1;
			for (int index = 0; index < remaining.Count && ear == -1; index++)
			{
				if (IsEar(remaining, index))
				{
					ear = index;
				}
			}

			if (ear == -1)
			{
				// No clean ear (a degenerate or self-touching outline): drop the flattest corner.
				float flattest = float.MaxValue;
				for (int index = 0; index < remaining.Count; index++)
				{
					float cross = Mathf.Abs(Corner(remaining, index));
					if (cross < flattest)
					{
						flattest = cross;
						ear = index;
					}
				}
			}

			int count = remaining.Count;
			AddClockwise(triangles, remaining[(ear + count - 1) % count], remaining[ear], remaining[(ear + 1) % count]);
			remaining.RemoveAt(ear);
		}

		if (remaining.Count == 3)
		{
			AddClockwise(triangles, remaining[0], remaining[1], remaining[2]);
		}

		return triangles.ToArray();
	}

	private float Area()
	{
		float area = 0f;
		for (int index = 0; index < m_points.Length; index++)
		{
			Vector2 a = m_points[index];
			Vector2 b = m_points[(index + 1) % m_points.Length];
			area += a.x * b.y - b.x * a.y;
		}

		return area / 2f;
	}

	private float Corner(List<int> remaining, int index)
	{
		int count = remaining.Count;
		return Cross(m_points[remaining[(index + count - 1) % count]], m_points[remaining[index]], m_points[remaining[(index + 1) % count]]);
	}

	private bool IsEar(List<int> remaining, int index)
	{
		if (Corner(remaining, index) <= 0.0000001f)
		{
			return false;
		}

		int count = remaining.Count;
		Vector2 a = m_points[remaining[(index + count - 1) % count]];
		Vector2 b = m_points[remaining[index]];
		Vector2 c = m_points[remaining[(index + 1) % count]];
		for (int other = 0; other < count; other++)
		{
			if (other == index || other == (index + 1) % count || other == (index + count - 1) % count)
			{
				continue;
			}

			Vector2 p = m_points[remaining[other]];
			if (p == a || p == b || p == c)
			{
				continue;
			}

			if (Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f)
			{
				return false;
			}
		}

		return true;
	}

	private void AddClockwise(List<int> triangles, int a, int b, int c)
	{
		triangles.Add(a);
		if (Cross(m_points[a], m_points[b], m_points[c]) > 0f)
		{
			triangles.Add(c);
			triangles.Add(b);
		}
		else
		{
			triangles.Add(b);
			triangles.Add(c);
		}
	}

	private static float Cross(Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}
}
