/// <summary>
/// A boost pad over the bar-local x range m_start to m_end. The pattern plays one character per
/// quarter second: 'W' down, 'B' rising, 'H' held up, 'R' returning. m_height scales the lift and
/// must not be 0, since the spring code divides by it.
/// </summary>
[System.Serializable]
public class LevelChallengeBoostJump
{
	[System.Serializable]
	public class Pattern
	{
		public string m_pattern = string.Empty;
	}

	public Pattern m_pattern = new Pattern();
	public bool m_wasBoosting;
	public float m_height = 1f;
	public float m_start;
	public float m_end;
}
