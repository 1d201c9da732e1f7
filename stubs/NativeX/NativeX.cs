// Stand-in for the NativeX ads and offers SDK: initialization succeeds and a blank ad is always there: a fetch reports
// e_didAdLoad for its placement, and a show ends as watched to the end (e_actionCompleted). The offer currency is this stand-in's own balance, which only a test's call
// (NativeXCore.EarnCurrencyForTest) raises; it is handed to the game through e_balanceTransfered.
using System;
using System.Collections.Generic;
using StubEngine;
using UnityEngine;

public class NativeXAndroid
{
    public NativeXAndroid(string appId, object options) { }
}

public class NativeXiOS
{
    public NativeXiOS(string appId, object options) { }
}

public class NativeXCurrencyBalance
{
    public string ExternalCurrencyId = "";
    public int Amount;
}

public class NativeXCurrencyData
{
    public List<NativeXCurrencyBalance> balances = new List<NativeXCurrencyBalance>();
}

public static class NativeXHandler
{
    public static event Action<bool> e_didSDKinitialize;
    public static event Action<string> e_didAdLoad;
    public static event Action<string> e_noAdLoaded;
    public static event Action<string> e_actionCompleted;
    public static event Action<NativeXCurrencyData> e_balanceTransfered;
    internal static void Initialized(bool ok) => e_didSDKinitialize?.Invoke(ok);
    internal static void AdLoaded(string placement) => e_didAdLoad?.Invoke(placement);
    internal static void ActionCompleted(string placement) => e_actionCompleted?.Invoke(placement);
    internal static void BalanceTransfered(NativeXCurrencyData data) => e_balanceTransfered?.Invoke(data);
}

public static class NativeXCore
{
    public static void initialization(NativeXAndroid androidOptions, NativeXiOS iosOptions) => Engine.Post(() => NativeXHandler.Initialized(true));
    public static void fetchAd(string placement) => Engine.Post(() => NativeXHandler.AdLoaded(placement));
    public static void showAd(string placement)
    {
        Debug.Log("[NativeX] blank ad shown for " + placement);
        Engine.Post(() => NativeXHandler.ActionCompleted(placement));
    }

    /// <summary>Test hook: the player has earned this much of a currency (as if an offer were completed); the amount
    /// is transferred to the game next frame.</summary>
    public static void EarnCurrencyForTest(string currencyId, int amount)
    {
        var data = new NativeXCurrencyData();
        data.balances.Add(new NativeXCurrencyBalance { ExternalCurrencyId = currencyId, Amount = amount });
        Engine.Post(() => NativeXHandler.BalanceTransfered(data));
    }
}
