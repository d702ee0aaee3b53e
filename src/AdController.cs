using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AdController : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        string appKey = m_supersonicAppKey;
#if UNITY_ANDROID
        appKey = m_supersonicAppKeyAndroid;
#endif

        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdFailedEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdFailedEvent;

        IronSource.Agent.init(appKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
        IronSource.Agent.validateIntegration();

        m_interstitialLoadCalled = false;
	}
    
    void RewardedVideoAdOpenedEvent()
    {
        m_success = false;
        Debug.Log("Ad Opened");
    }
    
    void RewardedVideoAdClosedEvent()
    {
        Debug.Log("Ad Closed");
        if (m_success == false)
        {
            StartCoroutine(Internal_ClosedEvent());
            return;
        }

        ResumeApp();
        m_callback(m_success);
    }

    IEnumerator Internal_ClosedEvent()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        ResumeApp();
        m_callback(m_success);
    }

    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        m_success = true;

        PlayerPrefs.SetInt("Replay", -1);

        Debug.Log("Ad Rewarded");
    }

    void InterstitialAdClosedEvent()
    {
        Game.Instance.UI.KillQuickBlocker();

        PlayerPrefs.SetInt("Replay", 0);
    }

    void InterstitialAdFailedEvent(IronSourceError err)
    {
        m_interstitialLoadCalled = false;
        Game.Instance.UI.KillQuickBlocker();
    }
    
    public delegate void AdCallback(bool success);

    AdCallback m_callback = null;

    [SerializeField] string m_supersonicAppKey = "YOUR_IRONSOURCE_IOS_APP_KEY";
    [SerializeField] string m_supersonicAppKeyAndroid = "YOUR_IRONSOURCE_ANDROID_APP_KEY";

    [Tooltip("First level at which ads are shown (1-indexed)")]
    [SerializeField] int    m_minLevel = 6;

    [Tooltip("Sliding first challenge is worth this many points")]
    [SerializeField] float  m_slideFirstChallenge = 1.0f;
    [Tooltip("Each challenge slide is worth this many points more than the previous challenge")]
    [SerializeField] float  m_slidePtsIncrementPerChallenge = 1.0f;
    [Tooltip("Last challenge is worth this many bonus points")]
    [SerializeField] float  m_slideBonusPtsLastChallenge    = 2.0f;
    [Tooltip("Slide points are multiplied by this times number of challenges")]
    [SerializeField] float  m_slideChallengeLengthMultiplier = 0.0f;

    [Tooltip("Failing first challenge is worth this many points")]
    [SerializeField] float  m_failFirstChallenge = 1.0f;
    [Tooltip("Each challenge fail is worth this many points more than the previous challenge")]
    [SerializeField] float  m_failPtsIncrementPerChallenge = 1.0f;
    [Tooltip("Last fail is worth this many bonus points")]
    [SerializeField] float  m_failBonusPtsLastChallenge    = 2.0f;
    [Tooltip("Fail points are multiplied by this times number of challenges")]
    [SerializeField] float  m_failChallengeLengthMultiplier = 0.0f;

    [Tooltip("You need at least this many points to show an ad")]
    [SerializeField] int    m_minPointsForAd = 30;
    [SerializeField] float  m_currentPoints = 0;

    bool m_interstitialLoadCalled = false;

    bool m_success = false;

    public bool InterstitialLoaded { get { return IronSource.Agent.isInterstitialReady(); } }

    public void LoadInterstitialAd()
    {
        if (!m_interstitialLoadCalled)
        {
            m_interstitialLoadCalled = true;
            IronSource.Agent.loadInterstitial();
        }
    }

    public void ShowInterstitial()
    {
        if (m_interstitialLoadCalled && IronSource.Agent.isInterstitialReady())
        {
            Game.Instance.UI.ShowQuickBlocker();
            IronSource.Agent.showInterstitial();
            m_interstitialLoadCalled = false;
        }
    }

    public bool IsReadyAd()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }

    public void DebugResetNewLevel()
    {
        m_currentPoints = 0;
    }

    public void HalvePoints()
    {
        m_currentPoints /= 2;
    }

    public void SubtractPoints()
    {
        m_currentPoints -= m_minPointsForAd;

        if (m_currentPoints < 0)
        {
            m_currentPoints = 0;
        }
    }

    public void Show(AdCallback callback)
    {
        m_callback = callback;

        if (IsReadyAd())
        {
            PauseApp();
            IronSource.Agent.showRewardedVideo();
        }
    }

    public void AddSlide()
    {
        int challengeIndex = Game.Instance.LevelManager.ActiveChallengeIndex;

        float pts = m_slideFirstChallenge + (challengeIndex * m_slidePtsIncrementPerChallenge);
        if (challengeIndex + 1 == Game.Instance.LevelManager.GetChallengeCount)
        {
            pts += m_slideBonusPtsLastChallenge;
        }

        pts *= (1 + (m_slideChallengeLengthMultiplier * Game.Instance.LevelManager.GetChallengeCount));

        m_currentPoints += pts;
    }

    public void AddFail()
    {
        int challengeIndex = Game.Instance.LevelManager.ActiveChallengeIndex;

        float pts = m_failFirstChallenge + (challengeIndex * m_failPtsIncrementPerChallenge);
        if (challengeIndex + 1 == Game.Instance.LevelManager.GetChallengeCount)
        {
            pts += m_failBonusPtsLastChallenge;
        }

        pts *= (1 + (m_failChallengeLengthMultiplier * Game.Instance.LevelManager.GetChallengeCount));

        m_currentPoints += pts;
    }

    public bool SuggestAd()
    {
        if (Game.Instance.GetAdAssistChances() != 0)
        {
            return false;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        if (!IsReadyAd())
        {
            return false;
        }

        if (Game.Instance.LevelManager.IsInfiniteLevel())
        {
            if (Game.Instance.GetCurrentInfiniteScore() <= 2)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        if (Game.Instance.LevelManager.ActiveChallengeIndex == 0)
        {
            return false;
        }

        if (Game.Instance.LevelManager.ActiveLevelIndex + 1 < m_minLevel)
        {
            return false;
        }

        if (Game.Instance.LevelManager.ActiveChallengeIndex + 1 == Game.Instance.LevelManager.GetChallengeCount)
        {
            return true;
        }
        
        return m_currentPoints >= m_minPointsForAd;
    }

    void PauseApp()
    {
        Game.Instance.IsMutedFromAdShowing = true;
    }

    void ResumeApp()
    {
        Game.Instance.IsMutedFromAdShowing = false;
    }
}
