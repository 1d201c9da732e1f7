/*
 * Handles the server replies and button actions that link the local game account to Facebook,
 * Twitter, Google Play and Game Center, plus the reply to leaving a clan. Each XAction method
 * reads its button label to decide between starting a login and signing out, and disables the
 * button until a check handler turns it back on. OnTWDataRespone shows the lookup step: after a
 * successful Twitter login it posts a query for playerInfo rows with that ID, and the reply goes
 * to OnTWCheckRespone. The four check handlers share one shape. A row owned by this player just
 * marks the button CONNECTED. A row owned by another player switches the stored username, clears
 * mismatched social IDs and shows a notice. When no row can be read, the ID is written to the
 * server and the link task is marked done. PlayerPrefs keys FBID, TWID, GPID, GCID and Username
 * hold link state between sessions.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SA.Common.Pattern;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Facebook.Unity;
using BestHTTP;
using Req;
using result;

public partial class LobbyManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Completion callback for the request QuitClan sends. Nothing happens unless the request
    /// succeeded. On success it announces the departure, rebuilds the clan panels from the reply
    /// array, then drops clan state and reloads the hall-of-fame data.
    /// </summary>
    private void OnQuitClanRespone(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("Request Finished! Text received: " + response.DataAsText);


        if (response.IsSuccess)
        {
            // This must run before StaticInfo.clan is reset below, because the message goes out
            // under the current clan name; after the reset the clan name would already be "$NA".
            pcm.cc.PublishMessage(StaticInfo.clan, "#QuitClan-" + StaticInfo.playerName, false);

            Debug.Log(response.DataAsText);
            // The reply must be a top-level JSON array. Each element is turned back into text and
            // parsed again with LitJson, because the Load methods take JsonData.
            Newtonsoft.Json.Linq.JArray jsonA = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(response.DataAsText);

            int i = 0;

            JsonData jsonDeserialize = null;
            // The array position picks the loader: 0 members, 1 clan info, 2 activity, 3 chat.
            // Elements past index 3 are ignored, and a shorter array loads only the parts it has.
            foreach (Newtonsoft.Json.Linq.JToken token in jsonA)
            {
                switch (i)
                {
                    case 0:
                        jsonDeserialize = JsonMapper.ToObject(jsonA[0].ToString());
                        LoadClanMember(jsonDeserialize);

                        break;
                    case 1:
                        jsonDeserialize = JsonMapper.ToObject(jsonA[1].ToString());
                        LoadClanInfo(jsonDeserialize);

                        break;
                    case 2:

                        jsonDeserialize = JsonMapper.ToObject(jsonA[2].ToString());
                        LoadClanActivity(jsonDeserialize);
                        break;
                    case 3:

                        jsonDeserialize = JsonMapper.ToObject(jsonA[3].ToString());
                        LoadClanChat(jsonDeserialize);
                        break;

                }
                // foreach gives no index, so i tracks the position that the switch uses.
                i += 1;
            }


            // The unsubscribe comes after the publish above, so the departure message still
            // reaches the clan.
            pcm.cc.Unsubscribe(new string[] { StaticInfo.clan });
            // "$NA" is the value this code uses for "no clan". CheckIfPlayerExists treats the same
            // value as free to invite.
            StaticInfo.clan = "$NA";
            StaticInfo.isClanMaster = false;
            // StopCoroutine with a string only stops coroutines started by that same string name,
            // so stopping first keeps a single LoadHOFData run going after the restart.
            StopCoroutine("LoadHOFData");
            StartCoroutine("LoadHOFData");

        }


    }

    /// <summary>
    /// Callback for the Twitter login result. On success it stores the Twitter user ID and asks the
    /// server whether any playerInfo row already carries it. On failure it does nothing.
    /// </summary>
    void OnTWDataRespone(TWResult twr)
    {
        if (twr.IsSucceeded)
        {

            // twID is set before the query is built, because it is both the lookup value and what
            // OnTWCheckRespone later saves and links.
            StaticInfo.twID = AndroidTwitterManager.Instance.userInfo.id;
            string writeQuery = "select * from playerInfo where _twID =@id;";


            // The ID goes in as the @id parameter pair after the query, tag, ID and clan, not into
            // the query text. The reply, including an empty one, is handled in OnTWCheckRespone.
            string tempQuery = StaticInfo.PostData(writeQuery, "TW", StaticInfo.twID, StaticInfo.clan, "@id", StaticInfo.twID);
            HTTPRequest request = new HTTPRequest(new Uri("http://lobby-api.example/LIG2WS/api/IO/Post"), HTTPMethods.Post, OnTWCheckRespone);
            request.SetHeader("Content-Type", "application/json");
            request.SetHeader("Accept", "application/json");
            // The JSON body is sent as UTF-8 bytes, matching the Content-Type header set above.
            request.RawData = Encoding.UTF8.GetBytes(tempQuery);
            request.Send();
        }



    }

    /// <summary>
    /// Handles the reply to the Facebook-ID lookup. The reply's first element is expected to be an
    /// array of playerInfo rows, and only its row 0 is used.
    /// </summary>
    private void OnFBCheckRespone(HTTPRequest request, HTTPResponse response)
    {
        // A null response is treated as an empty array, so the loop never runs and only the button
        // re-enable below takes effect.
        Newtonsoft.Json.Linq.JArray jsonA = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(response == null ? "[]" : response.DataAsText);

        JsonData jsonDeserialize = null;
        int i = 0;
        // The button is re-enabled before any branch, so every path, including the early returns,
        // leaves it clickable again.
        fbBTN.GetComponent<Button>().interactable = true;
        foreach (Newtonsoft.Json.Linq.JToken token in jsonA)
        {
            // Only the first element is handled. On the first pass i is 0, so 0 > 0 is false and i
            // becomes 1. On the second pass 1 > 0 breaks.
            if (i++ > 0) break;
            // The catch is also the "no linked account" path: any exception here, such as reading
            // row 0 when the lookup returned no rows, runs the linking code below.
            try
            {
                Debug.Log("FB RESPONE : " + response.DataAsText);
                jsonDeserialize = JsonMapper.ToObject(jsonA[0].ToString());
                Debug.Log("ACCOUNT ID FOUND : " + jsonDeserialize[0]["_id"]);
                // Both branches rely on these saves, so the stored username always becomes the one
                // that owns this Facebook ID.
                PlayerPrefs.SetString("FBID", StaticInfo.fbID);
                PlayerPrefs.SetString("Username", "" + jsonDeserialize[0]["_username"]);



                // Prefixing "" turns the JsonData field into a string so it can be compared with
                // the local name. An equal name means this ID is already linked to the current
                // account.
                if (("" + jsonDeserialize[0]["_username"]).Equals(StaticInfo.playerName)) //LOCAL FB MATCH
                {
                    fbBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                }
                else //OTHER USERNAME WITH LINKED FB
                {

                    // The Facebook ID belongs to a different game account, so this device is
                    // switched to that account's name and IDs.
                    Debug.Log("LOAD FB ACCOUNT");
                    PlayerPrefs.SetString("Username", "" + jsonDeserialize[0]["_username"]);
                    PlayerPrefs.SetString("FBID", StaticInfo.fbID);
                    //check for unmatch
                    if (!("" + jsonDeserialize[0]["_gpgID"]).Equals(PlayerPrefs.GetString("GPID")))
                    {
                        // The owning account has a different Google ID than this device has
                        // stored, so the local GPID is cleared and the game service is
                        // disconnected.
                        PlayerPrefs.SetString("GPID", "");
                        UM_GameServiceManager.Instance.Disconnect();
                    }
                    if (!("" + jsonDeserialize[0]["_twID"]).Equals(PlayerPrefs.GetString("TWID")))
                    {
                        // Same rule for Twitter: a TWID that the owning account does not share is
                        // cleared and signed out.
                        PlayerPrefs.SetString("TWID", "");
                        AndroidTwitterManager.Instance.LogOut();
                    }
                    // If a cloned SocialAccountExistPrefab is already in the notification panel,
                    // the method stops here and playerName stays unchanged.
                    foreach (Transform child in notificationPanel.transform)
                    {
                        if (child.name.Contains("SocialAccountExistPrefab(Clone)"))
                        {

                            return;
                        }

                    }
                    // playerName switches to the owning account only on this path. The notice
                    // below then shows that account's name.
                    StaticInfo.playerName = "" + jsonDeserialize[0]["_username"];
                    notificationPanel.SetActive(true);
                    socialAccountExistPrefab.SetActive(true);
                    socialAccountExistPrefab.transform.Find("Account").GetComponent<Text>().text = "" + jsonDeserialize[0]["_username"];
                    socialAccountExistPrefab.transform.Find("Social").GetComponent<Text>().text = "THIS FACEBOOK ACCOUNT HAS BEEN LINKED TO ANOTHER GAME ACCOUNT";
                }


            }
            catch (Exception es)
            {
                // Reached when no row could be read. This Facebook ID is then linked to the
                // current player and the earn-gems task for connecting Facebook is completed.
                Debug.Log("NO ACCOUNT FOUND" + es.Message);

                //populate simple task data
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("LoginFBBTN").GetComponent<Image>().color = Color.grey;
                // Making the Gem button interactable and showing progress [1/1] is what lets the
                // player claim the task reward.
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("Gem").GetComponent<Button>().interactable = true;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("Description").GetComponent<Text>().text = "CONNECTED TO FACEBOOK";
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";
                // The task row's id comes from the hidden ID text inside ConnectFBPrefab. It is
                // joined into one batch with the _fbID update, so a single ExecuteQuery call
                // writes both.
                string sqlQuery = "update playerTask set _progress = 1  where _id = " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("ID").GetComponent<Text>().text + ";";

                sqlQuery += "update playerInfo set _fbID = @id  where _username = @name;";

                // @id and @name are bound here in name/value order, matching the placeholders in
                // the second statement.
                ExecuteQuery(sqlQuery, "@id", StaticInfo.fbID, "@name", StaticInfo.playerName);
                Debug.Log("LOGIN FB ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectFBPrefab").Find("ID").GetComponent<Text>().text);

                // The page-like check only runs until StaticInfo.isFBLiked is set, and its result
                // goes to FBLikeCheck.
                if (!StaticInfo.isFBLiked)
                {
                    //check for clicking the like button
                    FB.API("/me/likes/YOUR_FACEBOOK_PAGE_ID", HttpMethod.GET, FBLikeCheck, null);
                }

                //reset button text
                fbBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";
                // Saving FBID lets later lookups and the mismatch checks in the other handlers
                // compare against this link.
                PlayerPrefs.SetString("FBID", StaticInfo.fbID);

                // Only one "linked" notice is shown at a time. An existing clone returns before
                // notificationCount is raised, so the count matches the notices on screen.
                foreach (Transform child in notificationPanel.transform)
                {
                    if (child.name.Contains("SocialAccountLinkedPrefab(Clone)"))
                    {

                        return;
                    }

                }

                notificationPanel.SetActive(true);
                // notificationCount counts open notices. The clan accept and reject methods lower
                // it and hide the panel when it reaches 0.
                notificationCount++;
                GameObject prefab = Instantiate(socialAccountLinkedPrefab);
                // worldPositionStays is false, so the clone keeps its prefab layout relative to
                // the panel.
                prefab.transform.SetParent(notificationPanel.transform, false);
                prefab.SetActive(true);
                prefab.transform.Find("Social").GetComponent<Text>().text = "YOUR GAME ACCOUNT IS NOW LINKED TO THIS FACEBOOK ACCOUNT\n\nYOU NOW CAN PLAY THIS LOCAL ACCOUNT ON OTHER DEVICES USING THIS FACEBOOK ACCOUNT";

            }
        }
    }

    /// <summary>
    /// Twitter counterpart of OnFBCheckRespone, using the same first-element, first-row logic. It
    /// checks Google and Facebook IDs for mismatches, has no page-like step, and saves TWID after
    /// the link query.
    /// </summary>
    private void OnTWCheckRespone(HTTPRequest request, HTTPResponse response)
    {
        // A null response becomes an empty array, so only the button re-enable below happens.
        Newtonsoft.Json.Linq.JArray jsonA = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(response == null ? "[]" : response.DataAsText);

        JsonData jsonDeserialize = null;
        int i = 0;
        twBTN.GetComponent<Button>().interactable = true;
        foreach (Newtonsoft.Json.Linq.JToken token in jsonA)
        {
            // As in the Facebook handler, only array element 0 is processed before the loop
            // breaks.
            if (i++ > 0) break;
            // Any exception in this block, including reading a missing row, falls through to the
            // linking path in the catch.
            try
            {
                jsonDeserialize = JsonMapper.ToObject(jsonA[0].ToString());
                Debug.Log("ACCOUNT ID FOUND : " + jsonDeserialize[0]["_id"]);
                PlayerPrefs.SetString("Username", "" + jsonDeserialize[0]["_username"]);
                PlayerPrefs.SetString("TWID", StaticInfo.twID);

                // A matching username means this Twitter ID is already linked to the current
                // account, so only the label changes.
                if (("" + jsonDeserialize[0]["_username"]).Equals(StaticInfo.playerName)) //LOCAL TW MATCH
                {
                    twBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                }
                else //username contradicts
                {
                    //check for unmatch
                    if (!("" + jsonDeserialize[0]["_gpgID"]).Equals(PlayerPrefs.GetString("GPID")))
                    {
                        // The owning account's Google ID differs from the stored GPID, so the
                        // local Google link is dropped.
                        PlayerPrefs.SetString("GPID", "");
                        UM_GameServiceManager.Instance.Disconnect();
                    }
                    if (!("" + jsonDeserialize[0]["_fbID"]).Equals(PlayerPrefs.GetString("FBID")))
                    {
                        // The owning account's Facebook ID differs from the stored FBID, so the
                        // local Facebook link is dropped and the player is logged out.
                        PlayerPrefs.SetString("FBID", "");
                        FB.LogOut();
                    }
                    // An existing cloned exist-notice stops processing before playerName is
                    // switched.
                    foreach (Transform child in notificationPanel.transform)
                    {
                        if (child.name.Contains("SocialAccountExistPrefab(Clone)"))
                        {

                            return;
                        }

                    }
                    // From here on this device uses the owning account's username.
                    StaticInfo.playerName = "" + jsonDeserialize[0]["_username"];
                    notificationPanel.SetActive(true);
                    socialAccountExistPrefab.SetActive(true);
                    socialAccountExistPrefab.transform.Find("Account").GetComponent<Text>().text = "" + jsonDeserialize[0]["_username"];
                    socialAccountExistPrefab.transform.Find("Social").GetComponent<Text>().text = "THIS TWITTER ACCOUNT HAS BEEN LINKED TO ANOTHER GAME ACCOUNT";
                }


            }
            catch (Exception es)
            {
                // No readable row means the Twitter ID is unclaimed. It is linked to the current
                // player and the Twitter task is completed.
                Debug.Log("NO ACCOUNT FOUND" + es.Message);


                //populate simple task data
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("LoginTWBTN").GetComponent<Image>().color = Color.grey;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("Gem").GetComponent<Button>().interactable = true;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("Description").GetComponent<Text>().text = "CONNECTED TO TWITTER";
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";
                // Task completion and the _twID update are sent together in one ExecuteQuery
                // batch, with the task id read from ConnectTWPrefab's ID text.
                string sqlQuery = "update playerTask set _progress = 1  where _id = " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("ID").GetComponent<Text>().text + ";";

                sqlQuery += "update playerInfo set _twID = @id  where _username = @name;";

                ExecuteQuery(sqlQuery, "@id", StaticInfo.twID, "@name", StaticInfo.playerName);
                // TWID is stored after the query is queued. Later handlers compare against it when
                // checking for mismatches.
                PlayerPrefs.SetString("TWID", StaticInfo.twID);
                Debug.Log("LOGIN TW ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectTWPrefab").Find("ID").GetComponent<Text>().text);

                //reset button text
                twBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                // A linked-notice clone already on screen ends the method, so no second notice
                // appears and the count does not grow.
                foreach (Transform child in notificationPanel.transform)
                {
                    if (child.name.Contains("SocialAccountLinkedPrefab(Clone)"))
                    {

                        return;
                    }

                }

                notificationPanel.SetActive(true);
                // Each notice raised here must be matched by a decrement elsewhere for the panel
                // to hide at zero.
                notificationCount++;
                GameObject prefab = Instantiate(socialAccountLinkedPrefab);
                prefab.transform.SetParent(notificationPanel.transform, false);
                prefab.SetActive(true);
                prefab.transform.Find("Social").GetComponent<Text>().text = "YOUR GAME ACCOUNT IS NOW LINKED TO THIS TWITTER ACCOUNT\n\nYOU NOW CAN PLAY THIS LOCAL ACCOUNT ON OTHER DEVICES USING THIS TWITTER ACCOUNT";

            }
        }
    }

    /// <summary>
    /// Google Play counterpart of the check handlers. The matched case saves GPID, and the mismatch
    /// checks cover Twitter and Facebook.
    /// </summary>
    private void OnGPCheckRespone(HTTPRequest request, HTTPResponse response)
    {
        // A null response is read as an empty array, so only the button re-enable happens.
        Newtonsoft.Json.Linq.JArray jsonA = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(response == null ? "[]" : response.DataAsText);

        JsonData jsonDeserialize = null;
        int i = 0;
        gpBTN.GetComponent<Button>().interactable = true;
        foreach (Newtonsoft.Json.Linq.JToken token in jsonA)
        {
            // Only array element 0 is processed.
            if (i++ > 0) break;
            try
            {
                jsonDeserialize = JsonMapper.ToObject(jsonA[0].ToString());
                Debug.Log("ACCOUNT ID FOUND : " + jsonDeserialize[0]["_id"]);
                PlayerPrefs.SetString("Username", "" + jsonDeserialize[0]["_username"]);
                PlayerPrefs.SetString("GPID", StaticInfo.gpID);
                // An equal username means this Google ID is already linked to the current account.
                if (("" + jsonDeserialize[0]["_username"]).Equals(StaticInfo.playerName)) //LOCAL GP MATCH
                {
                    gpBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                }
                else //username contradicts
                {
                    //check for unmatch
                    if (!("" + jsonDeserialize[0]["_twID"]).Equals(PlayerPrefs.GetString("TWID")))
                    {
                        // The owning account has a different Twitter ID, so the local TWID is
                        // cleared and Twitter is logged out.
                        PlayerPrefs.SetString("TWID", "");
                        AndroidTwitterManager.Instance.LogOut();
                    }
                    if (!("" + jsonDeserialize[0]["_fbID"]).Equals(PlayerPrefs.GetString("FBID")))
                    {
                        // The owning account has a different Facebook ID, so the local FBID is
                        // cleared and Facebook is logged out.
                        PlayerPrefs.SetString("FBID", "");
                        FB.LogOut();
                        Debug.Log("FB LOGOUT");
                    }
                    // A cloned exist-notice already present ends the method before playerName is
                    // switched.
                    foreach (Transform child in notificationPanel.transform)
                    {
                        if (child.name.Contains("SocialAccountExistPrefab(Clone)"))
                        {

                            return;
                        }

                    }
                    // playerName takes the owning account's name, and the notice shows it.
                    StaticInfo.playerName = "" + jsonDeserialize[0]["_username"];
                    notificationPanel.SetActive(true);
                    socialAccountExistPrefab.SetActive(true);
                    socialAccountExistPrefab.transform.Find("Account").GetComponent<Text>().text = "" + jsonDeserialize[0]["_username"];
                    socialAccountExistPrefab.transform.Find("Social").GetComponent<Text>().text = "THIS GOOGLE ACCOUNT HAS BEEN LINKED TO ANOTHER GAME ACCOUNT";
                }


            }
            catch (Exception es)
            {
                // No readable row means the Google ID is free. It is linked to the current player
                // through _gpgID, and the Google Play task is completed.
                Debug.Log("NO ACCOUNT FOUND" + es.Message);

                //populate simple task data
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("LoginGPGBTN").GetComponent<Image>().color = Color.grey;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("Gem").GetComponent<Button>().interactable = true;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("Description").GetComponent<Text>().text = "CONNECTED TO GOOGLE PLAY";
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";
                // The task row id comes from ConnectGPPrefab's ID text. Both statements go through
                // one ExecuteQuery call.
                string sqlQuery = "update playerTask set _progress = 1  where _id = " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("ID").GetComponent<Text>().text + ";";

                sqlQuery += "update playerInfo set _gpgID = @id  where _username = @name;";

                ExecuteQuery(sqlQuery, "@id", StaticInfo.gpID, "@name", StaticInfo.playerName);

                // GPID is what the Facebook and Twitter handlers compare with _gpgID in their
                // mismatch checks.
                PlayerPrefs.SetString("GPID", StaticInfo.gpID);
                Debug.Log("LOGIN GP ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGPPrefab").Find("ID").GetComponent<Text>().text);

                //reset button text
                gpBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                // Only one linked notice may be open. An existing clone returns before the counter
                // is raised.
                foreach (Transform child in notificationPanel.transform)
                {
                    if (child.name.Contains("SocialAccountLinkedPrefab(Clone)"))
                    {

                        return;
                    }

                }

                notificationPanel.SetActive(true);
                notificationCount++;
                GameObject prefab = Instantiate(socialAccountLinkedPrefab);
                prefab.transform.SetParent(notificationPanel.transform, false);
                prefab.SetActive(true);
                prefab.transform.Find("Social").GetComponent<Text>().text = "YOUR GAME ACCOUNT IS NOW LINKED TO THIS GOOGLE PLAY ACCOUNT\n\nYOU NOW CAN PLAY THIS LOCAL ACCOUNT ON OTHER DEVICES USING THIS GOOGLE PLAY ACCOUNT";

            }
        }
    }

    /// <summary>
    /// Game Center counterpart of the check handlers. It writes _gcID and saves GCID. On mismatch
    /// it only checks Twitter and Facebook, so a stored GPID is left as it is.
    /// </summary>
    private void OnGCCheckRespone(HTTPRequest request, HTTPResponse response)
    {
        // A null response is read as an empty array, so only the button re-enable happens.
        Newtonsoft.Json.Linq.JArray jsonA = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(response == null ? "[]" : response.DataAsText);

        JsonData jsonDeserialize = null;
        int i = 0;
        gcBTN.GetComponent<Button>().interactable = true;
        foreach (Newtonsoft.Json.Linq.JToken token in jsonA)
        {
            // Only array element 0 is processed.
            if (i++ > 0) break;
            try
            {
                jsonDeserialize = JsonMapper.ToObject(jsonA[0].ToString());
                Debug.Log("ACCOUNT ID FOUND : " + jsonDeserialize[0]["_id"]);
                PlayerPrefs.SetString("Username", "" + jsonDeserialize[0]["_username"]);
                PlayerPrefs.SetString("GCID", StaticInfo.gcID);
                // An equal username means this Game Center ID is already linked to the current
                // account.
                if (("" + jsonDeserialize[0]["_username"]).Equals(StaticInfo.playerName)) //LOCAL GC MATCH
                {
                    gcBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";

                }
                else //username contradicts
                {
                    //check for unmatch
                    if (!("" + jsonDeserialize[0]["_twID"]).Equals(PlayerPrefs.GetString("TWID")))
                    {
                        // A Twitter ID that differs from the owning account's is cleared and
                        // signed out.
                        PlayerPrefs.SetString("TWID", "");
                        AndroidTwitterManager.Instance.LogOut();
                    }
                    if (!("" + jsonDeserialize[0]["_fbID"]).Equals(PlayerPrefs.GetString("FBID")))
                    {
                        // A Facebook ID that differs from the owning account's is cleared and
                        // logged out.
                        PlayerPrefs.SetString("FBID", "");
                        FB.LogOut();
                        Debug.Log("FB LOGOUT");
                    }
                    // A cloned exist-notice already in the panel ends the method before any
                    // switch.
                    foreach (Transform child in notificationPanel.transform)
                    {
                        if (child.name.Contains("SocialAccountExistPrefab(Clone)"))
                        {

                            return;
                        }

                    }
                    // The device now uses the owning account's username.
                    StaticInfo.playerName = "" + jsonDeserialize[0]["_username"];
                    notificationPanel.SetActive(true);
                    socialAccountExistPrefab.SetActive(true);
                    socialAccountExistPrefab.transform.Find("Account").GetComponent<Text>().text = "" + jsonDeserialize[0]["_username"];
                    socialAccountExistPrefab.transform.Find("Social").GetComponent<Text>().text = "THIS GAME CENTER ACCOUNT HAS BEEN LINKED TO ANOTHER GAME ACCOUNT";
                }


            }
            catch (Exception es)
            {
                // No readable row means the Game Center ID is unclaimed. It is linked to the
                // current player and the Game Center task is completed.
                Debug.Log("NO ACCOUNT FOUND" + es.Message);

                //populate simple task data
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("LoginGCBTN").GetComponent<Image>().color = Color.grey;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("Gem").GetComponent<Button>().interactable = true;
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("Description").GetComponent<Text>().text = "CONNECTED TO GAME CENTER";
                earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("Progress").GetComponent<Text>().text = "[1/1]";
                // The task row id comes from ConnectGCPrefab's ID text, and both statements go in
                // one ExecuteQuery call.
                string sqlQuery = "update playerTask set _progress = 1  where _id = " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("ID").GetComponent<Text>().text + ";";

                sqlQuery += "update playerInfo set _gcID = @id  where _username = @name;";

                ExecuteQuery(sqlQuery, "@id", StaticInfo.gcID, "@name", StaticInfo.playerName);
                PlayerPrefs.SetString("GCID", StaticInfo.gcID);
                Debug.Log("LOGIN GC ID : " + earnGemTaskPanel.transform.Find("ListContainer").Find("Content").Find("ConnectGCPrefab").Find("ID").GetComponent<Text>().text);

                gcBTN.transform.Find("Text").GetComponent<Text>().text = "CONNECTED";
                // An open linked-notice clone ends the method without adding another.
                foreach (Transform child in notificationPanel.transform)
                {
                    if (child.name.Contains("SocialAccountLinkedPrefab(Clone)"))
                    {

                        return;
                    }

                }

                notificationPanel.SetActive(true);
                notificationCount++;
                GameObject prefab = Instantiate(socialAccountLinkedPrefab);
                prefab.transform.SetParent(notificationPanel.transform, false);
                prefab.SetActive(true);
                prefab.transform.Find("Social").GetComponent<Text>().text = "YOUR GAME ACCOUNT IS NOW LINKED TO THIS GAME CENTER ACCOUNT\n\nYOU NOW CAN PLAY THIS LOCAL ACCOUNT ON OTHER DEVICES USING THIS GAME CENTER ACCOUNT";

            }
        }
    }

    /// <summary>
    /// Disconnects from Photon and removes the PhotonChat object before loading the Login scene.
    /// All three steps run with no check of current state.
    /// </summary>
    public void LoadSaveAccount()
    {
        PhotonNetwork.Disconnect();
        Destroy(GameObject.Find("PhotonChat"));
        SceneManager.LoadScene("Login");
    }
    /// <summary>
    /// The label decides the action: only the exact text "CONNECT WITH FB" starts a login. Any
    /// other label, such as CONNECTED, signs out. The button is disabled first and re-enabled
    /// either right here or by OnFBCheckRespone.
    /// </summary>
    public void FBAction(GameObject go)
    {
        go.GetComponent<Button>().interactable = false;
        if (go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECT WITH FB"))
        {
            // In the connect branch the button stays disabled; the check handler re-enables it.
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECTING...";
            LoginFacebook();

        }
        else
        {
            FB.LogOut();
            // Clearing FBID means the mismatch checks in the other handlers no longer see a
            // Facebook link on this device.
            PlayerPrefs.SetString("FBID", "");
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECT WITH FB";
            go.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Same toggle as FBAction for Twitter. A successful login leads through OnTWDataRespone to
    /// OnTWCheckRespone, which re-enables the button.
    /// </summary>
    public void TWAction(GameObject go)
    {
        go.GetComponent<Button>().interactable = false;
        if (go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECT WITH TW"))
        {
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECTING...";
            LoginTwitter();

        }
        else
        {
            // The sign-out path clears TWID and restores the connect label, so the next click
            // takes the login branch.
            AndroidTwitterManager.Instance.LogOut();
            PlayerPrefs.SetString("TWID", "");
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECT WITH TW";
            go.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Same toggle for Google Play. The connect branch attaches OnGPPlayerConnected to the static
    /// OnPlayerConnected event before Connect is called, so the handler is in place when connection
    /// completes.
    /// </summary>
    public void GPAction(GameObject go)
    {
        go.GetComponent<Button>().interactable = false;
        if (go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECT WITH GP"))
        {
            go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECTING...");
            UM_GameServiceManager.OnPlayerConnected += OnGPPlayerConnected;
            UM_GameServiceManager.Instance.Connect();

        }
        else
        {
            // Disconnect plus clearing GPID returns the button to its connect state at once.
            UM_GameServiceManager.Instance.Disconnect();
            PlayerPrefs.SetString("GPID", "");
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECT WITH GP";
            go.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Game Center toggle. It uses the same UM_GameServiceManager and event as GPAction, with
    /// OnGCPlayerConnected as the handler.
    /// </summary>
    public void GCAction(GameObject go)
    {
        go.GetComponent<Button>().interactable = false;
        if (go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECT WITH GC"))
        {

            go.transform.Find("Text").GetComponent<Text>().text.Equals("CONNECTING...");
            UM_GameServiceManager.OnPlayerConnected += OnGCPlayerConnected;
            UM_GameServiceManager.Instance.Connect();

        }
        else
        {
            // The sign-out path clears GCID and restores the connect label.
            UM_GameServiceManager.Instance.Disconnect();
            PlayerPrefs.SetString("GCID", "");
            go.transform.Find("Text").GetComponent<Text>().text = "CONNECT WITH GC";
            go.GetComponent<Button>().interactable = true;
        }
    }

}
