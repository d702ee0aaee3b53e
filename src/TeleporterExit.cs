/*
 * Holds just one UnityEvent, whose listeners are set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class TeleporterExit : MonoBehaviour
{
    #region Unity Methods
    public UnityEvent m_onExit;
    #endregion
}
