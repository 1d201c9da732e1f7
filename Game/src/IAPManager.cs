/*
 * Runs in-app purchases for one power-suit product and four gem packs. On wake it starts the store
 * plugin and requests product data, caching each product's displayed price and currency.
 * PurchaseProduct starts a consumable purchase whose callback goes through PurchaseCompletion.
 * That method grants the reward through RewardProduct on success, or logs the error otherwise.
 * GemRewards and GemPrices are keyed by the same gem IDs, so one ID gives both the gem count and
 * the revenue value for a purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class IAPManager : MonoBehaviour {

    public static IAPManager Instance { get; private set; }
	
	const string GOATSUIT_LABEL = "net.obmelor.letitgoat.bearsuit";
	
	static readonly string[] GEM_IAP_LABELS = new string[] {"net.obmelor.letitgoat.gems1.1", 
		"net.obmelor.letitgoat.gems2", 
		"net.obmelor.letitgoat.gems3", 
		"net.obmelor.letitgoat.gems4"};
	
const string _androidPublicKey = "YOUR_ANDROID_PUBLIC_KEY";
	
	/// <summary>
	/// ProductIDs lists every purchasable ID. An ID listed here that is neither the suit ID nor a
	/// GemRewards key falls to the invalid branch in RewardProduct.
	/// </summary>
	public static readonly string[] ProductIDs = new string[] {GOATSUIT_LABEL, 
		GEM_IAP_LABELS[0],
		GEM_IAP_LABELS[1],
		GEM_IAP_LABELS[2],
		GEM_IAP_LABELS[3]};
	
	public static readonly Dictionary<string, int> GemRewards = new Dictionary<string, int>() { 
		{GEM_IAP_LABELS[0],1000}, 
		{GEM_IAP_LABELS[1],2000}, 
		{GEM_IAP_LABELS[2],5000}, 
		{GEM_IAP_LABELS[3],10000} 
	};
	
	public static readonly Dictionary<string, int> GemPrices = new Dictionary<string, int>() { 
		{GEM_IAP_LABELS[0],99}, 
		{GEM_IAP_LABELS[1],149}, 
		{GEM_IAP_LABELS[2],449}, 
		{GEM_IAP_LABELS[3],949} 
	};

	/// <summary>
	/// PriceLabels is filled by ProductRequestCompletion and keyed by product ID. It stays empty
	/// until the store answers, and reading a missing key through the indexer throws.
	/// </summary>
	public static Dictionary<string, string> PriceLabels = new Dictionary<string, string>();
	public static string CurrencyCode;

	private bool _verifyIAP;


	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Instance = this;
		IAP.init(_androidPublicKey);
		_verifyIAP = true;
		// This runs after IAP.init. The same ID array is passed for both ID arguments, and the
		// answer arrives later through ProductRequestCompletion.
		IAP.requestProductData(
			ProductIDs, 
			ProductIDs, 
			ProductRequestCompletion);
	}
	
	public void ProductRequestCompletion(List<IAPProduct> products)
	{
		if(products != null)
		{
			Debug.Log("Product Request Complete!");
			foreach(IAPProduct product in products)
			{	
				if(product!=null)
				{
					Debug.Log("Product Id: " + product.productId);
					Debug.Log("Currency Code: " + product.currencyCode);
					Debug.Log("Price: " + product.price);
					// Indexer assignment overwrites, so a repeated ID keeps the last price.
					// CurrencyCode likewise ends as the code of the last non-null product in the
					// list.
					PriceLabels[product.productId] = product.price;
					CurrencyCode = product.currencyCode;
				}
			}
		}
	}
	
	public void PurchaseProduct(string productId)
	{
		// Only gem packs send the begin event; the suit purchase goes straight to the store call.
		if(GemRewards.ContainsKey(productId))
		{
			UpsightManager.CustomEvent("Begin"
				,"Gems_Menu"
				,null
				,GemRewards[productId]+"Gems"
				,null
				,true);
		}
		
		IAP.purchaseConsumableProduct(productId, 
			(bool didSucceed, string error) =>
			{ 
				PurchaseCompletion(productId, didSucceed, error);
			});
		Debug.Log("Purchasing Product: " + productId);
	}

	void PurchaseCompletion(string productId, 
	                 bool didSucceed, 
	                 string error)
	{
		Debug.Log("Purchase complete for productId: " + productId);	
		
		Debug.Log(didSucceed ? "Purchase was successful" : "Purchase was not successful");
		if(didSucceed)
		{
			RewardProduct(productId);
		}
		else if(error!=null)
		{	
			LogPurchaseError(error);
		}	

		// This flag is cleared on every outcome, including a failure whose error is null and so is
		// not logged.
		SocialMediaManager.Instance.OtherAppFocus = false;
	}

#region Rewards

	void RewardProduct(string productId)
	{
		Debug.Log("Rewarding Product for productId: " + productId);	
		// For example, a gem pack with a GemRewards value of 2000 and a GemPrices value of 149
		// adds 2000 to GemScore and reports 149 as revenue.
		if(productId.Equals(GOATSUIT_LABEL))
		{
			GivePowerSuit();
		}
		else if(GemRewards.ContainsKey(productId))
		{
			UpsightManager.CustomEvent("Successful"
			,"Gems_Menu"
			,null
			,GemRewards[productId]+"Gems"
			,null
			,true);
			
			UpsightManager.RevenueEvent(GemPrices[productId]);
			
			Debug.Log("Rewarding Gems for product! " + GemRewards[productId]);
			Interface.Instance.GemScore += GemRewards[productId];
		}
		else
		{
			Debug.Log("Invalid productId to reward: " + productId);
		}

		// CompletedIAP is set even when the product ID was not recognized.
		Interface.Instance.CompletedIAP = true;
	}
	
	void DummyPurchaseCompletion(bool didSucceed, 
	                        string error)
	{
	}

	
	void GivePowerSuit()
	{
		Interface.Instance.PowerSuitCount += 5;	
		FlurryCombo.Instance.LogEvent("Purchase_Completed", false);
		
		UpsightManager.CustomEvent("Completed"
			,"Power_Up_Menu"
			,null
			,"Purchase"
			,null
			,false);
		
		UpsightManager.RevenueEvent(99);
	}

#region Error Handling
	
	void LogPurchaseError(string error)
	{
		Dictionary<string,string> parameter = new Dictionary<string,string>();
		parameter.Add("Error", error);
		FlurryCombo.Instance.LogEventWithParameters("Purchase_Error", parameter, false);
		
		UpsightManager.CustomEvent(error
			,"Power_Up_Menu"
			,null
			,"Purchase"
			,"Error"
			,false);
		
		Debug.LogError("Purchase error: " + error);
		
	}
	
	/// <summary>
	/// Deserializes the JSON and casts the "status" entry from long to int, so {"status":0} returns
	/// 0. A missing key logs an error and returns -1.
	/// </summary>
	int GetStatusFromJSON(string jString)
	{
		Prime31.Utils.logObject(jString);
		var dict = EveryplayMiniJSON.Json.Deserialize(jString) as Dictionary<string, object>;
		object outResult;
		if(dict.TryGetValue("status", out outResult))
		{
			long status = (long)outResult;
			return (int)status;
		}
		else
			Debug.LogError("Couldn't get status from returned json");
		return -1;
	}
	
#endregion

#endregion
}
