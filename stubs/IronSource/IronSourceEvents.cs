// Stand-in for the IronSource ad SDK's IronSourceEvents (not available here): the static events the game
// subscribes to, raised by the IronSource stand-in. The scene may keep an object with this component.
using System;
using UnityEngine;

public class IronSourceEvents : MonoBehaviour
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;

    static IronSourceEvents()
    {
        // An EngineLoop reset sets all six events to null, so any handler added before the reset
        // no longer runs and must be subscribed again; the IronSource SDK's own events have no
        // such reset.
        EngineLoop.OnReset += () =>
        {
            onRewardedVideoAdOpenedEvent = null;
            onRewardedVideoAdRewardedEvent = null;
            onRewardedVideoAdClosedEvent = null;
            onInterstitialAdClosedEvent = null;
            onInterstitialAdLoadFailedEvent = null;
            onInterstitialAdShowFailedEvent = null;
        };
    }

    internal static void RewardedVideoAdOpened() { if (onRewardedVideoAdOpenedEvent != null) onRewardedVideoAdOpenedEvent(); }
    internal static void RewardedVideoAdRewarded(IronSourcePlacement placement) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(placement); }
    internal static void RewardedVideoAdClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
    internal static void InterstitialAdClosed() { if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent(); }
    internal static void InterstitialAdLoadFailed(IronSourceError error) { if (onInterstitialAdLoadFailedEvent != null) onInterstitialAdLoadFailedEvent(error); }
    internal static void InterstitialAdShowFailed(IronSourceError error) { if (onInterstitialAdShowFailedEvent != null) onInterstitialAdShowFailedEvent(error); }
}
