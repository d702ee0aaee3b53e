using UnityEngine;

/// <summary>
/// A line segment from a to b. The intersection helpers treat it as an infinite line, so they also
/// answer outside the segment.
/// </summary>
public struct Edge
{
	public Vector2 a;
	public Vector2 b;

	/// <summary>
	/// The point on the line at x. A vertical line gives (x, a.y).
	/// </summary>
	public Vector2 LineIntersectionPoint(float x)
	{
		if (Mathf.Abs(b.x - a.x) < 0.000001f)
		{
			return new Vector2(x, a.y);
		}

		return a + (b - a) * ((x - a.x) / (b.x - a.x));
	}

	/// <summary>
	/// The point on the line at y. A horizontal line gives (a.x, y).
	/// </summary>
	public Vector2 LineIntersectionPointY(float y)
	{
		if (Mathf.Abs(b.y - a.y) < 0.000001f)
		{
			return new Vector2(a.x, y);
		}

		return a + (b - a) * ((y - a.y) / (b.y - a.y));
	}

	/// <summary>
	/// Where this line crosses the other one. Parallel lines give this line's point at other.a.x.
	/// </summary>
	public Vector2 LineIntersectionPoint(Edge other)
	{
		Vector2 r = b - a;
		Vector2 s = other.b - other.a;
		float denominator = r.x * s.y - r.y * s.x;
		if (Mathf.Abs(denominator) < 0.000001f)
		{
			return LineIntersectionPoint(other.a.x);
		}

		Vector2 diff = other.a - a;
		float t = (diff.x * s.y - diff.y * s.x) / denominator;
		return a + r * t;
	}
}
