/*
 * Picks one set of objects for a level piece by weighted random choice over options whose weights
 * come from difficulty curves. The chosen set goes to the piece's LevelComponent, which spawns it
 * along with its permanents. A separate option list is used when the ExplosionBay skin is active
 * or a replay challenge names that level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[System.Serializable]
public class GoPosition
{
	public GameObject GObj;
	public Vector3 Position;
}

[System.Serializable]
public class InstantiateOption
{
	public GoPosition[] Targets;//list of objects to spawn for this piece of the level
	public AnimationCurve ChanceProfile = AnimationCurve.Linear(0,1,1,1);
	
	public float Chance(float difficulty)
	{
		return ChanceProfile.Evaluate(difficulty);
	}
	
	/// <summary>
	/// Before each clone it waits a random number of frames from RangeInt(0, 3), then parents the
	/// clone and records it in addedObjects.
	/// </summary>
	public IEnumerator Spawn(Transform parent, List<GameObject> addedObjects)
	{
		if(Targets != null && Targets.Length > 0)
		{
			
			foreach(GoPosition goPos in Targets)
			{
				//Randomize their spawn a bit
				int timer = RandomGenerator.Instance.RangeInt(0, 3);
				while(timer > 0)
				{
					yield return null;
					timer--;
				}
				
				GameObject clone = Object.Instantiate(goPos.GObj);
				clone.transform.parent = parent;
				clone.transform.localPosition = goPos.Position;
				addedObjects.Add(clone);
			}
		}
	}
}

public class RandomInstantiator : MonoBehaviour
{ 
	[SerializeField]private InstantiateOption[] _InstantiateOptions = new InstantiateOption[]{new InstantiateOption()};
	[SerializeField]private InstantiateOption[] _MissileInstantiateOptions = new InstantiateOption[]{new InstantiateOption()};
	private List<GameObject> _destroyUponDisable = new List<GameObject>();

	public void SetToDifficulty(float difficulty)
	{
		bool missiles = false;
		if(UnlockManager.Instance.CurrentLevelSkin == Enums.LevelSkinType.ExplosionBay)
		{
			missiles = true;
		}

		// An active replay challenge overrides the skin: its level name alone decides.
		if(ReplayPlayer.Instance != null && ReplayPlayer.Instance.CurrentChallenge != null)
		{
			if(ReplayPlayer.Instance.CurrentChallenge.Level == "ExplosionBay")
			{
				missiles = true;
			}
			else
			{
				missiles = false;
			}
		}

		// This replaces the field, so the missile list stays in use for later calls on this
		// instance.
		if(missiles) _InstantiateOptions = _MissileInstantiateOptions;

		double totalChance = 0;
		foreach(InstantiateOption option in _InstantiateOptions)
		{
			totalChance += option.Chance(difficulty);
		}
		// Selection works as in RandomEnabler: if every weight is zero the first option is taken,
		// and an empty option array spawns nothing.
		totalChance *= RandomGenerator.Instance.RandomDouble();
		
		InstantiateOption toSpawn = null;
		foreach(InstantiateOption option in _InstantiateOptions)
		{
			toSpawn = option;
			totalChance -= option.Chance(difficulty);
			if(totalChance <= 0)
			{
				break;
			}
		}
		
		if(toSpawn != null)
		{
			// Requires a LevelComponent on the same object.
			GetComponent<LevelComponent>().AddToSpawn(toSpawn.Targets);
		}
	}

	/// <summary>
	/// Destroys every object recorded in the list, then empties it.
	/// </summary>
	void OnDisable()
	{
		foreach(GameObject go in _destroyUponDisable)
		{
			Destroy(go);
		}
		
		_destroyUponDisable.Clear();
	}
}
