/*
 * Holds one skin's settings and lazily loads its sprite collection and animation library from
 * Resources, by the configured names under the Levels folder. Either getter loads both whenever
 * either reference is missing. UnloadResources clears both, so the next access reloads them.
 */
using UnityEngine;

[System.Serializable]
public class LevelSpawnInfo
{
	private const string LEVEL_DIRECTORY = "Levels/";
	private const string SPRITE_COLLECTIONS_DIRECTORY = "SpriteCollections/";
	private const string SPRITE_LIBRARIES_DIRECTORY = "SpriteLibraries/";

	private tk2dSpriteCollectionData _spriteCollection;
	public tk2dSpriteCollectionData SpriteCollection
	{
		get 
		{
			// A failed load leaves the field null, so every later access retries the load.
			if(_spriteCollection == null || _spriteLibrary == null) LoadResources();
			return _spriteCollection;
		}
	}

	private tk2dSpriteAnimation _spriteLibrary;
	public tk2dSpriteAnimation Library
	{
		get 
		{
			if(_spriteCollection == null || _spriteLibrary == null) LoadResources();
			return _spriteLibrary;
		}
	}

	//Debugging values for testing skin files, cached to do the loading on demand
	public Enums.LevelSkinType CurrentSkin;
	public string SpriteCollectionName;
	public string SpriteLibraryName;
	public bool MoonIsOut;

	//allows us to dispose from memory

	public void UnloadResources()
	{
		_spriteLibrary = null;
		_spriteCollection = null;
	}

	private void LoadResources()
	{
		// Paths are built as Levels/SpriteCollections/ or Levels/SpriteLibraries/ plus the name; a
		// missing asset or component leaves its field unset.
		GameObject spriteCorpse = Resources.Load(LEVEL_DIRECTORY+SPRITE_COLLECTIONS_DIRECTORY+SpriteCollectionName) as GameObject;
		GameObject libraryCorpse = Resources.Load(LEVEL_DIRECTORY+SPRITE_LIBRARIES_DIRECTORY+SpriteLibraryName) as GameObject;
		
		if(spriteCorpse != null) _spriteCollection = spriteCorpse.GetComponent<tk2dSpriteCollectionData>();
		if(libraryCorpse != null) _spriteLibrary = libraryCorpse.GetComponent<tk2dSpriteAnimation>();
	}
}
