// Stand-in for the IronSource ad SDK (not available here): no ad network, it prints each step and raises
// IronSourceEvents' events at once. After init a rewarded video is available; showing it raises opened,
// rewarded, closed. loadInterstitial makes one ready; showInterstitial consumes it and raises closed.
// Stand-in-only: AdsAvailable (false: no video, interstitial loads fail) and SkipVideo (closed without reward).
using UnityEngine;

public class IronSource
{
    public static bool AdsAvailable = true;
    public static bool SkipVideo = false;

    static IronSource s_agent;
    bool m_initialized;
    bool m_interstitialReady;

    static IronSource()
    {
        EngineLoop.OnReset += () => { s_agent = null; AdsAvailable = true; SkipVideo = false; };
    }

    public static IronSource Agent
    {
        get { return s_agent ?? (s_agent = new IronSource()); }
    }

    /// <summary>
    /// In this stub init only sets a flag, so a rewarded video counts as available at once; the
    /// real SDK starts fetching ads here and reports availability later through its events.
    /// </summary>
    public void init(string appKey, params string[] adUnits)
    {
        m_initialized = true;
        Debug.Log("IronSource: init " + appKey + " (" + string.Join(", ", adUnits) + ")");
    }

    public void validateIntegration()
    {
        Debug.Log("IronSource: integration " + (m_initialized ? "valid" : "not initialized"));
    }

    /// <summary>
    /// In this stub only logs; the real SDK passes the pause and resume on to its ad networks.
    /// </summary>
    public void onApplicationPause(bool isPaused)
    {
        Debug.Log("IronSource: application " + (isPaused ? "paused" : "resumed"));
    }

    public bool isRewardedVideoAvailable()
    {
        return m_initialized && AdsAvailable;
    }

    public void showRewardedVideo()
    {
        if (!isRewardedVideoAvailable())
        {
            Debug.Log("IronSource: no rewarded video available");
            return;
        }
        Debug.Log("IronSource: rewarded video opened");
        IronSourceEvents.RewardedVideoAdOpened();
        if (!SkipVideo)
        {
            Debug.Log("IronSource: rewarded video watched, reward given");
            IronSourceEvents.RewardedVideoAdRewarded(new IronSourcePlacement("DefaultRewardedVideo", "Assist", 1));
        }
        else
        {
            Debug.Log("IronSource: rewarded video skipped, no reward");
        }
        Debug.Log("IronSource: rewarded video closed");
        IronSourceEvents.RewardedVideoAdClosed();
    }

    public void loadInterstitial()
    {
        if (m_initialized && AdsAvailable)
        {
            m_interstitialReady = true;
            Debug.Log("IronSource: interstitial loaded");
        }
        else
        {
            Debug.Log("IronSource: interstitial load failed");
            IronSourceEvents.InterstitialAdLoadFailed(new IronSourceError(1, m_initialized ? "No fill" : "Not initialized"));
        }
    }

    public bool isInterstitialReady()
    {
        return m_interstitialReady;
    }

    public void showInterstitial()
    {
        if (!m_interstitialReady)
        {
            Debug.Log("IronSource: interstitial show failed");
            IronSourceEvents.InterstitialAdShowFailed(new IronSourceError(2, "No interstitial ready"));
            return;
        }
        m_interstitialReady = false;
        Debug.Log("IronSource: interstitial shown and closed");
        IronSourceEvents.InterstitialAdClosed();
    }
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedVideo";
    public const string INTERSTITIAL = "interstitial";
}

public class IronSourcePlacement
{
    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        PlacementName = placementName; RewardName = rewardName; RewardAmount = rewardAmount;
    }

    public string PlacementName { get; private set; }
    public string RewardName { get; private set; }
    public int RewardAmount { get; private set; }
}

public class IronSourceError
{
    public IronSourceError(int code, string description)
    {
        Code = code; Description = description;
    }

    public int Code { get; private set; }
    public string Description { get; private set; }
}
