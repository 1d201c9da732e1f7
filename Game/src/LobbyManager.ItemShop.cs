/*
 * Item shop section of the lobby, in which tile clicks, the buy button and the category arrows
 * drive one shared preview. Selecting a tile shows its sprite and name and, for an item the player
 * does not own, writes name, price, currency and category into text children of the hidden buy
 * button. Those text fields are the state the later steps read: BuyItem copies them into the
 * confirmation box, and ConfirmBuyItem parses them to charge, store and record the purchase.
 * UseItem equips an item by saving its name under a per-player, per-category PlayerPrefs key and a
 * Photon player property, and PrevItemCategory reads those same keys back.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Facebook.Unity;
public partial class LobbyManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Picks the category by substring match on the tile's name, so tile names must contain one of
    /// the eight upper-case tokens. The checks are separate ifs, not else-ifs, so a name holding
    /// two tokens runs both blocks and the later one decides the buy button. A name matching no
    /// token leaves the buy button as the previous selection left it. Example: a tile "SAW_2" that
    /// is not in p_sawList shows the button with Type "SAW".
    /// </summary>
    public void ShowItemDemo(GameObject go)
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        // Set first because every ownership check below tests itemNameDemo.text, which now equals
        // go.name.
        itemNameDemo.text = go.name;
        Debug.Log(go.name);
        // The sprite dictionary is keyed by the exact tile name, so every tile name needs an entry
        // there.
        itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[go.name];
        if (go.name.Contains("SAW"))
        {
            // Owned items get no buy button; only names absent from the category's owned list can
            // be bought.
            if(!StaticInfo.p_sawList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                // The price is copied as display text. ConfirmBuyItem later int.Parses it, so the
                // tile's Quantity text must be a plain integer such as "500".
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                // Currency comes from which price icon is active in the hierarchy on the tile; any
                // tile whose Coin icon is hidden is treated as a Gem purchase.
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                // This Type string must equal one of ConfirmBuyItem's switch labels, or the
                // purchase is charged but not added to any in-memory owned list.
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "SAW";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
           
        }
        // Each remaining block repeats the SAW pattern for its own owned list and Type label.
        if(go.name.Contains("GIFTBOX"))
        {
            if (!StaticInfo.p_giftBoxList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "GIFTBOX";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }

        }
        if(go.name.Contains("SPIKE"))
        {
            if (!StaticInfo.p_spikeList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "SPIKE";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
        if(go.name.Contains("BUBBLE"))
        {
            if (!StaticInfo.p_bubbleList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "BUBBLE";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
        if(go.name.Contains("BALLOON"))
        {
            if (!StaticInfo.p_balloonList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "BALLOON";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
        if(go.name.Contains("MAGNET"))
        {
            if (!StaticInfo.p_magnetList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "MAGNET";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
        if(go.name.Contains("LIGHTNING"))
        {
            if (!StaticInfo.p_lightningList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "LIGHTNING";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
        if(go.name.Contains("SPEED"))
        {
            if (!StaticInfo.p_speedList.Contains(itemNameDemo.text))
            {
                buyItemBTN.SetActive(true);
                buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text = go.name;
                buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text = go.transform.Find("Quantity").GetComponent<Text>().text;
                buyItemBTN.transform.Find("Currency").GetComponent<Text>().text = (go.transform.Find("Coin").gameObject.activeInHierarchy) ? "Coin" : "Gem";
                buyItemBTN.transform.Find("Type").GetComponent<Text>().text = "SPEED";
            }
            else
            {
                buyItemBTN.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Equips the clicked tile. Unlike ShowItemDemo this is an else-if chain, so only the first
    /// matching token in the listed order (SAW, SPEED, SPIKE, LIGHTNING, GIFTBOX, BUBBLE, BALLOON,
    /// MAGNET) is stored. The PlayerPrefs key suffixes ("_Saw", "_Speed", ...) must stay identical
    /// to the ones PrevItemCategory reads. It then calls ShowItemDemo so the preview and buy button
    /// match the equipped tile.
    /// </summary>
    public void UseItem(GameObject go)
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        // worldPositionStays is false, so the indicator adopts the tile's local layout. The fixed
        // anchored offset then places it at the same spot on every tile.
        usingItemIndicator.transform.SetParent(go.transform, false);
        usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
        if (go.name.Contains("SAW"))
        {
            // Stored per player name, so several accounts on one device keep separate equipped
            // items.
            PlayerPrefs.SetString(StaticInfo.playerName + "_Saw", go.name);
            // With ExitGames.Client.Photon imported and System.Collections not, this Hashtable is
            // Photon's type, which SetCustomProperties accepts. Only the single category key is
            // set, so other equipped categories in the player's properties are left as they were.
            Hashtable hash = new Hashtable();
            hash.Add("Saw", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if (go.name.Contains("SPEED"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Speed", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Speed", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("SPIKE"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Spike", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Spike", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("LIGHTNING"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Lightning", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Lightning", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("GIFTBOX"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_GiftBox", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("GiftBox", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("BUBBLE"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Bubble", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Bubble", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("BALLOON"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Balloon", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Balloon", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else if(go.name.Contains("MAGNET"))
        {
            PlayerPrefs.SetString(StaticInfo.playerName + "_Magnet", go.name);
            Hashtable hash = new Hashtable();
            hash.Add("Magnet", go.name);
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        // Reuses the preview logic so an unowned tile that gets equipped still shows its buy
        // button.
        ShowItemDemo(go);
    }

    /// <summary>
    /// Opens the confirmation box from the buy button's text fields, so it depends on ShowItemDemo
    /// having filled them for the current selection. The box's sprite is looked up by the stored
    /// item name.
    /// </summary>
    public void BuyItem()
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        buyItemConfirmBox.SetActive(true);
        buyItemConfirmBox.transform.Find("ItemName").GetComponent<Text>().text = buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text;
        buyItemConfirmBox.transform.Find("Quantity").GetComponent<Text>().text = buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text;
        buyItemConfirmBox.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text];
        // Exactly one of the two price icons is shown; any currency text other than "Coin" shows
        // the Gem icon.
        if(buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
        {
            buyItemConfirmBox.transform.Find("Coin").gameObject.SetActive(true);
            buyItemConfirmBox.transform.Find("Gem").gameObject.SetActive(false);
        }
        else
        {
            buyItemConfirmBox.transform.Find("Coin").gameObject.SetActive(false);
            buyItemConfirmBox.transform.Find("Gem").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Completes a purchase using only the buy button's text fields: Currency selects the balance,
    /// Quantity is the price, ItemName and Type identify the row to insert. Example: Currency
    /// "Coin", Quantity "500", gold 800 passes the check and leaves gold 300; with gold 400 the
    /// check fails and the not-enough message opens instead. A non-numeric Quantity makes int.Parse
    /// throw before anything changes.
    /// </summary>
    public void ConfirmBuyItem()
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        // Stays false unless the balance of the selected currency covers the price; a Currency
        // text that is neither "Coin" nor "Gem" also leaves it false.
        bool check = false;
        if (buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin") && StaticInfo.gold >= int.Parse(buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text))
        {
            check = true;
        }
        if(buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Gem") && StaticInfo.gem >= int.Parse(buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text))
        {
            check = true;
        }

        // Balances are deducted in memory before the query is built, because the query writes the
        // new totals as literal numbers.
        if (check)
        {
            if (buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
            {
                StaticInfo.gold -= int.Parse(buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text);
            }
            if (buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Gem"))
            {
                StaticInfo.gem -= int.Parse(buyItemBTN.transform.Find("Quantity").GetComponent<Text>().text);
            }
            // One batch updates both balances and inserts the ownership row. The player name, item
            // and type are handed to ExecuteQuery as @name, @item and @type pairs, while gold and
            // gem are concatenated into the text.
            string query = "update playerInfo set _gold = " + StaticInfo.gold + ", _gem = " + StaticInfo.gem + " where _username = @name;";
            query += "insert into playerItem (_username,_item,_type)  values (@name,@item,@type);";
            ExecuteQuery(query, "@name", StaticInfo.playerName, "@item", buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text, "@type", buyItemBTN.transform.Find("Type").GetComponent<Text>().text);
            // Mirrors the new database row into the in-memory owned list, which is what makes
            // ShowItemDemo hide the buy button for this item afterwards.
            switch (buyItemBTN.transform.Find("Type").GetComponent<Text>().text)
            {
                case "BALLOON":
                    StaticInfo.p_balloonList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "SPEED":
                    StaticInfo.p_speedList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "LIGHTNING":
                    StaticInfo.p_lightningList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "GIFTBOX":
                    StaticInfo.p_giftBoxList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "SPIKE":
                    StaticInfo.p_spikeList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "SAW":
                    StaticInfo.p_sawList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "MAGNET":
                    StaticInfo.p_magnetList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
                case "BUBBLE":
                    StaticInfo.p_bubbleList.Add(buyItemBTN.transform.Find("ItemName").GetComponent<Text>().text);
                    break;
            }
            this.LoadItemInfo();
            // Hidden because the item is now owned; the coin and gem labels are refreshed from the
            // reduced balances.
            buyItemBTN.SetActive(false);
            playerCoin.text = StaticInfo.gold + "";
            playerGem.text = StaticInfo.gem + "";
            buyItemConfirmBox.SetActive(false);
        }
        else
        {
            // On failure the confirmation box stays open. The skin panel's preview is hidden and
            // the not-enough message shows the icon of the currency that was short, with anything
            // other than "Coin" shown as Gem.
            skinPanel.transform.Find("Demo").gameObject.SetActive(false);
            notAbleToBuyMessageBox.SetActive(true);
            if (buyItemBTN.transform.Find("Currency").GetComponent<Text>().text.Equals("Coin"))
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

    /// <summary>
    /// Only closes the box. The buy button keeps its fields, so the same item can be confirmed
    /// again.
    /// </summary>
    public void CancelBuyItem()
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        buyItemConfirmBox.SetActive(false);
    }

    /// <summary>
    /// Steps back one category. currentItemCategory is used as a child index of itemPanel, so the
    /// category lists must be itemPanel's first children in order. Only a lower bound at 0 is
    /// checked here, since this method only decrements. All eight list panels are hidden and the
    /// one at the new index is shown.
    /// </summary>
    public void PrevItemCategory()
    {
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
        if (currentItemCategory.Equals(0))
            return;
        currentItemCategory--;
        sawListContainer.transform.parent.gameObject.SetActive(false);
        balloonListContainer.transform.parent.gameObject.SetActive(false);
        bubbleListContainer.transform.parent.gameObject.SetActive(false);
        giftboxListContainer.transform.parent.gameObject.SetActive(false);
        lightningListContainer.transform.parent.gameObject.SetActive(false);
        magnetListContainer.transform.parent.gameObject.SetActive(false);
        speedListContainer.transform.parent.gameObject.SetActive(false);
        spikeListContainer.transform.parent.gameObject.SetActive(false);
        // The list containers' parents hidden above are expected to be these same itemPanel
        // children, so exactly one list ends up visible.
        itemPanel.transform.GetChild(currentItemCategory).gameObject.SetActive(true);
        // The category icon key is the child's name with "List" removed, e.g. a child "SAWList"
        // maps to key "SAW", which must exist in trollItemDict.
        itemDemoIndicator.GetComponent<Image>().sprite = StaticInfo.trollItemDict[itemPanel.transform.GetChild(currentItemCategory).name.Replace("List", string.Empty)];
        // Restores the equipped marker and preview from the key UseItem saved. This relies on the
        // saved name being both a child of the list's Content object and a key in trollItemDict.
        if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("SAW"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Saw")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Saw");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Saw")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("BALLOON"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Balloon")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("SPIKE"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Spike")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Spike");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Spike")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("SPEED"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Speed")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Speed");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Speed")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("LIGHTNING"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Lightning")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("MAGNET"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Magnet")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("GIFTBOX"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_GiftBox")];
        }
        else if(itemPanel.transform.GetChild(currentItemCategory).name.Contains("BUBBLE"))
        {
            usingItemIndicator.transform.SetParent(itemPanel.transform.GetChild(currentItemCategory).Find("Content").Find(PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble")), false);
            usingItemIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);
            itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble");
            itemPanel.transform.Find("Demo").GetComponent<Image>().sprite = StaticInfo.trollItemDict[PlayerPrefs.GetString(StaticInfo.playerName + "_Bubble")];
        }
    }
}
