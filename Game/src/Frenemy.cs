/*
 * Serializable record holding a picture, name, high score and player flag.
 */
using UnityEngine;

[System.Serializable]
public class Frenemy {
    public Texture profilePic;
    /// <summary>
    /// Starts as an empty string, not null.
    /// </summary>
    public string name = "";
    public int highScore;
    public bool isPlayer;
}
