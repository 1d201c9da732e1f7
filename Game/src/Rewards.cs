/*
 * Serializable counts of the gems and powerups granted by one daily reward.
 */
using UnityEngine;

[System.Serializable]
public class Rewards {
    public int Gems;
    public int Powerup;
}
