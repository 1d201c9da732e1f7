/*
 * Holds the lobby's scene references and state and the handlers its buttons call: panel switching,
 * the bot-map choice, the daily spin wheel, sound toggles, shop purchase grants, rewarded ads, the
 * offer wall and social logins. ShowMainMenuPanel, ShowSettingPanel and the shop, mission and clan
 * panels call CloseAllPanel first; the single-player, multiplayer and bot menus only swap with the
 * panel before them. Every currency change takes one path: add to StaticInfo.gold or
 * StaticInfo.gem, refresh the top-bar label, then write the new total through ExecuteQuery.
 * OnEnable and OnDisable add and remove the Tapjoy handlers as a pair, and scene changes set
 * StaticInfo fields before LoadScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using TapjoyUnity;
using Facebook.Unity;
using Photon;
using ExitGames.Client.Photon;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using Newtonsoft.Json;
using SA.Common.Pattern;

public partial class LobbyManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Start builds offerwallPlacement from this name; OfferWall's retry creates it from the
    /// literal "InAppStore" instead.
    /// </summary>
    public string placementName = "InAppStore";
    public TJPlacement directPlayPlacement;
    public TJPlacement offerwallPlacement;
    public TJPlacement placement;
    public bool shouldPreload;
    /// <summary>
    /// Set by OfferWall when it requests fresh content and cleared by HandlePlacementContentReady
    /// as it shows that content; while false, ready content stays cached.
    /// </summary>
    public bool contentIsReadyForPlacement;
    public bool isTapjoyPlacementInit;

    public Text gemTips;
    /// <summary>
    /// Non-null while a keyboard opened by OpenTSK is waiting; Update reads it each frame and
    /// clears it once done.
    /// </summary>
    public TouchScreenKeyboard tsk;
    public Text inputTXT;
    public Button confirmBTN;
    public GameObject pwfBTN;

    /// <summary>
    /// The bot-map button tapped once, whose label now reads "TAP AGAIN TO PLAY"; lastAIMap keeps
    /// its real label, which ChooseAIMap also loads as a scene name.
    /// </summary>
    public GameObject lastAIBTN;
    public GameObject arrow;
    /// <summary>
    /// Set by SpinTimer once the wheel has slowed to a stop.
    /// </summary>
    public bool isSpinStopped = false;
    public string output = string.Empty;

    public GameObject slotPanel;
    public GameObject spinMessagePrefab;

    public GameObject topBarPanel;
    public Text playerCoin;
    public Text playerGem;
    public List<GameObject> mainMenuButtonGroup;

    public GameObject mainMenuPanel;
    public GameObject singlePlayerMenu;
    public GameObject multiPlayerMenu;
    public GameObject roomInvitePrefab;

    public GameObject botPanel;
    public List<GameObject> mapButtonGroup;
    public string lastAIMap = string.Empty;

    public GameObject settingPanel;
    public GameObject fbBTN;
    public GameObject twBTN;
    public GameObject gpBTN;
    public GameObject gcBTN;
    public GameObject localBTN;
    public GameObject sfxBTN;
    public GameObject bgmBTN;
    public GameObject followTWBTN;

    public GameObject loginTWBTN;
    public GameObject loginGCBTN;
    public GameObject loginGPBTN;
    public Text accountName;

    public GameObject clanPanel;
    public GameObject clanLogPrefab;
    public GameObject clanChatPrefab;
    public GameObject clanMemberPrefab;
    public GameObject clanMemberPanel;
    public GameObject clanLogPanel;
    public GameObject clanInfoPanel;

    public GameObject kickMemberPanel;
    public GameObject inviteMemberPanel;
    public GameObject appointLeaderPanel;

    public GameObject kickDoneMessageBox;
    public GameObject kickErrorMessageBox;

    public GameObject inviteDoneMessageBox;
    public GameObject inviteErrorMessageBox;

    public GameObject appointLeaderFirstMessageBox;
    public GameObject appointLeaderDoneMessageBox;

    public GameObject quitClanConfirmPanel;
    public GameObject clanButtonGroup;
    public GameObject lastClanButton;
    public Text clanChatInput;

    public GameObject createClanPanel;

    public GameObject createClanConfirmBox;
    public GameObject createClanErrorMessageBox;
    public GameObject createClanDoneMessageBox;
    public Image clanEmblem;
    public int currentEmblemIndex = 1;

    public Dropdown scoreRequire;
    public Text createClanName;

    public GameObject shopPanel;

    public GameObject skinPanel;
    public GameObject itemPanel;

    public GameObject buySkinConfirmBox;
    public GameObject buyItemConfirmBox;

    public GameObject skinListContainer;

    public GameObject sawListContainer;
    public GameObject balloonListContainer;
    public GameObject bubbleListContainer;
    public GameObject giftboxListContainer;
    public GameObject lightningListContainer;
    public GameObject magnetListContainer;
    public GameObject speedListContainer;
    public GameObject spikeListContainer;

    public GameObject buySkinBTN;
    public GameObject buyItemBTN;
    public GameObject notAbleToBuyMessageBox;

    public GameObject itemDemoIndicator;
    public GameObject psd;
    public GameObject usingSkinIndicator;
    public GameObject usingItemIndicator;
    public Text itemNameDemo;
    public int currentItemCategory;

    public GameObject hofPanel;
    public GameObject topClanPanel;
    public GameObject topPlayerPanel;
    public GameObject topFriendPanel;
    public GameObject topFBFriendPanel;
    public GameObject addFriendMessageBox;
    public GameObject addFriendPanel;
    public GameObject topClanPrefab;
    public GameObject topFBFriendPrefab;
    public GameObject topFriendPrefab;
    public GameObject topPlayerPrefab;
    public Text playerScore;
    public float reloadDelay;

    public GameObject missionPanel;
    public GameObject dailyTaskPanel;
    public GameObject weeklyTaskPanel;
    public GameObject lifetimeTaskPrefab;
    public GameObject earnGemTaskPanel;
    public GameObject dailyTaskPrefab;
    public GameObject weeklyTaskPrefab;
    public GameObject lifetimeTaskPanel;
    public GameObject watchFullVideoPrefab;
    public Text timeDisplay;
    public Text timeWeekDisplay;

    public int timer_s = 9; // second
    public int timer_m = 9; // minute
    public int timer_h = 9; // hour

    public bool isOutToLikeFB = false;
    public bool isOutToFollowTW = false;
    /// <summary>
    /// Read by SpinTimer: text containing 'C' gives coins from the number before the 'C', anything
    /// else gives gems from the number before the 'G'; "150C" gives 150 coins.
    /// </summary>
    public string spinReward = string.Empty;
    public GameObject notificationPanel;
    public GameObject applyClanMessageBox;
    public GameObject cancelClanMessageBox;
    public GameObject friendInvitePrefab;
    public GameObject clanInvitePrefab;
    public GameObject clanRequestPrefab;
    public GameObject clanRequestAcceptedPrefab;
    public GameObject friendRequestAcceptedPrefab;
    public GameObject clanKickPrefab;
    public GameObject clanJoinedPrefab;
    public GameObject appointLeaderPrefab;
    public GameObject becomeLeaderPrefab;
    public GameObject socialAccountExistPrefab;
    public GameObject socialAccountLinkedPrefab;
    public GameObject useLocalAccountPrefab;

    /// <summary>
    /// Incremented each time a message is added to notificationPanel.
    /// </summary>
    public int notificationCount = 0;
    public bool isGettingOnlineFriend = false;

    public PhotonChatManager pcm;

    /// <summary>
    /// Remembers the text that receives the input; pair it with SelectButtonForTSK, since Update
    /// clicks whatever confirmBTN holds when the keyboard is done.
    /// </summary>
    public void OpenTSK(Text txtInput)
    {
        inputTXT = txtInput;
        tsk = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    public void SelectButtonForTSK(Button cButton)
    {
        confirmBTN = cButton;
    }

    /// <summary>
    /// Whitens every button in mainMenuButtonGroup first, so only go ends up grey.
    /// </summary>
    public void ResetTopButtonColor(GameObject go)
    {
        foreach(GameObject button in mainMenuButtonGroup)
        {
            button.GetComponent<Image>().color = new Color32(255,255,255,255);
        }

        go.GetComponent<Image>().color = new Color32(120,120,120,255);
    }

    public void PlayClickSound()
    {
        // Needs a "Click" clip in StaticInfo.clipDict; PlayOneShot is scaled by the source's
        // volume, so the click is silent while SFX is off.
        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Click"]);
    }

    /// <summary>
    /// Hides each lobby panel listed here; slotPanel and topBarPanel are not among them and keep
    /// their state.
    /// </summary>
    public void CloseAllPanel()
    {
        mainMenuPanel.SetActive(false);
        singlePlayerMenu.SetActive(false);
        multiPlayerMenu.SetActive(false);
        
        settingPanel.SetActive(false);

        clanPanel.SetActive(false);
        createClanPanel.SetActive(false);
        clanMemberPanel.SetActive(false);
        kickMemberPanel.SetActive(false);
        inviteMemberPanel.SetActive(false);
        appointLeaderPanel.SetActive(false);

        shopPanel.SetActive(false);
        
        skinPanel.SetActive(false);
        itemPanel.SetActive(false);
        
        hofPanel.SetActive(false);
        topClanPanel.SetActive(false);
        topPlayerPanel.SetActive(false);
        topFriendPanel.SetActive(false);
        topFBFriendPanel.SetActive(false);
        addFriendPanel.SetActive(false);
        
        missionPanel.SetActive(false);
        dailyTaskPanel.SetActive(false);
        weeklyTaskPanel.SetActive(false);
        lifetimeTaskPanel.SetActive(false);
        earnGemTaskPanel.SetActive(false);

        notificationPanel.SetActive(false);

        botPanel.SetActive(false);
    }

    /// <summary>
    /// Opens on the skin tab; the name label and the preview both come from the character saved
    /// under the player's name plus "_Character".
    /// </summary>
    public void ShowItemShopPanel()
    {
        CloseAllPanel();

        shopPanel.SetActive(true);

        skinPanel.SetActive(true);
        ResetShopButtonColor(shopPanel.transform.Find("SkinBTN").gameObject);

        itemNameDemo.text = PlayerPrefs.GetString(StaticInfo.playerName+"_Character");
        psd.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>().Init(PlayerPrefs.GetString(StaticInfo.playerName+"_Character"));
    }

    public void ShowMissionPanel()
    {
        CloseAllPanel(); 
        ResetMissionButtonColor(missionPanel.transform.Find("DailyBTN").gameObject);
        missionPanel.SetActive(true);
        dailyTaskPanel.SetActive(true);

        // Any daily task below its requirement ends the method here, so the wheel opens only when
        // all daily tasks are done and DailySpin is "NO" or unset. A task at 3 of 5 returns at
        // once; an empty task list passes the loop.
        foreach(var task in StaticInfo.dailyTaskList)
        {
            Debug.Log(task.progress+":"+task.require);
            if(task.progress < task.require)
            {
                return;
            }
        }

        if(PlayerPrefs.GetString("DailySpin").Equals("NO") || PlayerPrefs.GetString("DailySpin").Equals(string.Empty))
        {
            slotPanel.SetActive(true);
        }
    }

    public void ShowClanPanel()
    {
        CloseAllPanel();
        
        // Same clan test as Start: "$NA", or a value with '@' or '#', shows the create-clan panel
        // instead of the clan panel.
        if(StaticInfo.clan.Equals("$NA") || StaticInfo.clan.Contains("@") || StaticInfo.clan.Contains("#"))
            createClanPanel.SetActive(true);
        else
        {
            clanPanel.SetActive(true);
            
            clanLogPanel.SetActive(true);
            
            clanMemberPanel.SetActive(false);
            
            StartCoroutine(AutoScroll(clanLogPrefab));
            StartCoroutine(AutoScroll(clanChatPrefab));
        }
    }

    public void ShowBattleBear()
    {
        Application.OpenURL("http://games.example/goat2goldgp");
    }

    public void ShowLIG1()
    {
        Application.OpenURL("http://games.example/lg1gp");
    }

    /// <summary>
    /// Adds 1000 gems and stores the total, so 200 gems become 1200; OnPurchaseComplete2 to 4 do
    /// the same with 2500, 5000 and 10000.
    /// </summary>
    public void OnPurchaseComplete1()
    {
        StaticInfo.gem = StaticInfo.gem + 1000;
		playerGem.text = StaticInfo.gem+string.Empty;
        
        string Query = "update playerInfo set _gem = "+StaticInfo.gem+"  where _username = @name;";
		ExecuteQuery(Query, "@name", StaticInfo.playerName);
    }

    public void OnPurchaseComplete2()
    {
        StaticInfo.gem = StaticInfo.gem + 2500;
		playerGem.text = StaticInfo.gem+string.Empty;

        string Query = "update playerInfo set _gem = "+StaticInfo.gem+"  where _username = @name;";
		ExecuteQuery(Query, "@name", StaticInfo.playerName);
    }

    public void OnPurchaseComplete3()
    {
        StaticInfo.gem = StaticInfo.gem + 5000;
		playerGem.text = StaticInfo.gem+string.Empty;

        string Query = "update playerInfo set _gem = "+StaticInfo.gem+"  where _username = @name;";
		ExecuteQuery(Query, "@name", StaticInfo.playerName);
    }

    public void OnPurchaseComplete4()
    {
        StaticInfo.gem = StaticInfo.gem + 10000;
		playerGem.text = StaticInfo.gem+string.Empty;

        string Query = "update playerInfo set _gem = "+StaticInfo.gem+"  where _username = @name;";
		ExecuteQuery(Query, "@name", StaticInfo.playerName);
    }

    public void OnPurchaseFail1()
    {

    }

    public void OnPurchaseFail2()
    {

    }

    public void OnPurchaseFail3()
    {

    }

    public void OnPurchaseFail4()
    {

    }

    public void ShowMainMenuPanel()
    {
        CloseAllPanel();
        mainMenuPanel.SetActive(true);
    }

    /// <summary>
    /// Only swaps the main menu for the multiplayer menu; other panels keep their state.
    /// </summary>
    public void ShowMultiPlayerPanel()
    {
        mainMenuPanel.SetActive(false);
        multiPlayerMenu.SetActive(true);
    }

    public void QuickPlay()
    {
        SceneManager.LoadScene("QuickPlay");
    }

    /// <summary>
    /// Clears the private-room fields that AcceptRoomInvite fills from an invite, then loads the
    /// same PWF scene.
    /// </summary>
    public void PWF()
    {
        StaticInfo.privateRoomName = string.Empty;
        StaticInfo.isJoiningPrivateRoom = false;

        SceneManager.LoadScene("PWF");
    }

    public void AcceptRoomInvite(Text room)
    {
        StaticInfo.privateRoomName = room.text;
        StaticInfo.isJoiningPrivateRoom = true;

        SceneManager.LoadScene("PWF");
    }

    public void ShowSinglePlayerPanel()
    {
        mainMenuPanel.SetActive(false);
        singlePlayerMenu.SetActive(true);
    }

    public void ShowPlayWithBotPanel()
    {
        singlePlayerMenu.SetActive(false);
        botPanel.SetActive(true);
    }

    public void ChooseAIMap(GameObject go)
    {
        // Second tap on the marked button: the scene loaded is named by the map label, so each
        // label must match a scene name. LoadScene takes effect on a later frame, so the rest of
        // the method still runs.
        if(go.Equals(lastAIBTN))
        {
            StaticInfo.gameMode = "AI";
            SceneManager.LoadScene(lastAIMap);
        }

        // Restyles every sibling and gives the previously marked button back its map name, which
        // must happen before lastAIMap is overwritten below.
        foreach(Transform trans in go.transform.parent.transform)
        {
            trans.Find("Text").GetComponent<Text>().fontSize = 20;
            trans.GetComponent<Outline>().effectColor = Color.black;

            if(trans.gameObject.Equals(lastAIBTN))
            {
                trans.Find("Text").GetComponent<Text>().text = lastAIMap;
            }
        }


        // Tapping a button labelled "Desert" stores "Desert" here and relabels the button; a
        // second tap on it loads the "Desert" scene.
        lastAIMap = go.transform.Find("Text").GetComponent<Text>().text;


        go.GetComponent<Outline>().effectColor = Color.red;
        go.transform.Find("Text").GetComponent<Text>().fontSize = 17;
        go.transform.Find("Text").GetComponent<Text>().text = "TAP AGAIN TO PLAY";

        lastAIBTN = go;
    }

    public void LoadTutorial()
    {
        SceneManager.LoadScene("Guide");
    }

    public void SpinWheel(GameObject go)
    {
        // Started by name because SpinTimer stops it with StopCoroutine("SpinProgress"), which
        // stops only coroutines started by that name.
        StartCoroutine("SpinProgress", go);
        StartCoroutine(SpinTimer(go));

        Camera.main.GetComponent<AudioSource>().PlayOneShot(StaticInfo.clipDict["Spin"]);
    }

    public IEnumerator SpinProgress(GameObject go)
    {
        // Random.Range on ints excludes the maximum, so the wheel turns at 1000 to 1199 degrees
        // per second about z until stopped.
        int speed = UnityEngine.Random.Range(1000,1200);
        
        while(true)
        {
            go.transform.Rotate(Vector3.forward * speed * Time.deltaTime);
            yield return null;
        }
    }

    public IEnumerator SpinTimer(GameObject go)
    {
        // Full speed for six seconds, then the speed falls from 1000 degrees per second by 5 each
        // frame: 200 frames, about 3.3 s at 60 fps, longer at lower frame rates.
        yield return new WaitForSeconds(6.0f);

        StopCoroutine("SpinProgress");

        float speed = 1000.0f;

        while(speed > 0.0f)
        {
            go.transform.Rotate(Vector3.forward * speed * Time.deltaTime);
            speed-=5.0f;

            yield return null;
        }

        isSpinStopped = true;

        yield return new WaitForSeconds(1.0f);

        // Hides the wheel one second after it stops, before the reward message opens.
        slotPanel.SetActive(false);
 

        notificationCount++;
        notificationPanel.SetActive(true);

        GameObject spinMessage = Instantiate(spinMessagePrefab);
        spinMessage.transform.SetParent(notificationPanel.transform, false);
        spinMessage.SetActive(true);

        string Query = string.Empty;

        // Reward text whose number fails int.Parse throws here and ends the coroutine before any
        // amount is added or stored.
        if(spinReward.Contains("C"))
        {
            spinMessage.transform.Find("Text").GetComponent<Text>().text = "GRATZ!\nYOU JUST GOT " + spinReward.Split('C')[0] + " COINS";
            spinMessage.transform.Find("Coin").gameObject.SetActive(true);
            spinMessage.transform.Find("Gem").gameObject.SetActive(false);

            StaticInfo.gold += int.Parse(spinReward.Split('C')[0]);

            Query = "update playerInfo set _gold = "+StaticInfo.gold+"  where _username = @name;";
        }
        else
        {
            spinMessage.transform.Find("Text").GetComponent<Text>().text = "GRATZ!\nYOU JUST GOT " + spinReward.Split('G')[0] + " GEMS";
            spinMessage.transform.Find("Coin").gameObject.SetActive(false);
            spinMessage.transform.Find("Gem").gameObject.SetActive(true);

            StaticInfo.gem += int.Parse(spinReward.Split('G')[0]);

            Query = "update playerInfo set _gem = "+StaticInfo.gem+"  where _username = @name;";
        }

        playerCoin.text = StaticInfo.gold + string.Empty;
        playerGem.text = StaticInfo.gem + string.Empty;

        Debug.Log(Query);
        ExecuteQuery(Query, "@name", StaticInfo.playerName);

        // Keeps ShowMissionPanel from opening the wheel again until DailySpin is set back to "NO"
        // or cleared.
        PlayerPrefs.SetString("DailySpin", "YES");
    }

    public void ShowSettingPanel()
    {
        CloseAllPanel();

        settingPanel.SetActive(true);
    }

    public void BGMToggle( GameObject go )
    {
        PlayClickSound();
        // The current state is read from the button label, not from PlayerPrefs; this saves the
        // setting but changes no audio.
        if(go.transform.Find("Text").GetComponent<Text>().text.Equals("BGM ON"))
        {
            go.transform.Find("Text").GetComponent<Text>().text = "BGM OFF";
            PlayerPrefs.SetString("BGM", "OFF");
        }
        else
        {
            go.transform.Find("Text").GetComponent<Text>().text = "BGM ON";
            PlayerPrefs.SetString("BGM", "ON");
        }
    }

    public void SFXToggle( GameObject go )
    {
        if(go.transform.Find("Text").GetComponent<Text>().text.Equals("SFX ON"))
        {
            go.transform.Find("Text").GetComponent<Text>().text = "SFX OFF";
            PlayerPrefs.SetString("SFX", "OFF");
            Camera.main.GetComponent<AudioSource>().volume = 0;
        }
        else
        {
            go.transform.Find("Text").GetComponent<Text>().text = "SFX ON";
            PlayerPrefs.SetString("SFX", "ON");
            Camera.main.GetComponent<AudioSource>().volume = 1;
        }

        // The click plays after the volume change, so turning SFX off is silent and turning it on
        // is heard.
        PlayClickSound();
    }

    public IEnumerator CheckForBalanceLoop()
    {
        // Alternates the two gem tips every five seconds and asks for the offer-wall balance only
        // while notificationPanel is hidden, so the poll adds no gem message while one is open.
        bool switchDisplay = false;

        while (true)
        {
            yield return new WaitForSeconds(5.0f);

            if(switchDisplay)
            {
                gemTips.text = "REWARDS FROM OFFER WALL COULD COME LATE. BE PATIENT!";
            }
            else
            {
                gemTips.text = "LINK YOUR ACCOUNT TO YOUR SOCIAL ACCOUNTS TO PLAY ON EVERY DEVICES";
            }

            switchDisplay = !switchDisplay;

            try
            {
                if(!notificationPanel.activeInHierarchy)
                    Tapjoy.GetCurrencyBalance();
            }
            catch(System.Exception ex)
            {
                // Logging the exception keeps the loop running after a failed balance call.
                Debug.Log(ex.Message);
            }

            // The extra null yield adds one frame to each five-second wait.
            yield return null;
        }
    }
    /// <summary>
    /// Each handler added here is removed in OnDisable; the pair keeps the SDK from calling a
    /// disabled lobby and from adding a handler twice after it is enabled again.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("C# PlacementExample Enable -- Adding Tapjoy Placement delegates");

        // Add TJPlacement delegate listeners
        TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
        TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
        TJPlacement.OnContentReady += HandlePlacementContentReady;
        TJPlacement.OnContentShow += HandlePlacementContentShow;
        TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
        TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
        TJPlacement.OnRewardRequest += HandleOnRewardRequest;

        
        TJPlacement.OnVideoStart += HandleVideoStart;
        TJPlacement.OnVideoError += HandleVideoError;
        TJPlacement.OnVideoComplete += HandleVideoComplete;

        Tapjoy.OnAwardCurrencyResponse += HandleAwardCurrencyResponse;
        Tapjoy.OnAwardCurrencyResponseFailure += HandleAwardCurrencyResponseFailure;

        Tapjoy.OnSpendCurrencyResponse += HandleSpendCurrencyResponse;
        Tapjoy.OnSpendCurrencyResponseFailure += HandleSpendCurrencyResponseFailure;

        Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
        Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;

        Tapjoy.OnEarnedCurrency += HandleEarnedCurrency;

        Debug.Log("C# PlacementExample Enable -- Adding Tapjoy Placement delegates");
    }

    private void OnDisable()
    {
        TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
        TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
        TJPlacement.OnContentReady -= HandlePlacementContentReady;
        TJPlacement.OnContentShow -= HandlePlacementContentShow;
        TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
        TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;
        TJPlacement.OnRewardRequest -= HandleOnRewardRequest;
        TJPlacement.OnVideoStart -= HandleVideoStart;
        TJPlacement.OnVideoError -= HandleVideoError;
        TJPlacement.OnVideoComplete -= HandleVideoComplete;
        Tapjoy.OnAwardCurrencyResponse -= HandleAwardCurrencyResponse;
        Tapjoy.OnAwardCurrencyResponseFailure -= HandleAwardCurrencyResponseFailure;
        Tapjoy.OnSpendCurrencyResponse -= HandleSpendCurrencyResponse;
        Tapjoy.OnSpendCurrencyResponseFailure -= HandleSpendCurrencyResponseFailure;
        Tapjoy.OnGetCurrencyBalanceResponse -= HandleGetCurrencyBalanceResponse;
        Tapjoy.OnGetCurrencyBalanceResponseFailure -= HandleGetCurrencyBalanceResponseFailure;
        Tapjoy.OnEarnedCurrency -= HandleEarnedCurrency;
    }

    public void OfferWall()
    {
        // Shows cached content at once; otherwise it makes a new placement and sets
        // contentIsReadyForPlacement, so HandlePlacementContentReady shows the wall as soon as it
        // loads.
        if(offerwallPlacement.IsContentReady())
        {
            offerwallPlacement.ShowContent();
        }
        else
        {
            offerwallPlacement = TJPlacement.CreatePlacement("InAppStore");
            if(offerwallPlacement != null)
            {
                contentIsReadyForPlacement = true;
                offerwallPlacement.RequestContent();
            }
        }
    }

    public void WatchAds()
    {
        // Does nothing when no ad is ready; the result goes to OnWatchAdsComplete.
        if(Advertisement.IsReady())
        {
            Advertisement.Show("rewardedVideo", new ShowOptions {resultCallback = OnWatchAdsComplete});
        }  
    }

    public void OnWatchAdsComplete(ShowResult result)
    {
        // Only a finished ad pays: 5 gems, stored as the new total. A skipped ad shows the
        // watch-full-video message without gems, and a failed one does nothing.
        switch(result)
        {
            case ShowResult.Finished:
            {
                notificationCount++;
                notificationPanel.SetActive(true);

                GameObject spinMessage = Instantiate(spinMessagePrefab);
                spinMessage.transform.SetParent(notificationPanel.transform, false);

                spinMessage.transform.Find("Text").GetComponent<Text>().text = "GRATZ!\nYOU JUST GOT 5 GEMS";
                spinMessage.transform.Find("Coin").gameObject.SetActive(false);
                spinMessage.transform.Find("Gem").gameObject.SetActive(true);

                spinMessage.SetActive(true);

                StaticInfo.gem += 5;
                
                playerGem.text = StaticInfo.gem + string.Empty;

                string Query = "update playerInfo set _gem = "+StaticInfo.gem+" where _username = @name;";

                ExecuteQuery(Query, "@name", StaticInfo.playerName);

            }
            break;

            case ShowResult.Skipped:
            {
                notificationCount++;
                notificationPanel.SetActive(true);

                GameObject watchFullVideo = Instantiate(watchFullVideoPrefab);
                watchFullVideo.transform.SetParent(notificationPanel.transform, false);
                watchFullVideo.SetActive(true);
            }
            break;

            case ShowResult.Failed:
            {
                
            }
            break;
        }
    }

    public void LoginFacebook()
    {
        var perms = new List<string>(){"public_profile", "user_friends", "email", "user_likes","user_friends"};
        // The login result goes to FBLoginCallBack.
        FB.LogInWithReadPermissions(perms, FBLoginCallBack);
    }

    public void LoginTwitter()
    {
        // TwitterLoginDone is subscribed before authentication starts, so it is in place when the
        // result arrives.
        AndroidTwitterManager.Instance.OnAuthCompleteAction += TwitterLoginDone;
        AndroidTwitterManager.Instance.AuthenticateUser();
    }

    public void LikeFacebook()
    {
        // Opens the page only when the SDK is initialized and logged in, setting isOutToLikeFB
        // first; otherwise it starts the same login as LoginFacebook and opens no page.
        if(FB.IsInitialized && FB.IsLoggedIn)
        {
            isOutToLikeFB = true;
            Application.OpenURL("https://www.FB.COM/ExampleStudio");
        }
        else
        {
            var perms = new List<string>(){"public_profile", "user_friends", "email", "user_likes","user_friends"};
            FB.LogInWithReadPermissions(perms, FBLoginCallBack);
        }
    }

    public void FollowTwitter()
    {
        // Set before the browser opens the page.
        isOutToFollowTW = true;
        Application.OpenURL("http://twitter.com/examplestudio");
    }

    public void LoginGooglePlay()
    {

    }

}
