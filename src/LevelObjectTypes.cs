/*
 * Inspector-set list of challenge object types, plus a single entry named for errors.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelObjectTypes : MonoBehaviour
{
    [SerializeField]
    public List<LevelChallengeObjectType> m_objectTypes;

    [SerializeField]
    public LevelChallengeObjectType m_errorObjectType;
}
