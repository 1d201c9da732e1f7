// Stand-in for the AdMob banner plug-in (ads): a banner request always receives a blank banner, reported through the
// plug-in's own receivedAdEvent; the blank banner takes no room, so its height reads 0.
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
        Debug.Log("[AdMob] blank banner shown");
        Engine.Post(() => receivedAdEvent?.Invoke());
    }
    public static void destroyBanner() { }
}

public static class AdMobAndroid
{
    /// <summary>The blank banner takes no room, so it has no height.</summary>
    public static float getAdViewHeight() => 0f;
}
