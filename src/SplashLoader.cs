/*
 * About one second after start, enables the first child's Animator and, unless muted, its
 * AudioSource.
 */
using UnityEngine;

public class SplashLoader : MonoBehaviour
{
    private float m_time = 0.0f;

    void Update()
    {
        // Once m_time passes 1 it stops growing, so the enabling runs only once.
        if (m_time < 1.0f)
        {
            m_time += Time.deltaTime;
            if (m_time > 1.0f)
            {
                transform.GetChild(0).GetComponent<Animator>().enabled = true;
                if (!Game.Instance.Muted)
                {
                    transform.GetChild(0).GetComponent<AudioSource>().enabled = true;
                }
            }
        }
    }
}
