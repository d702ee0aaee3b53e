/*
 * Makes the Escape key, which Unity reports for the Android back button, click this object's
 * Button: on release if m_fireOnUp, otherwise on press.
 */
using UnityEngine;

using UnityEngine.UI;

public class AndroidBackButton : MonoBehaviour
{
	public bool m_fireOnUp = false;

	void Start ()
	{
		
	}
	
	void Update ()
	{
		if((Input.GetKeyUp(KeyCode.Escape) && m_fireOnUp) || (Input.GetKeyDown(KeyCode.Escape) && !m_fireOnUp))
		{
			if (gameObject.GetComponent<Button>() != null)
			{
				gameObject.GetComponent<Button>().onClick.Invoke();
			}
		}
	}
}
