using UnityEngine;
using System.Collections.Generic;

public class PlayerSkinDisplayer : MonoBehaviour 
{
	/// <summary>
	/// Initial values at creation.
	/// </summary>
	[SerializeField]
	public List<PlayerSkin> _playerSkins;
	[SerializeField]
	public tk2dSpriteAnimator _goatAnimator;

	public List<PlayerSkin> PlayerSkins
	{
		get { return _playerSkins; }
	}

	/// <summary>
	/// The root path containing all the animation librariase.
	/// </summary>
	static readonly string ANIMATION_LIBRARY_FOLDER = "AnimationLibraries/";
	
	private void Start() 
	{
	}

	public void Init(string skin)
	{
		_goatAnimator.Play ("Idle");
		switch (skin) 
		{
		case "COW":
			DisplayNewSkin(Enums.PlayerSkinType.Cow,Enums.LevelSkinType.Classic);
			break;
		case "FLAPPY GOAT":
			DisplayNewSkin(Enums.PlayerSkinType.FlappyBird,Enums.LevelSkinType.Classic);
			break;
		case "GARIO":
			DisplayNewSkin(Enums.PlayerSkinType.Mario,Enums.LevelSkinType.Classic);
			break;
		case "GELSA":
			DisplayNewSkin(Enums.PlayerSkinType.Elsa,Enums.LevelSkinType.Classic);
			break;
		case "GLASH":
			DisplayNewSkin(Enums.PlayerSkinType.Flash,Enums.LevelSkinType.Classic);
			break;
		case "GOAT MAN":
			DisplayNewSkin(Enums.PlayerSkinType.Batman,Enums.LevelSkinType.Classic);
			break;
		case "GONY":
			DisplayNewSkin(Enums.PlayerSkinType.Pony,Enums.LevelSkinType.Classic);
			break;
		case "MOUNTY":
			DisplayNewSkin(Enums.PlayerSkinType.Classic,Enums.LevelSkinType.Classic);
			break;
		case "RICHY":
			DisplayNewSkin(Enums.PlayerSkinType.Richy,Enums.LevelSkinType.Classic);
			break;
		case "SAILOR GOON":
			DisplayNewSkin(Enums.PlayerSkinType.SailorMoon,Enums.LevelSkinType.Classic);
			break;
		case "ULTRA COW":
			DisplayNewSkin(Enums.PlayerSkinType.UltraCow,Enums.LevelSkinType.Classic);
			break;
		case "WILL":
			DisplayNewSkin(Enums.PlayerSkinType.Wil,Enums.LevelSkinType.Classic);
			break;
		}
	}

	private void LoadSkin(string resourceName)
	{
		tk2dSpriteAnimation library = GetSkinLibrary (resourceName);

		if (library != null) 
		{
			string currentAnimation = _goatAnimator.CurrentClip.name;
			_goatAnimator.Library = library;
			_goatAnimator.Play (currentAnimation);
		}

		Resources.UnloadUnusedAssets ();
	}

	public void DisplayNewSkin(Enums.PlayerSkinType type, Enums.LevelSkinType level)
	{
		_playerSkins.Find(skin =>
			{
				if (skin.Type == type)
				{
					LevelLibrary libObject = skin.Levels.Find(l => l.Level == level);
					
					if (libObject != null)
					{
						LoadSkin(libObject.AnimationLibrary);
						return true;
					}
				}
				return false;
			}
		);
	}

	public static tk2dSpriteAnimation GetSkinLibrary(string resourceName)
	{
		GameObject libObject = Resources.Load(ANIMATION_LIBRARY_FOLDER + resourceName) as GameObject;
		
		if (libObject != null)
			return libObject.GetComponent<tk2dSpriteAnimation>();

		return null;
	}
}


/// <summary>
/// Class to seperate the resource paths of the animation libraries to different level skins to the users skin
/// </summary>
[System.Serializable]
public class PlayerSkin
{
	/// <summary>
	/// The description of the skin.
	/// </summary>
	public string Description;
	/// <summary>
	/// The type of skin..
	/// </summary>
	public Enums.PlayerSkinType Type;
	/// <summary>
	/// Collection of LevelLibrary containing the different level skins of our current PlayerSkin.
	/// </summary>
	public List<LevelLibrary> Levels;
}

/// <summary>
/// A set of types for our level of skin and the string path to the sprite animation library.
/// </summary>
[System.Serializable]
public class LevelLibrary
{
	/// <summary>
	/// The type for the level skin.
	/// </summary>
	public Enums.LevelSkinType Level;
	/// <summary>
	/// The resource string path for our sprite animation library.
	/// </summary>
	public string AnimationLibrary;
}
