/*
 * Links a set of level skins to the music clip played for them.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[System.Serializable]
public class LevelMusic 
{
	public string Description;
	public Enums.LevelSkinType[] Levels;
	public AudioClip Music;
	public LevelMusic() {}
}
