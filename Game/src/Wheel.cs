using UnityEngine;

public class Wheel : MonoBehaviour {

	public string reward;

	public GameObject wheel;
	public LobbyManager lm;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	/// <summary>
	/// The reward is the name of the last segment collider entered, passed on to the LobbyManager.
	/// </summary>
	void OnTriggerEnter2D(Collider2D col){
		reward = col.gameObject.name;
		lm.spinReward = reward;
	}

	void OnTriggerStay2D(Collider2D col){
		// While stopped and still overlapping, torque 1 is added on every physics step.
		if(lm.isSpinStopped){
		wheel.GetComponent<Rigidbody2D>().AddTorque(1f);
		}
	}
}
