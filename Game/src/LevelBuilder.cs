/*
 * Generates the endless level by chaining level components end to start. Start maps each skin to
 * its spawn info, seeds a queue with the start component and sets the build point to that
 * component's end. During play, Update destroys components whose end lies more than the dispose
 * buffer behind the focus. It adds one component per frame while the build point is within the
 * create buffer ahead. Each new component is a weighted random pick among prefabs allowed at the
 * current difficulty and height, and a skin change swaps the spawn info and re-derives the height
 * limits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Builds/Spawns the next Level Component
public class LevelBuilder : MonoBehaviour
{
	/// <summary>
	/// The flipped range is one unit lower at both ends than the unflipped one; it applies only to
	/// the Christmas skin (see SetupLevelSkin).
	/// </summary>
	private const int MIN_FLOOR_Y_FLIPPED = -5;
	private const int MAX_FLOOR_Y_FLIPPED = 1;
	private const int MIN_FLOOR_Y_UNFLIPPED = -4;
	private const int MAX_FLOOR_Y_UNFLIPPED = 2;

	[SerializeField]private LevelPrefabGroup[] _prefabGroups;
	[SerializeField]private LevelComponent _startComponent;
	[SerializeField]private Transform _creationFocus;// we can stop creating clumps when we are X units away from the farthest visible point
	[SerializeField]private GameObject _backgroundParent;//cached object reference of the group containing the background stuff
	[SerializeField]private GameObject _levelParent;
	[SerializeField]private LevelSpawnInfo[] _spawnInfos;
	private LevelSpawnInfo _levelSpawnInfo;
	private Dictionary<Enums.LevelSkinType, LevelSpawnInfo> _levelSpawnInfoBySkin;

	/// <summary>
	/// Maps the build point's x to a difficulty; the default rises linearly from 0 at x=0 to 1 at
	/// x=1000, so x=250 gives 0.25.
	/// </summary>
	[SerializeField]private AnimationCurve _difficultyProfile = AnimationCurve.Linear(0,0,1000,1);

	/// <summary>
	/// Distances along x from the creation focus: components ending more than this far behind are
	/// destroyed, and building continues until the build point is _createBuffer ahead.
	/// </summary>
	[SerializeField]private float _disposeBuffer = 50;
	[SerializeField]private float _createBuffer = 100;
	private int _minFloorY = MIN_FLOOR_Y_UNFLIPPED;
	private int _maxFloorY = MAX_FLOOR_Y_UNFLIPPED;
	/// <summary>
	/// Reused list of (weight, prefab) pairs; it is cleared at the start of each AddLevelComponent.
	/// </summary>
	private List<KeyValuePair<float, GameObject>> _spawnOptions = new List<KeyValuePair<float, GameObject>>();


	/// <summary>
	/// The world point where the next component's start point is placed; it advances to each new
	/// component's end point.
	/// </summary>
	public Vector3 CurrentPoint { get; set; }
	public Queue<LevelComponent> ActiveComponents {get; private set;}

	void OnEnable()
	{
		EventManager.OnLevelSkinChange += SetupLevelSkin;
	}

	void OnDisable()
	{
		EventManager.OnLevelSkinChange -= SetupLevelSkin;
	}

	public void Start()
	{
		// The dictionary must exist before the current skin is looked up; Add throws if two spawn
		// infos share a skin.
		PopulateLevelSpawnDictionary();
		if(UnlockManager.Instance != null)
		{
			_levelSpawnInfo = _levelSpawnInfoBySkin[UnlockManager.Instance.CurrentLevelSkin];

			// Firing the skin event reaches SetupLevelSkin among its subscribers, which reapplies
			// the skin and resets the floor limits for it.
			if(UnlockManager.Instance.CurrentLevelSkin != Enums.LevelSkinType.Default)
			{
				EventManager.OnLevelSkinChange(UnlockManager.Instance.CurrentLevelSkin);
			}
		}

		ActiveComponents = new Queue<LevelComponent>();
		ActiveComponents.Enqueue(_startComponent);
		_startComponent.LevelInfo = _levelSpawnInfo;
		// Height limits are pushed into every prefab group here, using whatever _minFloorY and
		// _maxFloorY the skin has set.
		InitializePrefabGroups();

		CurrentPoint = _startComponent.WorldEndPoint;
	}

	private void InitializePrefabGroups()
	{
		//Find the absolute height restraints!
		foreach(LevelPrefabGroup group in _prefabGroups)
		{
			group.Init(_minFloorY, _maxFloorY);
		}
	}

	private void PopulateLevelSpawnDictionary()
	{
		_levelSpawnInfoBySkin = new Dictionary<Enums.LevelSkinType, LevelSpawnInfo>();
		foreach(LevelSpawnInfo info in _spawnInfos)
		{
			_levelSpawnInfoBySkin.Add(info.CurrentSkin, info);
		}
	}

	public void Update()
	{
		// destroy levels that are past _disposeBuffer
		// add new levels until we get past _createBuffer
		if(Interface.Instance.CurrentGameState == Enums.GameState.InSession 
		   || Interface.Instance.CurrentGameState == Enums.GameState.JumpTutorial)
		{
			// Disposal loops until the oldest component is inside the buffer, but only one
			// component is added per frame, so a large gap ahead is closed over several frames.
			float _bufferPoint = _creationFocus.position.x;
			while(ActiveComponents.Count > 0 && ActiveComponents.Peek().WorldEndPoint.x < _bufferPoint - _disposeBuffer)
			{
				LevelComponent toDestroy = ActiveComponents.Dequeue();
				Destroy(toDestroy.gameObject);
			}

			// Example: focus x=40 and build point x=130 give 140 >= 130, so a component is added.
			if(_bufferPoint + _createBuffer >= CurrentPoint.x)
			{
				AddLevelComponent();
			}
		}
	}

	private void SpawnLevelComponent(float difficulty, GameObject toSpawn)
	{
		// SetToPoint places the new component's start point on CurrentPoint, then the build point
		// moves to its end.
		LevelComponent newLevel = Instantiate(toSpawn).GetComponent<LevelComponent>();

		newLevel.gameObject.SetActive(true);
		newLevel.SetToPoint(CurrentPoint);
		newLevel.gameObject.isStatic = true;
		newLevel.LevelInfo = _levelSpawnInfo;
		ActiveComponents.Enqueue(newLevel);
		// Truncation keeps the build point on whole units, which the integer floor range checks
		// rely on.
		CurrentPoint = SimplifyV3(newLevel.WorldEndPoint);

		RandomInstantiator instantiator = newLevel.GetComponentInChildren<RandomInstantiator>();
		if(instantiator != null)
		{
			instantiator.SetToDifficulty(difficulty);
		}

		// In menu, shopping tutorial or hidden states the component is reparented under the
		// builder's parent; otherwise it stays at the scene root where Instantiate put it.
		switch(Interface.Instance.CurrentGameState)
		{
			case Enums.GameState.MainMenu:
			case Enums.GameState.ShoppingTutorial:
			case Enums.GameState.Hidden:
				newLevel.transform.parent = transform.parent;
				break;
			default:
				break;
		}
	}

	private void AddLevelComponent()
	{
		//Find which prefab groups we can add, and figure out their chance to be added
		_spawnOptions.Clear();
		// Difficulty comes from the build point's x and is computed once, so every group is
		// filtered against the same difficulty and height.
		float currentDifficulty = _difficultyProfile.Evaluate(CurrentPoint.x);
		foreach(LevelPrefabGroup group in _prefabGroups)
		{
			group.PopulateOptions(currentDifficulty, CurrentPoint.y, _spawnOptions);
		}

		if(_spawnOptions.Count > 0)
		{
			//turn the chances into actual "percentages", since they don't have to add to 1 we need to get a modifier first
			double totalChance = 0;
			// Weights need not sum to 1: their total is scaled by a random fraction, then weights
			// are subtracted in order until it is no longer positive. Example: weights 2, 1, 1 and
			// fraction 0.6 give 2.4; it becomes 0.4 after the first and -0.6 after the second, so
			// the second prefab is chosen.
			foreach(KeyValuePair<float, GameObject> kvp in _spawnOptions)
			{
				totalChance += kvp.Key;
			}
			totalChance *= RandomGenerator.Instance.RandomDouble();

			GameObject toSpawn = _spawnOptions[0].Value;
			// If the random fraction is 0, the loop never runs and the first option is taken.
			for(int i = 0; i < _spawnOptions.Count && totalChance > 0; i++)
			{
				toSpawn = _spawnOptions[i].Value;
				totalChance -= _spawnOptions[i].Key;
			}

			SpawnLevelComponent(currentDifficulty, toSpawn);
		}
		else
		{
			// Reached when no prefab in any group has a positive weight for this difficulty and
			// height. Nothing is spawned and the build point stays where it is, so the next frame
			// tries again.
			Debug.LogError("WTF??? NO LEVEL COMPONENT AVAILABLE FOR DIFFICULTY ["+currentDifficulty+"] AT ["+CurrentPoint+"]!!!!!");
		}
	}

	private Vector3 SimplifyV3(Vector3 v)
	{
		// Casting to int truncates toward zero, e.g. (12.7, -3.4, 0) becomes (12, -3, 0).
		return new Vector3((int)v.x, (int)v.y, (int)v.z);
	}

	/// <summary>
	/// Returns the first inactive child of toSpawn; otherwise it clones the first child under
	/// toSpawn and logs an error.
	/// </summary>
	private GameObject FindOrInstantiate(GameObject toSpawn)
	{
		for(int j = 0; j < toSpawn.transform.childCount; j++)
		{
			//if we found an inactive one, return it!
			if(!toSpawn.transform.GetChild(j).gameObject.activeInHierarchy)
			{
				return toSpawn.transform.GetChild(j).gameObject;
			}
		}

		//else, instantiate a copy
		GameObject toRet = Instantiate(toSpawn.transform.GetChild(0).gameObject);
		toRet.transform.parent = toSpawn.transform;
		Debug.LogError("Not enough "+toRet.name+".  Instantiating a new one.");
		return toRet;
	}

	private void SetupLevelSkin(Enums.LevelSkinType levelSkin)
	{
		//lets dispose of these when we're ready
		_levelSpawnInfo.UnloadResources();
		_levelSpawnInfo = _levelSpawnInfoBySkin[levelSkin];
		// SetupSkin receivers under the background, and under the level parent if assigned, get
		// the new info; objects without the method are ignored.
		_backgroundParent.BroadcastMessage("SetupSkin", _levelSpawnInfo, SendMessageOptions.DontRequireReceiver);
		if(_levelParent != null)
		{
			_levelParent.BroadcastMessage("SetupSkin", _levelSpawnInfo, SendMessageOptions.DontRequireReceiver);
		}

		Resources.UnloadUnusedAssets();

		if(levelSkin == Enums.LevelSkinType.Christmas)
		{
			_maxFloorY = MAX_FLOOR_Y_FLIPPED;
			_minFloorY = MIN_FLOOR_Y_FLIPPED;
		}
		else
		{
			_maxFloorY = MAX_FLOOR_Y_UNFLIPPED;
			_minFloorY = MIN_FLOOR_Y_UNFLIPPED;
		}

		// Each prefab's allowed range is recomputed for the new floor limits; components already
		// built keep their positions.
		InitializePrefabGroups();
	}

	[System.Serializable]
	public class LevelPrefabGroup
	{
		[SerializeField]private string _name = string.Empty;
		public string Name {get {return _name;}}

		[System.Serializable]
		public class LevelPrefab
		{
			public int MinY {get; set;}
			public int MaxY {get; set;}

			public GameObject Prefab;
			public AnimationCurve ChanceProfile = AnimationCurve.Linear(0,1,1,1);

			/// <summary>
			/// Returns -1 outside the allowed range; PopulateOptions keeps only positive weights,
			/// so a curve value of 0 or less also excludes the prefab.
			/// </summary>
			public float SpawnChance(float difficulty, float y)
			{
				if(y >= MinY && y <= MaxY)
				{
					return ChanceProfile.Evaluate(difficulty);
				}
				else
				{
					return -1f;
				}
			}
		}
		[SerializeField]private LevelPrefab[] _prefabs;

		/// <summary>
		/// A prefab's range is the floor range shifted down by its own rise, so its end stays
		/// within the floor limits. Example: floor -4..2 with ShiftY 2 gives a start range of
		/// -6..0.
		/// </summary>
		public void Init(int minFloorY, int maxFloorY)
		{
			foreach(LevelPrefab prefab in _prefabs)
			{
				int floorShift = prefab.Prefab.GetComponent<LevelComponent>().ShiftY;
				prefab.MinY = minFloorY - floorShift;
				prefab.MaxY = maxFloorY - floorShift;
			}
		}

		/// <summary>
		/// Appends rather than replaces, so several groups can add to one shared list.
		/// </summary>
		public void PopulateOptions(float difficulty, float y, List<KeyValuePair<float, GameObject>> prefabs)
		{
			foreach(LevelPrefab prefab in _prefabs)
			{
				float chance = prefab.SpawnChance(difficulty, y);
				if(chance > 0)
				{
					prefabs.Add(new KeyValuePair<float, GameObject>(chance, prefab.Prefab));
				}
			}
		}
	}
}
