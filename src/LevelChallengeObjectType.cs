using UnityEngine;

/// <summary>
/// The look and behaviour of one kind of bar stretch (plain bar, goal, ice, mud ...). The names
/// "Goal" and "Ice" are special to LevelManager.
/// </summary>
[System.Serializable]
public class LevelChallengeObjectType
{
	public string m_name = string.Empty;
	public bool m_alwaysBuildEdges;
	public Material m_barMaterial;
	public Color m_barColor = Color.white;
	public bool m_noBottomEdge;
	public Material m_barBottomEdgeMaterial;
	public Color m_barBottomEdgeColor = Color.white;
	public Material m_barTopEdgeMaterial;
	public Color m_barTopEdgeColor = Color.white;
	public Material m_barTopMaterial;
	public Color m_barTopColor = Color.white;

	// Instantiated to host the top-top mesh (for example a goal or a physics material zone).
	public GameObject m_gameObject;

	// Extra textured geometry hung under the stretch; 0 means none. The snap amount divides, so it
	// must not be 0.
	public float m_bottomGeometrySize;
	public float m_bottomGeometrySnapAmount = 1f;
	public Material m_bottomGeometryMaterial;

	public Color m_sceneColor = Color.white;
}
