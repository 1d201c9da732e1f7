/*
 * Keeps the lobby shop's UI in step with what the player owns, and runs the skin purchase flow.
 * LoadItemInfo walks each StaticInfo collection and marks every matching row as owned (use button)
 * or for sale (price plus coin or gem icon). Clicking a skin row calls ShowSkinDemo, which copies
 * that row's name, price text and currency onto buySkinBTN. BuySkin mirrors those fields into the
 * confirm box, and ConfirmBuySkin parses them back, charges StaticInfo.gold or gem, records the
 * purchase through ExecuteQuery and reruns LoadItemInfo. ShowSkinDemo must therefore run before
 * BuySkin or ConfirmBuySkin, because buySkinBTN's child texts are the only place the pending
 * purchase is held.
 */
using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;
using SimpleJSON;
using UnityEngine.UI;


public partial class LobbyManager : Photon.MonoBehaviour
{
	//Load list skin
	public void LoadItemInfo()
	{
		// Each item is matched to its row by looking up a child with the item's exact name under
		// the container. Unity's Find returns null when no such child exists, so every collection
		// entry needs a row of that name or the chained Find calls throw.
		foreach (StaticInfo.ItemInfo i in StaticInfo.characterCollection) {

			//Update infomation
			if(PlayerPrefs.GetString(StaticInfo.playerName+"_Character").Equals(i.name))
			{
				//Update using Indicator
				usingSkinIndicator.transform.SetParent(skinListContainer.transform.Find(i.name),false);
				// SetParent with worldPositionStays false keeps the indicator's local layout, so
				// this offset of (33,0) is measured from the equipped row's own anchor.
				usingSkinIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(33,0);

				//Update Psd
				StartCoroutine(UpdateDemoSkin(i.name));

			}

			// An owned row shows its use button and hides all price parts. The else branch below
			// neither hides UseBTN nor turns BGCurrency back on.
			if(StaticInfo.p_characterList.Contains(i.name))
			{
				skinListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				
				skinListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				skinListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				skinListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				skinListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				skinListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				// The int price is turned into text by string concatenation, for example 500
				// becomes "500". ShowSkinDemo later copies this text and ConfirmBuySkin parses it
				// back into a number.
				skinListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				// Characters need an exact "Gold" match here, while the other collections use
				// Contains. Any other value, such as "Gem", hides the coin icon and shows the gem
				// icon.
				if(i.currency.Equals("Gold"))
				{
					skinListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					skinListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					skinListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					skinListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}

		// The used-item indicator is moved only when the open category child's name contains
		// "SAW". The saved _Saw name from PlayerPrefs is used as the row to look up under that
		// child's Content.
		if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("SAW"))
		{
			//Move usingitemindicator
			usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName+"_Saw")),false);
			// Item rows use an offset of (37,0), while skin rows use (33,0).
			usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37,0);
		}

		// Saws follow the same owned-or-priced pattern as characters, but ownership is checked
		// against p_sawList and the currency test is Contains("Gold").
		foreach (StaticInfo.ItemInfo i in StaticInfo.sawCollection) {
			if(StaticInfo.p_sawList.Contains(i.name))
			{
				
				sawListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				sawListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				sawListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				sawListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				sawListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				
				sawListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				sawListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					sawListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					sawListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					sawListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					sawListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		
		// Balloon rows: same pattern, with ownership from p_balloonList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.balloonCollection) {
			if(StaticInfo.p_balloonList.Contains(i.name))
			{
				
				balloonListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				balloonListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				balloonListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				balloonListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				balloonListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				balloonListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				balloonListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					balloonListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					balloonListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					balloonListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					balloonListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Bubble rows: same pattern, with ownership from p_bubbleList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.bubbleCollection) {
			if(StaticInfo.p_bubbleList.Contains(i.name))
			{
				
				bubbleListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				bubbleListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				bubbleListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				bubbleListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				bubbleListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				bubbleListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				bubbleListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					bubbleListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					bubbleListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					bubbleListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					bubbleListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Gift box rows: same pattern, checked against p_giftBoxList and written into
		// giftboxListContainer.
		foreach (StaticInfo.ItemInfo i in StaticInfo.giftBoxCollection) {
			if(StaticInfo.p_giftBoxList.Contains(i.name))
			{
				
				giftboxListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				giftboxListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				giftboxListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				giftboxListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				giftboxListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				giftboxListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				giftboxListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					giftboxListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					giftboxListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					giftboxListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					giftboxListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Lightning rows: same pattern, with ownership from p_lightningList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.lightningCollection) {
			if(StaticInfo.p_lightningList.Contains(i.name))
			{
				
				lightningListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				lightningListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				lightningListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				lightningListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				lightningListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				lightningListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				lightningListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					lightningListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					lightningListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					lightningListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					lightningListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Magnet rows: same pattern, with ownership from p_magnetList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.magnetCollection) {
			if(StaticInfo.p_magnetList.Contains(i.name))
			{
				
				magnetListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				magnetListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				magnetListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				magnetListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				magnetListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				magnetListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				magnetListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					magnetListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					magnetListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					magnetListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					magnetListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Speed rows: same pattern, with ownership from p_speedList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.speedCollection) {
			if(StaticInfo.p_speedList.Contains(i.name))
			{
				
				speedListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				speedListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				speedListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				speedListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				speedListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				speedListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				speedListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					speedListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					speedListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					speedListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					speedListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
		
		// Spike rows are the last category refreshed, using p_spikeList.
		foreach (StaticInfo.ItemInfo i in StaticInfo.spikeCollection) {
			if(StaticInfo.p_spikeList.Contains(i.name))
			{
				
				spikeListContainer.transform.Find(i.name).Find ("UseBTN").gameObject.SetActive(true);
				spikeListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(false);
				spikeListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
				spikeListContainer.transform.Find(i.name).Find ("BGCurrency").gameObject.SetActive(false);
				spikeListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
			}
			
			else
			{
				spikeListContainer.transform.Find(i.name).Find ("Quantity").gameObject.SetActive(true);
				spikeListContainer.transform.Find(i.name).Find ("Quantity").GetComponent<Text>().text = i.price+"";
				if(i.currency.Contains("Gold"))
				{
					spikeListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(true);
					spikeListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(false);
				}
				else
				{
					spikeListContainer.transform.Find(i.name).Find ("Coin").gameObject.SetActive(false);
					spikeListContainer.transform.Find(i.name).Find ("Gem").gameObject.SetActive(true);
				}
			}		
		}
	}

	/// <summary>
	/// Marks the selected shop tab by first resetting all five tab buttons to white and then
	/// tinting go grey (120,120,120). If go is one of the five, the grey must be applied last or
	/// the reset would wipe it out.
	/// </summary>
	public void ResetShopButtonColor(GameObject go)
	{
		shopPanel.transform.Find ("SkinBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		shopPanel.transform.Find ("ItemBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		shopPanel.transform.Find ("HatBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		shopPanel.transform.Find ("GlassesBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		shopPanel.transform.Find ("PetBTN").GetComponent<Image>().color = new Color32(255,255,255,255);
		go.GetComponent<Image>().color = new Color32(120,120,120,255);
	}
	public void ShowSkinPanel()
	{
		// Closing every panel first means only the shop and skin panels end up visible.
		CloseAllPanel();
		shopPanel.SetActive(true);
		skinPanel.SetActive(true);
		// The preview opens on the currently equipped character, which is stored in PlayerPrefs
		// under playerName + "_Character".
		itemNameDemo.text = PlayerPrefs.GetString (StaticInfo.playerName + "_Character");
		psd.transform.Find ("_Normal").GetComponent<PlayerSkinDisplayer> ().Init (PlayerPrefs.GetString (StaticInfo.playerName + "_Character"));

		// The Type text decides what ConfirmBuySkin records as _type, and whether it adds the item
		// to p_characterList.
		buySkinBTN.transform.Find ("Type").GetComponent<Text> ().text = "Character";

		// Both buy buttons stay hidden until a for-sale row is clicked.
		buySkinBTN.SetActive (false);
		buyItemBTN.SetActive (false);
		
	}

	/// <summary>
	/// Switches to the item panel and always reopens category 0. The category that was open before
	/// is hidden first, so only one child stays active.
	/// </summary>
	public void ShowItemPanel()
	{
		CloseAllPanel();
		shopPanel.SetActive(true);
		itemPanel.SetActive(true);
		// This still uses the old currentItemCategory, before it is reset to 0 below.
		itemPanel.transform.GetChild(currentItemCategory).gameObject.SetActive(false);
		currentItemCategory = 0;
		itemPanel.transform.GetChild(currentItemCategory).gameObject.SetActive(true);

		//Move usingitemindicator
		usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName+"_Saw")),false);
		// Same (37,0) item offset that LoadItemInfo uses for the used-item indicator.
		usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37,0);
		
		//On Demo
		itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName+"_Saw");
		// The equipped saw's name is the key into StaticInfo.trollItemDict that gives the demo
		// sprite.
		itemPanel.transform.Find ("Demo").GetComponent<Image> ().sprite = StaticInfo.trollItemDict [PlayerPrefs.GetString (StaticInfo.playerName + "_Saw")];
		// Sets Type to "Item". ShowSkinDemo sets it back to "Character" whenever a skin row is
		// clicked.
		buySkinBTN.transform.Find ("Type").GetComponent<Text> ().text = "Item";
		
		buySkinBTN.SetActive (false);
		buyItemBTN.SetActive (false);
		
	}

	/// <summary>
	/// go is a skin row. Its GameObject name is the item name used for the preview and for the
	/// purchase.
	/// </summary>
	public void ShowSkinDemo (GameObject go)
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		itemNameDemo.text = go.name;
		// The preview is refreshed whether or not the skin is owned.
		psd.transform.Find ("_Normal").GetComponent<PlayerSkinDisplayer> ().Init (itemNameDemo.text);
		// For a skin the player does not own, the row's price text and currency are staged on
		// buySkinBTN for BuySkin and ConfirmBuySkin to read.
		if(!StaticInfo.p_characterList.Contains(itemNameDemo.text))
		{
			buySkinBTN.SetActive(true);
			buySkinBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
			buySkinBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
			// The currency is taken from which icon LoadItemInfo turned on. For example, a row
			// with its Coin icon active gives "Coin", and any other row gives "Gem".
			// activeInHierarchy also needs the row's parents to be active.
			buySkinBTN.transform.Find ("Currency").GetComponent<Text> ().text = go.transform.Find ("Coin").gameObject.activeInHierarchy == true ? "Coin" : "Gem";
			
			buySkinBTN.transform.Find ("Type").GetComponent<Text> ().text = "Character";
		}
		else
		{
			// An owned skin has nothing to buy, so its buy button is hidden.
			buySkinBTN.SetActive(false);
		}
	}

	/// <summary>
	/// Equips an owned skin by moving the indicator, saving the choice and publishing it to the
	/// network. It is reached from a row's use button, which LoadItemInfo shows only on owned rows.
	/// </summary>
	public void UseSkin (GameObject go)
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		//Move usingSkin indicator
		usingSkinIndicator.transform.SetParent(go.transform,false);
		// Same (33,0) offset that LoadItemInfo uses, so the indicator sits the same way after a
		// reload.
		usingSkinIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(33,0);



		//Update Info in playerPref
		PlayerPrefs.SetString(StaticInfo.playerName+"_Character",go.name);

		//Send Custom properties
		ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
		// "Character" is the Photon custom-property key that carries the equipped skin name to
		// other clients.
		hashtable.Add ("Character", go.name);
		// SetCustomProperties sends this hashtable for the local player, so other players in the
		// room receive the new skin.
		PhotonNetwork.player.SetCustomProperties (hashtable, null, false);
		
		// Demo Skin
		ShowSkinDemo (go);
	}

	/// <summary>
	/// Opens the confirmation box with the name, price and currency that ShowSkinDemo staged on
	/// buySkinBTN.
	/// </summary>
	public void BuySkin()
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		// The confirm box only displays these values. ConfirmBuySkin reads the purchase from
		// buySkinBTN again, not from this box.
		buySkinConfirmBox.SetActive(true);
		buySkinConfirmBox.transform.Find("ItemName").GetComponent<Text>().text = buySkinBTN.transform.Find("ItemName").GetComponent<Text>().text;
		buySkinConfirmBox.transform.Find ("Quantity").GetComponent<Text> ().text = buySkinBTN.transform.Find ("Quantity").GetComponent<Text> ().text;
		// Only the exact text "Coin" selects the coin icon. Every other value shows the gem icon.
		if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
		{
			buySkinConfirmBox.transform.Find("Coin").gameObject.SetActive(true);
			buySkinConfirmBox.transform.Find("Gem").gameObject.SetActive(false);
		}
		else
		{
			buySkinConfirmBox.transform.Find("Coin").gameObject.SetActive(false);
			buySkinConfirmBox.transform.Find("Gem").gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Checks funds, charges them, saves the purchase and refreshes the UI.
	/// </summary>
	public void ConfirmBuySkin()
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		// check becomes true only when the price can be covered in the staged currency.
		bool check = false;

		// int.Parse throws on text that is not a number, so the staged Quantity must be a plain
		// integer such as "500". For example, with a price of "500" in Coin and gold at 300, check
		// stays false.
		if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin") && int.Parse(buySkinBTN.transform.Find("Quantity").GetComponent<Text>().text) <= StaticInfo.gold)
		{
			check = true;
		}

		// This test and the coin test above cannot both pass, because the currency text is either
		// "Coin" or "Gem".
		if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Gem") && int.Parse(buySkinBTN.transform.Find("Quantity").GetComponent<Text>().text) <= StaticInfo.gem)
		{
			check = true;
		}

		if(check)
		{
		// The balance is lowered in memory first, so the query below writes the new totals. For
		// example, gold 800 minus a price of 500 leaves 300.
		if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
		{
			StaticInfo.gold -= int.Parse(buySkinBTN.transform.Find("Quantity").GetComponent<Text>().text);
		}
		
		if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Gem"))
		{
			StaticInfo.gem -= int.Parse(buySkinBTN.transform.Find("Quantity").GetComponent<Text>().text);
		}
		
		// Gold and gem go into the SQL text directly as numbers, while the username, item and type
		// are passed as named parameters. Both statements are sent in one string.
		string query = "update playerInfo set _gold = " + StaticInfo.gold + ", _gem = " + StaticInfo.gem + " where _username = @name;";

		query += "insert into playerItem (_username,_item,_type)  values (@name,@item,@type);";
		// ExecuteQuery receives three name/value pairs, which match @name, @item and @type in the
		// query.
		ExecuteQuery(query, "@name", StaticInfo.playerName, "@item", buySkinBTN.transform.Find("ItemName").GetComponent<Text>().text, "@type", buySkinBTN.transform.Find ("Type").GetComponent<Text>().text);

		// Only character purchases are added to an ownership list here, which is what lets
		// LoadItemInfo flip the row to owned.
		if(buySkinBTN.transform.Find ("Type").GetComponent<Text>().text.Equals("Character"))
		{
			StaticInfo.p_characterList.Add(buySkinBTN.transform.Find ("ItemName").GetComponent<Text> ().text);
		}

		

		// Reloading redraws every row, so the bought skin now shows its use button instead of a
		// price.
		LoadItemInfo();
		buySkinBTN.SetActive(false);
		// The coin and gem labels are updated from the new StaticInfo totals.
		playerCoin.text = StaticInfo.gold + "";
		playerGem.text = StaticInfo.gem + "";
		buySkinConfirmBox.SetActive(false);
		}

		else
		{
			// The demo is hidden while the warning is shown. CloseNotAbleToBuyMessageBox shows it
			// again.
			skinPanel.transform.Find("Demo").gameObject.SetActive(false);
			notAbleToBuyMessageBox.SetActive(true);
			// The warning shows the icon of the currency that fell short, using the same "Coin"
			// test as BuySkin.
			if(buySkinBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
			{
				notAbleToBuyMessageBox.transform.Find("Coin").gameObject.SetActive(true);
				notAbleToBuyMessageBox.transform.Find("Gem").gameObject.SetActive(false);
			}
			else
			{
				notAbleToBuyMessageBox.transform.Find("Coin").gameObject.SetActive(false);
				notAbleToBuyMessageBox.transform.Find("Gem").gameObject.SetActive(true);
			}
		}
	}

	//Close not able to buy
	public void CloseNotAbleToBuyMessageBox()
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		// Reverses the else branch of ConfirmBuySkin: hides the warning and shows the skin demo
		// again.
		notAbleToBuyMessageBox.SetActive(false);
		skinPanel.transform.Find ("Demo").gameObject.SetActive (true);
	}
	public void CancelBuySkin()
	{
		//Play sound
		Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);

		// Only the confirm box is closed. buySkinBTN keeps its staged fields, so BuySkin can
		// reopen the box for the same skin.
		buySkinConfirmBox.SetActive(false);
	}
}
