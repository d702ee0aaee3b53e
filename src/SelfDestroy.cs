using UnityEngine;

/// <summary>
/// Destroys its GameObject once the ParticleSystem on it has stopped playing.
/// </summary>
public class SelfDestroy : MonoBehaviour
{
	private ParticleSystem m_particles;

	private void Awake()
	{
		m_particles = GetComponent<ParticleSystem>();
	}

	private void Update()
	{
		if (m_particles == null || !m_particles.isPlaying)
		{
			Destroy(gameObject);
		}
	}
}
