/*
 * Starts a milkshake teleport when a collider tagged PlayerCollision, not Player, enters the
 * trigger. The timing, scale, force, curve and UnityEvent fields are only stored here, for other
 * code to read.
 */
using UnityEngine;
using UnityEngine.Events;

public class TeleporterEntry : MonoBehaviour {

    #region Constants
    public float m_shrinkDownTime = 1f;
    public float m_shrinkDownScale = 0.1f;
    public float m_growUpTime = 0.3f;
    public float m_subobjectForce = 0.05f;
    #endregion
    #region Properties
    public AnimationCurve m_enterCurve;
    public AnimationCurve m_exitCurve;
    #endregion Proeprties

    #region Unity Methods

    public UnityEvent m_onTeleportStart;
    public UnityEvent m_onTeleportThrow;

    void OnTriggerEnter2D(Collider2D other) 
    {
        if (other.gameObject.tag == "PlayerCollision")
        {
            Debug.Log("Entry!");
            Game.Instance.Milkshake.StartTeleport();
        }
    }
    #endregion Unity Methods
}
