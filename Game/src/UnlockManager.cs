using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Persistent singleton holding all shop unlockables, their power-up counts and the chosen skins.
/// </summary>
public class UnlockManager : MonoBehaviour {

    //public access
    public static UnlockManager Instance { get; private set; }

    public Enums.LevelSkinType CurrentLevelSkin;
    public Enums.PlayerSkinType CurrentPlayerSkin;

    public Enums.LevelSkinType ActiveLevelSkin {
        get {
            return _activeLevel;
        }
    }

    //private vars
    Enums.LevelSkinType _activeLevel;            //cached levelskin

    //serialized fields
    [SerializeField]
    Unlockable[] _unlocks;                        //list of all unlockable items

    void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        } else {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    /// <summary>
    /// Used for caching the current levelskin
    /// </summary>
    void OnEnable() {
        EventManager.OnLevelSkinChange += SetActiveLevel;
    }
    void OnDisable() {
        EventManager.OnLevelSkinChange -= SetActiveLevel;
    }
    void SetActiveLevel(Enums.LevelSkinType levelType) {
        _activeLevel = levelType;
    }



    #region Unlockable checks
    /// <summary>
    /// Fetch an unlockable from the unlock pool
    /// </summary>
    public Unlockable GetUnlockable(string id) {
        Unlockable unlockToReturn = null;
        // Keeps scanning to the end, so if IDs repeat the last match wins; returns null when none
        // match.
        foreach (Unlockable unlock in _unlocks) {
            if (unlock.ID == id)
                unlockToReturn = unlock;
        }
        return unlockToReturn;
    }
    /// <summary>
    /// Used for a powerup to take off amount after match start
    /// </summary>
    public void UsePowerup(Enums.PowerUpType powerupType) {
        foreach (Unlockable unlock in _unlocks) {
            // Every powerup entry of this type with stock loses one, and a count already at zero
            // never goes negative.
            if (unlock.Type == Enums.UnlockType.Powerup && unlock.PowerupType == powerupType && unlock.Amount > 0) {
                unlock.Amount--;
                unlock.Save();
            }
        }
    }
    #endregion


    #region Unlock save/load funcs
    /// <summary>
    /// Syncs unlock data from server locally
    /// </summary>
    public void UpdateUnlocksFromServer() {
        // Local state is wiped first so the server list decides what is unlocked and how many of
        // each item are owned.
        foreach (Unlockable unlock in _unlocks) {
            unlock.Unlocked = false;
            unlock.Amount = 0;
        }

        foreach (KeyValuePair<string, int> kvp in CachedDataManager.Instance.LocalPlayerData.Unlocks) {
            // An ID the server knows but the local list does not is skipped.
            Unlockable remoteUnlock = GetUnlockable(kvp.Key);
            if (remoteUnlock == null) continue;
            remoteUnlock.Unlocked = true;
            remoteUnlock.Amount = kvp.Value;
        }
    }

    /// <summary>
    /// Loads all locally saved unlocks
    /// </summary>
    public void LoadAll() {
        foreach (Unlockable unlock in _unlocks) {
            // Load also builds each ID, so it must run before GetUnlockable or Save are used.
            unlock.Load();
        }
        // Parsing ignores case but throws on a stored name that no longer exists in the enum.
        CurrentLevelSkin = (Enums.LevelSkinType)Enum.Parse(typeof(Enums.LevelSkinType), ObscuredPrefs.GetString("CurrentLevelSkin", "Classic"), true);
        CurrentPlayerSkin = (Enums.PlayerSkinType)Enum.Parse(typeof(Enums.PlayerSkinType), ObscuredPrefs.GetString("CurrentPlayerSkin", "Classic"), true);
    }

    /// <summary>
    /// Saves all unlocks
    /// </summary>
    public void SaveAll() {
        foreach (Unlockable unlock in _unlocks) {
            unlock.Save();
        }
        ObscuredPrefs.SetString("CurrentLevelSkin", CurrentLevelSkin.ToString());
        ObscuredPrefs.SetString("CurrentPlayerSkin", CurrentPlayerSkin.ToString());
    }
    #endregion

}
