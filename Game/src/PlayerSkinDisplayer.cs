/*
 * Shows a player's skin by swapping the tk2d sprite-animation library on one animator. Init maps a
 * display name to a skin type at the Classic level. DisplayNewSkin then looks up the matching
 * library path in the serialized _playerSkins data. LoadSkin loads that library from Resources and
 * replays the clip that was running before the swap. Init starts "Idle" first so there is a
 * current clip whose name LoadSkin can carry over.
 */
using UnityEngine;
using System.Collections.Generic;
using SkinEnums = Enums;

public class PlayerSkinDisplayer : MonoBehaviour 
{
	/// <summary>
	/// Initial values at creation.
	/// </summary>
	[SerializeField]
	public List<PlayerSkin> _playerSkins;
	[SerializeField]
	public tk2dSpriteAnimator _goatAnimator;

	/// <summary>
	/// Returns the same list instance the inspector fills, so callers that change it change this
	/// component's lookup data.
	/// </summary>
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
		// Matching is exact and case-sensitive; any string not listed here leaves the animator on
		// its current library.
		switch (skin) 
		{
		case "COW":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Cow,SkinEnums.LevelSkinType.Classic);
			break;
		case "FLAPPY GOAT":
			DisplayNewSkin(SkinEnums.PlayerSkinType.FlappyBird,SkinEnums.LevelSkinType.Classic);
			break;
		case "GARIO":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Mario,SkinEnums.LevelSkinType.Classic);
			break;
		case "GELSA":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Elsa,SkinEnums.LevelSkinType.Classic);
			break;
		case "GLASH":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Flash,SkinEnums.LevelSkinType.Classic);
			break;
		case "GOAT MAN":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Batman,SkinEnums.LevelSkinType.Classic);
			break;
		case "GONY":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Pony,SkinEnums.LevelSkinType.Classic);
			break;
		case "MOUNTY":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Classic,SkinEnums.LevelSkinType.Classic);
			break;
		case "RICHY":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Richy,SkinEnums.LevelSkinType.Classic);
			break;
		case "SAILOR GOON":
			DisplayNewSkin(SkinEnums.PlayerSkinType.SailorMoon,SkinEnums.LevelSkinType.Classic);
			break;
		case "ULTRA COW":
			DisplayNewSkin(SkinEnums.PlayerSkinType.UltraCow,SkinEnums.LevelSkinType.Classic);
			break;
		case "WILL":
			DisplayNewSkin(SkinEnums.PlayerSkinType.Wil,SkinEnums.LevelSkinType.Classic);
			break;
		}
	}

	private void LoadSkin(string resourceName)
	{
		tk2dSpriteAnimation library = GetSkinLibrary (resourceName);

		if (library != null) 
		{
			// The clip name is read before the swap and replayed afterwards, so the new library
			// needs a clip with that same name for the animation to continue.
			string currentAnimation = _goatAnimator.CurrentClip.name;
			_goatAnimator.Library = library;
			_goatAnimator.Play (currentAnimation);
		}

		// Runs even when no library was found, releasing assets no longer referenced after the
		// swap.
		Resources.UnloadUnusedAssets ();
	}

	public void DisplayNewSkin(SkinEnums.PlayerSkinType type, SkinEnums.LevelSkinType level)
	{
		// Find is used only for its side effect and its result is discarded. The predicate loads
		// the first skin whose Type matches and that has an entry for the level, then returns true
		// to stop the search. A skin of the right type without that level is passed over and the
		// search goes on to later entries. If nothing matches, nothing loads.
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

	/// <summary>
	/// Builds the Resources path by prefixing the folder, so "Foo" loads "AnimationLibraries/Foo".
	/// Returns null when no GameObject exists at that path.
	/// </summary>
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
	public SkinEnums.PlayerSkinType Type;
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
	public SkinEnums.LevelSkinType Level;
	/// <summary>
	/// The resource string path for our sprite animation library.
	/// </summary>
	public string AnimationLibrary;
}
