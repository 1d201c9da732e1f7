// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever shown; Show reports through the SDK's own
// callback that the player skipped it, so no reward is earned.
using System;
using StubEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }
    public static class Advertisement
    {
        public static bool isInitialized => true;
        public static bool isShowing { get; private set; }
        public static void Initialize(string gameId) { }
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady() => true;
        public static bool IsReady(string placementId) => true;
        public static void Show() => Show(null, null);
        public static void Show(string placementId) => Show(placementId, null);
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("[Ads] nothing shown for " + (placementId ?? "default"));
            if (options?.resultCallback != null) Engine.Post(() => options.resultCallback(ShowResult.Skipped));
        }
    }
}
