using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Plays one-shot sounds by their Master Audio group name.
/// </summary>
public class SFXControl : MonoBehaviour
{
	public void PlaySFXByName(string name)
	{
		MasterAudio.PlaySound(name);
	}
}
