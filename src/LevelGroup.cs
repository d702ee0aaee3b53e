/*
 * Inspector-serialized settings with no behaviour of their own: the component holds a list of
 * per-group records and the group length that maps levels onto them. Each record bundles colours,
 * prefabs, a list of angles, gravity and power factors, and the bar front's material, corner
 * alphas, stripe and decal sizes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the LevelManager object. Every m_levelsPerGroup levels share one look: colours, shake,
/// backgrounds, camera angles, gravity and the bar front's art.
/// </summary>
public class LevelGroup : MonoBehaviour
{
	/// <summary>
	/// Unity needs [System.Serializable] to save and show each entry of m_groups; a new entry
	/// starts from the initializers below, so colours are white, factors and alphas are 1, and the
	/// collections are empty rather than null.
	/// </summary>
	[System.Serializable]
	public class LevelGroupObject
	{
		public Color m_color1 = Color.white;
		public Color m_color2 = Color.white;
		public Color m_color3 = Color.white;
		public Milkshake m_milkshake;
		public GameObject m_backgroundPrefab;
		public GameObject m_propsPrefab;
		public GameObject m_propsBgPrefab;
		public GameObject m_wind;
		public List<float> m_angles = new List<float>();
		public float m_gravityFactor = 1f;
		public float m_powerScale = 1f;

		public Material m_barFrontMaterial;
		public bool m_overrideBarFrontColor;
		public Color m_barFrontColor = Color.white;
		public Color m_barFrontEdgeColor = Color.white;
		public float topLeftCornerAlpha = 1f;
		public float topRightCornerAlpha = 1f;
		public float bottomRightCornerAlpha = 1f;
		public float bottomLeftCornerAlpha = 1f;

		public Material m_stripeMaterial;
		public float m_stripeOffsetV;
		public float m_stripeHeight = 0.1f;

		public GameObject[] m_decals = new GameObject[0];
		public float m_decalHeight = 0.5f;
		public float m_decalVOffset;
		public float m_decalMinPadding = 0.25f;
		public float m_decalWidth = 1f;
		public float m_decalSpacing = 0.5f;
	}

	[SerializeField]
	public List<LevelGroupObject> m_groups = new List<LevelGroupObject>();

	[SerializeField]
	public int m_levelsPerGroup = 5;
}
