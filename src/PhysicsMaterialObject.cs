/*
 * Applies a physics material to the milkshake while a Player-tagged collider is inside the
 * trigger. It adds the material on enter and removes it on exit by the index that was returned.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class PhysicsMaterialObject : MonoBehaviour
{
    #region Unity Methods

    private int m_index;

    /// <summary>
    /// Blocks a second add or remove, and is cleared whenever the milkshake is recreated so that
    /// the new milkshake can add again.
    /// </summary>
    private bool m_triggered;

    void Awake()
    {
        Game.OnMilkshakeRecreate += ResetTriggered;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling this object after it is destroyed.
        Game.OnMilkshakeRecreate -= ResetTriggered;
    }

    void ResetTriggered()
    {
        m_triggered = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (m_triggered)
            {
                return;
            }

            m_triggered = true;
            m_index = Game.Instance.Milkshake.AddPhysicsMaterial(m_physicsMaterial);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            if( !m_triggered )
            {
                return;
            }

            m_triggered = false;
            Game.Instance.Milkshake.RemovePhysicsMaterial(m_index);
        }
    }
    #endregion
    #region Properties

    public PhysicsMaterial2D m_physicsMaterial;

    #endregion
}
