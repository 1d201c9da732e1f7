/*
 * Turns off the targets of every option, then turns on the targets of one option picked at random,
 * weighted by each option's difficulty curve.
 */
using UnityEngine;

public class RandomEnabler : MonoBehaviour
{
	[System.Serializable]
	public class EnableOption
	{
		public  GameObject[] Targets;//list of childrens that we should enable for this piece of the level
		public  AnimationCurve ChanceProfile = AnimationCurve.Linear(0,1,1,1);
		
		public  float Chance(float difficulty)
		{
			return ChanceProfile.Evaluate(difficulty);
		}
		
		/// <summary>
		/// Does nothing when Targets is null or empty.
		/// </summary>
		public  void Toggle(bool active)
		{
			if(Targets != null && Targets.Length > 0)
			{
				foreach(GameObject toToggle in Targets)
				{
					toToggle.SetActive(active);
				}
			}
		}
	}
	
	[SerializeField]private EnableOption[] _enableOptions = new EnableOption[]{new EnableOption()};
	public void SetToDifficulty(float difficulty)
	{
		float totalChance = 0;
		foreach(EnableOption option in _enableOptions)
		{
			option.Toggle(false);
			totalChance += option.Chance(difficulty);
		}
		// Example: weights 1 and 3 total 4; Random.value 0.5 gives 2, which becomes 1 after the
		// first option and -2 after the second, so the second is enabled. If every weight is zero,
		// the first option is chosen.
		totalChance *= Random.value;
		
		EnableOption toSpawn = null;
		foreach(EnableOption option in _enableOptions)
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
			toSpawn.Toggle(true);
		}
	}
}
