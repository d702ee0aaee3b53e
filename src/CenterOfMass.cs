/*
 * Sets the Rigidbody2D's center of mass from an Inspector offset and shows that point as a gizmo.
 */
using UnityEngine;

public class CenterOfMass : MonoBehaviour
{
    #region Unity Methods

    [SerializeField]
    Vector3 m_position;

    void Start()
    {
        gameObject.GetComponent<Rigidbody2D>().centerOfMass = m_position;    
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Draws in local space, so the sphere sits at the same local offset.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawSphere(m_position, 0.1f);
    }

    #endregion
}
