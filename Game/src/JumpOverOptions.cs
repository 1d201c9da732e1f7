/*
 * Serialized settings for what happens when a night spike is jumped over.
 */
using UnityEngine;
using Enums;

[System.Serializable]
public class JumpOverOptions
{
    public string Description;

    public LevelSkinType[] Levels;

    public bool UsesParticles;

    public JumpOverOptions()
    {
    }
}
