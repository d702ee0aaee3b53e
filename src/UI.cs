using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

/// <summary>
/// The screen overlay, on the GameObject that holds the Canvas. Pausing is only a flag that Game,
/// LevelManager and Milkshake poll, so FixedUpdate and physics keep running while paused. The
/// buttons are wired in the prefab (Button.onClick) to the public methods of the Buttons region.
/// </summary>
public class UI : MonoBehaviour
{
	#region Fields

	[SerializeField] private GameObject m_menuButton = null;

	[SerializeField] private GameObject m_optionsPanel = null;
	[SerializeField] private GameObject m_mutedIcon = null;
	[SerializeField] private Text m_languageText = null;
	[SerializeField] private string[] m_languages = null;
	[SerializeField] private string m_socialURL = "fb://page/0";
	[SerializeField] private string m_socialBackupURL = "https://www.facebook.com/";

	[SerializeField] private GameObject m_adOfferPanel = null;
	[SerializeField] private GameObject m_quickBlocker = null;

	[SerializeField] private GameObject m_tutorialHint = null;
	[SerializeField] private float m_tutorialHintTime = 2.0f;
	[Tooltip("Holds the first-play tutorial Animator; its state exit (EnableGame) resumes time")]
	[SerializeField] private Animator m_extraTutorial = null;

	[Tooltip("Level complete popup; its Animator's state exit (ShowFacebookTransition) offers the interstitial")]
	[SerializeField] private Animator m_popup = null;
	[SerializeField] private GameObject m_popupPerfect = null;
	[SerializeField] private GameObject m_popupComplete = null;
	[SerializeField] private float m_popupTime = 1.5f;

	[SerializeField] private GameObject m_newShakePanel = null;
	[SerializeField] private float m_newShakeTime = 2.0f;

	[SerializeField] private string m_challengeCompleteSound = "ChallengeComplete";
	[SerializeField] private string m_failSound = "ChallengeFail";

	private bool m_paused = false;
	private bool m_blocked = false;
	private bool m_inExtraTutorial = false;
	private bool m_menuButtonEnabled = true;
	private int m_optionsEntered = 0;
	private int m_shakeEntered = 0;
	private int m_languageIndex = 0;
	private Dictionary<GameObject, float> m_hideTimes = new Dictionary<GameObject, float>();

	#endregion

	#region Unity Methods

	private void Start()
	{
		m_languageIndex = Mathf.Max(0, System.Array.IndexOf(m_languages, PlayerPrefs.GetString("Language")));
	}

	/// <summary>
	/// Hides each timed panel once its time is up.
	/// </summary>
	private void Update()
	{
		if (m_hideTimes.Count == 0) return;

		foreach (GameObject panel in new List<GameObject>(m_hideTimes.Keys))
		{
			m_hideTimes[panel] -= Time.deltaTime;
			if (m_hideTimes[panel] <= 0.0f)
			{
				m_hideTimes.Remove(panel);
				panel.SetActive(false);
			}
		}
	}

	#endregion

	#region Pause

	/// <summary>
	/// True while the game waits on the UI: tutorial, options, ad offer or an interstitial.
	/// </summary>
	public bool IsPaused()
	{
		return m_paused || m_blocked;
	}

	public void PauseTime()
	{
		m_paused = true;
	}

	/// <summary>
	/// Ends the pause. Ending the first-play tutorial also brings the menu button back.
	/// </summary>
	public void ResumeTime()
	{
		m_paused = false;

		if (m_inExtraTutorial)
		{
			m_inExtraTutorial = false;
			m_extraTutorial.gameObject.SetActive(false);
			ShowMenuButton();
		}
	}

	public void ShowQuickBlocker()
	{
		m_blocked = true;
		m_quickBlocker.SetActive(true);
	}

	public void KillQuickBlocker()
	{
		m_blocked = false;
		m_quickBlocker.SetActive(false);
	}

	#endregion

	#region Menu Button

	public void ShowMenuButton()
	{
		m_menuButton.SetActive(true);
	}

	public void HideMenuButton()
	{
		m_menuButton.SetActive(false);
	}

	public void EnableMenuButton()
	{
		m_menuButtonEnabled = true;
	}

	public void DisableMenuButton()
	{
		m_menuButtonEnabled = false;
	}

	public int GetOptionsEntered()
	{
		return m_optionsEntered;
	}

	public int GetShakeEntered()
	{
		return m_shakeEntered;
	}

	#endregion

	#region Game Events

	/// <summary>
	/// The hint of how to pull the glass back.
	/// </summary>
	public void DoTutorial()
	{
		ShowFor(m_tutorialHint, m_tutorialHintTime);
	}

	/// <summary>
	/// First-play tutorial. Game has already paused; the animator's state exit resumes.
	/// </summary>
	public void DoExtraTutorial()
	{
		PlayerPrefs.SetInt("seenTutorial", 1);

		m_inExtraTutorial = true;
		m_extraTutorial.gameObject.SetActive(true);
		m_extraTutorial.SetTrigger("show");
	}

	public void ShowPopup(Vector3 worldPos)
	{
		bool perfect = Game.Instance.LevelManager.IsCurrentLevelPerfect();
		m_popupPerfect.SetActive(perfect);
		m_popupComplete.SetActive(!perfect);

		m_popup.transform.position = new Vector3(worldPos.x, worldPos.y, m_popup.transform.position.z);
		ShowFor(m_popup.gameObject, m_popupTime);
		m_popup.SetTrigger("show");
	}

	public void FinishChallenge()
	{
		MasterAudio.PlaySound(m_challengeCompleteSound);
	}

	public void PlayFailSound()
	{
		MasterAudio.PlaySound(m_failSound);
	}

	/// <summary>
	/// Shows the new shake panel. From the third time on the background logo is hidden.
	/// </summary>
	public void ShowNewShake()
	{
		m_shakeEntered++;
		if (m_shakeEntered == 3)
		{
			Game.Instance.DebugRemoveBB();
		}

		ShowFor(m_newShakePanel, m_newShakeTime);
	}

	/// <summary>
	/// Offers the rewarded video; play stays paused until it is declined or has closed. Nothing
	/// pauses when no video is ready.
	/// </summary>
	public void ShowAd()
	{
		if (!Game.Instance.AdController.IsReadyAd())
		{
			return;
		}

		PauseTime();
		m_adOfferPanel.SetActive(true);
	}

	private void AdFinished(bool success)
	{
		if (success)
		{
			Game.Instance.GiveAdAssist();
		}

		ResumeTime();
	}

	#endregion

	#region Buttons

	/// <summary>
	/// Menu button: opens the options and pauses. From the third time on the board's panel is hidden.
	/// </summary>
	public void OpenOptions()
	{
		if (!m_menuButtonEnabled || IsPaused())
		{
			return;
		}

		PauseTime();
		m_optionsPanel.SetActive(true);
		UpdateOptions();

		m_optionsEntered++;
		if (m_optionsEntered == 3)
		{
			Game.Instance.DebugRemove();
		}
	}

	public void CloseOptions()
	{
		m_optionsPanel.SetActive(false);
		ResumeTime();
	}

	public void ToggleMute()
	{
		Game.Instance.Muted = !Game.Instance.Muted;
		PlayerPrefs.SetInt("Muted", Game.Instance.Muted ? 1 : 0);
		UpdateOptions();
	}

	public void NextLanguage()
	{
		m_languageIndex = (m_languageIndex + 1) % m_languages.Length;
		Game.Instance.SetLanguage(m_languages[m_languageIndex]);
		UpdateOptions();
	}

	public void OpenSocial()
	{
		Game.Instance.OpenSpecialURL(m_socialURL, m_socialBackupURL);
	}

	public void WatchAd()
	{
		m_adOfferPanel.SetActive(false);

		if (Game.Instance.AdController.IsReadyAd())
		{
			Game.Instance.AdController.Show(AdFinished);
		}
		else
		{
			ResumeTime();
		}
	}

	public void DeclineAd()
	{
		m_adOfferPanel.SetActive(false);
		ResumeTime();
	}

	#endregion

	private void UpdateOptions()
	{
		m_mutedIcon.SetActive(Game.Instance.Muted);
		m_languageText.text = m_languages[m_languageIndex];
	}

	private void ShowFor(GameObject panel, float seconds)
	{
		panel.SetActive(true);
		m_hideTimes[panel] = seconds;
	}
}
