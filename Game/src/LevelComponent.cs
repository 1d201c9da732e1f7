/*
 * A piece of level with local start and end points, which the builder uses to chain pieces and to
 * derive each piece's vertical rise. A coroutine spawns its permanent objects, plus any set chosen
 * by a RandomInstantiator, waiting a few frames before each one. It then passes the piece's spawn
 * info, with the current moon state, to every SetupSkin receiver in its hierarchy.
 */
using UnityEngine;
using System.Collections;

//manages the setup and spawning of a clump of world prefabs.
public class LevelComponent : MonoBehaviour
{
	[SerializeField]private GoPosition[] _permanents;//stuff that is always spawned in this LC (like the Rail)
	[SerializeField]private Vector3 _startPoint = new Vector3(0, 0, 0);
	[SerializeField]private Vector3 _endPoint = new Vector3(1, 0, 0);
	private LevelSpawnInfo _levelSpawnInfo = new LevelSpawnInfo();
	public int ShiftY 
	{
		get
		{
			// Rise from start to end, rounded to whole units; e.g. start y 0 and end y 1.6 give 2.
			return Mathf.RoundToInt(_endPoint.y - _startPoint.y);
		}
	}

	public Vector3 WorldStartPoint
	{
		get {return transform.position + _startPoint;}
	}
	public Vector3 WorldEndPoint
	{
		get {return transform.position + _endPoint;}
	}

	public LevelSpawnInfo LevelInfo
	{
		get{return _levelSpawnInfo;}
		set{_levelSpawnInfo = value;}
	}

	void Start()
	{
		// Pieces with a RandomInstantiator spawn their permanents through AddToSpawn instead, so
		// those objects are not spawned twice.
		if(GetComponent<RandomInstantiator>() == null)// does NOT have a random instantiator
		{
			StartCoroutine(Spawn(_permanents));
		}
	}

	// for LevelBuilder's RandomInstantiator spawning
	public void AddToSpawn(GoPosition[] kids)
	{
		StartCoroutine(Spawn(_permanents, kids));
	}

	/// <summary>
	/// Each object waits one frame plus a random count from RangeInt(5, 10), which spreads
	/// instantiation over many frames.
	/// </summary>
	IEnumerator Spawn(params GoPosition[][] babies)
	{
		foreach(GoPosition[] gps in babies)
		{
			foreach(GoPosition g in gps)
			{
				//Randomize their spawn a bit
				yield return null;
				int timer = RandomGenerator.Instance.RangeInt(5, 10);
				while(timer > 0)
				{
					yield return null;
					timer--;
				}
				bool spawnObject = true;
				
				// Layer-8 objects are skipped under the ExplosionBay skin; while a replay
				// challenge is active, its level name alone decides whether they are skipped.
				if(g.GObj.layer == 8)
				{
					if(UnlockManager.Instance.CurrentLevelSkin == Enums.LevelSkinType.ExplosionBay)
					{
						spawnObject = false;
					}

					if(ReplayPlayer.Instance != null && ReplayPlayer.Instance.CurrentChallenge != null)
					{
						if(ReplayPlayer.Instance.CurrentChallenge.Level == "ExplosionBay")
						{
							spawnObject = false;
						}
						else
						{
							spawnObject = true;
						}
						
					}


				}
				if(spawnObject)
				{
					GameObject clone = Instantiate(g.GObj);
					clone.transform.parent = transform;
					clone.transform.localPosition = g.Position;
				}
			}
		}

		// Runs only after every object is placed, so the new clones also receive SetupSkin.
		_levelSpawnInfo.MoonIsOut = DayTimeTracker.Instance.MoonIsOut();
		BroadcastMessage("SetupSkin", _levelSpawnInfo, SendMessageOptions.DontRequireReceiver);
	}

	public void SetToPoint(Vector3 start)
	{
		// Offsets by the local start point so that WorldStartPoint equals start.
		transform.position = start - _startPoint;
	}

	//lets PointAwarder components get ready for reuse
	public void ResetPointAwarders()
	{
		PointAwarder[] awarders = GetComponentsInChildren<PointAwarder>();
		foreach(PointAwarder awarder in awarders)
		{
			awarder.Reset();
		}
	}

	void OnDrawGizmos()
	{
		Vector3 thisPos = transform.position;
		Gizmos.DrawWireSphere(thisPos + _startPoint, 0.25f);
		Gizmos.DrawWireSphere(thisPos + _endPoint, 0.25f);
	}
}
