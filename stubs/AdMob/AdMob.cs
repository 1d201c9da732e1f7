// Stand-in for the AdMob banner plug-in (ads): no banner is ever shown; a banner request reports through the plug-in's
// own failedToReceiveAdEvent that no ad was received, and the banner height reads 0.
using System;
using StubEngine;
using UnityEngine;

public enum AdMobBanner { SmartBannerLandscape }
public enum AdMobLocation { BottomCenter }

public static class AdMob
{
    public static event Action receivedAdEvent;
    public static event Action<string> failedToReceiveAdEvent;

    public static void createBanner(string iosAdUnitId, string androidAdUnitId, AdMobBanner type, AdMobLocation placement)
    {
        Debug.Log("[AdMob] no banner shown");
        Engine.Post(() => failedToReceiveAdEvent?.Invoke("no ad available"));
    }
    public static void destroyBanner() { }
}

public static class AdMobAndroid
{
    /// <summary>No banner is shown, so it has no height.</summary>
    public static float getAdViewHeight() => 0f;
}
