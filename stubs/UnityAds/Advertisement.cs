// Stand-in for Unity Ads (UnityEngine.Advertisements): a blank ad is always ready; Show reports through the SDK's own
// callback that the player watched it to the end (Finished).
using System;
using StubEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }
    public static class Advertisement
    {
        public static bool IsReady() => true;
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("[Ads] blank ad shown for " + (placementId ?? "default"));
            if (options?.resultCallback != null) Engine.Post(() => options.resultCallback(ShowResult.Finished));
        }
    }
}
