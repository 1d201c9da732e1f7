// Stand-in for the Tapjoy offer-wall SDK: every placement has blank content, always ready; a request succeeds with its
// content ready, and showing it ends as shown and dismissed, through the SDK's own events. The currency balance is this stand-in's own counter, which only a
// test's call (Tapjoy.AwardForTest) raises.
using System;
using StubEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity
{
    public class TJActionRequest
    {
        /// <summary>
        /// Does nothing in this stub; in the Tapjoy SDK it tells the SDK that a purchase or reward
        /// request has been handled.
        /// </summary>
        public void Completed() { }
    }

    public class TJPlacement
    {
        public delegate void OnRequestSuccessHandler(TJPlacement placement);
        public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
        public delegate void OnContentReadyHandler(TJPlacement placement);
        public delegate void OnContentShowHandler(TJPlacement placement);
        public delegate void OnContentDismissHandler(TJPlacement placement);
        public delegate void OnPurchaseRequestHandler(TJPlacement placement, TJActionRequest request, string productId);
        public delegate void OnRewardRequestHandler(TJPlacement placement, TJActionRequest request, string itemId, int quantity);
        public delegate void OnVideoStartHandler(TJPlacement placement);
        public delegate void OnVideoErrorHandler(TJPlacement placement, string message);
        public delegate void OnVideoCompleteHandler(TJPlacement placement);

        public static event OnRequestSuccessHandler OnRequestSuccess;
        public static event OnRequestFailureHandler OnRequestFailure;
        public static event OnContentReadyHandler OnContentReady;
        public static event OnContentShowHandler OnContentShow;
        public static event OnContentDismissHandler OnContentDismiss;
        public static event OnPurchaseRequestHandler OnPurchaseRequest;
        public static event OnRewardRequestHandler OnRewardRequest;
        public static event OnVideoStartHandler OnVideoStart;
        public static event OnVideoErrorHandler OnVideoError;
        public static event OnVideoCompleteHandler OnVideoComplete;

        public string Name { get; }
        TJPlacement(string name) { Name = name; }
        public static TJPlacement CreatePlacement(string name) => new TJPlacement(name);
        public void RequestContent() => Engine.Post(() => { OnRequestSuccess?.Invoke(this); OnContentReady?.Invoke(this); });
        public bool IsContentReady() => true;
        public void ShowContent() => Engine.Post(() => { OnContentShow?.Invoke(this); OnContentDismiss?.Invoke(this); });
    }

    public static class Tapjoy
    {
        public delegate void OnAwardCurrencyResponseHandler(string currencyName, int balance);
        public delegate void OnAwardCurrencyResponseFailureHandler(string error);
        public delegate void OnSpendCurrencyResponseHandler(string currencyName, int balance);
        public delegate void OnSpendCurrencyResponseFailureHandler(string error);
        public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);
        public delegate void OnGetCurrencyBalanceResponseFailureHandler(string error);
        public delegate void OnEarnedCurrencyHandler(string currencyName, int amount);

        public static event OnAwardCurrencyResponseHandler OnAwardCurrencyResponse;
        public static event OnAwardCurrencyResponseFailureHandler OnAwardCurrencyResponseFailure;
        public static event OnSpendCurrencyResponseHandler OnSpendCurrencyResponse;
        public static event OnSpendCurrencyResponseFailureHandler OnSpendCurrencyResponseFailure;
        public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;
        public static event OnGetCurrencyBalanceResponseFailureHandler OnGetCurrencyBalanceResponseFailure;
        public static event OnEarnedCurrencyHandler OnEarnedCurrency;

        const string Currency = "GEMS";
        static int balance;

        /// <summary>Only a test raises the balance (as if the player had completed an offer).</summary>
        public static void AwardForTest(int amount) { balance += amount; OnEarnedCurrency?.Invoke(Currency, amount); }
        public static void GetCurrencyBalance() => Engine.Post(() => OnGetCurrencyBalanceResponse?.Invoke(Currency, balance));
        public static void SpendCurrency(int amount) => Engine.Post(() =>
        {
            if (amount > balance) { OnSpendCurrencyResponseFailure?.Invoke("balance too low"); return; }
            balance -= amount; OnSpendCurrencyResponse?.Invoke(Currency, balance);
        });
    }

    public abstract class TapjoyRuntimeCallbacks : MonoBehaviour
    {
        public virtual string GetFyberUserId() => string.Empty;
    }
}

namespace TapjoyUnity.Internal
{
    public static class ApiBindingAndroid
    {
        /// <summary>
        /// An empty body here, whereas the Tapjoy SDK installs its Android native binding in this
        /// call.
        /// </summary>
        public static void Install() { }
    }
    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<int, Scene> GetSceneAt;
        public static Func<object, string> ToJson;
        public static void OnSceneLoaded(Scene scene, int buildIndex, string name, string path, int mode) { }
        public static void OnSceneUnloaded(Scene scene, int buildIndex, string name, string path) { }
    }
}
