using UnityEngine;

[System.Serializable]
public class LevelSounds {

	//this class is a way for designer-level tweaking of which sounds are heard
	public string Description;								//unused
	/// <summary>
	/// A group applies only while the active level skin appears in this array; a null array throws
	/// in GetDeathSounds.
	/// </summary>
	public Enums.LevelSkinType[] Levels;					//determines the levelskins that this group of sounds is used on
	public DeathSound[] DeathSounds;						//lists the death sounds correlated to player death or night deaths
	
}

[System.Serializable]
public class DeathSound {

	//contains all the info for how to play a death sound, based off of the death type
	public string Description;								//unused
	/// <summary>
	/// Null or empty means the entry matches every player skin.
	/// </summary>
	public Enums.PlayerSkinType[] PlayerSkins;				//determines which playerskins use this data- this is used for the main game sounds ONLY if there are no current Night Sounds
	/// <summary>
	/// A type listed twice adds this entry twice, so its clips play twice.
	/// </summary>
	public DeathType[] Deaths;								//determines which death types will use this data- will play the audioclips when player is killed by these types
	public AudioClip[] Clips;								//lists all the sound clips to play, in order, when the player is killed by any of the above death types
	/// <summary>
	/// Pauses[i] is the wait after Clips[i]; clips past the end of Pauses start with no wait. Null
	/// or empty plays all clips at once.
	/// </summary>
	public float[] Pauses;									//how much time to give between audioclips- if all the clips in "Clips" have different durations, we will want to fill this array out
	
}

[System.Serializable]
public class PlayerSpecificSound {

//used to trigger player-specific sound
	public string Description;								//unused
	/// <summary>
	/// Null or empty means every player skin plays these clips.
	/// </summary>
	public Enums.PlayerSkinType[] PlayerSkins;				//determines which playerskins will play the clips
	public AudioClip[] Clips;								//same as above
	public float[] Pauses;									//same as above
	
}
