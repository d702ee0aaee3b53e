/*
 * Builds, animates and scores the bar-shaped level of a Unity scene. LoadLevel is the entry point:
 * it destroys the previous children, runs Level.CreateGeometry repeatedly at different vertical
 * offsets to get top, top-top, edging and boost outlines, and turns them into meshes, edge
 * colliders and kinematic bodies under one "Bar" object with one child per platform group. It then
 * spawns teleporters, foreground props and wind. Update and FixedUpdate read the per-group arrays
 * and per-boost lists that LoadLevel filled: first they slide the bar and lerp platforms into
 * place, then, once LevelMoveFinished is true, they drive sine-wave platform motion and
 * time-pattern boost pads. Perfect runs are kept as a '0'/'1' string indexed by level and saved
 * through SaveManager, and ActiveLevel is only valid after LoadLevel has replaced the initial -1
 * in m_activeLevel.
 */
using System.Collections.Generic;
using UnityEngine;

using DarkTonic.MasterAudio;

using Polygon = Level.Polygon;

public class LevelManager : MonoBehaviour
{
	[SerializeField]
	public List<Level> m_levels;
	public Material m_levelMaterial;
	public Material m_frontMaterial;
	public Material m_goalExtraMaterial;
	/// <summary>
	/// Holds the object types that islands and polygons refer to; ObjectType looks them up by
	/// index, GetObjectType and GetObjectTypeIndex by name.
	/// </summary>
	public LevelObjectTypes m_objectTypesPrefab;
	/// <summary>
	/// Start and LoadLevel overwrite this with the LevelManagerProperties component on the same
	/// object, so an inspector value here is replaced.
	/// </summary>
	public LevelManagerProperties m_properties;

	/// <summary>
	/// Bar slide state set up by LoadLevel when a challenge follows the previous one: Update places
	/// the bar at m_barMoveStart plus the transition curve at m_currentBarMove / m_barMoveTime
	/// times m_barMoveDistance.
	/// </summary>
	private float m_barMoveTime;
	private float m_currentBarMove;
	/// <summary>
	/// Stays -1 until the first LoadLevel; LevelMoveFinished treats -1 as nothing loaded and
	/// returns false.
	/// </summary>
	private int m_activeLevel = -1;
	private int m_activeChallenge = -1;
	/// <summary>
	/// Seconds elapsed in the current platform lerp; LoadLevel zeroes it and Update ends the lerp
	/// once it reaches m_platformPositionTransitionSpeed.
	/// </summary>
	private float m_currentPlatformMove;
	private float m_barMoveStart;
	private float m_barMoveDistance;
	[SerializeField]
	private GameObject m_foregroundPrefab;
	private GameObject m_foreground;
	/// <summary>
	/// Root object named "Bar" that LoadLevel recreates. Its local x is compared with the
	/// challenge's m_barPos to decide whether the slide is done, and its world position is added to
	/// every kinematic MovePosition target.
	/// </summary>
	private GameObject m_barSection;
	/// <summary>
	/// Set by LoadLevel from the vertical extent of the bar and teleporters minus a screen-aspect
	/// margin; m_yOffset becomes the bar's local y and m_yMin shifts the foreground.
	/// </summary>
	private float m_yOffset;
	private float m_yMin;
	/// <summary>
	/// Accumulates fixed time in FixedUpdate, even while paused, and is the shared phase of every
	/// sine movement, used both for bodies in FixedUpdate and visuals in Update so the two stay in
	/// step. m_visualPlatformMove accumulates Update's frame time.
	/// </summary>
	private float m_physicsPlatformMove;
	private float m_visualPlatformMove;
	private Vector3 m_foregroundStart;
	/// <summary>
	/// Both keyed "TopTop " plus the goal island's index and filled by CreateGoalExtras: the first
	/// holds the hidden highlight container, the second its mesh renderers for SetGoalAlpha.
	/// </summary>
	private Dictionary<string, GameObject> m_objectLookup;
	private Dictionary<string, Component[]> m_objectMeshes;
	private Vector2 m_windDirection = Vector2.zero;
	/// <summary>
	/// One entry per EdgeCollider2D on the level's bar, filled by CreateColliders; index i is also
	/// group i and movement i.
	/// </summary>
	private EdgeCollider2D[] m_colliders;
	private Rigidbody2D[] m_rigidBodies;
	/// <summary>
	/// Non-null only while platforms lerp from the old challenge's positions (start) to the new
	/// challenge's (lerp); LevelMoveFinished returns false until Update clears them.
	/// </summary>
	private Vector2[] m_platformLerpTargets;
	private Vector2[] m_platformStartTargets;
	public bool m_showWind;

    public int m_dontDisplayBelow = 125;
    public int m_dontDisplayAbove = 150;

    /// <summary>
    /// Entry and exit objects and their spawn local positions, to which Update adds the sine
    /// offsets. The timing and curve fields below are copied from the entry prefab's
    /// TeleporterEntry component when teleporters spawn.
    /// </summary>
    private GameObject m_teleporterEntryObject;
	private Vector3 m_teleporterEntryStart;
	private float m_teleporterShrinkDownTime;
	private float m_teleporterShrinkDownScale;
	private AnimationCurve m_teleportEnterCurve;
	private AnimationCurve m_teleportExitCurve;
	private float m_teleportGrowUpTime;
	public float m_teleporterSubobjectForce;

	private GameObject m_teleporterExitObject;
	private Vector3 m_teleporterExitStart;
	/// <summary>
	/// Outer index is the boost ID. AddBoost grows m_boosts and m_boostStart together,
	/// AddBoostScaler the scaler pair, AddBoostCollider the body and collider pair, so the outer
	/// lists can differ in count. LoadLevel clears all six before rebuilding.
	/// </summary>
	private List<List<GameObject>> m_boosts = new List<List<GameObject>>();
	private List<List<GameObject>> m_boostScalers = new List<List<GameObject>>();
	private List<List<float>> m_boostScalerFactor = new List<List<float>>();
	private List<List<Vector3>> m_boostStart = new List<List<Vector3>>();
	private List<List<Rigidbody2D>> m_boostRigidBodies = new List<List<Rigidbody2D>>();
	private List<List<EdgeCollider2D>> m_boostColliders = new List<List<EdgeCollider2D>>();
	/// <summary>
	/// One empty object per geometry group, parented to the bar; groups are what platform movement
	/// and boosts move.
	/// </summary>
	private GameObject[] m_groups;
	/// <summary>
	/// Ring buffer of the exit teleporter's per-frame velocity, m_teleporterSmoothFrames long,
	/// written at m_teleporterExitVelocityIndex by Update and averaged by
	/// GetTeleporterExitVelocity.
	/// </summary>
	private Vector3 m_teleporterExitLastFramePos = Vector3.zero;
	private Vector3[] m_teleporterExitPreviousVelocities;
	private int m_teleporterExitVelocityIndex;
	/// <summary>
	/// Index into the challenge's wind list; -1 lets RepickWind accept any entry.
	/// </summary>
	private int m_chosenWindIndex = -1;
	/// <summary>
	/// Set true by LoadLevel for challenge 0 and cleared by a shatter or NotPerfectLevel on any
	/// later challenge; TestForPerfectLevel records it.
	/// </summary>
	private bool m_isLevelPerfect;

	[SerializeField]
	public int m_debugLevel = -1;
	/// <summary>
	/// Character i is '1' when level i has been perfected; levels past the end of the string count
	/// as not perfected.
	/// </summary>
	public string m_perfectLevels = string.Empty;

	public float TeleporterShrinkDownTime
	{
		get
		{
			return m_teleporterShrinkDownTime;
		}
	}

	public float TeleporterShrinkDownScale
	{
		get
		{
			return m_teleporterShrinkDownScale;
		}
	}

    public AnimationCurve TeleporterEntryCurve
    {
        get
        {
            return m_teleportEnterCurve;
        }
    }

	public AnimationCurve TeleporterExitCurve
	{
		get
		{
			return m_teleportExitCurve;
		}
	}

	public float TeleporterGrowUpTime
	{
		get
		{
			return m_teleportGrowUpTime;
		}
	}

	public Level ActiveLevel
	{
		get
		{
			// In infinite mode m_levelForInfinity equals m_activeLevel by the test in
			// IsInfiniteLevel, so both branches read the same entry. A level must be loaded, since
			// m_activeLevel starts at -1.
			if (IsInfiniteLevel())
			{
				return m_levels[m_properties.m_levelForInfinity];
			}
			else
			{
				return m_levels[m_activeLevel];
			}
		}
	}

	public int ActiveLevelIndex
	{
		get
		{
			return m_activeLevel;
		}
	}

	public int ActiveChallengeIndex
	{
		get
		{
			return m_activeChallenge;
		}
	}

    public int GetChallengeCount
    {
        get
        {
            // Counts the active level's challenges, so it carries ActiveLevel's requirement that a
            // level be loaded.
            return ActiveLevel.m_challenges.Count;
        }
    }

	public float YOffset
	{
		get
		{
			return m_yOffset;
		}
	}

	public float YMin
	{
		get
		{
			return m_yMin;
		}
	}
	
	public Vector3 GetForegroundStart()
	{
		return m_foregroundStart;
	}

	public LevelChallengeObjectType ObjectType(int index)
	{
		// Indexes at or past the end map to the error type; GetObjectTypeIndex returns exactly
		// Count for unknown names, so an unknown name resolves to the error type through this
		// method.
		if (index >= m_objectTypesPrefab.m_objectTypes.Count)
		{
			return m_objectTypesPrefab.m_errorObjectType;
		}

		return m_objectTypesPrefab.m_objectTypes[index];
	}

	public LevelChallengeObjectType GetObjectType(string name)
	{
		// Linear search returning the first type with that name, or null; CreateLeftEdge and
		// LoadLevel's edge loops dereference the result directly, so polygon type names must
		// exist.
		foreach (LevelChallengeObjectType type in m_objectTypesPrefab.m_objectTypes)
		{
			if (type.m_name == name)
			{
				return type;
			}
		}

		return null;
	}

	public int GetObjectTypeIndex(string name)
	{
		for (int index = 0; index < m_objectTypesPrefab.m_objectTypes.Count; index++)
		{
			if (m_objectTypesPrefab.m_objectTypes[index].m_name == name)
			{
				return index;
			}
		}
		
		// Returns Count rather than -1 when no type matches; see ObjectType for how that value
		// resolves.
		return m_objectTypesPrefab.m_objectTypes.Count;
	}

	public void PlayTeleporterExit()
	{
		// These three fire UnityEvents on the spawned teleporter components, so they need a
		// challenge with teleporters loaded.
		m_teleporterExitObject.GetComponent<TeleporterExit>().m_onExit.Invoke();
	}

	public void PlayTeleporterEnterStart()
	{
		m_teleporterEntryObject.GetComponent<TeleporterEntry>().m_onTeleportStart.Invoke();
	}

	public void PlayTeleporterEnterThrow()
	{
		m_teleporterEntryObject.GetComponent<TeleporterEntry>().m_onTeleportThrow.Invoke();
	}

	public void SetForegroundX(float x)
	{
		Vector3 pos = m_foreground.transform.localPosition;
		pos.x = x;
		m_foreground.transform.localPosition = pos;
	}

	public void ResetForeground()
	{
		m_foreground.transform.localPosition = m_foregroundStart;
	}

	public void SmoothBackForeground(float factor)
	{
		// Moves a fraction of the way back to m_foregroundStart; e.g. factor 0.25 from x 4 with
		// start 0 lands at 3, and repeated calls ease toward the start without reaching it.
		m_foreground.transform.localPosition += (m_foregroundStart - m_foreground.transform.localPosition) * factor;
	}
	
	public int GetGroupCount()
	{
		LevelGroup groups = gameObject.GetComponent<LevelGroup>();
		return groups.m_groups.Count;
	}

	public int GetGroupDivisor()
	{
		LevelGroup groups = gameObject.GetComponent<LevelGroup>();
		return groups.m_levelsPerGroup;
	}

	public Color GetColor0ForGroup(int group)
	{
		// GetColor0ForGroup returns m_color1, GetColor1ForGroup m_color2 and GetColor2ForGroup
		// m_color3: each accessor number is one below the field number.
		return gameObject.GetComponent<LevelGroup>().m_groups[group].m_color1;
	}

	public Color GetColor1ForGroup(int group)
	{
		return gameObject.GetComponent<LevelGroup>().m_groups[group].m_color2;
	}

	public Color GetColor2ForGroup(int group)
	{
		return gameObject.GetComponent<LevelGroup>().m_groups[group].m_color3;
	}

	public LevelGroup.LevelGroupObject GetLevelGroup(int offset = 0)
	{
		LevelGroup groups = gameObject.GetComponent<LevelGroup>();
		// Integer division picks the group: with 5 levels per group, level 9 and offset 1 give 10
		// / 5 = 2. A key-selected override replaces that, and anything past the end clamps to the
		// last group.
		int group = (ActiveLevelIndex + offset) / groups.m_levelsPerGroup;
		if (m_overrideGroup != -1)
		{
			group = m_overrideGroup;
		}

		if (group >= groups.m_groups.Count)
		{
			group = groups.m_groups.Count - 1;
		}
		return groups.m_groups[group];
	}

	public Milkshake GetMilkshake()
	{
		return GetLevelGroup().m_milkshake;
	}

	public GameObject GetBackgroundPrefab(GameObject defaultBackground)
	{
		// Priority is the per-level override, then the group's prefab, then the caller's default;
		// GetPropsPrefab follows the same order.
		if (ActiveLevel.m_backgroundPrefabOverride != null)
		{
			return ActiveLevel.m_backgroundPrefabOverride;
		}

		if (GetLevelGroup().m_backgroundPrefab != null)
		{
			return GetLevelGroup().m_backgroundPrefab;
		}

		return defaultBackground;
	}

	public void MilkshakeSpawn()
	{
		m_properties.m_onMilkshakeSpawn.Invoke();
	}
	
	public void MilkshakeShatter()
	{
		m_properties.m_onMilkshakeShatter.Invoke();

		// Shattering on challenge 0 never spoils the perfect flag.
		if (m_activeChallenge != 0)
		{
			m_isLevelPerfect = false;
		}
	}

	public void NotPerfectLevel()
	{
		if (m_activeChallenge != 0)
		{
			m_isLevelPerfect = false;
		}
	}

	public Vector2 GetTeleporterExitVelocity()
	{
		// Averages the ring buffer filled in Update; e.g. with 3 frames of (3,0), (6,0) and (0,0)
		// it returns (3,0). The buffer is allocated in Start.
		Vector2 avg = Vector2.zero;
		for (int frame = 0; frame < m_properties.m_teleporterSmoothFrames; frame++)
		{
			avg += new Vector2(m_teleporterExitPreviousVelocities[frame].x, m_teleporterExitPreviousVelocities[frame].y);
		}

		avg /= m_properties.m_teleporterSmoothFrames;
		return avg;
	}

	public bool IsCurrentLevelPerfect()
	{
		return m_isLevelPerfect;
	}

	public string GetPerfectStringForiCloud()
	{
		return m_perfectLevels;
	}

	public string MergePerfects(string data)
	{
		// Merges by character-wise OR after padding both strings to the longer length with '0';
		// e.g. "101" and "01100" become "10100" and "01100", giving "11100", which is stored and
		// returned.
		int maxLength = data.Length;
		if (m_perfectLevels.Length > maxLength)
		{
			maxLength = m_perfectLevels.Length;
		}

		data = data.PadRight(maxLength, '0');
		m_perfectLevels = m_perfectLevels.PadRight(maxLength, '0');

		System.Text.StringBuilder merged = new System.Text.StringBuilder();

		for (int index = 0; index < data.Length; index++)
		{
			if (data[index] == '1' || m_perfectLevels[index] == '1')
			{
				merged.Append('1');
			}
			else
			{
				merged.Append('0');
			}
		}

		m_perfectLevels = merged.ToString();
		return m_perfectLevels;
	}

	public int GetPerfectCount()
	{
		int count = 0;

		foreach (char c in m_perfectLevels)
		{
			if (c == '1')
			{
				count++;
			}
		}

		return count;
	}

	public void TestForPerfectLevel()
	{
		// Pads so index m_activeLevel exists, then sets it: level 4 with "11" becomes "11000",
		// then "11001". The string is saved under "Perfect" and the count reported to the
		// leaderboard only when Social's local user is authenticated.
		if (m_isLevelPerfect)
		{
			m_perfectLevels = m_perfectLevels.PadRight(m_activeLevel + 1, '0');
			System.Text.StringBuilder toSave = new System.Text.StringBuilder(m_perfectLevels);
			toSave[m_activeLevel] = '1';
			m_perfectLevels = toSave.ToString();

			SaveManager.SetString("Perfect", m_perfectLevels);
			Debug.Log("Perfect is " + m_perfectLevels);
			SaveManager.Save(false);

			if (UnityEngine.Social.localUser.authenticated)
			{
				UnityEngine.Social.ReportScore(GetPerfectCount(), "LEADERBOARD_PERFECT_ID", null);
			}
		}
	}

	public void PlaySmash()
	{
		string sfxName = string.Empty;

		// Glass picks a sound by weight, metal and plastic have one each; any other material
		// leaves the name empty and still calls PlaySFXByName.
		switch (GetMilkshake().m_containerMaterial)
		{
		case Milkshake.ContainerMaterial.Glass:
			switch (GetMilkshake().m_weight)
			{
			case Milkshake.Weight.Light:
				sfxName = m_properties.m_smashLightGlassName;
				break;
			case Milkshake.Weight.Medium:
				sfxName = m_properties.m_smashMediumGlassName;
				break;
			case Milkshake.Weight.Heavy:
				sfxName = m_properties.m_smashHeavyGlassName;
				break;
			}
			break;
		case Milkshake.ContainerMaterial.Metal:
			sfxName = m_properties.m_smashMetalName;
			break;
		case Milkshake.ContainerMaterial.Plastic:
			sfxName = m_properties.m_smashPlasticName;
			break;
		}
		
		gameObject.GetComponent<SFXControl>().PlaySFXByName(sfxName);
	}

	public void PlayWhoosh(float amount)
	{
		string sfxName = string.Empty;

		switch (GetMilkshake().m_weight)
		{
		case Milkshake.Weight.Light:
			sfxName = m_properties.m_whooshSoundLightName;
			break;
		case Milkshake.Weight.Medium:
			sfxName = m_properties.m_whooshSoundMediumName;
			break;
		case Milkshake.Weight.Heavy:
			sfxName = m_properties.m_whooshSoundHeavyName;
			break;
		}

		// Volume is m_whooshCurve evaluated at amount.
		MasterAudio.PlaySound(sfxName, m_properties.m_whooshCurve.Evaluate(amount));
	}

	public GameObject GetPropsPrefab(GameObject defaultProps)
	{
		if (ActiveLevel.m_propsPrefabOverride != null)
		{
			return ActiveLevel.m_propsPrefabOverride;
		}

		if (GetLevelGroup().m_propsPrefab != null)
		{
			return GetLevelGroup().m_propsPrefab;
		}

		return defaultProps;
	}

	public Vector2 GetTeleporterEntryPosition()
	{
		return m_teleporterEntryObject.transform.position;
	}

	public Vector2 GetTeleporterExitPosition()
	{
		return m_teleporterExitObject.transform.position;
	}

	public float GetTeleporterExitAngle()
	{
		return ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitAngle;
	}
	
	public void SetColorsNewShake()
	{
		// Loads the next level's group (offset 1) into _Color3.._Color5. SetColors puts the
		// current group into _Color0.._Color2 and, with stomp, also into _Color3.._Color5 so both
		// sets match.
		LevelGroup.LevelGroupObject groupObject = GetLevelGroup(1);

		Shader.SetGlobalColor("_Color3", groupObject.m_color1);
		Shader.SetGlobalColor("_Color4", groupObject.m_color2);
		Shader.SetGlobalColor("_Color5", groupObject.m_color3);
	}

	public void SetColors(bool stomp)
	{
		LevelGroup.LevelGroupObject groupObject = GetLevelGroup(0);

		Shader.SetGlobalColor("_Color0", groupObject.m_color1);
		Shader.SetGlobalColor("_Color1", groupObject.m_color2);
		Shader.SetGlobalColor("_Color2", groupObject.m_color3);

		if (stomp)
		{
			Shader.SetGlobalColor("_Color3", groupObject.m_color1);
			Shader.SetGlobalColor("_Color4", groupObject.m_color2);
			Shader.SetGlobalColor("_Color5", groupObject.m_color3);
		}
	}

	public void Start()
	{
		m_properties = transform.GetComponent<LevelManagerProperties>();
		// The ring buffer length is fixed here from m_teleporterSmoothFrames; Update's modulo and
		// GetTeleporterExitVelocity use the same count.
		m_teleporterExitPreviousVelocities = new Vector3[m_properties.m_teleporterSmoothFrames];
	}

	public bool IsInfiniteLevel()
	{
		return ActiveLevelIndex == m_properties.m_levelForInfinity;
	}

	public void CreateBackgroundProps(GameObject background)
	{
		// The per-level background props override wins, then the group's props; with neither,
		// nothing is created.
		if (ActiveLevel.m_propsBgPrefabOverride != null)
		{
			GameObject props = Instantiate(ActiveLevel.m_propsBgPrefabOverride);
			props.transform.SetParent(background.transform, false);
		}
		else if (GetLevelGroup().m_propsBgPrefab != null)
		{
			GameObject props = Instantiate(GetLevelGroup().m_propsBgPrefab);
			props.transform.SetParent(background.transform, false);
		}
	}

	public float GetCameraAngle()
	{
		if (IsInfiniteLevel())
		{
			return 0;
		}

		// Index is the level number modulo 5 into the group's angle list: level 12 reads entry 2,
		// and a list with two or fewer entries yields 0. The infinite level always gets 0.
		if (GetLevelGroup().m_angles != null && GetLevelGroup().m_angles.Count > ActiveLevelIndex % 5)
		{
			return GetLevelGroup().m_angles[ActiveLevelIndex % 5];
		}

		return 0;
	}

	public void LoadLevel(int level, int challenge)
	{
		// LoadLevel can run before Start, so properties are fetched here too.
		if (m_properties == null)
		{
			m_properties = transform.GetComponent<LevelManagerProperties>();
		}

		Resources.UnloadUnusedAssets();

		// Starting a level at challenge 0 begins a new perfect run.
		if (challenge == 0)
		{
			m_isLevelPerfect = true;
			Debug.Log("Reset perfect level!");
		}

		// True only when reloading challenge 0 of the level already on challenge 0, as
		// RestartLevel can; the wind index is then kept so RepickWind picks a different direction.
		bool noAnim = ActiveLevelIndex == level && ActiveChallengeIndex == 0 && challenge == 0;
		// The boost lists are rebuilt below by AddBoost, AddBoostScaler and AddBoostCollider,
		// which only append.
		m_boosts.Clear();
		m_boostScalers.Clear();
		m_boostScalerFactor.Clear();
		m_boostStart.Clear();
		m_boostRigidBodies.Clear();
		m_boostColliders.Clear();

		Debug.Log("Load level " + level + "," + challenge);
		// Fresh dictionaries are needed because CreateGoalExtras uses Add, which throws on a key
		// already present.
		m_objectLookup = new Dictionary<string, GameObject>();
		m_objectMeshes = new Dictionary<string, Component[]>();

		// Evaluated before m_activeLevel changes, so IsInfiniteLevel describes the previous level.
		// The bar slides only in that infinite mode or when the new challenge directly follows the
		// previous one: 2 to 3 slides, while loading 0, 3 to 1 or 1 to 3 snaps.
		bool noBarMove = !IsInfiniteLevel() &&
		                 (challenge == 0 ||
		                   m_activeChallenge != challenge - 1);

		float barStart = 0f;
		if (!noBarMove)
		{
			// Without a previous bar there is nothing to slide from, so it snaps.
			if (m_barSection == null)
			{
				noBarMove = true;
			}
			else
			{
				barStart = m_barSection.transform.localPosition.x;
			}
		}

		m_currentPlatformMove = 0;

		if (m_activeLevel == level)
		{
			// Same level: record where each group currently sits in the old challenge's sine
			// movement so platforms can lerp from there. m_rigidBodies still holds the previous
			// build's bodies, one per bar collider; groups without movement start at zero.
			m_platformStartTargets = new Vector2[m_rigidBodies.Length];

			for (int index = 0; index < m_rigidBodies.Length; index++)
			{
				if (index >= ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements.Length)
				{
					m_platformStartTargets[index] = Vector2.zero;
					continue;
				}

				LevelChallengeMovement movement = ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements[index];

				if (movement.m_time == 0)
				{
					m_platformStartTargets[index] = Vector2.zero;
				}
				else
				{
					// (sin + 1) / 2 maps the phase to 0..1, then scales into min..max; e.g. min
					// (0,0), max (0,2) and sin 0 give (0,1). Update and FixedUpdate use the same
					// formula.
					m_platformStartTargets[index] = (Mathf.Sin((m_physicsPlatformMove + movement.m_timeOffset) / movement.m_time) + 1) / 2 * (movement.m_max - movement.m_min) + movement.m_min;
				}
			}
		}
		else
		{
			m_platformStartTargets = null;
		}

		for (int index = 0; index < transform.childCount; index++)
		{
			// Destroy is deferred to the end of the frame, so the old children still exist
			// alongside the new ones built below.
			GameObject.Destroy(transform.GetChild(index).gameObject);
		}

		// From here on ActiveLevel, ActiveChallengeIndex and GetLevelGroup refer to the new level
		// and challenge.
		m_activeLevel = level;
		m_activeChallenge = challenge;
		LevelChallenge challengeObject = ActiveLevel.m_challenges[challenge];

		if (m_platformStartTargets != null)
		{
			// Each target is the new challenge's position at a phase
			// m_platformPositionTransitionSpeed seconds ahead, which is the length of the lerp
			// Update runs.
			m_platformLerpTargets = new Vector2[m_rigidBodies.Length];
		
			for (int index = 0; index < m_rigidBodies.Length; index++)
			{
				if (index >= challengeObject.m_movements.Length)
				{
					m_platformLerpTargets[index] = Vector2.zero;
					continue;
				}
			
				LevelChallengeMovement movement = challengeObject.m_movements[index];
			
				if (movement.m_time == 0)
				{
					m_platformLerpTargets[index] = Vector2.zero;
				}
				else
				{
					m_platformLerpTargets[index] = (Mathf.Sin((m_physicsPlatformMove + movement.m_timeOffset + m_properties.m_platformPositionTransitionSpeed) / movement.m_time) + 1) / 2 * (movement.m_max - movement.m_min) + movement.m_min;
				}
			}
		}
		else
		{
			m_platformLerpTargets = null;
		}

		bool positionPlatforms = false;
		if (m_platformStartTargets != null)
		{
			// If every target equals its start no lerp is needed: both arrays are dropped and
			// fixed-position groups are placed directly further down.
			int count = 0;
			for (int index = 0; index < m_platformLerpTargets.Length; index++)
			{
				if (m_platformLerpTargets[index] == m_platformStartTargets[index])
				{
					count++;
				}
			}

			if (count == m_platformLerpTargets.Length)
			{
				m_platformLerpTargets = null;
				m_platformStartTargets = null;

				positionPlatforms = true;
			}
		}

		// Physics2D.gravity is global, so each load resets it to the group's gravity factor times
		// -9.81.
		Physics2D.gravity = new Vector2(0, GetLevelGroup().m_gravityFactor * -9.81f);
		Game.Instance.Camera.transform.rotation = Quaternion.Euler(0f, 0f, GetCameraAngle());

		m_barSection = new GameObject();
		m_barSection.name = "Bar";
		m_barSection.transform.parent = transform;
	
		// Calculate all the points we'll need
		float chunkiness = m_properties.m_chunkinessAmount;
	
		// A curved bar turns chunkiness off for its top geometry.
		if (ActiveLevel.m_bar.GetComponent<Bar>() != null && ActiveLevel.m_bar.GetComponent<Bar>().m_isCurved)
		{
		    chunkiness = 0;
		}

		int groupCount = ActiveLevel.GetGroupCount();
		m_groups = new GameObject[groupCount];
		// Group objects exist before any geometry so every mesh can be parented by group index.
		for (int index = 0; index < groupCount; index++)
		{
			m_groups[index] = new GameObject();
			m_groups[index].transform.SetParent(m_barSection.transform);
			m_groups[index].name = "Group " + index;
		}

		// First pass builds the top strip at m_barTopHeight + m_edgingWidth with chunkiness. Its
		// pre-island outlines, boost islands, polygons and islands feed the front, boost covers,
		// side edges and top meshes below.
		GeometryResult topIslands = ActiveLevel.CreateGeometry(this, challenge, null, m_properties.m_barTopHeight + m_properties.m_edgingWidth, chunkiness, m_properties.m_chunkinessFrequency, true);
		
		CreateBarFront(m_groups, topIslands.m_preIslandTopPoints, topIslands.m_preIslandBottomPoints);
		
		// Calculate the points to create the boost covers
		CreateBoostCovers(m_groups, topIslands.m_boosts, challengeObject.m_boosts);

		// Top-top strip at negative height without chunkiness; its polygon list is read at the
		// same index as topIslands' polygons in the edge loops, so both passes must yield matching
		// polygon lists.
		GeometryResult topTopIslands = ActiveLevel.CreateGeometry(this, challenge, null, -m_properties.m_barTopTopHeight, 0, m_properties.m_chunkinessFrequency, true);

	    int lastLeftGroup = -1;
		int lastLeftBoost = -1;
		for (int index = 0; index < topIslands.m_soup.m_polygons.Count; index++)
		{
			Polygon polygon = topIslands.m_soup.m_polygons[index];
			// Scanning left to right, a left edge is built at the first polygon of each run of
			// equal group and boost ID, and at any LeftPoly whose type sets m_alwaysBuildEdges;
			// groups 0,0,1 give edges at polygons 0 and 2.
			if (polygon.group != lastLeftGroup || (lastLeftBoost != polygon.boostID ||
			    polygon.LeftPoly && GetObjectType(polygon.objectType).m_alwaysBuildEdges))
			{
				// Add BAR LEFT EDGE
				CreateLeftEdge(m_groups[polygon.group], polygon, topTopIslands.m_soup.m_polygons[index], true, polygon.boostID);
				lastLeftGroup = polygon.group;
				lastLeftBoost = polygon.boostID;
			}
		}

		int lastRightGroup = -1;
		int lastRightBoost = -1;
		// Mirror of the loop above from the right end, giving one right edge per run.
		for (int index = topIslands.m_soup.m_polygons.Count - 1; index >= 0 ; index--)
		{
			Polygon polygon = topIslands.m_soup.m_polygons[index];
			if (polygon.group != lastRightGroup || (lastRightBoost != polygon.boostID || polygon.RightPoly && GetObjectType(polygon.objectType).m_alwaysBuildEdges))
			{
				// Add BAR RIGHT EDGE
				CreateRightEdge(m_groups[polygon.group], polygon, topTopIslands.m_soup.m_polygons[index], true, polygon.boostID);
				lastRightGroup = polygon.group;
				lastRightBoost = polygon.boostID;
			}
		}

		// Edging strip hanging below the top strip's bottom edges (negative height), without
		// chunkiness.
		GeometryResult bottomTopIslands = ActiveLevel.CreateGeometry(this, challenge, topIslands.m_bottomEdges, -m_properties.m_edgingWidth, 0, 0, true);
		
		// Per-group counters used only to name the top meshes.
		int[] meshCounts = new int[groupCount];
		
		// ADD ALLOCATIONS TO THE MESH
		for (int index = 0; index < topIslands.m_islands.Count; index++)
		{
			Island island = topIslands.m_islands[index];
			GameObject parent = m_groups[island.m_group];
			GameObject boost = AddPointsAsMesh(parent, "Top " + meshCounts[island.m_group]++ +
			                                           " (" + island.m_objectType.m_name + ")",
				island.GetFullPoints(), island.m_objectType.m_barMaterial,
				island.m_objectType.m_barColor);
			
			// Boosted islands are registered so UpdateBoosts lifts them with the pad.
			if (island.m_boost != -1)
			{
				AddBoost(island.m_boost, boost);
			}
		}

		meshCounts = new int[groupCount];

		// ADD ALLOCATIONS VERT EDGES TO THE MESH
		for (int index = 0; index < bottomTopIslands.m_islands.Count; index++)
		{
			Island island = bottomTopIslands.m_islands[index];
			// Types with m_noBottomEdge skip the strip; z -0.1 puts it in front of the top mesh,
			// and the position is set before AddBoost records it.
			if (!island.m_objectType.m_noBottomEdge)
			{
				GameObject bottomEdge = AddPointsAsMesh(m_groups[island.m_group], "Bottom Edging", island.GetFullPoints(), island.m_objectType.m_barBottomEdgeMaterial, island.m_objectType.m_barBottomEdgeColor);
				
				bottomEdge.transform.localPosition = new Vector3(0, 0, -0.1f);
				
				if (island.m_boost != -1)
				{
					AddBoost(island.m_boost, bottomEdge);
				}
			}
		}

		// ADD TOP TOP MESH
		CreateBarTopTop(m_groups, topTopIslands.m_islands);

		// Edging strip on the top-top strip's bottom edges at positive height; CreateFrontEdging
		// turns it into the top edging meshes.
		GeometryResult topBottomIslands = ActiveLevel.CreateGeometry(this, challenge, topTopIslands.m_bottomEdges, m_properties.m_edgingWidth, 0, 0, true);

		// LEFT AND RIGHT APRON
		CreateFrontEdging(m_groups, topBottomIslands.m_islands);

		// COLLIDERS
		CreateColliders(m_barSection);

		// Goal highlight overlays; CreateColliders has just filled m_colliders and m_rigidBodies.
		CreateGoalExtras(m_groups, topIslands, topTopIslands, topIslands.m_bottomEdges, topTopIslands.m_bottomEdges);

		// Special geometry below the islands
		for (int index = 0; index < topIslands.m_islands.Count; index++)
		{
			Island island = topIslands.m_islands[index];
			// Types with a non-zero bottom geometry size get a textured strip below the island. U
			// is snapped so textures line up: snap 0.5 and top x from 1.2 to 3.9 give uvStart 1.0,
			// uvEnd 4.0, width 2.7 and uvWidth 3.0, so u runs 1.0 to 4.0 across the strip;
			// first-half points get v 0.99, second-half 0.015.
			if (island.m_objectType.m_bottomGeometrySize != 0)
			{
				GeometryResult bottomGeometry = ActiveLevel.CreateGeometry(this, -1, island.GetTopEdgeList(), island.m_objectType.m_bottomGeometrySize, 0, 0, false);
				Vector2[] points = bottomGeometry.m_islands[0].GetFullPoints();
				Vector2[] uvs = new Vector2[points.Length];
				float snap = island.m_objectType.m_bottomGeometrySnapAmount;
				float uvStart = snap * Mathf.Floor(island.m_topPoints[0].x / snap + 0.5f);
				float uvEnd = snap * Mathf.Floor(island.m_topPoints[island.m_topPoints.Count - 1].x / snap + 0.5f);
				float width = island.m_topPoints[island.m_topPoints.Count - 1].x - island.m_topPoints[0].x;
				float uvWidth = uvEnd - uvStart;

				for (int index2 = 0; index2 < points.Length / 2; index2++)
				{
					float percent = (points[index2].x - points[0].x) / width;
					uvs[index2] = new Vector2(uvStart + percent * uvWidth, 0.99f);
				}

				for (int index2 = points.Length / 2; index2 < points.Length; index2++)
				{
					float percent = (points[index2].x - points[0].x) / width;
					uvs[index2] = new Vector2(uvStart + percent * uvWidth, 0.015f);
				}

				GameObject specialBottom = AddPointsAsMesh(m_groups[island.m_group], "SpecialBottom", points, island.m_objectType.m_bottomGeometryMaterial, Color.white, null, null, uvs, true);
				// This sets the world position, so x and y become 0 in world space and z becomes
				// m_specialObjectMoveAmount.
				specialBottom.transform.position = new Vector3(0, 0, m_properties.m_specialObjectMoveAmount);
			}
		}

		if (ActiveLevel.m_barAttachments != null)
		{
			foreach (GameObject attachment in ActiveLevel.m_barAttachments)
			{
				Instantiate(attachment).transform.SetParent(m_barSection.transform, false);
			}
		}

	    // The vertical extent covers every bar collider point and the teleporters of every
	    // challenge of the level, not only the current one, so the framing stays the same across
	    // the level's challenges.
	    float minY = float.MaxValue;
        float maxY = float.MinValue;
        
		EdgeCollider2D[] barColliders = ActiveLevel.m_bar.GetComponents<EdgeCollider2D>();
        foreach (EdgeCollider2D collider in barColliders)
        {
			foreach (Vector2 point in collider.points)
			{
				minY = Mathf.Min(minY, point.y);
				maxY = Mathf.Max(maxY, point.y);
			}
		}

		foreach (LevelChallenge challengeTest in ActiveLevel.m_challenges)
		{
			if (!challengeTest.m_teleportersEnabled)
			{
				continue;
			}

			minY = Mathf.Min(minY, challengeTest.m_teleporterEntryPosition.y);
            maxY = Mathf.Max(maxY, challengeTest.m_teleporterEntryPosition.y);
            minY = Mathf.Min(minY, challengeTest.m_teleporterExitPosition.y);
            maxY = Mathf.Max(maxY, challengeTest.m_teleporterExitPosition.y);
        }

        // The margin scales with screen aspect: m_barOffsetHugh 0.25 on a 1000 by 2000 screen
        // gives 1.5 × 5 / 1000 × 2000 = 15. With min -2 and max 2, m_yOffset becomes 0 - 15 = -15
        // and m_yMin -2 - 15 = -17.
        float height = (0.5f + m_properties.m_barOffsetHugh) * 2.0f;

        height *= 5.0f / Screen.width * Screen.height;

        m_yOffset = (minY + maxY) / -2.0f;
		m_yMin = minY;
		m_yOffset -= height;
		m_yMin -= height;

		if (noBarMove)
		{
			m_barSection.transform.localPosition = new Vector3(challengeObject.m_barPos, m_yOffset, 0);
		}
		else
		{
			// Slide: starts at the previous bar's x, with the distance to the new m_barPos, and
			// Update performs the motion.
			m_barSection.transform.localPosition = new Vector3(barStart, m_yOffset, 0);
			m_barMoveTime = m_properties.m_barPositionTransitionSpeed;
			m_currentBarMove = 0;
			m_barMoveDistance = challengeObject.m_barPos - m_barSection.transform.localPosition.x;
			m_barMoveStart = m_barSection.transform.localPosition.x;
			// With nothing to move, LevelMoveFinished is already true, so the respawn at the end
			// of a move in Update never fires; the milkshake is recreated here instead.
			if (m_barMoveDistance == 0 && m_platformLerpTargets == null)
			{
				// re-spawn the shake here
				Game.Instance.RecreateMilkshake();
			}
		}
		
		if (positionPlatforms)
		{
			// Groups whose movement is timed but has min equal to max sit at that one point; they
			// are placed now because the lerp was skipped.
			for (int index = 0; index < ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements.Length; index++)
			{
				LevelChallengeMovement movement = ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements[index];
				if (movement.m_time != 0 && movement.m_min == movement.m_max)
				{
					m_groups[index].transform.localPosition = new Vector3(movement.m_min.x, movement.m_max.y, movement.m_zOffset);
				}
			}
		}
		
		// Each moving group gets its movement's z offset; groups are indexed by movement index, so
		// a challenge needs no more movements than groups.
		for (int index = 0; index < ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements.Length; index++)
		{
			LevelChallengeMovement movement = ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements[index];
			m_groups[index].transform.localPosition = new Vector3(m_groups[index].transform.localPosition.x, m_groups[index].transform.localPosition.y, movement.m_zOffset);
		}

		// The local position is read before parenting with worldPositionStays false, so the
		// prefab's own local offset is kept and then shifted by m_yMin; ResetForeground returns to
		// this value.
		m_foreground = Instantiate(GetPropsPrefab(m_foregroundPrefab));
		Vector3 newPos = m_foreground.transform.localPosition;
		m_foreground.transform.SetParent(m_barSection.transform, false);
		newPos.y += m_yMin;

		m_foregroundStart = newPos;
		m_foreground.transform.localPosition = newPos;

		if (challengeObject.m_teleportersEnabled)
		{
			// Teleporters spawn at the challenge's coordinates. Unattached ones are parented to
			// the bar with those values kept as local; attached ones first have the local offset
			// of the group under their x (from RayCastGroup) subtracted and then move with that
			// group. World z is forced to 17 either way.
			GameObject teleporterEntry = Instantiate(m_properties.m_teleporterEntryPrefab, new Vector3(challengeObject.m_teleporterEntryPosition.x,
				challengeObject.m_teleporterEntryPosition.y, 0.0f), Quaternion.AngleAxis(challengeObject.m_teleporterEntryAngle, Vector3.forward));

		    if (!challengeObject.m_teleporterEntryPlatformAttach)
		    {
		        teleporterEntry.transform.SetParent(m_barSection.transform, false);
		    }
		    else
		    {
		        teleporterEntry.transform.localPosition -= m_groups[RayCastGroup(teleporterEntry.transform.position.x, -1)].transform.localPosition;
                teleporterEntry.transform.SetParent(m_groups[RayCastGroup(teleporterEntry.transform.position.x, -1)].transform, false);
		    }

			teleporterEntry.transform.position = new Vector3(teleporterEntry.transform.position.x, teleporterEntry.transform.position.y, 17);
			m_teleporterEntryObject = teleporterEntry;
			// Start position for Update's teleporter oscillation, recorded after parenting so it
			// is relative to the new parent.
			m_teleporterEntryStart = teleporterEntry.transform.localPosition;
			// Timing and curve data come only from the entry prefab; the exit prefab supplies
			// none.
			TeleporterEntry teleporterData = teleporterEntry.GetComponent<TeleporterEntry>();
			m_teleporterShrinkDownTime = teleporterData.m_shrinkDownTime;
			m_teleporterShrinkDownScale = teleporterData.m_shrinkDownScale;
			m_teleportEnterCurve = teleporterData.m_enterCurve;
			m_teleportExitCurve = teleporterData.m_exitCurve;
			m_teleportGrowUpTime = teleporterData.m_growUpTime;
			m_teleporterSubobjectForce = teleporterData.m_subobjectForce;
			
			GameObject teleporterExit = Instantiate(m_properties.m_teleporterExitPrefab, new Vector3(challengeObject.m_teleporterExitPosition.x,
				challengeObject.m_teleporterExitPosition.y, 0.0f), Quaternion.AngleAxis(challengeObject.m_teleporterExitAngle, Vector3.forward));

		    if (!challengeObject.m_teleporterExitPlatformAttach)
		    {
                teleporterExit.transform.SetParent(m_barSection.transform, false);
		    }
		    else
		    {
		        teleporterExit.transform.localPosition -= m_groups[RayCastGroup(teleporterExit.transform.position.x, -1)].transform.localPosition;
                teleporterExit.transform.SetParent(m_groups[RayCastGroup(teleporterExit.transform.position.x, -1)].transform, false);
		    }

		    teleporterExit.transform.position = new Vector3(teleporterExit.transform.position.x, teleporterExit.transform.position.y, 17);
			m_teleporterExitObject = teleporterExit;
			m_teleporterExitStart = teleporterExit.transform.localPosition;
		}

		// A new level or challenge clears the pick so RepickWind may choose any entry.
		if (!noAnim)
		{
			// Only reset the wind direction if the level has changed
			m_chosenWindIndex = -1;
		}

		RepickWind();

		if (Game.Instance != null)
		{
			// Game is told last, after geometry, colliders, teleporters and wind are all in place.
			Game.Instance.LevelLoadCallback(level);
		}
	}

	public GameObject GetWindPrefab()
	{
		LevelGroup.LevelGroupObject group = GetLevelGroup();
		// The group's wind prefab wins, else the default in properties.
		if (group.m_wind != null)
		{
			return group.m_wind;
		}
		return m_properties.m_windObject;
	}

	public void RepickWind()
	{
		// Picks one of the challenge's wind vectors at random. With one entry it is always that
		// entry; with several it rerolls until the index differs from the previous pick, and -1
		// accepts anything. A null or empty list gives zero wind.
		LevelChallenge challengeObject = ActiveLevel.m_challenges[ActiveChallengeIndex];

		m_windDirection = Vector2.zero;
	    if (challengeObject.m_wind != null && challengeObject.m_wind.Count != 0)
		{
		    if (challengeObject.m_wind.Count == 1)
		    {
		        m_chosenWindIndex = Random.Range(0, challengeObject.m_wind.Count);
		    }
		    else
		    {
		        int oldIndex = m_chosenWindIndex;
		        do
		        {
		            m_chosenWindIndex = Random.Range(0, challengeObject.m_wind.Count);
		        }
		        while (m_chosenWindIndex == oldIndex);
		    }

		    m_windDirection = challengeObject.m_wind[m_chosenWindIndex];
		}
	}

	public Vector2 GetWindDirection()
	{
		return m_windDirection;
	}

	/// <summary>
	/// Challenge index chosen by PickRandomChallenge and loaded by NextLevel in infinite mode;
	/// NextRandomLevel just returns it.
	/// </summary>
	public int m_randomChallenge;
	public int NextRandomLevel()
	{
		return m_randomChallenge;
	}

	public bool LevelMoveFinished()
	{
		// Done when a level is loaded, the bar's x equals the challenge's m_barPos exactly and no
		// platform lerp runs. The exact comparison holds because Update snaps x to m_barPos when
		// the slide time runs out.
		if (m_activeLevel == -1)
		{
			return false;
		}

		if (m_barSection.transform.localPosition.x != ActiveLevel.m_challenges[m_activeChallenge].m_barPos)
		{
			return false;
		}

		if (m_platformLerpTargets != null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// -1 means GetLevelGroup uses the level's own group; the arrow and S keys in Update set it.
	/// </summary>
	private int m_overrideGroup = -1;

	public int GetPatternSectionLength(string pattern, int index, out int start)
	{
		// Returns the length of the run of equal characters containing index, treating the pattern
		// as a loop, and sets start to the run's first index, which can be past index when the run
		// wraps from the end. "BBRRWB" at index 0: the wrap finds 'B' at 5 (start 5, length 2),
		// then index 1 makes 3 before 'R' stops it.
		char toTest = pattern[index];
		int distance = 1;
		start = index;

		bool foundEventually = true;
		for (int back = index - 1; back >= 0; back--)
		{
			if (pattern[back] != toTest)
			{
				foundEventually = false;
				break;
			}

			start--;
			distance++;
		}

		if (foundEventually)
		{
			// Reached only when the run extends back to index 0, so counting continues from the
			// last character.
			for (int back = pattern.Length - 1; back >= 0; back--)
			{
				if (pattern[back] != toTest)
				{
					break;
				}

				if (back == pattern.Length - 1)
				{
					// start jumps to Length so the decrement below lands on the last index.
					start = pattern.Length;
				}

				start--;
				distance++;
			}
		}

		bool foundFuture = true;
		for (int forward = index + 1; forward < pattern.Length; forward++)
		{
			if (pattern[forward] != toTest)
			{
				foundFuture = false;
				break;
			}

			distance++;
		}

		if (foundFuture)
		{
			// Likewise, a run reaching the last character continues from index 0.
			for (int forward = 0; forward < pattern.Length; forward++)
			{
				if (pattern[forward] != toTest)
				{
					break;
				}

				distance++;
			}
		}

		return distance;
	}

	public bool AnyNewBoosts()
	{
		// Reports whether any boost group has just entered a 'B' slot after not boosting. Each
		// character covers 0.25 s of real time and the pattern repeats: length 8 gives a 2 s
		// cycle, and at 5.3 s the cycle count is 2, the remainder 1.3 s and the slot 5.
		// m_wasBoosting lives on the challenge's boost data.
		bool newBoost = false;
		for (int boostGroup = 0; boostGroup < ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts.Count; boostGroup++)
		{
			string pattern = ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_pattern.m_pattern;
			if (pattern == string.Empty)
			{
				continue;
			}
			
			float wholePeriod = pattern.Length * 0.25f;
			int period = (int) (Time.realtimeSinceStartup / wholePeriod);
			float period2 = Time.realtimeSinceStartup - period * wholePeriod;
			int indexFirst = (int) (period2 / 0.25f);
			// Float rounding can push the slot one past the end, so it is clamped to the last
			// character.
			if (indexFirst >= pattern.Length)
			{
				Debug.Log("Prevented a crash...");
				indexFirst = pattern.Length - 1;
			}

		    // W, H and R clear the flag; any other character leaves it as it was.
		    if (pattern[indexFirst] == 'W')
			{
				ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_wasBoosting = false;
			}
		    else if (pattern[indexFirst] == 'H')
			{
				ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_wasBoosting = false;
			}
			else if (pattern[indexFirst] == 'B')
			{
				if (!ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_wasBoosting)
				{
					newBoost = true;
				}
				
				ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_wasBoosting = true;
			}
			else if (pattern[indexFirst] == 'R')
			{
				ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[boostGroup].m_wasBoosting = false;
			}
		}
		
		return newBoost;
	}

	public float GetBoostGroupHeight(int group)
	{
		// Height of a boost group from its current slot: W gives 0, H the full m_boostHeight × the
		// boost's m_height, B the up curve and R the return curve over the whole run of that
		// letter; anything else or an empty pattern gives 0.
		string pattern = ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[group].m_pattern.m_pattern;
		float height = ActiveLevel.m_challenges[ActiveChallengeIndex].m_boosts[group].m_height;

		if (pattern == string.Empty)
		{
			return 0;
		}

		float wholePeriod = pattern.Length * 0.25f;
		int period = (int)(Time.realtimeSinceStartup / wholePeriod);
		float period2 = Time.realtimeSinceStartup - period * wholePeriod;
		int indexFirst = (int) (period2 / 0.25f);
		if (indexFirst >= pattern.Length)
		{
			Debug.Log("Prevented a crash...");
			indexFirst = pattern.Length - 1;
		}

	    if (pattern[indexFirst] == 'W')
		{
			return 0;
		}
	    
	    if (pattern[indexFirst] == 'H')
	    {
	        return m_properties.m_boostHeight * height;
	    }
	    
	    if (pattern[indexFirst] == 'B')
	    {
	        int start;
	        int len = GetPatternSectionLength(pattern, indexFirst, out start);

	        // If the run wrapped from the end of the previous cycle, start lies after the current
	        // slot, so a whole cycle is added to the elapsed time to keep progress between 0 and
	        // 1.
	        if (start > indexFirst)
	        {
	            period2 += wholePeriod;
	        }

	        float wholeTween = len * 0.25f;
	        float tweenStart = start * 0.25f;
	        // Progress through the run: "WWBBRR" at 0.6 s is slot 2 with run start 2 and length 2,
	        // so tweenStart 0.5 s, wholeTween 0.5 s and change (0.6 - 0.5) / 0.5 = 0.2.
	        float change = (period2 - tweenStart) / wholeTween;
	        return m_properties.m_boostUpCurve.Evaluate(change) * m_properties.m_boostHeight * height;
	    }
	    
	    if (pattern[indexFirst] == 'R')
	    {
	        int start;
	        int len = GetPatternSectionLength(pattern, indexFirst, out start);

	        if (start > indexFirst)
	        {
	            period2 += wholePeriod;
	        }

	        float wholeTween = len * 0.25f;
	        float tweenStart = start * 0.25f;
	        float change = (period2 - tweenStart) / wholeTween;
	        return m_properties.m_boostReturnCurve.Evaluate(change) * m_properties.m_boostHeight * height;
	    }

	    return 0;
	}

	public void UpdateBoosts()
	{
		// Visual side of boosts, run from Update once moves finish: each registered piece goes to
		// its recorded start plus the group's height, and springs grow once the height passes
		// their threshold. The sound plays whenever AnyNewBoosts reports an entry into a 'B' slot.
		for (int index = 0; index < m_boosts.Count; index++)
		{
			float totalHeight = GetBoostGroupHeight(index);
			if (AnyNewBoosts())
			{
				MasterAudio.PlaySound(m_properties.m_boostSoundName);
			}

			for (int child = 0; child < m_boosts[index].Count; child++)
			{
				m_boosts[index][child].transform.localPosition = m_boostStart[index][child] + new Vector3(0, totalHeight, 0);
			}

			// A pad too narrow for springs may leave the highest boost group without a scaler list.
			for (int scaler = 0; index < m_boostScalers.Count && scaler < m_boostScalers[index].Count; scaler++)
			{
				// Scale stays 0 until currentPct passes the scaler's factor, then rises linearly
				// to 1 at currentPct 1; factor 0.4 and currentPct 0.7 give 0.3 / 0.6 = 0.5.
				float maxHeight = m_boostScalerFactor[index][scaler];
				float currentPct = totalHeight / ActiveLevel.m_challenges[m_activeChallenge].m_boosts[index].m_height;
				float scalerScale = 1;
				if (currentPct <= maxHeight)
				{
					scalerScale = 0;
				}
				else
				{
					scalerScale = (currentPct - maxHeight) / (1 - maxHeight);
				}

				m_boostScalers[index][scaler].transform.localScale = new Vector3(1, scalerScale, 1);
			}
		}
	}
	
	public void Update()
	{
		// Advanced before the pause check, so this time keeps running while paused.
		m_visualPlatformMove += Time.deltaTime;
		if (Game.Instance.UI.IsPaused())
		{
			return;
		}

		// do a test for overriding the level color
		if (Input.GetKeyUp(KeyCode.DownArrow))
		{
			// Down arrow steps the group override forward and wraps to 0; from no override the
			// double increment lands on group 1. Up arrow steps back, from no override to the last
			// group, and S selects group 0. Each restarts the challenge so the new group is used.
			if (m_overrideGroup == -1)
			{
				m_overrideGroup++;
            }
			m_overrideGroup++;
			if (m_overrideGroup == gameObject.GetComponent<LevelGroup>().m_groups.Count)
			{
				m_overrideGroup = 0;
			}

		    Game.Instance.RestartChallenge(false);
		}

		if (Input.GetKeyUp(KeyCode.S))
		{
		    m_overrideGroup = 0;
            Game.Instance.RestartChallenge(false);
        }

		if (Input.GetKeyUp(KeyCode.UpArrow))
		{
			if (m_overrideGroup == -1)
			{
				m_overrideGroup = 0;
            }
			m_overrideGroup--;
			if (m_overrideGroup == -1)
			{
				m_overrideGroup = gameObject.GetComponent<LevelGroup>().m_groups.Count - 1;
			}

		    Game.Instance.RestartChallenge(false);
		}

		if (!LevelMoveFinished())
		{
			if (m_barSection.transform.localPosition.x != ActiveLevel.m_challenges[m_activeChallenge].m_barPos)
			{
			    // Bar x eases along m_barPositionTransition; elapsed time advances after sampling,
			    // and x snaps exactly to m_barPos once the time is used up, which is what
			    // LevelMoveFinished compares.
			    Vector3 pos = m_barSection.transform.localPosition;
                pos.x = m_barMoveStart + m_properties.m_barPositionTransition.Evaluate(m_currentBarMove / m_barMoveTime) * m_barMoveDistance;

				m_currentBarMove += Time.deltaTime;
				if (m_currentBarMove >= m_barMoveTime)
				{
					pos.x = ActiveLevel.m_challenges[m_activeChallenge].m_barPos;
				}

                m_barSection.transform.localPosition = pos;
			}
			
			if (m_platformLerpTargets != null)
			{
				for (int index = 0; index < m_platformLerpTargets.Length; index++)
				{
				    // Platforms follow the same curve from start to target. The body moves in
				    // world space (local target plus bar world position) while the group object
				    // moves locally and keeps its z; the frame that would reach the duration snaps
				    // to the target.
				    Vector2 change = m_platformStartTargets[index] + m_properties.m_barPositionTransition.Evaluate(m_currentPlatformMove / m_properties.m_platformPositionTransitionSpeed) * (m_platformLerpTargets[index] - m_platformStartTargets[index]);

					if (m_currentPlatformMove + Time.deltaTime >= m_properties.m_platformPositionTransitionSpeed)
					{
						change = m_platformLerpTargets[index];
					}

					m_rigidBodies[index].MovePosition(change + new Vector2(m_barSection.transform.position.x, m_barSection.transform.position.y));

					m_groups[index].transform.localPosition = new Vector3(change.x, change.y, m_groups[index].transform.localPosition.z);
				}

				m_currentPlatformMove += Time.deltaTime;

				if (m_currentPlatformMove >= m_properties.m_platformPositionTransitionSpeed)
				{
					m_platformLerpTargets = null;
					m_platformStartTargets = null;
				}
			}

			// Fires once, on the frame the last part of the transition ends.
			if (LevelMoveFinished())
			{
				// re-spawn the shake here
				Game.Instance.RecreateMilkshake();
			}
		}
		else
		{
			// Level running: boosts, group visuals and teleporters animate.
			UpdateBoosts();
			// Test movement stuff
			for (int index = 0; index < ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements.Length; index++)
			{
				// Visual group positions follow the same sine as FixedUpdate's bodies using the
				// shared physics phase, plus the movement's z offset; groups with zero time stay
				// where they are.
				LevelChallengeMovement movement = ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements[index];
				if (movement.m_time != 0)
				{
					Vector3 change = (Mathf.Sin((m_physicsPlatformMove + movement.m_timeOffset) / movement.m_time) + 1) / 2 * (movement.m_max - movement.m_min) + movement.m_min;
					change.z = movement.m_zOffset;
					m_groups[index].transform.localPosition = change;
				}
			}

			if (ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleportersEnabled &&
			    ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMovementTime != 0)
			{
				// Teleporters oscillate around their spawn position with the same sine formula and
				// their own period, offset and range.
				Vector3 change = (Mathf.Sin((m_physicsPlatformMove + ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMovementTimeOffset) / ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMovementTime) + 1) / 2 * (ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMaxMovement - ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMinMovement) + ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterEntryMinMovement;
				m_teleporterEntryObject.transform.localPosition = m_teleporterEntryStart + change;
			}
			
			if (ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleportersEnabled &&
			    ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMovementTime != 0)
			{
				Vector3 change = (Mathf.Sin((m_physicsPlatformMove + ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMovementTimeOffset) / ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMovementTime) + 1) / 2 * (ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMaxMovement - ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMinMovement) + ActiveLevel.m_challenges[ActiveChallengeIndex].m_teleporterExitMinMovement;
				m_teleporterExitObject.transform.localPosition = m_teleporterExitStart + change;
			}
		}

		if (m_teleporterExitObject != null)
		{
			// Velocity is displacement since the previous sample divided by frame time, written
			// round-robin; the first sample after a spawn measures from the last stored position.
			m_teleporterExitPreviousVelocities[m_teleporterExitVelocityIndex] = (m_teleporterExitObject.transform.position - m_teleporterExitLastFramePos) / Time.deltaTime;
			m_teleporterExitVelocityIndex = (m_teleporterExitVelocityIndex + 1) % m_properties.m_teleporterSmoothFrames;
			m_teleporterExitLastFramePos = m_teleporterExitObject.transform.position;
		}
	}

	public void FixedUpdate()
	{
		// Physics side of movement: kinematic platform bodies follow the sine and boost bodies go
		// to their group's local position plus the boost height, both offset by the bar's world
		// position. A boost group's colliders are off whenever its height is 0, such as during W
		// slots.
		m_physicsPlatformMove += Time.fixedDeltaTime;
		if (Game.Instance.UI.IsPaused())
		{
			return;
		}

		if (LevelMoveFinished())
		{
			// Test movement stuff
			for (int index = 0; index < ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements.Length; index++)
			{
				LevelChallengeMovement movement = ActiveLevel.m_challenges[ActiveChallengeIndex].m_movements[index];
				if (movement.m_time != 0)
				{
					Vector2 change = (Mathf.Sin((m_physicsPlatformMove + movement.m_timeOffset) / movement.m_time) + 1) / 2 * (movement.m_max - movement.m_min) + movement.m_min;
					m_rigidBodies[index].MovePosition(change + new Vector2(m_barSection.transform.position.x, m_barSection.transform.position.y));
				}
			}
			
			for (int index = 0; index < m_boosts.Count; index++)
			{
				float totalHeight = GetBoostGroupHeight(index);
				
				for (int child = 0; child < m_boostRigidBodies[index].Count; child++)
				{
					Vector3 localPos = m_boostRigidBodies[index][child].transform.parent.localPosition;
					m_boostRigidBodies[index][child].MovePosition(new Vector2(localPos.x + m_barSection.transform.position.x, localPos.y + m_barSection.transform.position.y + totalHeight));
				}

				for (int child = 0; child < m_boostColliders[index].Count; child++)
				{
					m_boostColliders[index][child].enabled = totalHeight != 0;
				}
			}
		}
	}

	public void CreateColliders(GameObject parent)
	{
		// Copies each EdgeCollider2D of the level's bar prefab onto its own child with a y offset
		// and layer 8, giving it a kinematic, continuous, interpolated Rigidbody2D for
		// FixedUpdate's MovePosition. Index i matches group i and movement i.
		EdgeCollider2D[] barColliders = ActiveLevel.m_bar.GetComponents<EdgeCollider2D>();

		m_colliders = new EdgeCollider2D[barColliders.Length];
		m_rigidBodies = new Rigidbody2D[barColliders.Length];
		
		for (int index = 0; index < barColliders.Length; index++)
		{
			GameObject newObject = new GameObject();
			newObject.name = "Collider " + index;
			newObject.transform.SetParent(parent.transform, false);

			m_colliders[index] = newObject.AddComponent<EdgeCollider2D>();
			m_colliders[index].points = barColliders[index].points;
			m_colliders[index].offset = new Vector2(0, m_properties.m_colliderOffset);
			m_colliders[index].gameObject.layer = 8;

			Rigidbody2D rb = newObject.AddComponent<Rigidbody2D>();
			rb.isKinematic = true;
			rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			rb.interpolation = RigidbodyInterpolation2D.Interpolate;
			m_rigidBodies[index] = rb;
		}
	}

	public float RayCast(float x, int challenge = -1)
	{
		// Surface height at world x: x is shifted into bar space by the challenge's m_barPos and
		// the first collider segment spanning it is interpolated, then the bar's local y and, when
		// the challenge has movements, that collider's movement max y are added. Segments match
		// only when a.x <= x <= b.x, so points must run left to right; no match returns 0.
		if (challenge == -1)
		{
			challenge = m_activeChallenge;
		}

		x -= ActiveLevel.m_challenges[challenge].m_barPos;

        EdgeCollider2D[] barColliders = ActiveLevel.m_bar.GetComponents<EdgeCollider2D>();

		for (int index = 0; index < barColliders.Length; index++)
		{
			EdgeCollider2D testCollider = barColliders[index];

			for (int index2 = 0; index2 < testCollider.points.Length - 1; index2++)
			{
				if (x >= testCollider.points[index2].x && x <= testCollider.points[index2 + 1].x)
				{
					Edge intersect = new Edge();
					intersect.a = testCollider.points[index2];
					intersect.b = testCollider.points[index2 + 1];

					float intersectionY = intersect.LineIntersectionPoint(x).y + m_barSection.transform.localPosition.y;

					if (ActiveLevel.m_challenges[challenge].m_movements.Length != 0)
					{
						intersectionY += ActiveLevel.m_challenges[challenge].m_movements[index].m_max.y;
					}

					return intersectionY;
				}
			}
		}

		return 0;
	}

	public int RayCastGroup(float x, int challenge = -1)
	{
		// Same search as RayCast but returns the index of the collider that spans x, which is also
		// the group index; 0 when none does.
		if (challenge == -1)
		{
			challenge = m_activeChallenge;
		}
		
		x -= ActiveLevel.m_challenges[challenge].m_barPos;

        EdgeCollider2D[] barColliders = ActiveLevel.m_bar.GetComponents<EdgeCollider2D>();

		for (int index = 0; index < barColliders.Length; index++)
		{
			EdgeCollider2D testCollider = barColliders[index];

			for (int index2 = 0; index2 < testCollider.points.Length - 1; index2++)
			{
				if (x >= testCollider.points[index2].x && x <= testCollider.points[index2 + 1].x)
				{
					return index;
				}
			}
		}

		return 0;
	}
	
	public void HighlightGoal(string name)
	{
		// Names are "TopTop " plus a goal island index; unknown names are ignored, and overlays
		// start inactive.
		if (!m_objectLookup.ContainsKey(name))
		{
			return;
		}
		
		m_objectLookup[name].SetActive(true);
	}
	
	public void UnhighlightGoal(string name)
	{
		if (!m_objectLookup.ContainsKey(name))
		{
			return;
		}
		
		m_objectLookup[name].SetActive(false);
	}
	
	public void SetGoalAlpha(string name, float alpha)
	{
		// Unity's Renderer.materials returns per-renderer material instances, so alpha changes
		// affect only this overlay's renderers.
		if (!m_objectMeshes.ContainsKey(name))
		{
			return;
		}

		foreach (MeshRenderer meshRenderer in m_objectMeshes[name])
		{
			for (int index = 0; index < meshRenderer.materials.Length; index++)
			{
				Color matColor = meshRenderer.materials[index].color;
				matColor.a = alpha;
				meshRenderer.materials[index].color = matColor;
			}
		}
	}
	
	public bool IsLastChallenge()
	{
		return ActiveChallengeIndex == ActiveLevel.m_challenges.Count-1;
	}

	public GameObject GetProps()
	{
		return m_foreground;
	}

	public void PickRandomChallenge()
	{
		// Chooses a challenge of the infinity level other than the current one by rerolling, and
		// stores it for NextLevel.
		int current = m_activeChallenge;

		if (m_properties == null)
		{
			m_properties = transform.GetComponent<LevelManagerProperties>();
		}

		int next = Random.Range(0, m_levels[m_properties.m_levelForInfinity].m_challenges.Count);


		while (next == current)
		{
			next = Random.Range(0, m_levels[m_properties.m_levelForInfinity].m_challenges.Count);
		}

		m_randomChallenge = next;
	}

	public bool HasUserPerfectedLevel(int level)
	{
		// Levels past the end of the string count as not perfected.
		if (m_perfectLevels.Length <= level)
		{
			return false;
		}

		return m_perfectLevels[level] == '1';
	}

	public void NextLevel()
	{
		// Infinite mode loads the random pick within the same level; the last challenge moves to
		// the next level's challenge 0, or loads nothing on the final level; otherwise the next
		// challenge loads. The milkshake is reset afterwards whenever one exists.
		if (IsInfiniteLevel())
		{
			LoadLevel(m_activeLevel, m_randomChallenge);
		}
		else if (ActiveLevel.m_challenges.Count-1 == m_activeChallenge)
		{
			if (m_activeLevel != m_levels.Count - 1)
			{
				LoadLevel(m_activeLevel + 1, 0);
			}
		}
		else
		{
			LoadLevel(m_activeLevel, m_activeChallenge + 1);
		}

		if (Game.Instance.Milkshake != null)
		{
			Game.Instance.Milkshake.ResetMilkshake();
		}
	}

	public void PreviousLevel()
	{
		// Steps back one challenge, or to the previous level's last challenge, wrapping from level
		// 0 to the last level.
		if (m_activeChallenge > 0)
		{
			LoadLevel(m_activeLevel, m_activeChallenge - 1);
		}
		else
		{
			int newLevel = m_activeLevel - 1;

			if (newLevel < 0)
			{
				newLevel = m_levels.Count - 1;
			}

			LoadLevel(newLevel, m_levels[newLevel].m_challenges.Count - 1);
		}

		if (Game.Instance.Milkshake != null)
		{
			Game.Instance.RecreateMilkshake();
		}
	}

	public void RestartChallenge()
	{
		// Only respawns the milkshake; geometry is not rebuilt. RestartLevel reloads challenge 0
		// instead.
		Game.Instance.RecreateMilkshake();
	}

	public void RestartLevel()
	{
		LoadLevel(ActiveLevelIndex, 0);
	}
	
	private int editorLevel = -1;
	private int editorChallenge = -1;

	public void EditorBridge(int level, int challenge)
	{
		// Stores what OnDrawGizmosSelected draws; -1 in either field disables the drawing.
		editorLevel = level;
		editorChallenge = challenge;
	}

	// Called by the editor
	public void DrawAngledBox(Vector2 position, float angle, bool input)
	{
		// A 0.2 by 0.8 box standing on the origin plus an arrow: for input the arrow ends at the
		// box's left side pointing in, otherwise it starts at the right side pointing away. Points
		// move down 0.4 to center on the origin, rotate by angle about z, then move to position.
		Vector2[] points = new Vector2[8];
		points[0] = new Vector2(-0.1f, 0.0f);
		points[1] = new Vector2(-0.1f, 0.8f);
		points[2] = new Vector2(0.1f, 0.8f);
		points[3] = new Vector2(0.1f, 0.0f);
		if (input)
		{
			points[4] = new Vector2(-0.1f, 0.4f);
			points[5] = new Vector2(-0.4f, 0.4f);
			points[6] = new Vector2(-0.2f, 0.47f);
			points[7] = new Vector2(-0.2f, 0.33f);
		}
		else
		{
			points[4] = new Vector2(0.4f, 0.4f);
			points[5] = new Vector2(0.1f, 0.4f);
			points[6] = new Vector2(0.3f, 0.47f);
			points[7] = new Vector2(0.3f, 0.33f);
		}

		Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);

		for (int index = 0; index < 8; index++)
		{
			points[index] -= new Vector2(0.0f, 0.4f);
			points[index] = rotation * points[index];
			points[index] += position;
		}
		
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(points[0], points[1]);
		Gizmos.DrawLine(points[1], points[2]);
		Gizmos.DrawLine(points[2], points[3]);
		Gizmos.DrawLine(points[3], points[0]);
		Gizmos.DrawLine(points[5], points[4]);
		Gizmos.DrawLine(points[6], points[4]);
		Gizmos.DrawLine(points[7], points[4]);
	}
	
	public void OnDrawGizmosSelected()
	{
		// Editor preview: white lines at x 0 and 10, then the selected challenge's islands, boosts
		// (yellow, raised 0.1) and teleporter boxes, shifted by its m_barPos.
		Gizmos.color = Color.white;
		Gizmos.DrawLine(new Vector3(0, -5, 0), new Vector3(0, 5, 0));
		Gizmos.DrawLine(new Vector3(10, -5, 0), new Vector3(10, 5, 0));
		if (editorLevel != -1 &&
		    editorChallenge != -1 &&
		    m_levels[editorLevel].m_bar != null)
		{
			LevelManagerProperties prop = GetComponent<LevelManagerProperties>();
			float chunkiness = prop.m_chunkinessAmount;
			if (m_levels[editorLevel].m_bar.GetComponent<Bar>() && m_levels[editorLevel].m_bar.GetComponent<Bar>().m_isCurved)
			{
				chunkiness = 0;

			}
			Vector2 offset = new Vector2(m_levels[editorLevel].m_challenges[editorChallenge].m_barPos, 0.0f);
			GeometryResult data = m_levels[editorLevel].CreateGeometry(this, editorChallenge, null, prop.m_barTopHeight, chunkiness, prop.m_chunkinessFrequency, true);
			
			List<Island> islands = data.m_islands;
			Dictionary<int, Vector2> positions = new Dictionary<int, Vector2>();
			int teleporterEntryGroup = 0;
			int teleporterExitGroup = 0;
			
			// Calculate the new left and right points based on the movement
			foreach (Island island in islands)
			{
				// Per group, an axis whose movement min equals max is drawn at that fixed value
				// and a moving axis at 0; the first island of a group sets it. Teleporter groups
				// are the islands whose top x range covers the teleporter's x.
				Vector2 ignoreSet = Vector2.zero;
				if (island.m_topPoints[0].x <= m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterEntryPosition.x &&
				    island.m_topPoints[island.m_topPoints.Count - 1].x >= m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterEntryPosition.x)
				{
					teleporterEntryGroup = island.m_group;
				}
				
				if (island.m_topPoints[0].x <= m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterExitPosition.x &&
				    island.m_topPoints[island.m_topPoints.Count - 1].x >= m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterExitPosition.x)
				{
					teleporterExitGroup = island.m_group;
				}

				if (m_levels[editorLevel].m_challenges[editorChallenge].m_movements != null && m_levels[editorLevel].m_challenges[editorChallenge].m_movements.Length > island.m_group)
				{
					if (m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_min.x ==
					    m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_max.x)
					{
						ignoreSet.x = m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_min.x;
					}
					
					if (m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_min.y ==
					    m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_max.y)
					{
						ignoreSet.y = m_levels[editorLevel].m_challenges[editorChallenge].m_movements[island.m_group].m_min.y;
					}
				}

				if (!positions.ContainsKey(island.m_group))
				{
					positions.Add(island.m_group, ignoreSet);
				}
			}
			
			foreach (Island island in islands)
			{
				Vector2 platformOffset = Vector2.zero;
				if (positions.ContainsKey(island.m_group))
				{
					platformOffset = positions[island.m_group];
				}

				Vector2[] points = island.GetFullPoints();
				for (int index = 0; index < points.Length; index++)
				{
					Gizmos.color = island.m_objectType.m_sceneColor;
					
					Gizmos.DrawLine(offset + platformOffset + points[index], offset + platformOffset + points[(index + 1) % points.Length]);
				}
			}
			
			foreach (Island island in data.m_boosts)
			{
				Vector2 platformOffset = Vector2.zero;
				if (positions.ContainsKey(island.m_group))
				{
					platformOffset = positions[island.m_group];
				}
				
				Vector2[] points = island.GetFullPoints();
				for (int index = 0; index < points.Length; index++)
				{
					Gizmos.color = Color.yellow;
					
					Gizmos.DrawLine(offset + new Vector2(0, 0.1f) + points[index] + platformOffset, offset + new Vector2(0, 0.1f) + points[(index + 1) % points.Length] + platformOffset);
				}
			}
			
			if (m_levels[editorLevel].m_challenges[editorChallenge].m_teleportersEnabled)
			{
				Vector2 platformOffset = Vector2.zero;
				if (m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterEntryPlatformAttach && positions.ContainsKey(teleporterEntryGroup))
				{
					platformOffset = positions[teleporterEntryGroup];
				}
				DrawAngledBox(m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterEntryPosition + offset + platformOffset, m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterEntryAngle, true);
				platformOffset = Vector2.zero;
				if (m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterExitPlatformAttach && positions.ContainsKey(teleporterExitGroup))
				{
					platformOffset = positions[teleporterExitGroup];
				}
				DrawAngledBox(m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterExitPosition + offset + platformOffset, m_levels[editorLevel].m_challenges[editorChallenge].m_teleporterExitAngle, false);
			}
		}
	}

	// Left edge
	private void CreateLeftEdge(GameObject parent, Polygon polygonBottom, Polygon polygonTop, bool generateUVs = false, int boostID = -1)
	{
		// Both points of the bottom polygon's left side move inward by the edging width along its
		// top direction, and a strip extends back the same width; the top polygon gets a second
		// strip with its top-edge material and optional UVs. Both join the boost when boostID is
		// set.
		Vector2 bottomLeft = polygonBottom.bottomLeft + m_properties.m_edgingWidth * (polygonBottom.topRight - polygonBottom.topLeft).normalized;
		Vector2 topLeft = polygonBottom.topLeft + m_properties.m_edgingWidth * (polygonBottom.topRight - polygonBottom.topLeft).normalized;
		GameObject bottom = CreateLeftEdge(parent, "Left Edge Bottom", topLeft, bottomLeft, (polygonBottom.topRight - polygonBottom.topLeft).normalized, GetObjectType(polygonBottom.objectType).m_barBottomEdgeMaterial, GetObjectType(polygonBottom.objectType).m_barBottomEdgeColor);
		if (boostID != -1)
		{
			AddBoost(boostID, bottom);
		}
		
		Vector2 bottomLeft2 = polygonTop.bottomLeft + m_properties.m_edgingWidth * (polygonTop.topRight - polygonTop.topLeft).normalized;
		Vector2 topLeft2 = polygonTop.topLeft + m_properties.m_edgingWidth * (polygonTop.topRight - polygonTop.topLeft).normalized;
		GameObject top = CreateLeftEdge(parent, "Left Edge Top", topLeft2, bottomLeft2, (polygonTop.topRight - polygonTop.topLeft).normalized, GetObjectType(polygonTop.objectType).m_barTopEdgeMaterial, GetObjectType(polygonTop.objectType).m_barTopEdgeColor, generateUVs);
		if (boostID != -1)
		{
			AddBoost(boostID, top);
		}
	}

	// Right edge
	private void CreateRightEdge(GameObject parent, Polygon polygonBottom, Polygon polygonTop, bool generateUVs = false, int boostID = -1)
	{
		// Mirror of the left edge: insets from the right side and builds toward the left along the
		// reversed top direction, through the same strip builder.
		Vector2 bottomRight = polygonBottom.bottomRight - m_properties.m_edgingWidth * (polygonBottom.topRight - polygonBottom.topLeft).normalized;
		Vector2 topRight = polygonBottom.topRight - m_properties.m_edgingWidth * (polygonBottom.topRight - polygonBottom.topLeft).normalized;
		GameObject bottom = CreateLeftEdge(parent, "Right Edge Bottom", topRight, bottomRight, (polygonBottom.topLeft - polygonBottom.topRight).normalized, GetObjectType(polygonBottom.objectType).m_barBottomEdgeMaterial, GetObjectType(polygonBottom.objectType).m_barBottomEdgeColor);
		if (boostID != -1)
		{
			AddBoost(boostID, bottom);
		}
		
		Vector2 bottomRight2 = polygonTop.bottomRight - m_properties.m_edgingWidth * (polygonTop.topRight - polygonTop.topLeft).normalized;
		Vector2 topRight2 = polygonTop.topRight - m_properties.m_edgingWidth * (polygonTop.topRight - polygonTop.topLeft).normalized;
		GameObject top = CreateLeftEdge(parent, "Right Edge Top", topRight2, bottomRight2, (polygonTop.topLeft - polygonTop.topRight).normalized, GetObjectType(polygonTop.objectType).m_barTopEdgeMaterial, GetObjectType(polygonTop.objectType).m_barTopEdgeColor, generateUVs);
		if (boostID != -1)
		{
			AddBoost(boostID, top);
		}
	}

	private void CreateGoalExtras(GameObject[] parents, GeometryResult top, GeometryResult topTop, List<List<Edge>> bottomEdges, List<List<Edge>> topTopTopEdges)
	{
		// For each "Goal" island, builds a hidden overlay under its group: copies of the top and
		// top-top meshes, thick edges on the top strip, edges on the top-top strip and a fading
		// glow above. It is registered under "TopTop " + index for HighlightGoal and SetGoalAlpha.
		// The thick-edge, top-top and edge passes are read at the same island index, so they must
		// yield islands in the same order.
		for (int index = 0; index < top.m_islands.Count; index++)
		{
			if (top.m_islands[index].m_objectType.m_name == "Goal")
			{
				GameObject objectToCull = new GameObject();
				m_objectLookup.Add("TopTop " + index, objectToCull);
				objectToCull.name = "GoalExtra " + index;
				objectToCull.transform.SetParent(parents[top.m_islands[index].m_group].transform);

				SetLayerOrder(AddPointsAsMesh(objectToCull, "Top", top.m_islands[index].GetFullPoints(), m_goalExtraMaterial, m_properties.m_goalHighlightBarColor), -1);
				SetLayerOrder(AddPointsAsMesh(objectToCull, "TopTop", topTop.m_islands[index].GetFullPoints(), m_goalExtraMaterial, m_properties.m_goalHighlightBarTopColor), -1);

				// A fresh top pass at the goal's thick-edge width supplies the north edge.
				GeometryResult thickEdge = ActiveLevel.CreateGeometry(this, m_activeChallenge, null, m_properties.m_goalHighlightThickEdgeWidth, 0, 0, true);

				// TOP - Strong edge on north side
				GameObject meshObject = AddPointsAsMesh(objectToCull, "TopNorthEdge", thickEdge.m_islands[index].GetFullPoints(), m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP - Strong edge on south side
				GeometryResult thickEdge2 = ActiveLevel.CreateGeometry(this, -1, top.m_islands[index].GetBottomEdgeList(), -m_properties.m_goalHighlightThickEdgeWidth, 0, 0, true);
				meshObject = AddPointsAsMesh(objectToCull, "TopSouthEdge", thickEdge2.m_islands[0].GetFullPoints(), m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP - Strong edge on west side
				Vector2 left = top.m_islands[index].m_topPoints[0] + (top.m_islands[index].m_topPoints[1] - top.m_islands[index].m_topPoints[0]).normalized * m_properties.m_goalHighlightThickEdgeWidth;
				// West edge quad: the first top point, a point that far along the top edge, the
				// matching inset point on the bottom and the first bottom point; the east edge
				// mirrors this from the last two points.
				Vector2 left2 = top.m_islands[index].m_bottomPoints[0] + (top.m_islands[index].m_bottomPoints[1] - top.m_islands[index].m_bottomPoints[0]).normalized * m_properties.m_goalHighlightThickEdgeWidth;
				Vector2[] topEdge = new Vector2[]
				{
					top.m_islands[index].m_topPoints[0], left, left2, top.m_islands[index].m_bottomPoints[0]
				};
				
				meshObject = AddPointsAsMesh(objectToCull, "TopWestEdge", topEdge, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP - Strong edge on east side
				Vector2 right = top.m_islands[index].m_topPoints[top.m_islands[index].m_topPoints.Count - 1];
				Vector2 right2 = top.m_islands[index].m_bottomPoints[top.m_islands[index].m_bottomPoints.Count - 1];
				Vector2 right1 = right + (top.m_islands[index].m_topPoints[top.m_islands[index].m_topPoints.Count - 2] - right).normalized * m_properties.m_goalHighlightThickEdgeWidth;
				Vector2 right3 = right2 + (top.m_islands[index].m_bottomPoints[top.m_islands[index].m_bottomPoints.Count - 2] - right2).normalized * m_properties.m_goalHighlightThickEdgeWidth;
				Vector2[] topEdge2 = new Vector2[]
				{
					right1, right, right2, right3
				};
				
				meshObject = AddPointsAsMesh(objectToCull, "TopEastEdge", topEdge2, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP TOP - Edge on north
				GeometryResult edge = ActiveLevel.CreateGeometry(this, m_activeChallenge, topTop.m_bottomEdges, m_properties.m_edgingWidth, 0, 0, true);
				if (edge.m_islands.Count > index)
				{
					meshObject = AddPointsAsMesh(objectToCull, "TopTopNorthEdge", edge.m_islands[index].GetFullPoints(), m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
					SetLayerOrder(meshObject, -1);
					meshObject.transform.localPosition = new Vector3(0,0,-1);
				}
				
				// TOP TOP - Edge on west
				left = topTop.m_islands[index].m_topPoints[0] + (topTop.m_islands[index].m_topPoints[1] - topTop.m_islands[index].m_topPoints[0]).normalized * m_properties.m_edgingWidth;
				left2 = topTop.m_islands[index].m_bottomPoints[0] + (topTop.m_islands[index].m_bottomPoints[1] - topTop.m_islands[index].m_bottomPoints[0]).normalized * m_properties.m_edgingWidth;
				Vector2[] topTopEdge = new Vector2[]
				{
					topTop.m_islands[index].m_topPoints[0], left, left2, topTop.m_islands[index].m_bottomPoints[0]
				};
				
				meshObject = AddPointsAsMesh(objectToCull, "TopWestEdge", topTopEdge, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP TOP - Edge on east
				right = topTop.m_islands[index].m_topPoints[topTop.m_islands[index].m_topPoints.Count - 1];
				right2 = topTop.m_islands[index].m_bottomPoints[topTop.m_islands[index].m_bottomPoints.Count - 1];
				right1 = right + (topTop.m_islands[index].m_topPoints[topTop.m_islands[index].m_topPoints.Count - 2] - right).normalized * m_properties.m_edgingWidth;
				right3 = right2 + (topTop.m_islands[index].m_bottomPoints[topTop.m_islands[index].m_bottomPoints.Count - 2] - right2).normalized * m_properties.m_edgingWidth;
				Vector2[] topTopEdge2 = new Vector2[]
				{
					right1, right, right2, right3
				};
				
				meshObject = AddPointsAsMesh(objectToCull, "TopEastEdge", topTopEdge2, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				// TOP TOP - Glowing effect
				GeometryResult topTopTop = ActiveLevel.CreateGeometry(this, -1, topTop.m_islands[index].GetTopEdgeList(), -m_properties.m_goalHighlightGlowHeight, 0, 0, true);
				// The glow's first half of points gets alpha m_goalHighlightGlowBottomAlpha and
				// its second half m_goalHighlightGlowTopAlpha, so vertex colors fade across the
				// strip.
				Vector2[] topTopTopPoints = topTopTop.m_islands[0].GetFullPoints();
				
				Color[] colors = new Color[topTopTopPoints.Length];
				Color colorTop = m_properties.m_goalHighlightEdgeColor;
				colorTop.a = m_properties.m_goalHighlightGlowBottomAlpha;

				for (int index2 = 0; index2 < topTopTopPoints.Length / 2; index2++)
				{
					colors[index2] = colorTop;
				}
				
				Color colorBottom = m_properties.m_goalHighlightEdgeColor;
				colorBottom.a = m_properties.m_goalHighlightGlowTopAlpha;

				for (int index2 = topTopTopPoints.Length / 2; index2 < topTopTopPoints.Length; index2++)
				{
					colors[index2] = colorBottom;
				}
				meshObject = AddPointsAsMesh(objectToCull, "NewLight", topTopTopPoints, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor, null, colors);
				SetLayerOrder(meshObject, -1);

				left = topTopTop.m_islands[0].m_topPoints[0] + (topTopTop.m_islands[0].m_topPoints[1] - topTopTop.m_islands[0].m_topPoints[0]).normalized * m_properties.m_edgingWidth;
				left2 = topTopTop.m_islands[0].m_bottomPoints[0] + (topTopTop.m_islands[0].m_bottomPoints[1] - topTopTop.m_islands[0].m_bottomPoints[0]).normalized * m_properties.m_edgingWidth;
				Vector2[] topTopTopEdge = new Vector2[]
				{
					topTopTop.m_islands[0].m_topPoints[0], left, left2, topTopTop.m_islands[0].m_bottomPoints[0]
				};

				Color[] colorsEdge = new Color[]
				{
					m_properties.m_goalHighlightEdgeColor,
					m_properties.m_goalHighlightEdgeColor,
					colorBottom,
					colorBottom
				};

				meshObject = AddPointsAsMesh(objectToCull, "TopWestEdge", topTopTopEdge, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor, null, colorsEdge);
				SetLayerOrder(meshObject, 1);

				// Glow - Edge on east
				right = topTopTop.m_islands[0].m_topPoints[topTopTop.m_islands[0].m_topPoints.Count - 1];
				right2 = topTopTop.m_islands[0].m_bottomPoints[topTopTop.m_islands[0].m_bottomPoints.Count - 1];
				right1 = right + (topTopTop.m_islands[0].m_topPoints[topTopTop.m_islands[0].m_topPoints.Count - 2] - right).normalized * m_properties.m_edgingWidth;
				right3 = right2 + (topTopTop.m_islands[0].m_bottomPoints[topTopTop.m_islands[0].m_bottomPoints.Count - 2] - right2).normalized * m_properties.m_edgingWidth;
				Vector2[] topTopTopEdge2 = new Vector2[]
				{
					right1, right, right2, right3
				};

				Color[] colorsEdge2 = new Color[]
				{
					m_properties.m_goalHighlightEdgeColor,
					m_properties.m_goalHighlightEdgeColor,
					colorBottom,
					colorBottom
				};

				meshObject = AddPointsAsMesh(objectToCull, "TopEastEdge", topTopTopEdge2, m_goalExtraMaterial, m_properties.m_goalHighlightEdgeColor, null, colorsEdge2);
				SetLayerOrder(meshObject, -1);
				meshObject.transform.localPosition = new Vector3(0,0,-1);

				objectToCull.transform.localPosition = new Vector3(0,0,-1);
				
				// Renderers are collected while the overlay is still active, just before it is
				// hidden.
				m_objectMeshes.Add("TopTop " + index, objectToCull.GetComponentsInChildren(typeof(MeshRenderer)));
				
				objectToCull.SetActive(false);
			}
		}
	}

	private void SetLayerOrder(GameObject go, int layer)
	{
		// The object must already carry a MeshRenderer, as AddPointsAsMesh objects do.
		go.GetComponent<MeshRenderer>().sortingOrder = layer;
	}
	
	private GameObject AddPointsAsMesh(GameObject parent, string name, Vector2[] points, Material material, Color color, GameObject prefab = null, Color[] colors = null, Vector2[] uvs = null, bool customClipper = false, Vector2[] uvs1 = null)
	{
		// Triangulates the outline with Triangulator and puts the mesh on a new object or a prefab
		// instance under parent; a null material falls back to m_levelMaterial. colors, uvs,
		// customClipper and uvs1 pass straight to ToMesh.
		GameObject meshObject;

		if (prefab == null)
		{
			meshObject = new GameObject();
		}
		else
		{
			meshObject = GameObject.Instantiate(prefab);
		}

		meshObject.name = name;
		meshObject.transform.parent = parent.transform;
		
		Triangulator tri = new Triangulator(points);
		Mesh mesh = tri.ToMesh(color, colors, uvs, customClipper, uvs1);
		
		MeshRenderer renderer = meshObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		renderer.material = (material == null) ? m_levelMaterial : material;
		
		MeshFilter meshFilter = meshObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
		meshFilter.mesh = mesh;

		return meshObject;
	}

	private Collider2D AddPointsAsCollider(GameObject obj, Vector2[] points)
	{
		// Trigger-only polygon collider matching the mesh outline.
		PolygonCollider2D collider = obj.AddComponent<PolygonCollider2D>();
		collider.points = points;
		collider.isTrigger = true;

		return collider;
	}

	private void AddBoost(int boostID, GameObject go)
	{
		// Grows the per-boost lists up to boostID and records the object's current local position
		// as its rest position. UpdateBoosts writes rest + height every frame, so an object's
		// final local position must be set before it is registered, as callers here do.
		while (m_boosts.Count <= boostID)
		{
			m_boosts.Add(new List<GameObject>());
			m_boostStart.Add(new List<Vector3>());
		}
		m_boosts[boostID].Add(go);
		m_boostStart[boostID].Add(go.transform.localPosition);
	}

	private void AddBoostScaler(int boostID, GameObject go, float factor)
	{
		// Scalers start flattened (y scale 0); factor is the currentPct above which UpdateBoosts
		// starts growing them.
		while (m_boostScalers.Count <= boostID)
		{
			m_boostScalers.Add(new List<GameObject>());
			m_boostScalerFactor.Add(new List<float>());
		}
		m_boostScalers[boostID].Add(go);
		go.transform.localScale = new Vector3(1, 0, 1);
		m_boostScalerFactor[boostID].Add(factor);
	}

	public GameObject CreateLeftEdge(GameObject parent, string name, Vector2 top, Vector2 bottom, Vector2 angle, Material material, Color color, bool generateUVs = false)
	{
		// Quad from top and bottom extruded back along -angle by the edging width, placed at z
		// -0.1. With generateUVs the second UV set is 1 on the top points and 0 on the bottom
		// ones.
		Vector2[] childPoints1 = new Vector2[4];
		childPoints1[0] = top;
		childPoints1[1] = bottom;
		childPoints1[2] = (bottom) - angle * m_properties.m_edgingWidth;
		childPoints1[3] = (top) - angle * m_properties.m_edgingWidth;
		Vector2[] generatedUVs = null;
		
		if (generateUVs)
		{
			generatedUVs = new Vector2[]
			{
				new Vector2(0, 1),
				new Vector2(0, 0),
				new Vector2(0, 0),
				new Vector2(0, 1)
			};
		}

		GameObject mesh = AddPointsAsMesh(parent, name, childPoints1, material, color, null, null, null, false, generatedUVs);

		mesh.transform.localPosition = new Vector3(0,0,-0.1f);
		
		return mesh;
	}
	
	public void CreateBarTopTop(GameObject[] parents, List<Island> islands)
	{
		// Uses the type's prefab if it has one; primary UVs are the vertex positions and the
		// second set is 0 on the first half of points and 1 on the second. Every mesh gets a
		// trigger collider, and boosted ones also a moving edge-collider body along their top
		// points.
		int count = 0;
		foreach (Island island in islands)
		{
			Vector2[] points = island.GetFullPoints();
			
			Vector2[] uvEdgingPoints = new Vector2[points.Length];
			Vector2[] uvs = new Vector2[points.Length];
			for (int index = 0; index < points.Length; index++)
			{
				uvEdgingPoints[index] = points[index];
			}

			for (int index = 0; index < points.Length / 2; index++)
			{
				uvs[index] = new Vector2(0, 0);
			}

			for (int index = points.Length / 2; index < points.Length; index++)
			{
				uvs[index] = new Vector2(0, 1);
			}

			GameObject mesh = AddPointsAsMesh(parents[island.m_group], "TopTop " + count++, points, island.m_objectType.m_barTopMaterial,
				island.m_objectType.m_barTopColor, island.m_objectType.m_gameObject, null, uvEdgingPoints, true, uvs);

			if (island.m_boost != -1)
			{
				AddBoost(island.m_boost, mesh);
				AddBoostCollider(island.m_boost, parents[island.m_group], island.m_topPoints.ToArray());
			}

			AddPointsAsCollider(mesh, island.GetFullPoints());
		}
	}

	private void AddBoostCollider(int boost, GameObject parent, Vector2[] points)
	{
		// Three edge colliders on one kinematic body: the top surface and a vertical from each end
		// down m_boostHeight, with the boost physics material and layer 8 like the bar.
		// FixedUpdate moves the body and turns the colliders off at height 0.
		while (m_boostRigidBodies.Count <= boost)
		{
			m_boostRigidBodies.Add(new List<Rigidbody2D>());
		}

		while (m_boostColliders.Count <= boost)
		{
			m_boostColliders.Add(new List<EdgeCollider2D>());
		}
		
		GameObject newObject = new GameObject();
		newObject.name = "BoostCollider";
		newObject.transform.SetParent(parent.transform, false);
		
		EdgeCollider2D colliderUpper = newObject.AddComponent<EdgeCollider2D>();
		colliderUpper.points = points;
		colliderUpper.offset = new Vector2(0, m_properties.m_colliderOffset);
		colliderUpper.gameObject.layer = 8;
		colliderUpper.sharedMaterial = m_properties.m_boostMaterial;
		m_boostColliders[boost].Add(colliderUpper);
		
		colliderUpper = newObject.AddComponent<EdgeCollider2D>();
		colliderUpper.points = new Vector2[]
		{
			points[0],
			points[0] - new Vector2(0, m_properties.m_boostHeight)
		};
		colliderUpper.offset = new Vector2(0, m_properties.m_colliderOffset);
		colliderUpper.sharedMaterial = m_properties.m_boostMaterial;
		colliderUpper.gameObject.layer = 8;
		m_boostColliders[boost].Add(colliderUpper);
		
		colliderUpper = newObject.AddComponent<EdgeCollider2D>();
		colliderUpper.points = new Vector2[]
		{
			points[points.Length - 1],
			points[points.Length - 1] - new Vector2(0, m_properties.m_boostHeight)
		};
		colliderUpper.offset = new Vector2(0, m_properties.m_colliderOffset);
		colliderUpper.sharedMaterial = m_properties.m_boostMaterial;
		colliderUpper.gameObject.layer = 8;
		m_boostColliders[boost].Add(colliderUpper);

		Rigidbody2D rb = newObject.AddComponent<Rigidbody2D>();
		rb.isKinematic = true;
		rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		rb.interpolation = RigidbodyInterpolation2D.Interpolate;
		m_boostRigidBodies[boost].Add(rb);
	}

	public void AddSpring(Vector2 position, Island island, float boostHeight, GameObject parent, Island bottomIsland)
	{
		// A spring's x is left and right position
		// A spring's y is the bottom of the screen
		// And Y extends out to the m_properties.m_boostHeight * boost.m_height above the point
		//   So that it limits at the bottom of the boost pad
		
		float distanceOutside = 0.11f;
		// Fixed horizontal offsets of the spring's sides and insets, relative to the spring's x.
		float outerDistance = 0.13f;
		float innerDistance = 0.12f;
		float insideDistance = 0.05f;
		float bottomOfScreen = 0.0f;
		
		// The pad's bottom is sampled as if fully raised (shifted up m_boostHeight × boostHeight)
		// at four x values: the lower of the two inner samples sets the highlight's top, the
		// higher of the two outer samples the spring's top, both relative to position.
		Edge outer = island.GetMatchingBottomX(-outerDistance + innerDistance + position.x);
		outer.a.y += m_properties.m_boostHeight * boostHeight;
		outer.b.y += m_properties.m_boostHeight * boostHeight;
		Vector2 cutoff = outer.LineIntersectionPoint(-outerDistance + innerDistance + position.x);
		cutoff -= position;
		
		Edge right = island.GetMatchingBottomX(distanceOutside - insideDistance + position.x);
		right.a.y += m_properties.m_boostHeight * boostHeight;
		right.b.y += m_properties.m_boostHeight * boostHeight;
		Vector2 cutoff2 = right.LineIntersectionPoint(distanceOutside - insideDistance + position.x);
		cutoff2 -= position;

		// Pick the lowest cut
		float pickBottom = Mathf.Min(cutoff.y, cutoff2.y);

		// Find the highest cut
		Edge outerRight = island.GetMatchingBottomX(-outerDistance + position.x);
		outerRight.a.y += m_properties.m_boostHeight * boostHeight;
		outerRight.b.y += m_properties.m_boostHeight * boostHeight;
		Vector2 cutoffOuter = outerRight.LineIntersectionPoint(-outerDistance + position.x);
		cutoffOuter -= position;
		
		Edge outerLeft = island.GetMatchingBottomX(outerDistance + position.x);
		outerLeft.a.y += m_properties.m_boostHeight * boostHeight;
		outerLeft.b.y += m_properties.m_boostHeight * boostHeight;
		Vector2 cutoffOuter2 = outerLeft.LineIntersectionPoint(outerDistance + position.x);
		cutoffOuter2 -= position;
		
		// Pick the highest cut
		float pickHeight = Mathf.Max(cutoffOuter.y, cutoffOuter2.y);

		// The lower corners are where lines slanting from (x ∓ 0.11, y) up to (x ∓ 0.13, y +
		// pickHeight) meet the top of the bottom island.
		Edge intersect = bottomIsland.GetMatchingTopX(position.x - distanceOutside);
		Edge temp = new Edge();
		temp.a = new Vector2(position.x - distanceOutside, position.y);
		temp.b = new Vector2(position.x - outerDistance, position.y + pickHeight);
		Vector2 cutoffIntersect = intersect.LineIntersectionPoint(temp);
		cutoffIntersect -= position;

		Edge intersect2 = bottomIsland.GetMatchingTopX(position.x + distanceOutside);
		temp = new Edge();
		temp.a = new Vector2(position.x + distanceOutside, position.y);
		temp.b = new Vector2(position.x + outerDistance, position.y + pickHeight);
		Vector2 cutoffIntersect2 = intersect2.LineIntersectionPoint(temp);
		cutoffIntersect2 -= position;

		Vector2[] pointsLeft = new Vector2[4];
		pointsLeft[0] = cutoffIntersect;
		pointsLeft[1] = new Vector2(-outerDistance, pickHeight);
		pointsLeft[2] = new Vector2(outerDistance, pickHeight);
		pointsLeft[3] = cutoffIntersect2;

		GameObject springLeft = AddPointsAsMesh(parent, "BoostPadLeftSpring ", pointsLeft, m_goalExtraMaterial, m_properties.m_springBackgroundColor);
		springLeft.GetComponent<MeshRenderer>().sortingOrder = -5;
		springLeft.transform.localPosition = new Vector3(position.x, position.y, 0.3f);

		// Growth threshold is (m_boostHeight × boostHeight - pickHeight) / boostHeight.
		AddBoostScaler(island.m_boost, springLeft, (m_properties.m_boostHeight * boostHeight - pickHeight) / boostHeight);

		Edge leftEdge = new Edge { a = pointsLeft[0], b = pointsLeft[1] };

		Edge rightEdge = new Edge { a = pointsLeft[3], b = pointsLeft[2] };

		// The highlight reuses the array: its sides follow the spring's slanted sides from y 0 to
		// pickBottom, inset 0.12 on the left and 0.05 on the right, and it is parented to the
		// spring so it scales with it.
		pointsLeft[0].x = leftEdge.LineIntersectionPointY(bottomOfScreen).x + innerDistance;
		pointsLeft[0].y = bottomOfScreen;
		pointsLeft[1].x = leftEdge.LineIntersectionPointY(pickBottom - bottomOfScreen).x + innerDistance;
		pointsLeft[1].y = pickBottom - bottomOfScreen;

		pointsLeft[2].x = rightEdge.LineIntersectionPointY(pickBottom - bottomOfScreen).x - insideDistance;
		pointsLeft[2].y = pickBottom - bottomOfScreen;
		pointsLeft[3].x = rightEdge.LineIntersectionPointY(bottomOfScreen).x - insideDistance;
		pointsLeft[3].y = bottomOfScreen;

		GameObject stripeLeft = AddPointsAsMesh(parent, "BoostPadLeftSpringHighlight ", pointsLeft, m_goalExtraMaterial, m_properties.m_springHighlightColor);
		stripeLeft.GetComponent<MeshRenderer>().sortingOrder = -5;
		stripeLeft.transform.SetParent(springLeft.transform, false);
		stripeLeft.transform.localPosition = new Vector3(0, 0, -0.03f);
	}

	public void CreateBoostCovers(GameObject[] parents, List<Island> boosts, List<LevelChallengeBoostJump> boostInfo)
	{
		// For each boost island at least 0.3 wide along its bottom: a 0.06 cap on its top edges, a
		// 0.11 band below the cap, an edging strip below that, a light for animated patterns and
		// springs. Two springs sit m_springDistanceFromEdge + 0.09 in from the ends when they end
		// up more than 0.3 apart, otherwise one at the midpoint.
		float chunkiness = m_properties.m_chunkinessAmount;
		if (ActiveLevel.m_bar.GetComponent<Bar>() != null && ActiveLevel.m_bar.GetComponent<Bar>().m_isCurved)
		{
			chunkiness = 0;
		}
		
		for (int index = 0; index < boosts.Count; index++)
		{
			Island boost = boosts[index];
			if (boost.m_bottomPoints[boost.m_bottomPoints.Count - 1].x - boost.m_bottomPoints[0].x < 0.3f)
			{
				continue;
			}
			GeometryResult top = ActiveLevel.CreateGeometry(this, -1, boost.GetTopEdgeList(), 0.06f, chunkiness, m_properties.m_chunkinessFrequency);
			AddPointsAsMesh(parents[boost.m_group], "BoostPadTop " + index, top.m_islands[0].GetFullPoints(), m_levelMaterial, m_properties.m_boostPadTopColor).transform.localPosition = new Vector3(0, 0, 0.1f);
			
			// No light for an empty pattern or a pattern of just "H".
			if (boostInfo[boost.m_boost].m_pattern.m_pattern != string.Empty &&
			    boostInfo[boost.m_boost].m_pattern.m_pattern != "H")
			{
				Vector2 direction = boost.m_bottomPoints[boost.m_bottomPoints.Count - 1] - boost.m_bottomPoints[0];
				direction.Normalize();

				// Angle of the pad's bottom: acos gives 0 to 180 degrees and descending slopes are
				// negated, so direction (0.8, -0.6) gives about -36.87.
				float angle = Mathf.Acos(Vector2.Dot(new Vector2(1, 0), direction)) * Mathf.Rad2Deg;
				if (direction.y < 0)
				{
					angle = -angle;
				}

				float centerX = boost.m_bottomPoints[0].x + (boost.m_bottomPoints[boost.m_bottomPoints.Count - 1].x - boost.m_bottomPoints[0].x) / 2.0f;
				Vector2 topPoint = boost.GetMatchingTopX(centerX).LineIntersectionPoint(centerX);
				float topHeight = topPoint.y;
				Vector2 bottomPoint = boost.GetMatchingBottomX(centerX).LineIntersectionPoint(centerX);
				float bottomHeight = bottomPoint.y;
				GameObject prefab = m_properties.m_boostLightPrefab;

				if (boost.m_objectType.m_name == "Ice")
				{
					prefab = m_properties.m_boostLightPrefabIce;
				}
				
				// The light sits at mid x, halfway between top and bottom; parenting keeps its
				// world position and then z moves 0.1 forward.
				GameObject lightPrefab = Instantiate(prefab, new Vector3(centerX, bottomHeight + (topHeight - bottomHeight) / 2.0f, 0), Quaternion.AngleAxis(angle, new Vector3(0, 0, 1)));
				lightPrefab.transform.SetParent(parents[boost.m_group].transform, true);
				lightPrefab.transform.localPosition += new Vector3(0,0,-0.1f);
				AddBoost(boost.m_boost, lightPrefab);
			}

			GeometryResult bottomTop = ActiveLevel.CreateGeometry(this, -1, top.m_islands[0].GetBottomEdgeList(), 0.11f, chunkiness, m_properties.m_chunkinessFrequency);
			AddPointsAsMesh(parents[boost.m_group], "BoostPadBottom " + index, bottomTop.m_islands[0].GetFullPoints(), m_levelMaterial, m_properties.m_boostPadBottomColor).transform.localPosition = new Vector3(0, 0, 0.12f);
			
			GeometryResult bottom2 = ActiveLevel.CreateGeometry(this, -1, bottomTop.m_islands[0].GetBottomEdgeList(), m_properties.m_edgingWidth, 0, 0);
			AddPointsAsMesh(parents[boost.m_group], "BoostPadBottomEdge " + index, bottom2.m_islands[0].GetFullPoints(), m_levelMaterial, m_properties.m_boostPadEdgingColor).transform.localPosition = new Vector3(0, 0, 0.11f);

			float y = 0.09f;
			
			// Spring's x/y coordinate is the left spring point
			// It's also at the start of the top of the boost island
			// Find right point
			Vector2 left = top.m_islands[0].GetTopEdgeList()[0][0].a + (m_properties.m_springDistanceFromEdge + y) * (top.m_islands[0].GetTopEdgeList()[0][0].b - top.m_islands[0].GetTopEdgeList()[0][0].a).normalized;
			
			Edge edge = top.m_islands[0].GetTopEdgeList()[0][top.m_islands[0].GetTopEdgeList()[0].Count - 1];
			Vector2 right = edge.b + (m_properties.m_springDistanceFromEdge + y) * (edge.a - edge.b).normalized;
			if (right.x - left.x > 0.3f)
			{
				AddSpring(left, boost, boostInfo[boost.m_boost].m_height, parents[boost.m_group], top.m_islands[0]);
				AddSpring(right, boost, boostInfo[boost.m_boost].m_height, parents[boost.m_group], top.m_islands[0]);
			}
			else
			{
				AddSpring(left + (right - left) / 2.0f, boost, boostInfo[boost.m_boost].m_height, parents[boost.m_group], top.m_islands[0]);
			}
		}
	}

	public void CreateBarFront(GameObject[] parents, List<List<Vector2>> geometry, List<List<Vector2>> bottomGeometry)
	{
		// For each pre-island outline, builds the bar's front face: the ends are pushed out by
		// m_barOverhang along the outline and two bottom corners at y -10 are added. Alpha fades
		// along the top from the left corner value to the right one, with the bottom corners set
		// separately, and UVs are the positions. Outline i goes under group i, with side edgings,
		// an optional stripe and fitted decals as children.
		int count = 0;
		for (int index = 0; index < geometry.Count; index++)
		{
			List<Vector2> points = geometry[index];
			
			List<Vector2> topPoints = new List<Vector2>(points);
			Vector2 left = (topPoints[1] - topPoints[0]).normalized;
			topPoints[0] = topPoints[0] + left * m_properties.m_barOverhang;
			
			Vector2 right = topPoints[0];
			Vector2 right2 = (topPoints[topPoints.Count - 2] - topPoints[topPoints.Count - 1]).normalized;
			topPoints[topPoints.Count - 1] = topPoints[topPoints.Count - 1] + right2 * m_properties.m_barOverhang;
			Vector2 left2 = topPoints[topPoints.Count - 1];
			const float borderSize = 0.065f;
			
			// The bottom corners move inward by 0.065 per unit of height, measured from the left
			// end (held in right) to -10: left end (0,2) and right end at x 10 give height 12,
			// inset 0.78 and corners at x 0.78 and 9.22. The swap keeps their order if the insets
			// cross.
			float height = right.y - -10f;
			Vector2 newLeft = new Vector2(left2.x - borderSize * height, -10);
			Vector2 newRight = new Vector2(right.x + borderSize * height, -10);
			float temp;
			
			if (newRight.x > newLeft.x)
			{
				temp = newRight.x;
				newRight.x = newLeft.x;
				newLeft.x = temp;
			}
			topPoints.Add(newLeft);
			topPoints.Add(newRight);
			
			Material customMat = m_frontMaterial;
			if (GetLevelGroup().m_barFrontMaterial != null)
			{
				customMat = GetLevelGroup().m_barFrontMaterial;
			}
			Color[] colors = new Color[topPoints.Count];
			
			Vector2[] uv = new Vector2[topPoints.Count];
			LevelGroup.LevelGroupObject groupData = GetLevelGroup(0);
			for (int index2 = 0; index2 < topPoints.Count; index2++)
			{
				uv[index2] = new Vector2(topPoints[index2].x, topPoints[index2].y);
			}
			
			Color frontColor = m_properties.m_barFrontColor;
			if (GetLevelGroup().m_overrideBarFrontColor)
			{
				frontColor = GetLevelGroup().m_barFrontColor;
			}
			
			for (int index2 = 0; index2 < topPoints.Count - 2; index2++)
			{
				// percent is 0 at the left end and 1 at the right end, interpolating the top
				// corner alphas.
				float percent = (topPoints[index2].x - right.x) / (left2.x - right.x);
				colors[index2] = new Color(frontColor.r, frontColor.g, frontColor.b, groupData.topLeftCornerAlpha + percent * (groupData.topRightCornerAlpha - groupData.topLeftCornerAlpha));
			}
			colors[topPoints.Count - 2] = new Color(frontColor.r, frontColor.g, frontColor.b, groupData.bottomRightCornerAlpha);
			colors[topPoints.Count - 1] = new Color(frontColor.r, frontColor.g, frontColor.b, groupData.bottomLeftCornerAlpha);
			
			GameObject front = AddPointsAsMesh(parents[count], "Front", topPoints.ToArray(), customMat, frontColor, null, colors, uv);
			front.transform.localPosition = new Vector3(0, 0, 0.2f);
			Color frontEdgingColor = m_properties.m_barFrontEdgeColor;
			
			if (GetLevelGroup().m_overrideBarFrontColor)
			{
				frontEdgingColor = GetLevelGroup().m_barFrontEdgeColor;
			}
			Vector2[] childPoints1 = new Vector2[4];
			childPoints1[0] = left2;
			childPoints1[1] = left2 + right2 * m_properties.m_edgingWidth;
			childPoints1[2] = newLeft + right2 * m_properties.m_edgingWidth;
			childPoints1[3] = newLeft;
			GameObject edgingRight = AddPointsAsMesh(front, "Right edge", childPoints1, null, frontEdgingColor);
			edgingRight.transform.localPosition = new Vector3(0, 0, -0.05f);
			
			
			Vector2[] childPoints2 = new Vector2[4];
			childPoints2[0] = right;
			childPoints2[1] = newRight;
			childPoints2[2] = newRight - left * m_properties.m_edgingWidth;
			childPoints2[3] = right - left * m_properties.m_edgingWidth;
			GameObject edgingLeft = AddPointsAsMesh(front, "Left edge", childPoints2, null, frontEdgingColor);
			edgingLeft.transform.localPosition = new Vector3(0, 0, -0.05f);
			
			float minimumHeight = float.MaxValue;
			
			foreach (Vector2 point in points)
			{
				minimumHeight = Mathf.Min(minimumHeight, point.y);
			}
			
			Edge a1 = new Edge { a = right, b = newRight };
			Edge a2 = new Edge { a = left2, b = newLeft };
			
			if (groupData.m_stripeMaterial != null)
			{
				// Stripe
				Vector2[] stripe = new Vector2[4];
				// The stripe spans between the side lines a1 and a2, starting m_stripeOffsetV +
				// 0.25 below the outline's lowest point and m_stripeHeight tall; u follows x.
				Vector2[] stripeUVs = new Vector2[4];
				stripe[0] = a1.LineIntersectionPointY(minimumHeight - groupData.m_stripeOffsetV - 0.25f);
				stripeUVs[0] = new Vector2(stripe[0].x, 1);
				stripe[1] = a2.LineIntersectionPointY(minimumHeight - groupData.m_stripeOffsetV - 0.25f);
				stripeUVs[1] = new Vector2(stripe[1].x, 1);
				stripe[3] = a1.LineIntersectionPointY(minimumHeight - groupData.m_stripeOffsetV - groupData.m_stripeHeight - 0.25f);
				stripeUVs[3] = new Vector2(stripe[3].x, 0);
				stripe[2] = a2.LineIntersectionPointY(minimumHeight - groupData.m_stripeOffsetV - groupData.m_stripeHeight - 0.25f);
				stripeUVs[2] = new Vector2(stripe[2].x, 0);
				
				GameObject stripeObject = AddPointsAsMesh(front, "Stripes", stripe, groupData.m_stripeMaterial,
					Color.white, null, null, stripeUVs, true);

				stripeObject.transform.localPosition = new Vector3(0, 0, -0.05f);
			}
			
			// Check decals first
			if (groupData.m_decals != null && groupData.m_decals.Length != 0)
			{
				// Decals fit between the sides at their row: one decal, as many more as fit with
				// spacing, and the leftover split evenly. Width 10, padding 0.5, decal 2, spacing
				// 1: 9 usable, 1 + (int)(7 / 3) = 3 decals, 1 left, so the first starts 1.0 from
				// the left side and the rest follow every 3.
				float top3 = minimumHeight - groupData.m_decalHeight - groupData.m_decalVOffset - 0.25f;
				float left3 = a1.LineIntersectionPointY(top3).x;
				float right3 = a2.LineIntersectionPointY(top3).x;
				float maxWidth = right3 - left3;
				
				maxWidth -= groupData.m_decalMinPadding * 2;
				if (maxWidth >= groupData.m_decalWidth)
				{
					int decalCount = 1;
					maxWidth -= groupData.m_decalWidth;
					decalCount += (int) (maxWidth / (groupData.m_decalWidth + groupData.m_decalSpacing));
					maxWidth -= (decalCount - 1) * (groupData.m_decalWidth + groupData.m_decalSpacing);
					float startingX = maxWidth / 2.0f + groupData.m_decalMinPadding;
					
					for (int index2 = 0; index2 < decalCount; index2++)
					{
						float xPos = left3 + startingX + index2 * groupData.m_decalWidth;
						if (index2 > 0)
						{
							xPos += index2 * groupData.m_decalSpacing;
						}
						Vector3 position = new Vector3(xPos + groupData.m_decalWidth / 2.0f, top3 + groupData.m_decalHeight / 2.0f, -0.2f);
						// Decal prefabs are used in turn, cycling through the group's list.
						GameObject decal = Instantiate(groupData.m_decals[index2 % groupData.m_decals.Length], position, Quaternion.identity);
						decal.transform.SetParent(front.transform, false);
					}
				}
			}
			
			count++;
		}
	}
	
	public void CreateFrontEdging(GameObject[] parents, List<Island> islands)
	{
		int count = 0;
		foreach (Island island in islands)
		{
			// One top edging mesh per island at z -0.1, registered with its boost when it has one.
			GameObject mesh = AddPointsAsMesh(parents[island.m_group], "Top Edging " + count++, island.GetFullPoints(), island.m_objectType.m_barTopEdgeMaterial,
				island.m_objectType.m_barTopEdgeColor);

			mesh.transform.localPosition = new Vector3(0, 0, -0.1f);

			if (island.m_boost != -1)
			{
				AddBoost(island.m_boost, mesh);
			}
		}
	}
}
