using UnityEngine;

/// <summary>
/// The liquid in the glass. The fill level scales the liquid sprite's height; while the glass tilts
/// further than the fill allows, the liquid drains and DrainedThisFrame is true for that frame.
/// </summary>
public class LiquidPendulum : MonoBehaviour
{
	#region Fields

	[Tooltip("The liquid sprite's transform; none = this object")]
	[SerializeField] private Transform m_liquid = null;
	[SerializeField] private float m_fullHeight = 1.0f;
	[Tooltip("A full glass spills past this tilt in degrees")]
	[SerializeField] private float m_spillAngleFull = 30.0f;
	[Tooltip("An almost empty glass spills past this tilt in degrees")]
	[SerializeField] private float m_spillAngleEmpty = 90.0f;
	[Tooltip("Fill level lost per second while spilling")]
	[SerializeField] private float m_drainSpeed = 0.5f;

	private float m_fillLevel = 1.0f;
	private bool m_drained = false;
	private float m_checkedTime = -1.0f;

	#endregion

	public void SetFillLevel(float level01)
	{
		m_fillLevel = Mathf.Max(0.0f, Mathf.Min(1.0f, level01));

		Transform liquid = m_liquid != null ? m_liquid : transform;
		Vector3 scale = liquid.localScale;
		scale.y = m_fullHeight * m_fillLevel;
		liquid.localScale = scale;
	}

	public bool DrainedThisFrame()
	{
		CheckDrain();
		return m_drained;
	}

	private void Update()
	{
		CheckDrain();
	}

	/// <summary>
	/// Runs once per frame, whichever of Update and DrainedThisFrame comes first.
	/// </summary>
	private void CheckDrain()
	{
		if (m_checkedTime == Time.time) return;
		m_checkedTime = Time.time;

		float tilt = transform.rotation.eulerAngles.z;
		if (tilt > 180.0f) tilt = 360.0f - tilt;

		m_drained = m_fillLevel > 0.0f && tilt > Mathf.Lerp(m_spillAngleEmpty, m_spillAngleFull, m_fillLevel);
		if (m_drained)
		{
			SetFillLevel(m_fillLevel - m_drainSpeed * Time.deltaTime);
		}
	}
}
