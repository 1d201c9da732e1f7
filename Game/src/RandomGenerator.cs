/*
 * Serves random doubles and ints from one lazily created shared instance, first seeded from
 * Unity's random range. Setting Seed rebuilds both System.Random streams, so later draws can be
 * reproduced.
 */
using UnityEngine;

public class RandomGenerator {

	private static RandomGenerator _instance;
	/// <summary>
	/// Kept apart from the int stream so that drawing doubles never shifts the int sequence.
	/// </summary>
	private System.Random _doubleGenerator;
	private System.Random _intGenerator;
	private int _seed;

	private RandomGenerator()
	{
		Seed = Random.Range (int.MinValue, int.MaxValue);
		_doubleGenerator = new System.Random (Seed);
		_intGenerator = new System.Random (Seed);

	}

	private RandomGenerator(int seed)
	{
		Seed = seed;
		_doubleGenerator = new System.Random (Seed);
		_intGenerator = new System.Random (Seed);
		
	}

	public static RandomGenerator Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RandomGenerator();
			}
			return _instance;
			
		}
	}

	public int Seed {
		get 
		{
			return _seed;
		}
		set
		{
			_seed = value;
			_doubleGenerator = new System.Random (_seed);
			_intGenerator = new System.Random (_seed);
		}

	}

	public double RandomDouble()
	{
		return _doubleGenerator.NextDouble ();
	}

	/// <summary>
	/// The bound b is exclusive, so RangeInt(0, 3) returns 0, 1 or 2.
	/// </summary>
	public int RangeInt(int a, int b)
	{
		return _intGenerator.Next (a, b);
	}


}
