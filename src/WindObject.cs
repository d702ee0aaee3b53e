/*
 * Holds one sound group variation reference, assigned in the Inspector.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WindObject : MonoBehaviour
{
    public SoundGroupVariation m_variation;
}
