using UnityEngine;

/// <summary>
/// How one group (one bar collider) moves during a challenge. An m_time of 0 keeps the group
/// still; otherwise it swings between m_min and m_max on a sine of period 2π·m_time.
/// </summary>
[System.Serializable]
public class LevelChallengeMovement
{
	public float m_time;
	public float m_timeOffset;
	public Vector2 m_min;
	public Vector2 m_max;
	public float m_zOffset;
}
