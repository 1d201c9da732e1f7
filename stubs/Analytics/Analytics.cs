// Stand-in for the analytics SDKs (Flurry, Upsight, Crittercism): every call is only logged (Debug.Log).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryAndroid
{
    /// <summary>
    /// The API key and both flags are ignored here, while the Flurry plug-in starts its session
    /// with that key.
    /// </summary>
    public static void onStartSession(string apiKey, bool initializeInAppPurchases, bool enableTestAds) => Debug.Log("[Flurry] session started");
    public static void logEvent(string eventName, bool isTimed) => Debug.Log("[Flurry] " + eventName + (isTimed ? " (timed)" : ""));
    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) =>
        Debug.Log("[Flurry] " + eventName + " {" + string.Join(", ", (parameters ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)) + "}" + (isTimed ? " (timed)" : ""));
    public static void endTimedEvent(string eventName) => Debug.Log("[Flurry] end " + eventName);
}

public static class UpsightManager
{
    public static void CustomEvent(string eventName, string category, object value = null, string detail = null, string subDetail = null, bool flag = false) =>
        Debug.Log("[Upsight] " + string.Join("/", new object[] { eventName, category, value, detail, subDetail }.Where(x => x != null)) + (flag ? " (flagged)" : ""));
    public static void CustomEventWithValue(string eventName, string category, int value, object detail, string subDetail, object extra, bool flag) =>
        Debug.Log("[Upsight] " + string.Join("/", new object[] { eventName, category, detail, subDetail, extra }.Where(x => x != null)) + " = " + value + (flag ? " (flagged)" : ""));
    public static void RevenueEvent(int cents) => Debug.Log("[Upsight] revenue " + cents);
}

public static class CrittercismAndroid
{
    public static void Init(string appId, bool delaySendingAppLoad, bool shouldCollectLogcat, string customVersionName) => Debug.Log("[Crittercism] init " + customVersionName);
}
