/*
 * Holds the sound names and tuning values that gameplay code reads, and turns a speed or wind
 * strength into a volume or pitch. Each getter pairs one curve field with its max field and hands
 * both to Evaluate, which scales the input into the curve's 0 to 1 range. The curve fields start
 * null, so each must be assigned before its getter runs, as the UI prefab builder does through
 * Scene.Set.
 */
using UnityEngine;

/// <summary>
/// Sound names and tuning read by Game and Milkshake. Each Get method evaluates its curve at the
/// input divided by the curve's maximum (the curve is clamped past its ends).
/// </summary>
public class AudioController : MonoBehaviour
{
	#region Sound Names

	public string m_windSoundName = "Wind";

	public string m_slideSoundLightGlass = "SlideGlassLight";
	public string m_slideSoundMediumGlass = "SlideGlassMedium";
	public string m_slideSoundHeavyGlass = "SlideGlassHeavy";
	public string m_slideSoundMetal = "SlideMetal";
	public string m_slideSoundPlastic = "SlidePlastic";
	public string m_gumSound = "SlideGum";

	public string m_hitSoundGlass = "HitGlass";
	public string m_hitSoundPlastic = "HitPlastic";
	public string m_hitSoundMetal = "HitMetal";

	#endregion

	#region Tuning

	public float m_hitPitchLight = 1.2f;
	public float m_hitPitchMedium = 1.0f;
	public float m_hitPitchHeavy = 0.8f;

	[Tooltip("Goal hum volume is multiplied by this each fade step")]
	public float m_goalHumFadeOutSpeed = 0.9f;

	/// <summary>
	/// Each curve here is read with the max field on the next line: speed 5 with
	/// m_maxSlidingVolumeSpeed 10 evaluates m_slidingVolume at 0.5.
	/// </summary>
	[SerializeField] private AnimationCurve m_slidingVolume = null;
	[SerializeField] private float m_maxSlidingVolumeSpeed = 10.0f;
	[SerializeField] private AnimationCurve m_slidingPitch = null;
	[SerializeField] private float m_maxSlidingPitchSpeed = 10.0f;
	[SerializeField] private AnimationCurve m_gumVolume = null;
	[SerializeField] private float m_maxGumSpeed = 5.0f;
	[SerializeField] private AnimationCurve m_verticalVolume = null;
	[SerializeField] private float m_maxVerticalSpeed = 10.0f;
	[SerializeField] private AnimationCurve m_windPitch = null;
	[SerializeField] private float m_maxWindStrength = 10.0f;

	#endregion

	public float GetVolumeForSliding(float speed)
	{
		return Evaluate(m_slidingVolume, speed, m_maxSlidingVolumeSpeed);
	}

	public float GetPitchForSliding(float speed)
	{
		return Evaluate(m_slidingPitch, speed, m_maxSlidingPitchSpeed);
	}

	/// <summary>
	/// Above 0 means the gum sound plays.
	/// </summary>
	public float GetVolumeForGum(float speed)
	{
		return Evaluate(m_gumVolume, speed, m_maxGumSpeed);
	}

	public float GetVerticalVolume(float verticalSpeed)
	{
		return Evaluate(m_verticalVolume, verticalSpeed, m_maxVerticalSpeed);
	}

	public float GetPitchForWind(float windMagnitude)
	{
		return Evaluate(m_windPitch, windMagnitude, m_maxWindStrength);
	}

	private static float Evaluate(AnimationCurve curve, float value, float max)
	{
		// A max of 0 or below reads the curve at 0 rather than dividing by zero. Inputs past max,
		// or negative ones, reach the curve outside 0 to 1 unchanged.
		return curve.Evaluate(max > 0.0f ? value / max : 0.0f);
	}
}
