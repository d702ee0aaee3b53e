/*
 * Drives an in-game board that shows the active level number, one dot per challenge coloured by
 * progress, ad-assist markers, infinite-mode scores and a wind indicator. Update polls
 * Game.Instance.LevelManager each frame. It caches the last level, challenge and extra count, so
 * the board is redrawn only when one of them changes. A level change rebuilds the dots and resets
 * the cached challenge, which forces a recolour in the same frame. A recolour also refreshes the
 * wind state, and Update then spins the wind-speed graphic by the speed UpdateWind computed. Once
 * Lock is called, Update does none of this.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

public class BackingBoard : MonoBehaviour
{
	[SerializeField]
	private Text m_levelText;
	[SerializeField]
	private GameObject m_dotPrefab;
	[SerializeField]
	private Material m_unfinishedChallengeMaterial;
	[SerializeField]
	private Color m_unfinishedChallengeColor;
	[SerializeField]
	private Material m_finishedChallengeMaterial;
	[SerializeField]
	private Color m_finishedChallengeColor;

    [SerializeField]
    private Color m_unusedAdAssistColor;
    [SerializeField]
    private Color m_usedAdAssistColor;
    [SerializeField]
    private Animator m_adAssistedAnimator;
    [SerializeField]
    private string m_adAssistShowTrigger = "showExtras";
    [SerializeField]
    private string m_adAssistHideTrigger = "hideExtras";
    [SerializeField]
    private Image[] m_adAssistedImages;
    [SerializeField]
    private GameObject m_nextUpObject;

    [SerializeField]
    private Text m_currentInfiniteScoreText;
    [SerializeField]
    private Text m_bestInfiniteScoreText;

    [SerializeField]
    private GameObject m_windDisplay;
    [SerializeField]
    private GameObject m_windSpeed;
    [SerializeField]
    public float m_maxSpinInputVel = 3;
    [SerializeField]
    public float m_windSpinFactor = 1;
    [SerializeField]
    public AnimationCurve m_spinSpeedCurve;

    [SerializeField]
    private GameObject m_windDirection;

    /// <summary>
    /// -1 matches no level index, so the first unlocked Update with a level manager builds the
    /// board.
    /// </summary>
    private int m_level = -1;
	private int m_challenge = -1;
	private List<GameObject> m_dots = new List<GameObject>();
    /// <summary>
    /// Counts extra dots shown as finished beyond the active challenge index. It is compared with
    /// m_oldExtra, so a change made through SetExtraCorrect triggers a recolour.
    /// </summary>
    private int m_extraCorrect = 0;
    private int m_oldExtra = 0;
    private int m_currentInfiniteScore = 0;
    private int m_bestInfiniteScore = 0;
    private bool m_locked = false;

    /// <summary>
    /// Degrees subtracted from the wind-speed graphic's z rotation every frame in Update; only
    /// UpdateWind sets it.
    /// </summary>
    private float m_windSpinSpeed;

    public void Awake()
	{
		//Update the elements so that we can see them in the editor
		Update ();
        // Paired with the unsubscribe in OnDestroy, so the game stops calling LanguageChange once
        // this board is gone.
        Game.Instance.OnLanguageChange += LanguageChange;
	}

    public void OnDestroy()
    {
        Game.Instance.OnLanguageChange -= LanguageChange;
    }

    public void LanguageChange()
    {
        // The level index is zero-based, so the localized "Level" format receives index + 1: index
        // 0 shows as level 1.
        m_levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("Level"), m_level + 1);
    }

    public Vector3 GetWorldPositionForDot(int dot)
    {
        // Valid only from 0 to the dot count minus one, and only after UpdateLevelInfo has built
        // the dots for the current level.
        return m_dots[dot].transform.position;
    }

    public Vector3 GetWorldPositionForAssist(int index)
    {
        return m_adAssistedImages[index].transform.position;
    }

    public void SetExtraCorrect(int extra)
    {
        m_extraCorrect = extra;
    }

    public void Lock()
    {
        m_locked = true;
    }

    public void ShowAdAssist()
    {
        // Resets every marker to the unused colour before the show animation, so markers used
        // earlier appear fresh.
        foreach(Image im in m_adAssistedImages)
        {
            im.color = m_unusedAdAssistColor;
        }
        m_adAssistedAnimator.SetTrigger(m_adAssistShowTrigger);
    }

    public void UseAdAssist(int index)
    {
        m_adAssistedImages[index].color = m_usedAdAssistColor;
    }

    public void HideAdAssist()
    {
        m_adAssistedAnimator.SetTrigger(m_adAssistHideTrigger);
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Records whether "show" was the last trigger sent, so show and hide each fire once per change
    /// between wind and no wind.
    /// </summary>
    bool m_windShowing = false;
    public void UpdateWind()
    {
        Vector2 windDirection = Game.Instance.LevelManager.GetWindDirection();
        if (windDirection.magnitude != 0 && !m_windShowing)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("show");
            m_windShowing = true;
            // A "Wind" object is created only when the background has no child of that name, and
            // destroyed only when one is found.
            if (Game.Instance.GetBackground().transform.Find("Wind") == null)
            {
                Game.Instance.CreateWindObject();
            }
        }
        if (Game.Instance.LevelManager.GetWindDirection().magnitude == 0 && m_windShowing)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("hide");
            m_windShowing = false;
            if (Game.Instance.GetBackground().transform.Find("Wind") != null)
            {
                Destroy(Game.Instance.GetBackground().transform.Find("Wind").gameObject);
            }
        }
        Vector2 d = Game.Instance.LevelManager.GetWindDirection();

        // Signed angle from up to d. For d = (1, 0), Angle gives 90 and the cross product's z is
        // -1, so the arrow turns -90 degrees, clockwise, to point right.
        m_windDirection.transform.localRotation = Quaternion.Euler(0, 0, Vector2.Angle(Vector2.up, d) * Mathf.Sign(Vector3.Cross(Vector2.up, d).z));

        //Calculate wind speed
        float ratio = d.magnitude / m_maxSpinInputVel;
        // Clamped so any wind stronger than m_maxSpinInputVel spins at the curve's value at 1.
        // With a maximum of 3 and a magnitude of 1.5, the curve is sampled at 0.5.
        ratio = Mathf.Min(ratio, 1);

        m_windSpinSpeed = m_windSpinFactor * m_spinSpeedCurve.Evaluate(ratio);

        Game.Instance.AdjustWind();
    }
	
	private void Update()
	{
        //On the title screen?
        if (m_locked)
        {
            return;
        }

        // Nothing can be read before the game and its level manager exist.
        if (Game.Instance == null || Game.Instance.LevelManager == null)
		{
			return;
		}

        if (Game.Instance.LevelManager.IsInfiniteLevel())
        {
            UpdateInfinite();
        }
        else
        {
            // Level is checked before challenge on purpose: UpdateLevelInfo resets m_challenge, so
            // the new dots are coloured in this same frame.
            if (Game.Instance.LevelManager.ActiveLevelIndex != m_level)
            {
                UpdateLevelInfo();
            }

            if (Game.Instance.LevelManager.ActiveChallengeIndex != m_challenge || m_oldExtra != m_extraCorrect)
            {
                UpdateChallengeInfo();
            }
        }

        if (m_windSpinSpeed != 0)
        {
            // Turns clockwise each frame by m_windSpinSpeed degrees (m_windSpinFactor is in it).
            m_windSpeed.transform.localRotation = Quaternion.Euler(0, 0, m_windSpeed.transform.localRotation.eulerAngles.z - m_windSpinSpeed);
        }
	}
	
	private void UpdateLevelInfo()
	{
		m_level = Game.Instance.LevelManager.ActiveLevelIndex;
		// Resetting this makes the calling Update see a changed challenge and recolour the freshly
		// made dots.
		m_challenge = -1;

		m_levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("Level"), m_level + 1);
		
		// The old dots are destroyed first, so m_dots holds one dot per challenge of the active
		// level.
		foreach (GameObject d in m_dots)
		{
			Destroy(d);
		}
		m_dots.Clear();
		
		//Create the new dots to display
		for (int i = 0; i < Game.Instance.LevelManager.ActiveLevel.m_challenges.Count; ++i)
		{
			GameObject dot = Instantiate (m_dotPrefab);
			// Clones sit beside the prefab under its parent. Sibling index 2 + i keeps them in
			// challenge order after the first two children.
			dot.transform.SetParent(m_dotPrefab.transform.parent, false);
            dot.transform.SetSiblingIndex(2 + i);
			dot.SetActive(true);
			m_dots.Add (dot);
		}

        // True for level indices 4, 9, 14 and so on, which display as levels 5, 10, 15. It is
        // forced off for the level just before the infinite level.
        bool showNext = (m_level % 5 == 4);

        if (Game.Instance.LevelManager.ActiveLevelIndex == (Game.Instance.InfiniteLevelIndex - 1))
        {
            showNext = false;
        }

        m_nextUpObject.SetActive (showNext);

        // Windy levels show the display straight away and sync the arrow and spin speed.
        if (Game.Instance.LevelManager.GetWindDirection().magnitude != 0)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("show");
            m_windShowing = true;
            UpdateWind();
        }
	}
	
	private void UpdateChallengeInfo()
	{
		m_challenge = Game.Instance.LevelManager.ActiveChallengeIndex;
        m_oldExtra = m_extraCorrect;
		//Update the colors of the dots
		for (int i = 0; i < m_dots.Count; ++i)
		{
			Image im = m_dots[i].GetComponent<Image>();
			
			//Determine if the dot should be highlighted with the material
            if (i >= m_challenge + m_extraCorrect)
			{
				im.material = m_unfinishedChallengeMaterial;
				im.color = m_unfinishedChallengeColor;
			}
			else
			{
				im.material = m_finishedChallengeMaterial;
				im.color = m_finishedChallengeColor;
			}
		}

        UpdateWind();
	}

    private void UpdateInfinite()
    {
        // Each text is optional and is written only when its score has changed.
        if (Game.Instance.GetCurrentInfiniteScore() != m_currentInfiniteScore)
        {
            m_currentInfiniteScore = Game.Instance.GetCurrentInfiniteScore();
            if (m_currentInfiniteScoreText != null)
            {
                m_currentInfiniteScoreText.text = m_currentInfiniteScore.ToString();
            }
        }

        if (Game.Instance.GetBestInfiniteScore() != m_bestInfiniteScore)
        {
            m_bestInfiniteScore = Game.Instance.GetBestInfiniteScore();
            if (m_bestInfiniteScoreText != null)
            {
                m_bestInfiniteScoreText.text = m_bestInfiniteScore.ToString();
            }
        }
    }
}
