using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BootLoader : MonoBehaviour {

    #region CONSTANTS

    public static readonly string VERSION_NUMBER = "1.3.3";

    private const string CRITTERCISM_IOS_ID = "YOUR_CRITTERCISM_IOS_APP_ID";
    private const string CRITTERCISM_ANDROID_ID = "YOUR_CRITTERCISM_ANDROID_APP_ID";
    private const string GAME_SCENE_NAME = "Singleplayer_randomized";

    private const double DISK_SPACE_REQUIRED = 20000000;

    #endregion

    #region VARIABLES

    /// <summary>
    /// the popup that tells the user they do not have enough diskspace
    /// </summary>
    [SerializeField]
    private GameObject _noSpacePopup;

    /// <summary>
    /// if we should wipe out any saved PlayerPrefs as we boot our game
    /// </summary>
    [SerializeField]
    private bool _wipePlayerPrefsOnStart = false;

    /// <summary>
    /// the langauge code we want to use for our language manager
    /// </summary>
    [SerializeField]
    private LanguageCode _languageCode = LanguageCode.EN;
    
    #endregion

    void Awake () {
       
    }

    private IEnumerator Start()
    {
        // This overwrites the serialized field, so the inspector value is never used and the
        // language is always English.
        _languageCode = LanguageCode.EN;
        Language.SwitchLanguage(_languageCode);

        //  Have the shared ad manager intitialize itself
        ObmeLorAdManager.Instance.InitializeNativeX();

        InitializeCrittercism();

        //Initialize everyplay
        Everyplay.Initialize();

        // Saved unlocks and cached data load before the game scene opens.
        UnlockManager.Instance.LoadAll();
        CachedDataManager.Instance.Load();
        // Each launch replaces MyStats with a freshly constructed instance.
        LifetimeStatsManager.MyStats = new LifetimeStatsManager.LifetimeStats();

        Application.targetFrameRate = 60;

        // Seeds 0 so the first launch stores 1.
        if (!PlayerPrefs.HasKey("NumSessions")) PlayerPrefs.SetInt("NumSessions", 0);
        PlayerPrefs.SetInt("NumSessions", PlayerPrefs.GetInt("NumSessions") + 1);
        // Flushes the count now instead of waiting for a normal quit.
        PlayerPrefs.Save();

        // Defers the scene load to the next frame.
        yield return null;
        
        Application.LoadLevel(GAME_SCENE_NAME);
    }

    void InitializeCrittercism()
    {
        string version = "GOAT";
        CrittercismAndroid.Init(CRITTERCISM_ANDROID_ID, false, true, version);
    }

    bool IsDiskSpaceFull()
    {
        return false;
    }
}
