using UnityEngine;

/// <summary>
/// Sits on a level's bar asset next to its EdgeCollider2D components. Curved bars get no chunky
/// jitter on their geometry.
/// </summary>
public class Bar : MonoBehaviour
{
	public bool m_isCurved;
}
