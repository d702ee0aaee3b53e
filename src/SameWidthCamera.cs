/*
 * Sets the orthographic half-height so the view is always 10 units wide, and centres non-UI
 * cameras on x = 5.
 */
using UnityEngine;

public class SameWidthCamera : MonoBehaviour
{
    void Start()
    {
        // For a 1080 by 1920 screen, the half-height is 5 / 1080 * 1920, about 8.89.
        GetComponent<Camera>().orthographicSize = 5.0f / Screen.width * Screen.height;
        //Horizontal Centre
        if (gameObject.name != "UI Camera")
        {
            transform.localPosition = new Vector3(5.0f, 0, -10);
        }
    }
}
