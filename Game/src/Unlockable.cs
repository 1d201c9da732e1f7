using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class Unlockable {

    //public access
    public string Description;                        //internal unused

    /// <summary>
    /// When set to NONE, GetTitle and GetDescription fall back to Name and ShopDescription.
    /// </summary>
    public Enums.TextKeys _titleKey;
    public Enums.TextKeys _descriptionKey;

    public bool Unlocked = false;
    public string Name;
    public string ShopDescription;
    public int Price;
    public int Amount;                                //how many of a powerup does the player have
    public Enums.UnlockType Type;
    public Enums.PowerUpType PowerupType;
    public Enums.PlayerSkinType PlayerSkinType;
    public Enums.LevelSkinType LevelSkinType;
    public string SpriteName;
    public UIMenuItem MenuItem;
    public string ID {                                 //used for saving and comparing unlockables
        get {
            return _id;
        }
    }

    //private
    string _id = string.Empty;

    //gets the description based on if we're using a translated text or not
    public string GetDescription() {
        return _descriptionKey != Enums.TextKeys.NONE ? Language.Get(_descriptionKey.ToString()) : ShopDescription;
    }

    //gets the title currently used
    public string GetTitle() {
        return _titleKey != Enums.TextKeys.NONE ? Language.Get(_titleKey.ToString()) : Name;
    }

    /// <summary>
    /// All Unlockables are saved locally first
    /// </summary>
    public void Load() {
        SetID();
        // The inspector value is the default, so items unlocked by design stay unlocked with
        // nothing saved yet.
        Unlocked = ObscuredPrefs.GetInt("Unlock:" + ID, (Unlocked) ? 1 : 0) != 0;
        Amount = ObscuredPrefs.GetInt("Amount:" + this.ID, 0);
    }

    /// <summary>
    /// Saving unlock data
    /// </summary>
    public void Save() {
        // Until Load has run the ID is empty and the keys become just "Unlock:" and "Amount:".
        ObscuredPrefs.SetInt("Unlock:" + ID, (Unlocked) ? 1 : 0);
        ObscuredPrefs.SetInt("Amount:" + ID, Amount);
        // Only unlocked items reach the player data, so locking an item locally never removes its
        // server entry.
        if (Unlocked) {
            if (CachedDataManager.Instance.LocalPlayerData.Unlocks.ContainsKey(ID)) {
                CachedDataManager.Instance.LocalPlayerData.Unlocks[ID] = Amount;
            } else {
                CachedDataManager.Instance.LocalPlayerData.Unlocks.Add(ID, Amount);
            }
            CachedDataManager.Instance.SavePlayerData();
        }
    }

    /// <summary>
    /// For every Unlockable, the ID is Type_Name
    /// </summary>
    void SetID() {
        // The ID comes from enum names, so renaming an enum value orphans saved progress under the
        // old key.
        if (Type == Enums.UnlockType.Powerup) {         //ex: Powerup_Shrink
            _id = Type.ToString() + "_" + PowerupType.ToString();
        } else if (Type == Enums.UnlockType.PlayerSkin) {//ex: PlayerSkin_Fury
            _id = Type.ToString() + "_" + PlayerSkinType.ToString();
        } else {                                     //ex: LevelSkin_Camp
            _id = Type.ToString() + "_" + LevelSkinType.ToString();
        }
    }
}
