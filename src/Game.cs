/*
 * Runs the game loop for a slide-the-cup game: it builds the scene, reads pointer drags into a
 * launch force, and moves through the states in the private State enum each frame. Awake
 * instantiates the level manager, background, backing board, UI and audio objects from prefabs and
 * loads the saved level. Update does nothing until CallTutorial has run or while the UI is paused;
 * after that, m_stateTimer holds back each state change. A slide ends in a fall, a stop on the
 * goal, or a stop short of it, and each leads to a reset, a level transition or an ad. Saved
 * progress, leaderboards and achievements are updated along the way.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using I2.Loc;
using UnityEngine.UI;

using VoxelBusters.NativePlugins;

public class Game : MonoBehaviour {

	/// <summary>
	/// Set in Awake and returned by the static Instance property, so only the most recently awoken
	/// Game is reachable.
	/// </summary>
	private static Game m_instance;

	[SerializeField] private LevelManager m_levelManagerPrefab = null;
	private LevelManager m_levelManager;
	
	/// <summary>
	/// Starts as the serialized reference; RecreateMilkshake and KickOffBackgroundLoader then
	/// destroy it and replace it at runtime, and it can stay null while a level move is still
	/// running.
	/// </summary>
	[SerializeField] private Milkshake m_milkshake = null;
	
	[SerializeField] private UI m_UIPrefab = null;
	private UI m_UI;
	
	[SerializeField] private GameObject m_splashScreenPrefab = null;
	
	
	[SerializeField] private BackingBoard m_backingBoardPrefab = null;
	[SerializeField] private BackingBoard m_backingBoardInfinitePrefab = null;
	/// <summary>
	/// m_backingBoard is the live board; m_previousBackingBoard only holds the outgoing one while
	/// NextLevelBackgroundOff slides it away. m_backingBoardStart is its rest position, used for
	/// parallax and snap-back.
	/// </summary>
	private BackingBoard m_backingBoard;
	private BackingBoard m_previousBackingBoard;
	private Vector3 m_backingBoardStart;
	
	[SerializeField] private GameObject m_masterAudioPrefab = null;
	
	/// <summary>
	/// Timings and distances for the level-complete transition: the bar waits m_barOffTimeOffset,
	/// then slides for m_barOffTime; props and background each slide over their own time along
	/// their own curves.
	/// </summary>
	[SerializeField][Range(0.0f,5.0f)] private float m_backgroundOffTime = 0.3f;
	[SerializeField][Range(-30.0f,30.0f)] private float m_backgroundOffDistance = -15.0f;
	[SerializeField][Range(0.0f,5.0f)] private float m_barOffTime = 0.3f;
	[SerializeField][Range(-30.0f,30.0f)] private float m_barOffDistance = -15.0f;
	[SerializeField][Range(0.0f,5.0f)] private float m_barOffTimeOffset = 1.0f;
	[SerializeField][Range(-30.0f,30.0f)] private float m_propsOffDistance = 10.0f;
	[SerializeField][Range(0.0f,5.0f)] private float m_propsOffTime = 0.3f;
	
	[SerializeField][Range(0.0f,5.0f)] private float m_milkshakeChallengeResetTime = 1.0f;
	/// <summary>
	/// Drag distance in world units that counts as full power; pulls are clamped to it and divided
	/// by it to get the 0..1 fraction that every power curve is evaluated at.
	/// </summary>
	[SerializeField][Range(1.0f,10.0f)] private float m_maxWorldPull = 5.0f;
	[SerializeField][Range(0.0f,10.0f)] private float m_leftTutorialZone = 1.0f;
	[SerializeField][Range(0.0f,40.0f)] private float m_topTutorialZoneSize = 1.0f;
	[SerializeField][Range(0.0f,3200.0f)] private float m_maxForce = 800.0f;
	[SerializeField][Range(0.0f,3.0f)] private float m_maxCamera = 1.0f;
	[SerializeField][Range(0.0f,1.0f)] private float m_cameraSnapBack = 0.3f;
	/// <summary>
	/// Extra zoom added at full pull: orthographicSize is multiplied by 1 + m_maxCameraZoom times
	/// the camera curve, so with 1.1 and a curve value of 1 the view becomes 2.1 times its rest
	/// size.
	/// </summary>
	[SerializeField][Range(1.0f,2.0f)] private float m_maxCameraZoom = 1.1f;
	/// <summary>
	/// A release whose unclamped pull is smaller than this in magnitude counts as a tap, not a
	/// launch.
	/// </summary>
	[SerializeField][Range(0.0f,1.0f)] private float m_deadZoneSize = 0.05f;
	[SerializeField][Range(0.0f,1.0f)] private float m_backgroundParallax = 1.0f;
	[SerializeField][Range(0.0f,1.0f)] private float m_foregroundParallax = 1.0f;
	[SerializeField][Range(0.0f,1.0f)] private float m_rightArrowMinPopin = 0.1f;
	[SerializeField][Range(0.0f,5.0f)] private float m_rightArrowShakeForce = 0.5f;
	[SerializeField][Range(0.0f,5.0f)] private float m_waitBeforeChallengeTransition = 0.7f;
	[SerializeField][Range(0.0f,5.0f)] private float m_waitAfterGlassSmash = 0.5f;
	[SerializeField][Range(0.0f,5.0f)] private float m_waitBeforeChallengeFinal = 1.5f;
	[SerializeField][Range(0.0f,5.0f)] private float m_waitBeforeChallengeFail = 0.7f;
	[SerializeField][Range(0.0f,5.0f)] private float m_screenShakeTime = 1.0f;
	[SerializeField][Range(0.0f,5.0f)] private float m_screenShakeAmplitude = 1.0f;

	
	/// <summary>
	/// Levels at this index pick random challenges and use the infinite backing board;
	/// InfiniteLevelIndex - 1 is the level whose completion leads into them.
	/// </summary>
	private int m_infiniteLevelIndex = 175;
	public int InfiniteLevelIndex { get { return m_infiniteLevelIndex; } }
	
	[SerializeField] private GameObject m_rightArrowPrefab = null;
	private GameObject m_rightArrow;
	private Animator m_rightArrowAnimator;
	private UnityEngine.SpriteRenderer m_hackRightArrowBackingSprite;
	private Transform[] m_rightArrowChildren = null;


	[SerializeField] private GameObject m_backgroundPrefab = null;
	private GameObject m_background;
	private GameObject m_previousBackground;
	private Vector3 m_backgroundStart;
	
	[SerializeField] private AudioController m_audioControllerPrefab = null;
	private AudioController m_audioController;

	[SerializeField] private UIRateItNow m_rateItNowPrefab = null;
	private UIRateItNow m_rateItNow;

	[SerializeField] private AdController m_adControllerPrefab = null;
	private AdController m_adController;
	
	[SerializeField] private Texture2D m_shadowTexture = null;
	
	[SerializeField] private AnimationCurve m_backgroundOffCurve = null;
	[SerializeField] private AnimationCurve m_barOffCurve = null;
	[SerializeField] private AnimationCurve m_propsOffCurve = null;
	
	/// <summary>
	/// Position, angle and time used by State.MilkshakeResetting to ease the cup from where it
	/// stopped (reset start) back to m_milkshakeStart.
	/// </summary>
	private float m_milkshakeCurrentResetTime = 0.0f;
	private Vector3 m_milkshakeStart;
	private Vector3 m_milkshakeResetStart;
	private float m_milkshakeResetAngleStart;
	private bool m_milkshakeResetIsNew;
	[SerializeField] private AnimationCurve m_milkshakeResetCurve = null;


	[SerializeField] private GameObject m_popEffect = null;
	[SerializeField] private GameObject m_failEffect = null;
	
	public delegate void RecreateAction ();
	/// <summary>
	/// Static, so subscribers outlive any single Game; it is raised just before each new milkshake
	/// is instantiated.
	/// </summary>
	public static event RecreateAction OnMilkshakeRecreate;

	public delegate void LanguageChangeAction ();
	public event LanguageChangeAction OnLanguageChange;
	
	[SerializeField] private AnimationCurve m_cameraMoveCurve = null;

	[SerializeField] private AnimationCurve m_powerCurve = null;
	[SerializeField] private Gradient m_arrowColorGradient = null;
	[SerializeField] private AnimationCurve m_rightArrowShakeCurve = null;
	/// <summary>
	/// Remaining backing-board dots to pop one by one in State.RemovingChallengeProgress after a
	/// failure.
	/// </summary>
	private int m_popsLeft;
	
	[SerializeField] private GameObject m_breakParticle = null;
	/// <summary>
	/// Counts down from m_screenShakeTime in DoScreenShake; 0 means no shake.
	/// </summary>
	private float m_currentShakeTime = 0;
	[SerializeField] private AnimationCurve m_screenShakeCurve = null;

	[SerializeField] private bool m_shippingBuild = false;

	private int m_currentInfiniteScoreAmount = 0;
	private int m_bestInfiniteScoreAmount = 0;

	/// <summary>
	/// How many pullback sound steps have already played for the current drag, so that only the
	/// difference is played each frame.
	/// </summary>
	private int m_currentPullbackBits = 0;
	
	public int GetCurrentInfiniteScore()
	{
		return m_currentInfiniteScoreAmount;
	}
	
	public int GetBestInfiniteScore()
	{
		return m_bestInfiniteScoreAmount;
	}

	public void SetBestInfiniteScore(int value)
	{
		m_bestInfiniteScoreAmount = value;	
	}
	
	/// <summary>
	/// Each call adds one to the current run. Only a new best is saved under "infBest" and sent to
	/// the leaderboard, and only if the social user is signed in.
	/// </summary>
	public void AddInfiniteScore()
	{
		m_currentInfiniteScoreAmount++;
		
		if (m_bestInfiniteScoreAmount < m_currentInfiniteScoreAmount)
		{
			m_bestInfiniteScoreAmount = m_currentInfiniteScoreAmount;

			SaveManager.SetInt("infBest", m_bestInfiniteScoreAmount);
            if (UnityEngine.Social.localUser.authenticated)
			{
				Social.ReportScore(m_bestInfiniteScoreAmount, "LEADERBOARD_INFINITE_ID", null);
			}
		}
	}

	public void ResetInfiniteScore()
	{
		m_currentInfiniteScoreAmount = 0;
	}

	/// <summary>
	/// Moves the start point to the one the level manager's raycast gives for challengeIndex. The
	/// live cup's attached objects are shifted by the vertical change, so they follow the new
	/// start.
	/// </summary>
	public void UpdateMilkshakeStart(int challengeIndex)
	{
		Vector3 milkshakeStart = m_levelManager.GetMilkshake().transform.localPosition;
		// RayCast returns a vertical offset at the cup's x for that challenge; adding it sets the
		// cup on that challenge's surface.
		milkshakeStart.y += m_levelManager.RayCast(milkshakeStart.x, challengeIndex);
		float diff = (milkshakeStart.y - m_milkshakeStart.y);
		if (m_milkshake)
		{
			m_milkshake.OffsetObjects(diff);
		}

		m_milkshakeStart = milkshakeStart;
	}
	/// <summary>
	/// Set by LevelComplete when the player has already gone past this level, so a replay does not
	/// show the new-shake screen again.
	/// </summary>
	private bool m_supressNewShake = false;
	
	public Vector3 GetMilkshakeResetStart()
	{
		return m_milkshakeResetStart;
	}
	
	public Camera Camera { get { return m_mainCamera; } }
	public Camera UICamera { get { return m_UICamera; } }
	public AudioController AudioController { get { return m_audioController; } }
	
	[SerializeField] private AnimationCurve m_visualWindFactor = new AnimationCurve();
	[SerializeField] private float m_maxVisualWind = 10.0f;

	/// <summary>
	/// Sets up the whole scene once. Language and mute come from PlayerPrefs, stray root objects
	/// are cleared, save data is loaded, and then every prefab is instantiated in order. The level
	/// must be loaded before the background, wind, backing board and colors, because those all ask
	/// LevelManager about the active level.
	/// </summary>
	private void Awake() 
	{
		m_instance = this;
		
		if (PlayerPrefs.HasKey("Language") && PlayerPrefs.GetString("Language") != string.Empty)
		{
			SetLanguage(PlayerPrefs.GetString("Language"));
		}

        if (PlayerPrefs.HasKey("Muted"))
            Muted = PlayerPrefs.GetInt ("Muted") == 1;
        
		// Destroys every root object except the kept names, one at a time. The scan restarts after
		// each DestroyImmediate because the array was gathered beforehand and can still hold
		// children of the destroyed root; touching their transforms afterwards would fail. It ends
		// when a full pass destroys nothing.
		while (true)
		{
			bool breakOut = true;
			foreach (GameObject gameObject in UnityEngine.GameObject.FindObjectsOfType (typeof(UnityEngine.GameObject))) 
			{
				if(gameObject.transform.root == gameObject.transform && gameObject.name == "Main Camera")
				{
					m_mainCamera = gameObject.GetComponent<Camera>();
				}
				
				if(gameObject.transform.root == gameObject.transform && gameObject.name == "UI Camera")
				{
					m_UICamera = gameObject.GetComponent<Camera>();
				}

				if(gameObject.transform.root == gameObject.transform &&	gameObject.name != "Game" 
				   && gameObject.name != "Main Camera" 
				   && gameObject.name != "IronSourceEvents" 
				   && gameObject.name != "UI Camera"
				   && gameObject.name != "Directional light"
				   && gameObject.name != "GameAnalytics")
				{
					UnityEngine.GameObject.DestroyImmediate(gameObject);
					breakOut = false;
					break;
				}
			}
			if(breakOut)
			{
				break;
			}
		}
		
		Application.targetFrameRate = 60;
		
		SaveManager.Initialise();
		if (SaveManager.HasKey("Reset"))
		{
			m_resetCount = SaveManager.GetInt("Reset");
		}
		
		Shader.SetGlobalTexture("_ShadowTex", m_shadowTexture);

		m_levelManager = GameObject.Instantiate(m_levelManagerPrefab);

		if (SaveManager.HasKey("Perfect"))
		{
			m_levelManager.MergePerfects(SaveManager.GetString("Perfect"));
		}

		m_maxLevelVisited = SaveManager.GetInt("Level");

		// Clamps a saved level that is past the end of the level list, for example 200 with 180
		// levels becomes 179.
		if(m_maxLevelVisited >= LevelManager.m_levels.Count)
		{
			m_maxLevelVisited = LevelManager.m_levels.Count - 1;
		}
		
		if (SaveManager.HasKey("Slides"))
		{
			m_totalSlides = SaveManager.GetInt("Slides");
		}

		m_rateItNow = Instantiate(m_rateItNowPrefab);
		
		m_adController = Instantiate(m_adControllerPrefab);

		// A save resting on the infinite level resumes with a random challenge instead of
		// challenge 0.
		if (m_maxLevelVisited == m_infiniteLevelIndex)
		{
			LevelManager.PickRandomChallenge();
			LevelManager.LoadLevel(m_maxLevelVisited, LevelManager.NextRandomLevel());
		}
		else
		{
			LevelManager.LoadLevel(m_maxLevelVisited, 0);
		}

		LevelManager.SetColors(true);

		// The background and backing board are rotated to the level's camera angle; their local
		// positions right after creation are kept as the rest positions for parallax and
		// snap-back.
		m_background = GameObject.Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		m_background.transform.rotation = Quaternion.Euler(0,0,LevelManager.GetCameraAngle());
		GameObject.Instantiate(m_masterAudioPrefab);

		m_audioController = GameObject.Instantiate(m_audioControllerPrefab);
		
		CreateWindObject();
		
		LevelManager.CreateBackgroundProps(m_background);
		m_backgroundStart = m_background.transform.localPosition;

		// The best infinite score is loaded on any level, so reaching the infinite level later
		// compares new scores with the stored best.
		if (SaveManager.HasKey("infBest"))
		{
			m_bestInfiniteScoreAmount = SaveManager.GetInt("infBest");
		}
		
		if (LevelManager.IsInfiniteLevel())
		{
			m_backingBoard = GameObject.Instantiate(m_backingBoardInfinitePrefab);
		}
		else
		{
			m_backingBoard = GameObject.Instantiate(m_backingBoardPrefab);
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0,0,LevelManager.GetCameraAngle());
		m_backingBoardStart = m_backingBoard.transform.localPosition;
		
		m_UI = GameObject.Instantiate(m_UIPrefab);
		m_UI.GetComponent<Canvas>().worldCamera = m_UICamera;

		m_rightArrow = GameObject.Instantiate(m_rightArrowPrefab);
		m_rightArrowAnimator = m_rightArrow.GetComponent<Animator>();
		m_hackRightArrowBackingSprite = m_rightArrow.transform.Find("PowerBacking").GetComponent<UnityEngine.SpriteRenderer>();
		// The arrow's children are cached so CheckInput can jitter them each frame without looking
		// them up.
		m_rightArrowChildren = new UnityEngine.Transform[m_rightArrow.transform.childCount];

		UpdateToDesiredVolume();
		
		GameObject.Instantiate(m_splashScreenPrefab);
		
		for (int i = 0; i < m_rightArrowChildren.Length; i++)
		{
			m_rightArrowChildren[i] = m_rightArrow.transform.GetChild(i);
		}
	}
	
	/// <summary>
	/// Points the background's "Wind" child along the level's wind vector and scales its particle
	/// speed, then starts, retunes or stops the wind loop. Vector2.Angle is unsigned, so the cross
	/// product's z sign gives the direction: wind (0,-1) gives 90 degrees, and a negative z turns
	/// that into -90.
	/// </summary>
	public void AdjustWind()
	{
		Vector2 windDirection = Instance.LevelManager.GetWindDirection();
		
		if(Instance.GetBackground().transform.Find("Wind") != null)
		{
			Transform windTransform = Instance.GetBackground().transform.Find("Wind").transform;
			float angle = Vector2.Angle(Vector2.right, windDirection);
			Vector3 cross = Vector3.Cross (Vector2.right, windDirection);

			windTransform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Sign(cross.z));
			
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = Instance.GetBackground().transform.Find("Wind").GetChild(0).GetComponent<ParticleSystem>().velocityOverLifetime;
			// The visual factor is the wind strength as a share of m_maxVisualWind, capped at 1
			// and reshaped by the curve. Magnitude 5 with a max of 10 evaluates the curve at 0.5,
			// and particle x speed then ranges from 80% to 100% of magnitude times that factor.
			float factor = (Instance.LevelManager.GetWindDirection().magnitude/m_maxVisualWind);
			factor = Mathf.Min (1, factor);
			factor = m_visualWindFactor.Evaluate (factor);
			velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(Instance.LevelManager.GetWindDirection().magnitude*0.8f*factor, Instance.LevelManager.GetWindDirection().magnitude* factor);
		}

		if(windDirection.magnitude == 0)
		{
			StopWindSound();
		}
		else
		{
			// A new loop is started only if none is tracked or the tracked variation has stopped,
			// so repeated calls retune the same sound instead of stacking copies.
			if (!m_windAudioPlaying || !m_windAudio.ActingVariation.IsPlaying) 
			{
				m_windAudio = MasterAudio.PlaySound(AudioController.m_windSoundName);
				m_windAudioPlaying = true;
			}

			m_windAudio.ActingVariation.VarAudio.pitch = Instance.AudioController.GetPitchForWind(windDirection.magnitude);
		}
	}
	private bool m_windAudioPlaying = false;
	private PlaySoundResult m_windAudio;
	/// <summary>
	/// Stops only a loop this class started and that is still playing, then clears the flag so the
	/// next AdjustWind starts a fresh one.
	/// </summary>
	public void StopWindSound() 
	{
		if (m_windAudioPlaying && m_windAudio.ActingVariation.IsPlaying) 
		{
			m_windAudio.ActingVariation.Stop(false);
			m_windAudioPlaying = false;
		}
	}
	
	/// <summary>
	/// Creates the wind object only for levels that have both a wind prefab and a non-zero wind; in
	/// every other case it just stops the sound. Parenting it to m_background means it is destroyed
	/// along with that background.
	/// </summary>
	public void CreateWindObject()
	{
		if (Instance.LevelManager.GetWindPrefab() != null)
		{
			if (Instance.LevelManager.GetWindDirection().magnitude != 0)
			{
				UnityEngine.GameObject wind = GameObject.Instantiate(Instance.LevelManager.GetWindPrefab());
				wind.name = "Wind";

				wind.transform.SetParent(m_background.transform, true);

				AdjustWind();
			}
			else
			{
				StopWindSound();
			}
		}
		else
		{
			StopWindSound();
		}
	}

	/// <summary>
	/// Rebuilds the background and backing board for the level that is now active, without the
	/// transition animation; used by debug jumps and GoToLevel. The level manager's position goes
	/// back to (0,0,20) because the bar-off transition shifts it.
	/// </summary>
	public void RecreateDebugBackingBoards()
	{
		Debug.Log ("Recreating!");
		m_levelManager.transform.localPosition = new Vector3(0, 0, 20);
		
		GameObject.Destroy (m_background.gameObject);
		
		m_background = GameObject.Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		
		CreateWindObject();

		// The logo and the backing board's first child stay hidden once the UI counters reach 3,
		// and are re-hidden on every rebuild.
		if(UI.GetShakeEntered() >= 3) m_background.transform.Find("Logo").gameObject.SetActive(false);

		m_background.transform.rotation = Quaternion.Euler(0,0, LevelManager.GetCameraAngle());
		LevelManager.CreateBackgroundProps(m_background);
		m_backgroundStart = m_background.transform.localPosition;
		
		GameObject.Destroy (m_backingBoard.gameObject);
		
		if (LevelManager.IsInfiniteLevel()) 
		{
            m_backingBoard = GameObject.Instantiate (m_backingBoardInfinitePrefab);
			if(UI.GetOptionsEntered() >= 3) m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
		} 
		else 
		{
			m_backingBoard = GameObject.Instantiate (m_backingBoardPrefab);
			if(UI.GetOptionsEntered() >= 3) m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0,0, LevelManager.GetCameraAngle());
		m_backingBoardStart = m_backingBoard.transform.localPosition;
		
		

	}
	
	/// <summary>
	/// Callback for the Play Games sign-in. On success it loads cloud data and pushes both stored
	/// scores; on failure it writes "cancelledAuthentication" so CallTutorial won't prompt again.
	/// </summary>
	private void AuthenticationFinished(bool success)
	{
		if (success)
		{
			CloudAndroid.LoadFromCloud("Game");
		}
		else
		{
			PlayerPrefs.SetInt ("cancelledAuthentication", 1);
		}

		if (success)
		{
			Social.ReportScore(m_bestInfiniteScoreAmount, "LEADERBOARD_INFINITE_ID", null);
			Social.ReportScore(LevelManager.GetPerfectCount(), "LEADERBOARD_PERFECT_ID", null);
		}
	}

	/// <summary>
	/// Configures and activates Play Games and sets m_tutorialCalled, which Update waits for before
	/// doing anything. First-time players below level 15 get the extra tutorial with time paused
	/// and the menu button hidden.
	/// </summary>
	public void CallTutorial()
	{
		m_tutorialCalled = true;

		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
		PlayGamesPlatform.InitializeInstance(config);
		
		PlayGamesPlatform.Activate ();

		if (!PlayerPrefs.HasKey ("cancelledAuthentication"))
		{
			PlayGamesPlatform.Instance.Authenticate(this.AuthenticationFinished);
		}
		UI.ShowMenuButton();

		if (!PlayerPrefs.HasKey("seenTutorial") && m_maxLevelVisited < 15)
		{
			m_UI.PauseTime();
			m_UI.DoExtraTutorial ();
			UI.HideMenuButton();
		}
	}

	public static  Game Instance
	{
		get
		{
			return m_instance;
		}
	}
	
	public LevelManager LevelManager
	{
		get
		{
			return m_levelManager;
		}
	}
	
	public Milkshake Milkshake
	{
		get
		{
			return m_milkshake;
		}
	}
	
	public AdController AdController
	{
		get
		{
			return m_adController;
		}
	}
	
	public GameObject PreviousBackground
	{
		get {
			return m_previousBackground;
		}
	}
	
	public bool ShippingBuild
	{
		get { return m_shippingBuild; }
	}
	
	public UI UI
	{ get {return m_UI;}}

	/// <summary>
	/// Freezes the cup into a kinematic body with no zone collider, and records its current
	/// position and angle as the start of the reset animation.
	/// </summary>
	public void TurnOffMilkshakeCollision()
	{
		m_milkshake.Lock();
		m_milkshake.GetComponent<Rigidbody2D>().isKinematic = true;
		m_milkshake.transform.Find("ZoneCollider").gameObject.SetActive(false);
		m_milkshakeResetStart = m_milkshake.transform.localPosition;
		m_milkshakeResetAngleStart = m_milkshake.transform.rotation.eulerAngles.z;
	}
	
	
	
	/// <summary>
	/// Saves only when the level is higher than the stored maximum. The leaderboard gets level + 1
	/// on every signed-in call, so index 0 reports 1. Achievements fire only at exactly indices 5,
	/// 20, 40, 60 and 80.
	/// </summary>
	public void SetMaxLevelVisited(int level)
	{
        if (m_maxLevelVisited < level)
        {
            Debug.Log ("MaxB: "+level);
            m_maxLevelVisited = level;

            SaveManager.SetInt("Level", m_maxLevelVisited);
            SaveManager.Save(false);
        }

        if (UnityEngine.Social.localUser.authenticated)
        {
            Social.ReportScore(level + 1, "LEADERBOARD_LEVEL_ID", null);
            if (level == 5) GiveAchievement("ACHIEVEMENT_LEVEL_5_ID");
            if (level == 20) GiveAchievement("ACHIEVEMENT_LEVEL_20_ID");
            if (level == 40) GiveAchievement("ACHIEVEMENT_LEVEL_40_ID");
            if (level == 60) GiveAchievement("ACHIEVEMENT_LEVEL_60_ID");
            if (level == 80) GiveAchievement("ACHIEVEMENT_LEVEL_80_ID");
        }
	}

	public void LevelLoadCallback(int level)
	{
        // An interstitial is preloaded only when none is loaded, the level is not the one just
        // before infinity, the first challenge is active, and at least three levels have been
        // completed (the "Replay" counter).
        if (!Instance.AdController.InterstitialLoaded && Instance.LevelManager.ActiveLevelIndex != Instance.LevelManager.m_properties.m_levelForInfinity - 1 && Instance.LevelManager.ActiveChallengeIndex == 0 && PlayerPrefs.GetInt("Replay") >= 3)
        {
            Instance.AdController.LoadInterstitialAd();
        }

        SetMaxLevelVisited(level);
    }

	/// <summary>
	/// Clears level progress, perfects and the tutorial flag, counts the reset, saves with true,
	/// and reloads level 0. Any pending cloud jump is dropped by clearing m_needsJump and
	/// "OverrideSave".
	/// </summary>
	public void ResetProgress()
	{
		m_maxLevelVisited = 0;

		SaveManager.SetInt("Level", m_maxLevelVisited);
		
		m_resetCount++;
		
		m_needsJump = false;
		
		SaveManager.SetInt("Reset", m_resetCount);
		
		SaveManager.SetString ("Perfect", string.Empty);
		
		if (PlayerPrefs.HasKey("OverrideSave"))
		{
			PlayerPrefs.DeleteKey("OverrideSave");
		}
		
		SaveManager.Save(true);
		
		PlayerPrefs.DeleteKey ("seenTutorial");
		
		GoToLevel (0); 
	}

	public int GetMaxLevelVisited()
	{
		return m_maxLevelVisited;
	}

	/// <summary>
	/// Destroys the current cup, then builds a new one from the level's template if the level move
	/// has finished. Otherwise it returns with m_milkshake null, and EnsureMilkshakeExists retries
	/// on each WaitingForDrop frame.
	/// </summary>
	public void RecreateMilkshake()
	{
		bool isntFirst = (m_milkshake != null);
		if (m_milkshake != null)
		{
			GameObject.Destroy(m_milkshake.gameObject);
			m_milkshake = null;
		}
		
		if (!LevelManager.LevelMoveFinished())
		{
			return;
		}
		if (OnMilkshakeRecreate != null) OnMilkshakeRecreate();
		
		m_milkshake = GameObject.Instantiate(LevelManager.GetMilkshake());

		// m_dontFillup starts true and is set again after each failure or challenge change. Every
		// time it is true, the new cup is filled once and the flag is cleared.
		if (m_dontFillup)
		{
			m_dontFillup = false;
			m_milkshake.FillUp();
		}
		
		Vector3 milkshakeStart = m_milkshake.transform.localPosition;
		milkshakeStart.y += m_levelManager.RayCast(milkshakeStart.x, -1);
		m_milkshake.transform.localPosition = milkshakeStart;
		
		m_milkshakeStart = m_milkshake.transform.position;

		// The spawn effect plays for a later cup flagged by m_needSpawn (set after a smash), never
		// for the very first cup, because m_suppressFirstSpawn starts true and is cleared here
		// after the first call.
		if (!isntFirst || m_needSpawn)
		{
			if (!m_suppressFirstSpawn)
			{
				m_needSpawn = false;

				m_milkshake.PlaySpawnEffect();
				LevelManager.MilkshakeSpawn();
			}
		}

		m_suppressFirstSpawn = false;
	}
	
	public GameObject GetBackground()
	{
		return m_background;
	}
	
	/// <summary>
	/// Starts the background half of a level transition. The outgoing background (z -5) and locked
	/// backing board (z -15) are kept in front, and the cup is destroyed. Then it loads the next
	/// level (random challenge if that is the infinite level), builds the new background and board,
	/// and hands over to NextLevelBackgroundOff. m_backgroundStart and m_backingBoardStart are left
	/// unchanged, and that state uses them to slide the old pieces away.
	/// </summary>
	public void KickOffBackgroundLoader()
	{
		Instance.LevelManager.transform.localPosition = new Vector3(0, 0, 20);
		
		MasterAudio.PlaySound("LevelSwooshBG");
		
		Vector3 start = Instance.LevelManager.GetBackgroundPrefab(m_backgroundPrefab).transform.localPosition;
		start.z = -5;
		m_backgroundWipe = 0.0f;
		
		m_previousBackground = m_background;
		m_previousBackground.transform.position = start;
		
		GameObject.Destroy (m_milkshake.gameObject);
		m_milkshake = null;

		m_previousBackingBoard = m_backingBoard;
		m_previousBackingBoard.Lock();

		start = m_previousBackingBoard.transform.localPosition;
		start.z = -15;
		m_previousBackingBoard.transform.localPosition = start;
		
		// Called before LoadLevel so the perfect check runs against the level just finished.
		LevelManager.TestForPerfectLevel();
		
		if(Instance.LevelManager.ActiveLevelIndex == InfiniteLevelIndex-1)
			Instance.LevelManager.LoadLevel(Instance.LevelManager.ActiveLevelIndex + 1, LevelManager.NextRandomLevel());
		else
		Instance.LevelManager.LoadLevel(Instance.LevelManager.ActiveLevelIndex + 1, 0);
		
		Instance.LevelManager.SetColors(false);
		
		m_background = GameObject.Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		CreateWindObject();

		if(UI.GetShakeEntered() >= 3) m_background.transform.Find("Logo").gameObject.SetActive(false);

		m_background.transform.rotation = Quaternion.Euler(0,0,LevelManager.GetCameraAngle());
		LevelManager.CreateBackgroundProps(m_background);

		if (LevelManager.IsInfiniteLevel()) 
		{
            m_backingBoard = GameObject.Instantiate (m_backingBoardInfinitePrefab);
			if(UI.GetOptionsEntered() >= 3) m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
		} 
		else 
		{
			m_backingBoard = GameObject.Instantiate (m_backingBoardPrefab);
			if(UI.GetOptionsEntered() >= 3) m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0,0,LevelManager.GetCameraAngle());

		m_state = State.NextLevelBackgroundOff;
	}
	public void EnsureMilkshakeExists()
	{
		if (m_milkshake == null)
		{
			RecreateMilkshake();
		}
	}
	
	private float m_oldScreenPos = 0.0f;
	private float m_backgroundWipe = 0.0f;
	private float m_barWipe = 0.0f;
	private float m_propsWipe = 0.0f;
	
	
	/// <summary>
	/// Turns the pointer into a launch and returns true only on the frame a force is applied. While
	/// held, the pull grows as the finger moves left of the touch-down point, clamped to
	/// 0..m_maxWorldPull; the camera, parallax layers, power bar, arrow and sounds all follow the
	/// pull fraction. On release, a rightward drag, a tap, or a release that started in the
	/// tutorial zone shows the tutorial instead of launching.
	/// </summary>
	public bool CheckInput()
	{
		if (Input.GetMouseButton (0))
		{
			//Force position this frame
			m_mainCamera.transform.localPosition = new Vector3(5, 0, -10);
			Quaternion savedRotation = m_mainCamera.transform.rotation;
			m_mainCamera.transform.rotation = Quaternion.identity;
			Vector3 newTouch = m_mainCamera.ScreenToWorldPoint (Input.mousePosition);
			m_mainCamera.transform.rotation = savedRotation;
			
			
			// Smooths the x reading by moving 30% of the way toward the new point each frame: old
			// 2.0 and raw 4.0 give 2.6.
			newTouch.x = m_oldScreenPos + (newTouch.x - m_oldScreenPos) * 0.3f;
			m_oldScreenPos = newTouch.x;
			
			float old = m_currentWorldPull;
			
			
			m_currentWorldPull = m_startTouch.x - newTouch.x;
			m_attemptedWorldPull = m_currentWorldPull;
			m_currentWorldPull = Mathf.Min (m_currentWorldPull, m_maxWorldPull);
			m_currentWorldPull = Mathf.Max (0.0f, m_currentWorldPull);
			
			if (old < m_rightArrowMinPopin && m_currentWorldPull >= m_rightArrowMinPopin && !m_inPopinPhase)
			{
				m_rightArrowAnimator.SetTrigger("PopIn");
				Milkshake.PopInPowerBar();
				m_inPopinPhase = true;
			}

			// Converts the pull into discrete sound steps. With 10 steps and a max pull of 5, a
			// pull of 2.6 gives step 5; coming from step 2, three sounds play for steps 3, 4 and
			// 5, with pitch evaluated at 0.3, 0.4 and 0.5. Pulling back counts down the same way.
			int pullbackAmount = (int) ((m_currentWorldPull/m_maxWorldPull) * LevelManager.m_properties.m_pullbackSoundBits);

			if (pullbackAmount != m_currentPullbackBits)
			{
				for (int i = 0; i < Mathf.Abs (pullbackAmount - m_currentPullbackBits); i++)
				{
					int newBit = (int) (m_currentPullbackBits + (i+1) * Mathf.Sign (pullbackAmount - m_currentPullbackBits));
					MasterAudio.PlaySound(LevelManager.m_properties.m_pullbackSound,1,LevelManager.m_properties.m_pullbackPitch.Evaluate(newBit/(float)(LevelManager.m_properties.m_pullbackSoundBits)));
				}

				m_currentPullbackBits = pullbackAmount;
			}
			
			float factor = m_maxCamera * m_cameraMoveCurve.Evaluate(m_currentWorldPull/m_maxWorldPull);
			
			m_mainCamera.transform.localPosition = new Vector3(5.0f + factor, 0, -10);
			m_background.transform.localPosition = m_backgroundStart + new Vector3(m_backgroundParallax * factor, 0.0f, 0.0f);
			m_backingBoard.transform.localPosition = m_backingBoardStart + new Vector3(m_backgroundParallax * factor, 0.0f, 0.0f);
			
			LevelManager.SetForegroundX(-m_foregroundParallax * factor);
			// With no zoom, orthographicSize = 5 / width * height, so the visible width is always
			// 10 world units; a camera at x = 5 then shows x from 0 to 10 at any aspect ratio.
			m_mainCamera.orthographicSize = 5.0f/Screen.width * Screen.height * (1.0f+m_maxCameraZoom * m_cameraMoveCurve.Evaluate(m_currentWorldPull/m_maxWorldPull));
			
			if (m_inPopinPhase)
			{
				m_rightArrowAnimator.Play("powerUp", 0, m_currentWorldPull/m_maxWorldPull);
			}
			
			Milkshake.SetPowerbarSpeed(m_currentWorldPull/m_maxWorldPull);
			
			m_hackRightArrowBackingSprite.color = m_arrowColorGradient.Evaluate(m_currentWorldPull/m_maxWorldPull);
			Milkshake.SetPowerBarColor (m_arrowColorGradient.Evaluate(m_currentWorldPull/m_maxWorldPull));
			
			float shake = m_rightArrowShakeCurve.Evaluate(m_currentWorldPull/m_maxWorldPull) * m_rightArrowShakeForce;
			
			float shakex = UnityEngine.Random.Range(0.0f,shake);
			float shakey = UnityEngine.Random.Range(0.0f,shake);
			
			foreach(Transform transform in m_rightArrowChildren)
			{
				transform.localPosition = new Vector3(shakex, shakey, 0);
			}
		}
		else if (Input.GetMouseButtonUp (0))
		{
			if (m_inPopinPhase)
			{
				m_rightArrowAnimator.SetTrigger("PopOut");
				Milkshake.PopOutPowerBar();
			}

			m_currentPullbackBits = 0;
			m_inPopinPhase = false;
			//Add milkshake depending on what we are doing with the power bar
			if (m_attemptedWorldPull < 0.0f)
			{
				m_UI.DoTutorial ();
				
			}
			else
				if (Mathf.Abs (m_attemptedWorldPull) < m_deadZoneSize)
			{
				m_tapCounter++;
				
				// Only every third dead-zone tap opens the tutorial; the counter resets then, and
				// also on each launch in Update.
				if (m_tapCounter == 3)
				{
					m_UI.DoTutorial ();
					m_tapCounter = 0;
				}
			}
			else
			{
				float startTouchY = m_startTouch.y - Milkshake.transform.position.y;
				
				Debug.Log ("Touch down zone values: "+m_startTouch.x+","+startTouchY);

				// The tutorial zone is left of m_leftTutorialZone in x and within half of
				// m_topTutorialZoneSize above or below the cup's height; a release that started
				// there zooms back instead of launching.
				if (m_startTouch.x < m_leftTutorialZone && startTouchY > -m_topTutorialZoneSize/2.0f && startTouchY < m_topTutorialZoneSize/2.0f)
				{
					m_UI.DoTutorial ();
					m_zoomingBack = true;
				}
				else
				{
					LevelManager.PlayWhoosh(m_currentWorldPull/m_maxWorldPull);
					Milkshake.AddForce (m_maxForce*m_powerCurve.Evaluate(m_currentWorldPull/m_maxWorldPull));
					
					return true;
				}
			}
			
			
		}
		else if (Milkshake != null && Milkshake.DebugForce() != 0)
		{
			m_currentWorldPull = Milkshake.DebugForce(); 
			
			
			m_mainCamera.transform.localPosition = new Vector3(5.0f + m_maxCamera * m_cameraMoveCurve.Evaluate(m_currentWorldPull/m_maxWorldPull), 0, -10);
			m_mainCamera.orthographicSize = 5.0f/Screen.width * Screen.height * (1.0f+m_maxCameraZoom * m_cameraMoveCurve.Evaluate(m_currentWorldPull/m_maxWorldPull));
			
			if (Milkshake.DebugForce() >= 1.0f)
			{
				
				Milkshake.AddForce (m_maxForce*m_powerCurve.Evaluate(m_currentWorldPull/m_maxWorldPull));
				return true;
			}
		}
		else if (m_simulating)
		{
			// In simulation each Idle frame launches at m_currentSimulate, then raises it by 0.05,
			// so the result is later stored under the raised value (a launch at 0 is recorded as
			// 0.05).
			m_currentWorldPull = m_currentSimulate; 
			Milkshake.AddForce (m_maxForce*m_powerCurve.Evaluate(m_currentWorldPull/m_maxWorldPull));
			m_currentSimulate += 0.05f;
			
			return true;
		}
		
		return false;
	}
	
	private Vector3 m_startTouch;
	
	private float m_currentWorldPull;
	
	//Used for determining what was tapped
	private float m_attemptedWorldPull;
	private bool m_zoomingBack = false;
	private bool m_inPopinPhase = false;
	
	/// <summary>
	/// Sends the cup back to its start for another try at the same challenge; with newWind the
	/// level picks new wind and the backing board shows it.
	/// </summary>
	public void RestartChallenge(bool newWind)
	{
		TurnOffMilkshakeCollision();
		m_state = State.MilkshakeResetting;
		m_milkshakeResetIsNew = false;
		
		if (newWind)
		{
			LevelManager.RepickWind();
			m_backingBoard.UpdateWind();
		}
	}

	/// <summary>
	/// Counts the shake timer down and jitters the camera around its rest position. The curve is
	/// evaluated at the remaining fraction, and the offset range is power times amplitude: power
	/// 0.5 with amplitude 1 gives offsets in -0.25..0.25.
	/// </summary>
	public void DoScreenShake()
	{
		if (m_currentShakeTime > 0)
		{
			m_currentShakeTime = Mathf.Max (0, m_currentShakeTime - Time.deltaTime);
			float power = m_screenShakeCurve.Evaluate(m_currentShakeTime/m_screenShakeTime);
			m_mainCamera.transform.localPosition = new Vector3 (5,0,-10) + new Vector3(UnityEngine.Random.Range (-power * m_screenShakeAmplitude/2.0f, power * m_screenShakeAmplitude/2.0f), 
			                                                                           UnityEngine.Random.Range (-power * m_screenShakeAmplitude/2.0f, power * m_screenShakeAmplitude/2.0f),
			                                                                           0
			                                                                           );
		}
	}

	private int m_adAssistChances = 0;
	private int m_totalSlides = 0;

	/// <summary>
	/// Shows the assist display and grants three retries; failures spend these before any progress
	/// is lost.
	/// </summary>
	public void GiveAdAssist()
	{
		m_backingBoard.ShowAdAssist();
		GiveAdAssistChances(3);
	}

	public int GetAdAssistChances() { return m_adAssistChances; }

	public void ClearAdAssistChances()
	{
		m_adAssistChances = 0;
	}

	public void GiveAdAssistChances(int amount)
	{
		m_adAssistChances = amount;
	}

	/// <summary>
	/// Spends one retry and plays the fail effect at that slot's position on the board; the display
	/// is hidden when the count reaches 0.
	/// </summary>
	public void UseAdAssistChance() {
		m_adAssistChances--;
		
		m_backingBoard.UseAdAssist (m_adAssistChances);
		Vector3 target = m_backingBoard.GetWorldPositionForAssist(m_adAssistChances);
		target.z = 10;
		GameObject effect = GameObject.Instantiate (m_failEffect, target, Quaternion.identity);
		effect.transform.SetParent(transform, true);
		
		if (m_adAssistChances == 0)
		{
			m_backingBoard.HideAdAssist();
		}
	}

	public void ResetInfiniteAssists()
	{
	}
	
	/// <summary>
	/// Purchased means a saved "InfiniteAssists" value above 0.
	/// </summary>
	public bool IsInfiniteAssistsPurchased
	{ 
		get { return SaveManager.HasKey("InfiniteAssists") && SaveManager.GetInt("InfiniteAssists") > 0; } }
	
	public void SetInifiteAssistsPurchased(bool purchased)
	{
	}

	public void SendDesignEvent(string name)
	{
	}
	
	/// <summary>
	/// Binds _ReportAchievement to a native function linked into the player binary under the
	/// "__Internal" library name.
	/// </summary>
	public static class achievements
	{
		[System.Runtime.InteropServices.DllImport("__Internal")]
		public static extern void _ReportAchievement(string achievementID, float progress);
	}
	
	/// <summary>
	/// Keyboard shortcuts, checked each frame that no state timer is running. L, K and J jump by 1,
	/// 10 and -10 levels, clamped to the list. Arrows step through challenges, R resets progress,
	/// and G toggles the launch-force sweep. Every jump rebuilds the scenery and cup and returns to
	/// WaitingForDrop.
	/// </summary>
	public void CheckDebugKeys()
	{
		if (Input.GetKeyUp(KeyCode.A))
		{
			UI.ShowAd();
		}
		
		
		if (Input.GetKeyUp(KeyCode.L))
		{
			int newLevel = LevelManager.ActiveLevelIndex + 1;
			
			if (newLevel > LevelManager.m_levels.Count - 1)
			{
				newLevel = LevelManager.m_levels.Count - 1;
			}
			
			LevelManager.LoadLevel(newLevel,0);
			LevelManager.SetColors(true);
			m_adController.DebugResetNewLevel();
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			
			m_state = State.WaitingForDrop;
		}
		
		if (Input.GetKeyUp(KeyCode.K))
		{
			int newLevel = LevelManager.ActiveLevelIndex + 10;
			
			if (newLevel > LevelManager.m_levels.Count - 1)
			{
				newLevel = LevelManager.m_levels.Count - 1;
			}
			
			// K steps back from the target until it finds a level with at least one challenge.
			while (LevelManager.m_levels[newLevel].m_challenges.Count == 0)
			{
				newLevel--;
			}
			
			LevelManager.LoadLevel(newLevel,0);
			m_adController.DebugResetNewLevel();
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			
			m_state = State.WaitingForDrop;
		}
		
		if (Input.GetKeyUp(KeyCode.J))
		{
			int newLevel = LevelManager.ActiveLevelIndex - 10;
			
			if (newLevel < 0)
			{
				newLevel = 0;
			}
			
			LevelManager.LoadLevel(newLevel,0);
			m_adController.DebugResetNewLevel();
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			
			m_state = State.WaitingForDrop;
		}
		
		if (Input.GetKeyUp(KeyCode.LeftArrow))
		{
			LevelManager.PreviousLevel();
			
			if (LevelManager.ActiveChallengeIndex == LevelManager.GetChallengeCount - 1)
			{
				m_adController.DebugResetNewLevel();
			}
			
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			
			m_state = State.WaitingForDrop;
		}
		
		if (Input.GetKeyUp(KeyCode.RightArrow))
		{
			if(LevelManager.ActiveChallengeIndex == 0)
			{
				m_adController.DebugResetNewLevel();
			}
			
			if (!LevelManager.IsInfiniteLevel())
			{
				LevelManager.NextLevel();
			}
			else
			{
				LevelManager.PickRandomChallenge();
				LevelManager.LoadLevel(LevelManager.ActiveLevelIndex, LevelManager.NextRandomLevel());
			}

			RecreateDebugBackingBoards();
			LevelManager.SetColors(true);
			RecreateMilkshake();
			
			m_state = State.WaitingForDrop;
		}
		
		if (Input.GetKeyUp(KeyCode.R))
		{
			ResetProgress();
		}
		
		if (Input.GetKeyUp(KeyCode.G))
		{
			m_simulating = !m_simulating;
			m_currentSimulate = 0;
			if (!m_simulating) DumpSimulate();
			m_simData.Clear();
		}
	}
	
	private bool m_simulating = false;
	private float m_currentSimulate = 0.0f;
	private Dictionary<float, string> m_simData = new Dictionary<float, string>();
	/// <summary>
	/// Logs the share of recorded sweep launches that stopped, fell or reached the goal; with 100
	/// entries of which 20 are "Stop", it prints 20.00% stopped.
	/// </summary>
	public void DumpSimulate()
	{
		float total = 0.0f;
		float fail = 0.0f;
		float success = 0.0f;
		float stop = 0.0f;
		
		foreach (KeyValuePair<float, string> sim in m_simData)
		{
			total++;
			
			if (sim.Value == "Stop")
			{	
				stop++;
			}
			
			if (sim.Value == "Fall")
			{	
				fail++;
			}
			if (sim.Value == "Success")
			{	
				success++;
			}
		}
		
		Debug.Log ((stop/total * 100.0f).ToString("F2")+"% stopped, "+(fail/total * 100.0f).ToString("F2")+"% fell, "+(success/total * 100.0f).ToString("F2")+"% goal, ");
	}
	
	public void DebugRemove()
	{
		if (m_backingBoard != null)
		{ 
			Debug.Log ("removing");
			m_backingBoard.transform.GetChild(0).gameObject.SetActive (false);
		}
	}
	
	public void DebugRemoveBB()
	{
		if (m_background != null)
		{ 
			m_background.transform.Find("Logo").gameObject.SetActive (false);
		}
	}
	
	/// <summary>
	/// Jumps straight to level, challenge 0, rebuilding scenery, colors and cup without a
	/// transition.
	/// </summary>
	public void GoToLevel(int level)
	{
		LevelManager.LoadLevel(level,0);
		RecreateDebugBackingBoards();
		LevelManager.SetColors(true);
		RecreateMilkshake();
		
		m_state = State.WaitingForDrop;
	}

	private string m_language = string.Empty;
	/// <summary>
	/// An empty name is stored and ignored. A known name becomes the current language, is saved to
	/// PlayerPrefs and raises OnLanguageChange. Unknown names are only logged.
	/// </summary>
	public void SetLanguage(string language)
	{
		m_language = language;

		if (m_language != string.Empty && LocalizationManager.HasLanguage(m_language))
		{
			LocalizationManager.CurrentLanguage = m_language;
			
			PlayerPrefs.SetString("Language", language);

            if (OnLanguageChange != null) OnLanguageChange();
        }
		else if (m_language != string.Empty )
		{
			Debug.LogError("Unable to find language: "+m_language);
		}
	}
	
	/// <summary>
	/// Counts each pause so OpenSpecialURLInternal can tell whether the app was left; the pause is
	/// also passed to the IronSource agent.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			m_leftAppCount++;
		}
		
		IronSource.Agent.onApplicationPause(isPaused);
	}
	private int m_leftAppCount = 0;
	
	public void OpenSpecialURL(string specialUrl, string backupURL)
	{
		StartCoroutine(OpenSpecialURLInternal (specialUrl, backupURL));
	}
	
	/// <summary>
	/// Opens specialUrl, then waits one second. If the app was not paused in that time, the link is
	/// taken not to have opened another app, and backupURL is opened.
	/// </summary>
	IEnumerator OpenSpecialURLInternal(string specialUrl, string backupURL)
	{		
		int oldLeftAppCount = m_leftAppCount;
		Application.OpenURL(specialUrl);
		
		yield return new WaitForSeconds(1.0f);
		
		if (m_leftAppCount <= oldLeftAppCount)
		{
			Application.OpenURL(backupURL);
		}
	}

	
	/// <summary>
	/// Eases the camera, zoom, background, board and foreground back to rest by m_cameraSnapBack of
	/// the remaining gap per frame: at 0.3 a gap of 1 becomes 0.7, then 0.49. Once the zoom is
	/// within 0.01 of rest, everything snaps exactly and the flag clears.
	/// </summary>
	public void CheckZoomingBack()
	{
		if (m_zoomingBack)
		{
			m_mainCamera.transform.localPosition += (new Vector3(5, 0, -10) - m_mainCamera.transform.localPosition)*m_cameraSnapBack;
			m_mainCamera.orthographicSize += (5.0f/Screen.width * Screen.height - m_mainCamera.orthographicSize)*m_cameraSnapBack;
			m_background.transform.localPosition += (m_backgroundStart - m_background.transform.localPosition) * m_cameraSnapBack;
			
			m_backingBoard.transform.localPosition += (m_backingBoardStart - m_backingBoard.transform.localPosition) * m_cameraSnapBack;
			
			LevelManager.SmoothBackForeground(m_cameraSnapBack);
			
			if (Mathf.Abs (5.0f/Screen.width * Screen.height - m_mainCamera.orthographicSize) < 0.01f)
			{
				m_mainCamera.transform.localPosition = new Vector3(5, 0, -10);
				m_mainCamera.orthographicSize = 5.0f/Screen.width * Screen.height;
				
				m_background.transform.localPosition = m_backgroundStart;
				m_backingBoard.transform.localPosition = m_backingBoardStart;
				
				LevelManager.ResetForeground();
				m_zoomingBack = false;
			}
		}
	}
	
	/// <summary>
	/// Starts the level-complete sequence: the UI popup shows, the cup celebrates, and
	/// NextLevelBarOff begins after m_waitBeforeChallengeFinal. The "Replay" counter rises by one,
	/// and from the third completion on replayFBAd is set, so an interstitial plays when the
	/// background transition ends.
	/// </summary>
	public void LevelComplete()
	{
		m_adAssistChances = 0;
		m_adController.HalvePoints();
		
		// The cup's position is kept here so the bar-off slide can move it along with the bar.
		m_milkshakeResetStart = m_milkshake.transform.localPosition;
		
		m_UI.ShowPopup(m_milkshake.transform.position);
		
		m_milkshake.Celebrate();
		
		m_stateTimer = m_waitBeforeChallengeFinal;
		
		m_supressNewShake = m_maxLevelVisited > LevelManager.ActiveLevelIndex;
		
		replayFBAd = false;

        PlayerPrefs.SetInt ("Replay", PlayerPrefs.GetInt("Replay") + 1);

        if (PlayerPrefs.GetInt("Replay") >= 3)
        {
            replayFBAd = true;
        }

		m_state = State.NextLevelBarOff;
		m_UI.DisableMenuButton();
		
		m_barWipe = 0;
		m_propsWipe = 0;
	}

	public void GiveAchievement(string ID)
	{
		// Each achievement is reported only in shipping builds, until a report succeeds; that is
		// kept per device, keyed by its ID in PlayerPrefs.
		if (m_shippingBuild && !PlayerPrefs.HasKey(ID))
		{
            Social.ReportProgress(ID, 100, (bool success) =>
            {
                if (success) PlayerPrefs.SetInt(ID, 1);
            });
		}
	}
	
	private int m_resetCount = 0;
	
	private bool m_needSpawn = false;
	private bool m_dontFillup = true;
	private bool m_suppressFirstSpawn = true;

	private State m_state = State.WaitingForDrop;
	private float m_stateTimer = 0.0f;
	private int m_maxLevelVisited = 0;
	private bool m_tutorialCalled = false;
	
	/// <summary>
	/// Runs one frame of play. Nothing happens until CallTutorial has run or while the UI is
	/// paused. Touch-down is recorded before the state logic runs. While m_stateTimer counts down,
	/// the switch is skipped; only the NextLevelBarOff entry step runs, on the frame the timer
	/// reaches 0.
	/// </summary>
	public void Update () 
	{
		if (m_UI.IsPaused() || m_tutorialCalled == false) return;
		
		//Hacks to stop orientation flips
		if (Screen.orientation == ScreenOrientation.Portrait)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;                		
		}
		
		if (Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;                		
		}
		
		DoScreenShake();
		
		if (Input.GetMouseButtonDown (0))
		{
			Quaternion savedRotation = m_mainCamera.transform.rotation;
			m_mainCamera.transform.rotation = Quaternion.identity;
			
			// Converted with rotation cleared, matching CheckInput, so start and current touch
			// share one frame.
			m_startTouch = m_mainCamera.ScreenToWorldPoint (Input.mousePosition);
			m_oldScreenPos = m_startTouch.x;
			
			m_mainCamera.transform.rotation = savedRotation;
			
			m_currentWorldPull = 0;
		}
		
		if (m_stateTimer > 0.0f)
		{
			m_stateTimer = Mathf.Max (0.0f, m_stateTimer - Time.deltaTime);
			
			// On reaching 0 the timer only triggers work for NextLevelBarOff; other states just
			// resume in the switch next frame.
			if (m_stateTimer == 0.0f)
			{
				if (m_state == State.NextLevelBarOff)
				{
					TurnOffMilkshakeCollision();
					
					// Every fifth level (IsNewShakeLevel) shows the new-shake screen and raises
					// the maximum level by one. The group is ActiveLevelIndex / GetGroupDivisor()
					// + 2, and the all-shakes achievement fires when that equals GetGroupCount().
					if (!m_supressNewShake && IsNewShakeLevel)
					{
						LevelManager.SetColorsNewShake();
						
						m_UI.ShowNewShake();
						m_UI.GetComponent<Canvas>().planeDistance = 3;

						int group = (LevelManager.ActiveLevelIndex / LevelManager.GetGroupDivisor()) + 2;

						if (group == LevelManager.GetGroupCount())
						{
							GiveAchievement("ACHIEVEMENT_ALL_SHAKES_ID");
						}

						SetMaxLevelVisited(LevelManager.ActiveLevelIndex + 1);
					}

                    // Finishing the level just before the infinite one picks its first random
                    // challenge ahead of the load.
                    if (LevelManager.ActiveLevelIndex == InfiniteLevelIndex - 1)
                    {
                        LevelManager.PickRandomChallenge();
                        GiveAchievement("ACHIEVEMENT_INFINITE_ID");
                    }

					m_supressNewShake = false;
				}
			}
		}
		else
		{
			CheckDebugKeys();

			switch (m_state)
			{
				case State.WaitingForDrop :
					
					EnsureMilkshakeExists();
					
					// Waits until the cup has dropped into place and has not yet been launched
					// before input is accepted.
					if (m_milkshake != null && m_milkshake.HasDropped() && !m_milkshake.HasActed())
					{
						m_state = State.Idle;

						// A pending cloud jump is offered only after at least one slide this
						// session; both choices save the target as "Level", but only the first
						// loads it.
						if (m_needsJump && m_slidCount > 0) 
						{
							string message = LocalizationManager.GetTranslation("iCloud Sync");
							string newProgress = LocalizationManager.GetTranslation("iCloud Change");
							string doNothing = LocalizationManager.GetTranslation("iCloud Cancel");

							NPBinding.UI.ShowAlertDialogWithMultipleButtons("Slide the Shakes", message, new string[] {newProgress, doNothing}, (string _buttonPressed) => { 
								if (_buttonPressed == newProgress)
								{
									SaveManager.SetInt("Level", m_levelToJumpTo);
									GoToLevel (m_levelToJumpTo);
							
									SaveManager.Save(true);
								} 
								else
								{
									SaveManager.SetInt("Level", m_levelToJumpTo);
									SetMaxLevelVisitedViaOverride(m_levelToJumpTo);
									SaveManager.Save(true);
								} 

								PlayerPrefs.DeleteKey("OverrideSave");
							});
								
							m_needsJump = false;
						}
					}
					
					break;
				case State.Idle :
					CheckZoomingBack();
					// A successful launch starts snapping the camera back and counts the slide;
					// every fifth slide this session reloads cloud data.
					if (CheckInput())
					{
						m_zoomingBack = true;
						m_tapCounter = 0;
						m_state = State.Sliding;
						m_slidCount++;
						m_totalSlides++;
						
						if (UnityEngine.Social.localUser.authenticated)
						{
							Social.ReportScore(m_totalSlides, "LEADERBOARD_SLIDES_ID", null);
						}
						SaveManager.SetInt("Slides", m_totalSlides);
						
						m_slideLoadCount++;
						if (m_slideLoadCount % 5 == 0)
						{
							CloudAndroid.LoadFromCloud("Game");
						}
					}
					break;
				case State.Sliding :
					CheckZoomingBack();
					
					//Milkshake fell off the stage
					if (m_milkshake.FallenOffEdge() && m_simulating)
					{
						m_simData.Add (m_currentSimulate, "Fall");
						RecreateMilkshake();
						
						m_state = State.WaitingForDrop;
					}
					else if (m_milkshake.FallenOffEdge() && !m_simulating) 
					{
						// A real fall smashes the cup, shakes the screen and waits
						// m_waitAfterGlassSmash. Then an assist retry, an ad offer, or the failure
						// path runs.
						m_needSpawn = true;
						m_dontFillup = true;
						LevelManager.MilkshakeShatter();

						m_currentShakeTime = m_screenShakeTime;
						
						Vector3 particlePosition = m_milkshake.GetSmashLocation(); 
						
						GameObject.Instantiate(m_breakParticle, particlePosition, Quaternion.identity);
						
						m_stateTimer = m_waitAfterGlassSmash;
						
						if (LevelManager.IsInfiniteLevel())
						{
							if (GetAdAssistChances() != 0)
							{
								UseAdAssistChance();
								m_dontFillup = true;
								RestartChallenge(false);
							}
							else
							{
								// In infinite mode an ad is offered at most once per run;
								// m_infiniteSeenAd blocks a second offer until the run ends, which
								// resets the score and picks a new challenge.
								if (!m_infiniteSeenAd && m_adController.SuggestAd())
								{
									m_infiniteSeenAd = true;
									m_state = State.ShowAd;
								}
								else
								{
									m_infiniteSeenAd = false;
									ResetInfiniteScore();
									LevelManager.PickRandomChallenge();
									m_state = State.NextChallenge;
									m_dontFillup = true;
								}
							}
						}
						else
						{
							if (GetAdAssistChances() == 0)
							{
								m_adController.AddFail();
							
								if (m_adController.SuggestAd())
								{
									m_state = State.ShowAd;
								}
								else
								{
									// Outside infinite mode a plain failure pops one dot per
									// completed challenge before the level restarts.
									m_popsLeft = LevelManager.ActiveChallengeIndex;
									m_state = State.RemovingChallengeProgress;
								}
							}
							else
							{
								UseAdAssistChance();
								
								m_dontFillup = true;
								RestartChallenge(true); 
							}
						}
					}

					//Milkshake settled on the top while sliding
					if (m_milkshake.StoppedOnGoal() && m_simulating)
					{
						m_simData.Add (m_currentSimulate, "Success");
						RecreateMilkshake();
						
						m_state = State.WaitingForDrop;
					}
					else if (m_milkshake.StoppedOnGoal() && !m_simulating)
					{
						m_milkshakeResetIsNew = false;

						SaveManager.Save(false);

						if (!LevelManager.IsInfiniteLevel())
						{
							// The pop effect plays at the dot for the challenge just cleared, z
							// set to 10.
							Vector3 target = m_backingBoard.GetWorldPositionForDot(LevelManager.ActiveChallengeIndex);
							target.z = 10;
							GameObject effect = GameObject.Instantiate (m_popEffect, target, Quaternion.identity);
							effect.transform.SetParent(transform, true);
							
							m_backingBoard.SetExtraCorrect (1);
						}

						// The last challenge of a normal level completes it; otherwise, and always
						// in infinite mode, play moves to the next challenge after
						// m_waitBeforeChallengeTransition.
						if (!LevelManager.IsInfiniteLevel() && LevelManager.IsLastChallenge())
						{
							LevelComplete();
						}
						else
						{
							if(LevelManager.IsInfiniteLevel())
							{
								AddInfiniteScore();
								LevelManager.PickRandomChallenge();
							}
								
							m_UI.FinishChallenge();
							m_stateTimer = m_waitBeforeChallengeTransition;
							
							m_state = State.NextChallenge;
							m_dontFillup = true;
							
							
						}

					}
					
					if (m_milkshake.StoppedOutOfGoal() && m_simulating)
					{
						m_simData.Add (m_currentSimulate, "Stop");
						RecreateMilkshake();
						
						m_state = State.WaitingForDrop;
					}
					else if (m_milkshake.StoppedOutOfGoal() && !m_simulating)
					{
						m_adController.AddSlide();
						m_dontFillup = true;
						LevelManager.NotPerfectLevel();
						RestartChallenge(false);
					}
					
					// The sweep ends and is logged once the test force passes the full-pull value.
					if (m_currentSimulate > m_maxWorldPull && m_simulating)
					{
						m_simulating = !m_simulating;
						m_currentSimulate = 0;
						
						DumpSimulate();
						m_simData.Clear();
					}
					
					break;
					
				case State.RemovingChallengeProgress :
					
					// Each pass pops one dot and waits m_waitBeforeChallengeFail before the next.
					// With ActiveChallengeIndex 3, it shows the effect at dots 2, 1 and 0, with
					// SetExtraCorrect -1, -2 and -3. When none are left, the level restarts with a
					// new cup.
					if (m_popsLeft == 0)
					{
						LevelManager.RestartLevel();
						RecreateMilkshake();
						
						m_backingBoard.SetExtraCorrect(0);
						m_backingBoard.UpdateWind();
						
						m_state = State.WaitingForDrop;
					}
					else
					{
						m_popsLeft--;
						m_stateTimer = m_waitBeforeChallengeFail;
						
						if (!LevelManager.IsInfiniteLevel())
						{
							Vector3 target = m_backingBoard.GetWorldPositionForDot(m_popsLeft);
							target.z = 10;
							GameObject effect = GameObject.Instantiate (m_failEffect, target, Quaternion.identity);
							effect.transform.SetParent(transform, true);
						}

						m_UI.PlayFailSound();
						
						m_backingBoard.SetExtraCorrect (m_popsLeft - LevelManager.ActiveChallengeIndex);
					}
					
					break;
					
				case State.MilkshakeResetting :
				{
					// Progress is clamped to the reset time, so the final frame lands exactly on
					// it and the equality check below ends the animation.
					m_milkshakeCurrentResetTime = Mathf.Min(m_milkshakeChallengeResetTime, m_milkshakeCurrentResetTime + Time.deltaTime);
					
					// Position, rotation and attached objects all follow the same curve value,
					// moving from the recorded reset start to m_milkshakeStart and upright.
					m_milkshake.transform.localPosition = (m_milkshakeResetStart + (m_milkshakeStart - m_milkshakeResetStart) * m_milkshakeResetCurve.Evaluate(m_milkshakeCurrentResetTime/m_milkshakeChallengeResetTime));
					Quaternion oldQuat = Quaternion.AngleAxis(m_milkshakeResetAngleStart,new Vector3(0,0,1));
					m_milkshake.transform.rotation = Quaternion.Slerp(oldQuat, Quaternion.identity, m_milkshakeResetCurve.Evaluate (m_milkshakeCurrentResetTime/m_milkshakeChallengeResetTime));

					m_milkshake.LerpObjects(m_milkshakeResetCurve.Evaluate (m_milkshakeCurrentResetTime/m_milkshakeChallengeResetTime));
					
					if (m_milkshakeCurrentResetTime == m_milkshakeChallengeResetTime)
					{
						m_milkshakeCurrentResetTime = 0;
						m_state = State.WaitingForDrop;
						
						// m_milkshakeResetIsNew decides the outcome: true (set by NextChallenge)
						// calls NextLevel, false retries the current challenge.
						if (m_milkshakeResetIsNew)
						{
							m_backingBoard.SetExtraCorrect(0);
							LevelManager.NextLevel();
						}
						else
						{
							LevelManager.RestartChallenge();
						}
					}
					
					break;
				}
					
				case State.NextChallenge :
				
					// Computes the start point for the upcoming challenge before the reset
					// animation runs, so the cup eases to the new spot.
					if (LevelManager.IsInfiniteLevel())
					{
						UpdateMilkshakeStart(LevelManager.NextRandomLevel ());
					}
					else
					{
						UpdateMilkshakeStart (LevelManager.ActiveChallengeIndex+1);
					}
				
					TurnOffMilkshakeCollision();				
					
					m_state = State.MilkshakeResetting;
					m_milkshakeResetIsNew = true;
					
					break;
				
				case State.NextLevelBarOff :

					LevelManager.SetColors(true);
					m_UI.GetComponent<Canvas>().planeDistance = 100;
					
					// The swoosh plays once, on the first frame while m_barWipe is still 0.
					if(m_barWipe == 0)
					{
						MasterAudio.PlaySound("LevelSwooshBar");
					}
				
					//Precount the bar wipe a set amount of frames before we shift everything down, this smooths out frame rate issues
					if (m_barWipe < m_barOffTimeOffset)
					{
						m_barWipe += Time.deltaTime;
					}
					else
					{
						if (m_barWipe < m_barOffTime + m_barOffTimeOffset)
						{
							// The bar and cup slide along x by the curve times m_barOffDistance.
							// With offset 1.0 and time 0.3, the slide runs from 1.0 s to 1.3 s of
							// wipe time.
							Vector3 offset = new Vector3(m_barOffCurve.Evaluate((m_barWipe - m_barOffTimeOffset)/m_barOffTime ) * m_barOffDistance, 0.0f);
							m_levelManager.transform.localPosition	= offset + new Vector3(0, 0, 20);
							m_milkshake.transform.localPosition = m_milkshakeResetStart + offset;
							
							m_milkshake.OffsetObjectsFromEnd (offset);
							
							m_barWipe += Time.deltaTime;
						}
					}
				
				
					if (m_propsWipe < m_propsOffTime)
					{
						// Props slide down at the same time; their x is set to the negative of the
						// level manager's x so they stay still horizontally while their parent
						// moves.
						Vector3 propPos = m_levelManager.GetForegroundStart() -  new Vector3(0.0f, m_propsOffCurve.Evaluate(m_propsWipe/m_propsOffTime ) * m_propsOffDistance);
						
						propPos.x = -m_levelManager.transform.localPosition.x;
						propPos.z = -10;
						m_levelManager.GetProps().transform.localPosition = propPos;
						
						m_propsWipe += Time.deltaTime;
					}
				
					// The background stage starts only once both the bar and the props have
					// finished.
					if (m_barWipe >= m_barOffTime + m_barOffTimeOffset && m_propsWipe >= m_propsOffTime)
					{
						Instance.KickOffBackgroundLoader();
					}
				
					break;
				case State.NextLevelBackgroundOff :
				
					if (m_previousBackground != null)
					{
						// The old background and board slide vertically from the old rest
						// positions; after m_backgroundOffTime they are destroyed and play
						// resumes.
						Vector3 backgroundPos = m_backgroundStart + new Vector3 (0.0f, m_backgroundOffCurve.Evaluate(m_backgroundWipe/m_backgroundOffTime ) * m_backgroundOffDistance, 0.0f);
						backgroundPos.z = -5;
						m_previousBackground.transform.localPosition = backgroundPos;
						
						backgroundPos = m_backingBoardStart + new Vector3 (0.0f, m_backgroundOffCurve.Evaluate(m_backgroundWipe/m_backgroundOffTime ) * m_backgroundOffDistance, 0.0f);
						backgroundPos.z = -15;
						m_previousBackingBoard.transform.localPosition = backgroundPos;
						
						
						m_backgroundWipe += Time.deltaTime;
						
						if (m_backgroundWipe >= m_backgroundOffTime)
						{
							GameObject.Destroy(m_previousBackground);
							GameObject.Destroy(m_previousBackingBoard.gameObject);

							LevelManager.SetColors(true);
							
							m_previousBackground = null;
							LevelManager.SetColors(true);
							
							m_state = State.WaitingForDrop;
							m_UI.EnableMenuButton();

                            // A completion that set replayFBAd shows its interstitial once, here
                            // at the end of the transition.
                            if (replayFBAd)
                            {
                                replayFBAd = false;
                                Instance.AdController.ShowInterstitial();
                            }
							
							if(m_shippingBuild)
							{
								m_rateItNow.AttemptRateItNow();

                            }
                        }
					}
					
					break;
				
				case State.ShowAd :
					// Points are deducted when the ad is requested, and the state moves on at once
					// so this runs only once.
					m_adController.SubtractPoints();
					m_UI.ShowAd ();
					m_state = State.WaitForAd;
				break;

				
				// Update returns early while the UI is paused, so this runs on the first unpaused
				// frame after ShowAd. Assists granted by the ad retry after a one-second timer;
				// otherwise the usual failure path for the mode runs.
				case State.WaitForAd :
					if (GetAdAssistChances() != 0)
					{
						m_stateTimer = 1;
						m_dontFillup = true;
						RestartChallenge(false);
					}
					else if (LevelManager.IsInfiniteLevel())
					{
						m_infiniteSeenAd = false;
						ResetInfiniteScore();
						LevelManager.PickRandomChallenge();
						m_state = State.NextChallenge;
						m_dontFillup = true;
					}
					else
					{
						m_popsLeft = LevelManager.ActiveChallengeIndex;
						m_state = State.RemovingChallengeProgress;
					}
				
				break;
			}
		}
	}
	
	private enum State
	{
		WaitingForDrop
		,Idle
		,Sliding
		,RemovingChallengeProgress
		,MilkshakeResetting
		,NextChallenge
		,NextLevelBarOff
		,NextLevelBackgroundOff
		,ShowAd
		,WaitForAd
	};
	
	/// <summary>
	/// True for level indices 4, 9, 14 and so on, except the level just before infinity.
	/// </summary>
	public bool IsNewShakeLevel
	{get{ return (LevelManager.ActiveLevelIndex) % 5 == 4&& !(LevelManager.ActiveLevelIndex == LevelManager.m_properties.m_levelForInfinity - 1); }}
	
	private bool m_isMutedFromAdShowing = false;
	private bool m_muted = false;
	
	public int m_slidCount = 0;
		
	public bool replayFBAd;
	public bool m_infiniteSeenAd;
	
	private int m_levelToJumpTo = 0;
	private bool m_needsJump = false;

    private Camera m_mainCamera;
    private Camera m_UICamera;

    private int m_tapCounter = 0;
	
	/// <summary>
	/// Queues a jump to a higher level than the active one; the prompt appears at the next drop in
	/// WaitingForDrop.
	/// </summary>
	public  void DoJump(int level)
	{
		
		if (LevelManager.ActiveLevelIndex < level)
		{
			PlayerPrefs.SetInt("OverrideSave", m_levelToJumpTo); 
			m_levelToJumpTo = level; 
			m_needsJump = true;
		}
	}

	/// <summary>
	/// Only raises the in-memory maximum; saving is left to the caller.
	/// </summary>
	public void SetMaxLevelVisitedViaOverride(int level)
	{
		Debug.Log ("MaxA: "+level);

		if (m_maxLevelVisited < level)
		{
			m_maxLevelVisited = level;
		}
	}

	/// <summary>
	/// Toggled around ad playback; volumes are recomputed only when the value actually changes.
	/// </summary>
	public bool IsMutedFromAdShowing
	{
		get { return m_isMutedFromAdShowing; }
		set 
		{
			if (m_isMutedFromAdShowing != value)
			{
				m_isMutedFromAdShowing = value;
				
				UpdateToDesiredVolume();
			}
		}
	}
	
	/// <summary>
	/// The volume is pushed only once a MasterAudio object exists, so values set earlier are
	/// applied by the next UpdateToDesiredVolume.
	/// </summary>
	public bool Muted
	{
		get { return m_muted; }
		set 
		{
			m_muted = value;

            if (GameObject.FindObjectOfType (typeof(MasterAudio)) != null)
            {

                UpdateToDesiredVolume();
            }
		}
	}
    
	/// <summary>
	/// Muted sets both master and playlist volume to 0. Otherwise both use ExpectedGlobalVolume,
	/// which is 0 while an ad mutes sound and 1 otherwise.
	/// </summary>
	private void UpdateToDesiredVolume()
	{
		float masterVolume = 0f;
		float playlistVolume = 0f;
		if(!m_muted)
		{
			masterVolume = ExpectedGlobalVolume;
		}
		
		if(!m_muted)
		{
			playlistVolume = ExpectedGlobalVolume;
		}
		
		MasterAudio.MasterVolumeLevel = masterVolume;
		MasterAudio.PlaylistMasterVolume = playlistVolume;
	}
	
	private float ExpectedGlobalVolume
	{
		get
		{
			float expectedVol = 0;
			if (!m_isMutedFromAdShowing)
			{
				expectedVol = 1;
			}
			
			return expectedVol;
		}
	}

	/// <summary>
	/// Slides this session, used to reload cloud data on every fifth slide.
	/// </summary>
	int m_slideLoadCount;
}
