/*
 * Holds Inspector-set tuning values for bars, sounds and level objects such as boost pads,
 * springs, teleporters and wind. It runs no logic: Start and Update are empty, and every value
 * sits in a public field for other code to read. Defaults are given only where the fields have
 * initializers. Colors without initializers, curves, prefabs and sound names come only from the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class LevelManagerProperties : MonoBehaviour
{
    #region Fields

    #region Bar

    /// <summary>
    /// Nothing in this class combines or checks these bar values, so any range they need must be
    /// kept by the values entered.
    /// </summary>
    [SerializeField]
    public Color m_goalHighlightBarColor;

    [SerializeField]
    public Color m_goalHighlightBarTopColor;

    [SerializeField]
    public Color m_goalHighlightEdgeColor;

    [SerializeField]
    public float m_goalHighlightGlowTopAlpha;

    [SerializeField]
    public float m_barTopHeight = 0.25f;

    [SerializeField]
    public float m_barTopTopHeight = 0.1f;

    [SerializeField]
    public float m_edgingWidth = 0.015f;

    [SerializeField]
    public float m_barOverhang = 0.25f;

    [SerializeField]
    public float m_chunkinessAmount = 0.5f;

    [SerializeField]
    public float m_chunkinessFrequency = 2f;

    /// <summary>
    /// The three-argument Color constructor sets alpha to 1, so both defaults are opaque reds with
    /// no green or blue.
    /// </summary>
    [SerializeField]
    public Color m_barFrontColor = new Color(0.7764706f, 0f, 0f);

    [SerializeField]
    public Color m_barFrontEdgeColor = new Color(0.9f, 0f, 0f);

    [SerializeField]
    public float m_goalHighlightThickEdgeWidth = 0.04f;

    [SerializeField]
    public float m_goalHighlightGlowHeight = 0.3f;

    [SerializeField]
    public float m_goalHighlightGlowBottomAlpha = 0.5f;

    [SerializeField]
    public float m_barOffsetHugh = -0.415f;

    [SerializeField]
    public float m_barPositionTransitionSpeed = 1f;

    [SerializeField]
    public float m_platformPositionTransitionSpeed = 1f;

    [SerializeField]
    public float m_colliderOffset;

    [SerializeField]
    public AnimationCurve m_barPositionTransition;

    #endregion

    #region Sound

    /// <summary>
    /// These UnityEvents hold listeners assigned in the Inspector, and invoking one runs each of
    /// its listeners.
    /// </summary>
    [SerializeField]
    public UnityEvent m_onMilkshakeSpawn;

    [SerializeField]
    public UnityEvent m_onMilkshakeShatter;

    /// <summary>
    /// Sounds are named by strings rather than asset references, so nothing here notices a
    /// misspelled or renamed sound.
    /// </summary>
    [SerializeField]
    public string m_whooshSoundLightName;

    [SerializeField]
    public string m_whooshSoundMediumName;

    [SerializeField]
    public string m_whooshSoundHeavyName;

    [SerializeField]
    public string m_smashMetalName;

    [SerializeField]
    public string m_smashPlasticName;

    [SerializeField]
    public string m_smashLightGlassName;

    [SerializeField]
    public string m_smashMediumGlassName;

    [SerializeField]
    public string m_smashHeavyGlassName;

    [SerializeField]
    public AnimationCurve m_whooshCurve;

    [SerializeField]
    public string m_pullbackSound;

    [SerializeField]
    public int m_pullbackSoundBits = 20;

    [SerializeField]
    public AnimationCurve m_pullbackPitch;

    [SerializeField]
    public int m_levelForInfinity;

    #endregion

    #region Objects

    [SerializeField]
    public float m_specialObjectMoveAmount = -0.05f;

    #region Boost Pad
    
    /// <summary>
    /// Boost pad settings pair a default height with two curves, a material and three colors that
    /// have no defaults.
    /// </summary>
    [SerializeField]
    public float m_boostHeight = 2f;

    [SerializeField]
    public AnimationCurve m_boostUpCurve;

    [SerializeField]
    public AnimationCurve m_boostReturnCurve;

    [SerializeField]
    public PhysicsMaterial2D m_boostMaterial;

    [SerializeField]
    public Color m_boostPadTopColor;

    [SerializeField]
    public Color m_boostPadBottomColor;

    [SerializeField]
    public Color m_boostPadEdgingColor;

    #endregion

    #region Spring

    [SerializeField]
    public Color m_springBackgroundColor;

    /// <summary>
    /// The four-argument Color makes alpha explicit, giving an opaque light grey.
    /// </summary>
    [SerializeField]
    public Color m_springHighlightColor = new Color(0.85f, 0.85f, 0.85f, 1f);

    /// <summary>
    /// Two prefab variants are kept side by side, the second named for ice.
    /// </summary>
    [SerializeField]
    public GameObject m_boostLightPrefab;

    [SerializeField]
    public GameObject m_boostLightPrefabIce;

    [SerializeField]
    public float m_springDistanceFromEdge = 0.1f;

    [SerializeField]
    public string m_boostSoundName;

    #endregion

    #region Teleporter

    [SerializeField]
    public GameObject m_teleporterEntryPrefab;

    [SerializeField]
    public GameObject m_teleporterExitPrefab;

    /// <summary>
    /// A whole number of frames, defaulting to 5.
    /// </summary>
    [SerializeField]
    public int m_teleporterSmoothFrames = 5;

    #endregion

    #endregion

    #region Other Objects

    [SerializeField]
    public GameObject m_windObject;

    #endregion

    #endregion

    #region Properties
    #endregion

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
