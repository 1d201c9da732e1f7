/*
 * Drives one racer, human or AI, through a side-scrolling race. Each unpaused frame it moves the
 * transform right at 12 units per second times speed, unless it is launching or touching a wall,
 * and it picks the looping animation from animState. Grounding, OffGround, JumpBTN and the trigger
 * callbacks change animState and start timed coroutines such as Jump, Revive, Invincible and
 * CannonFire. animState, isInvincible and isPausing are shared by every path: each hazard reads
 * them before killing, and StopCoroutines resets speed and restarts the UnStuck watchdog. On
 * touching the flag, the racer takes the next rank from AIManager, fills the result UI, and
 * CheckGameState moves it onto its pedestal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAIController : MonoBehaviour {
	private static Dictionary<string, int> kt;

	/// <summary>
	/// Update maps isJumping, isTakingOff and isLaunching to the Jump clip, isRunning to Run and
	/// isIdle to Idle. isDying has no mapping, so the SmackWall clip started by Dying is not
	/// replaced each frame.
	/// </summary>
	public enum AnimationState{
		isIdle,
		isRunning,
		isJumping,
		isDying,
		isTakingOff,
		isLaunching
	}

	public Rigidbody2D rb2d;
	public CircleCollider2D bc2d;
	public Vector3 destination;
	public bool isPausing;
	public bool isInvincible;
	public bool isGameEnd;
	public bool isFinished;
	public bool setDefaultSkin;
	public bool isFalling;
	public bool isTouchingWall;
	public int rank;
	public AIManager gm;
	public AnimationState animState;
	public PhotonPlayer owner;
	public PlayerSkinDisplayer psd;
	/// <summary>
	/// Movement multiplier: 1 is normal and SpeedUp sets 1.5; StopCoroutines puts it back to 1.
	/// </summary>
	public float speed=1f;
	/// <summary>
	/// Seconds since the last jump press. JumpBTN sets it to 0 and Update adds deltaTime, so
	/// Grounding can see a press made shortly before landing. It starts at 1000 so no jump is
	/// buffered at the start, and it is never reset for AI racers.
	/// </summary>
	public float jumpCache=1000f;
	public Shader normalShader;

	public AudioSource aSource;

	public bool isAI;
	public bool isGuide;

	public float raceTime = 0f;
	public float speedUpDelay=0f;
	/// <summary>
	/// Pickup cooldown counted down by Update; the MBox trigger only acts while it is below 0 and
	/// then sets it to 1 second.
	/// </summary>
	public float mBoxDelay = 0f;
	void Start () {
		if(!isAI){
			if(PlayerPrefs.GetString("Music").Equals("NO")){
				Camera.main.GetComponent<AudioSource>().volume=0f;
			}
			if(PlayerPrefs.GetString("SFX").Equals("NO")){
				aSource.volume = 0f;
			}

			Camera.main.GetComponent<AudioSource> ().loop = true;
			// The int overload of Random.Range excludes its maximum, so this picks BG1 to BG4;
			// those keys must exist in clipDict.
			Camera.main.GetComponent<AudioSource> ().clip = StaticInfo.clipDict ["BG" + Random.Range (1, 5)];
			Camera.main.GetComponent<AudioSource> ().Play ();
		}
		StaticInfo.gameMode = "AI";
		animState = AnimationState.isIdle;
		gm = GameObject.Find ("AIManager").GetComponent<AIManager> ();
		if (!isAI)
		{
			// The human skin comes from the local Photon player's "Character" custom property; AI
			// racers use "Mounty" below.
			psd.Init (PhotonNetwork.player.CustomProperties ["Character"] + "");
			Camera.main.GetComponent<CameraMovement> ().player = this.gameObject;
            bc2d.isTrigger = false;
        } else {
			psd.Init ("Mounty");
			bc2d.isTrigger = false;
		}
		transform.Find ("_Normal").GetComponent<PlayerStretcher> ().playerAIController = this;

		PlayAnimation ("Idle", PhotonNetwork.player);	
		setDefaultSkin = true;
		transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = normalShader;
		animState = AnimationState.isIdle;


		// A guide starts running at once and gets no UnStuck watchdog; every other racer starts
		// one here.
		if(isGuide){
			transform.Find ("_Normal").GetComponent<PlayerStretcher> ().playerAIController = this;
			PlayAnimation ("Run", PhotonNetwork.player);	
			setDefaultSkin = true;
			transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = normalShader;
			animState = AnimationState.isRunning;
		} else {
			StartCoroutine (UnStuck ());
		}
	}

	void Update () 
	{
		if (!isPausing)
		{
			InputController ();

			if (!animState.Equals (AnimationState.isDying))
			{
				jumpCache += Time.deltaTime;
				if (!animState.Equals (AnimationState.isLaunching)&&!isTouchingWall)
				{
					// Movement uses Translate, not physics: at speed 1.5 and 60 fps this is 12 *
					// 1.5 / 60 = 0.3 units per frame.
					this.transform.Translate (Vector2.right * 12 * speed* Time.deltaTime);
				}
				// The comparison is exact, so the countdown only runs while speed is exactly 1.5
				// and speedUpDelay has been set above 0. It puts speed back to 1 once the delay
				// drops below 0.
				if(speed.Equals(1.5f)&&speedUpDelay>0){
					speedUpDelay-=Time.deltaTime;
					if (speedUpDelay < 0)
					{
						speed = 1f;
					}
				}
				mBoxDelay-=Time.deltaTime;
			}


			if(!isGameEnd){
				raceTime+= Time.deltaTime;
			}
		}

		// This runs even while paused, so a finished racer on the pedestal keeps its chosen
		// animation.
		switch (animState)
		{
		case AnimationState.isJumping:
		case AnimationState.isTakingOff:
		case AnimationState.isLaunching:
			PlayAnimation ("Jump",PhotonNetwork.player);
			break;
		case AnimationState.isRunning:
			PlayAnimation ("Run",PhotonNetwork.player);
			break;
		case AnimationState.isIdle:
			PlayAnimation ("Idle",PhotonNetwork.player);
			break;
		}
	}
		
    /// <summary>
    /// Cancels every running coroutine on this component, including Jump, Revive, Invincible,
    /// SpeedUp and CannonFire. UnStuck is restarted straight away because StopAllCoroutines also
    /// stops it. Speed, velocity and shader are then reset so that no leftover effect continues
    /// into a death or a cannon launch.
    /// </summary>
    public void StopCoroutines()
    {
		StopAllCoroutines ();
		if (!isGuide) StartCoroutine (UnStuck ());
		speed = 1;
		speedUpDelay = 0;
		rb2d.velocity = Vector2.zero;
		transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = normalShader;
    }

	/// <summary>
	/// pp is not used. The call is skipped while psd is unset, and otherwise the skin's animator
	/// plays the state with this name.
	/// </summary>
	public void PlayAnimation(string animation,PhotonPlayer pp){
		if (psd)
		{
			psd._goatAnimator.Play (animation);
		}
	}

    /// <summary>
    /// Sets isInvincible so further hits are ignored while dead. For a human racer it also counts
    /// the death and has the manager remove the held item. Revive, started by name, later clears
    /// invincibility, so a StopCoroutines call during the 3 s wait or the flashing leaves the racer
    /// invincible.
    /// </summary>
    public void Dying(PhotonPlayer pp)
    {
		isInvincible = true;
		try{
			{
				// Only children of children are searched, and any whose name contains "(Clone)" is
				// network-destroyed; a thrown exception is only logged.
				foreach (Transform trans in transform)
				{
					foreach (Transform t in trans)
					{
						if (t.name.Contains("(Clone)"))
						{
							PhotonNetwork.Destroy(t.gameObject);
						}
					}
				}
			}
		}catch(System.Exception e){
			Debug.Log (e.Message);
		}
		if (!isAI) {
			StaticInfo.tp_death++;
			gm.RemoveItem ();
		}
		transform.position += new Vector3 (0.5f, 0, 0);
		PlayAnimation ("SmackWall", pp);
		StartCoroutine ("Revive", pp);
    }

	public void HitByThunder(){
		// A shield child named Bubble (in any case) absorbs one hit. It is destroyed and grants the 2 s
		// invincibility instead of death. Children whose name also contains "Mark" are not treated
		// as shields.
		foreach(Transform t in transform){
			if (t.name.ToUpper ().Contains ("BUBBLE")&&!t.name.Contains("Mark")) {
				PhotonNetwork.Destroy (t.gameObject);
				StartCoroutine ("Invincible");
				isInvincible = true;
				return;
			}
		}
		// Without a shield, thunder kills only a racer that is not invincible and not already
		// dying. Unlike the trigger hazards, it plays no sound, spawns no Bam and credits no kill.
		if (!isInvincible && !animState.Equals(AnimationState.isDying))
		{
			StopCoroutines ();
			animState = AnimationState.isDying;
			Dying (PhotonNetwork.player);
		}
	}

	/// <summary>
	/// StartCoroutine runs Invincible up to its first yield at once, so isInvincible is true before
	/// this returns.
	/// </summary>
	public void BubbleBreak(){
		StartCoroutine ("Invincible");
	}

	/// <summary>
	/// Every second it compares the position with the one from a second before. If the racer has
	/// not moved at all (Vector3.Equals is an exact comparison) and is not dying, paused or
	/// finished, animState is forced to isRunning. This clears a stuck airborne state so that
	/// Grounding and JumpBTN work again.
	/// </summary>
	public IEnumerator UnStuck(){
		while (true) {
			Vector3 prevPOS = transform.position;
			yield return new WaitForSeconds (1f);
			if (!animState.Equals (AnimationState.isDying) && !isPausing&&!isGameEnd) {
				if (transform.position.Equals (prevPOS)) {
					isPausing = false;
					animState = AnimationState.isRunning;
				}
			}
			yield return null;
		}
	}

    /// <summary>
    /// Runs after CannonTrigger has parked the racer, kinematic and scaled to 0.3, at the cannon
    /// centre. It clears attached clones and waits 0.3 s, then turns physics back on and fires.
    /// </summary>
    public IEnumerator CannonFire(GameObject go)
    {
		try{
			{
				foreach (Transform trans in transform)
				{
					foreach (Transform t in trans)
					{
						if (t.name.Contains("(Clone)"))
						{
							PhotonNetwork.Destroy (t.gameObject);
						}
					}
				}
			}
		}catch(System.Exception e){
			Debug.Log (e.Message);
		}
        yield return new WaitForSeconds(0.3f);
		transform.localEulerAngles = new Vector3 (0, 0, 0);
        rb2d.isKinematic = false;

		if(!isAI){
			aSource.PlayOneShot (StaticInfo.clipDict ["Fire"]);
			aSource.PlayOneShot (StaticInfo.clipDict ["Cannon"]);
		}

		// Direction is the cannon's local z angle: at 45° the unit vector is about (0.707, 0.707).
		// The int Random.Range gives a magnitude from 4500 to 5499.
		rb2d.AddForce(new Vector2(Mathf.Cos(go.transform.parent.localEulerAngles.z * Mathf.Deg2Rad),
			Mathf.Sin(go.transform.parent.localEulerAngles.z * Mathf.Deg2Rad))
			* UnityEngine.Random.Range(4500, 5500));
		float scale = 0.3f;
		animState = AnimationState.isJumping;
		PlayAnimation ("Jump", PhotonNetwork.player);
		// Scale grows by deltaTime per frame from 0.3, reaching 1 after about 0.7 s, then snaps to
		// exactly 1. Setting isJumping lets Grounding return the racer to running on landing.
		while(scale <= 1.0f)
        {
			transform.Find("_Normal").localScale = new Vector3(scale, scale, 1);
			scale += Time.deltaTime;
            yield return null;
        }
		transform.Find("_Normal").localScale = new Vector3(1, 1, 1);
    }

	/// <summary>
	/// Keeps the racer invincible through a 3 s lie-down, then lifts it 1 unit and sets it running.
	/// The shader then alternates every 0.1 s for about 2 s (roughly 20 swaps) before invincibility
	/// is cleared.
	/// </summary>
	public IEnumerator Revive(PhotonPlayer pp){
		isInvincible = true;
        yield return new WaitForSeconds(3.0f);
		transform.position += new Vector3 (0, 1, 0); 
		animState = AnimationState.isRunning;
		float flashDelay = 2f;
		bool flip = true;
		while (flashDelay > 0)
		{
			flashDelay -= 0.1f;
			if (flip)
			{
				transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("tk2d/Blend2TexVertexColor");
			}
			else
			{
				transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("Particles/Additive");
			}
			yield return new WaitForSeconds (0.1f);
			flip = !flip;
		}
		transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("tk2d/Blend2TexVertexColor");
		isInvincible = false;
    }

	/// <summary>
	/// Sets speed to 1.5 for 5 s; StopCoroutines cancels this and resets speed itself.
	/// </summary>
	public IEnumerator SpeedUp(){
		speed = 1.5f;
		yield return new WaitForSeconds (5);
		speed = 1;
	}
	/// <summary>
	/// The same 2 s flash as Revive, with no wait before it; it is used when a shield breaks and
	/// during cannon launches.
	/// </summary>
	public IEnumerator Invincible(){
		isInvincible = true;
		float flashDelay = 2f;
		bool flip = true;
		while (flashDelay > 0)
		{
			flashDelay -= 0.1f;
			if (flip)
			{
				transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("tk2d/Blend2TexVertexColor");
			}
			else
			{
				transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("Particles/Additive");
			}
			yield return new WaitForSeconds (0.1f);
			flip = !flip;
		}
		transform.Find ("_Normal").GetComponent<MeshRenderer> ().material.shader = Shader.Find ("tk2d/Blend2TexVertexColor");
		isInvincible = false;
    }

	/// <summary>
	/// Applies an upward force of 2300 and holds it for up to 0.4 s while animState stays
	/// isJumping. After that a downward force of 1400 is applied. If Grounding or a death changes
	/// the state sooner, the downward push comes at once, cutting the jump short.
	/// </summary>
	public IEnumerator Jump()
	{
		PlayAnimation ("Jump", PhotonNetwork.player);
		if(!isAI){
			aSource.PlayOneShot (StaticInfo.clipDict ["Jump"]);
		}
		float jumpDelay = 0.4f;
		rb2d.AddForce (Vector3.up * 2300);
		while (jumpDelay > 0 && animState.Equals (AnimationState.isJumping))
		{
			jumpDelay -= Time.deltaTime;
			yield return null;
		}
		rb2d.AddForce (-Vector3.up * 1400);
		yield return null;
	}

	/// <summary>
	/// Disables the GroundDetection child so landing no longer changes animState on the pedestal.
	/// After 0.1 s it places the racer 2 units above the destination chosen by the Flag rank, then
	/// notifies the manager.
	/// </summary>
	public IEnumerator CheckGameState(){
		transform.Find ("GroundDetection").gameObject.SetActive (false);
		yield return new WaitForSeconds (0.1f);
		transform.position = destination + new Vector3 (0, 2);

		animState = AnimationState.isIdle;
		PlayAnimation ("Idle",PhotonNetwork.player);
		gm.CheckGameState ();
	}

	public void Grounding(){
		// isDying is tested twice; idle and launching racers also ignore landing. A jump pressed
		// less than 0.1 s before landing is replayed, for example a press 0.05 s earlier.
		// Otherwise the racer runs, its velocity is zeroed to drop fall or launch momentum, and
		// isFalling is cleared.
		if (!animState.Equals (AnimationState.isDying)&&!animState.Equals(AnimationState.isIdle)&& !animState.Equals (AnimationState.isLaunching)&& !animState.Equals (AnimationState.isDying))
		{
			if(jumpCache<0.1f){
				jumpCache = 0;
				animState = AnimationState.isJumping;
				StartCoroutine ("Jump");
				Debug.Log ("JUMP HERE");
			}else{
				animState = AnimationState.isRunning;
				rb2d.velocity = Vector2.zero;
				isFalling = false;
			}
		}

	}
	public void OffGround(){
		// isFalling is set only when the racer leaves the ground without already jumping, for
		// example by running off a ledge.
		if (!animState.Equals (AnimationState.isTakingOff) && !animState.Equals (AnimationState.isLaunching)&& !animState.Equals (AnimationState.isDying))
		{
			if (!animState.Equals (AnimationState.isJumping)) {
				isFalling = true;
			}
			animState = AnimationState.isJumping;
			PlayAnimation ("Jump", PhotonNetwork.player);
		}
		
	} 
	public void OnTriggerEnter2D (Collider2D col) {
		// Routing is by the other object's name, and a finished racer ignores all triggers.
		if (isGameEnd||isFinished){
			return;
		}
		switch (col.gameObject.name) {

		// A human racer on ice is pushed left with a force of 1000, while a running AI racer jumps
		// instead.
		case "Ice":
			if(!GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying)&&!isAI){
				GetComponent<Rigidbody2D>().AddForce(Vector3.left*1000);
			}else if(!GetComponent<PlayerAIController>().animState.Equals(PlayerAIController.AnimationState.isDying)&&isAI){
				if (animState.Equals (AnimationState.isRunning)) {
					animState = AnimationState.isJumping;
					StartCoroutine ("Jump");
				}
			}
			break;
		case "Flag":
			if(!isAI){

				aSource.PlayOneShot (StaticInfo.clipDict ["Cannon"]);
			}
			isFinished = true;
			Camera.main.GetComponent<CameraMovement> ().pedestal = GameObject.Find ("Pedestal");
			isGameEnd = true;
			// The manager's rank counter goes up by one for each finisher, so finishers get 1, 2,
			// 3 and so on in arrival order.
			rank = gm.rank+1;
			gm.rank=rank;
			gm.trollBTN.transform.Find ("Image").GetComponent<UnityEngine.UI.Image> ().sprite = gm.blank;
			if (!isAI)
			{
				// Counts below 10 get a leading zero: 7 shows "07" and 12 shows "12".
				gm.canvasInGame.transform.Find ("ResultPanel").Find ("SummaryDeath").Find("Text").GetComponent<UnityEngine.UI.Text>().text = ((StaticInfo.tp_death>9)?string.Empty:"0")+StaticInfo.tp_death;
				gm.canvasInGame.transform.Find ("ResultPanel").Find ("SummaryKill").Find("Text").GetComponent<UnityEngine.UI.Text>().text = ((StaticInfo.tp_kill>9)?string.Empty:"0")+StaticInfo.tp_kill;
				gm.canvasInGame.transform.Find ("ResultPanel").Find ("SummaryTime").Find("Text").GetComponent<UnityEngine.UI.Text>().text = raceTime.ToString("0.00");
				gm.canvasInGame.transform.Find ("ResultPanel").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("ReplayBTN").gameObject.SetActive (true);
			}
			isPausing = true;
			switch (rank)
			{
			case 1: 
				destination = GameObject.Find ("Pedestal").transform.Find ("1st").position;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player1Name").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player1Time").gameObject.SetActive (true);				
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player1Name").GetComponent<UnityEngine.UI.Text> ().text = "1. " + gameObject.name;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player1Time").GetComponent<UnityEngine.UI.Text> ().text = raceTime.ToString ("0.00") + "s";
				if (!isAI)
				{
					PlayerPrefs.SetInt (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.ToString (), 3);
				}
				break;
			case 2: 
				destination = GameObject.Find ("Pedestal").transform.Find ("2nd").position;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player2Name").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player2Time").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player2Name").GetComponent<UnityEngine.UI.Text> ().text = "2. " + gameObject.name;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player2Time").GetComponent<UnityEngine.UI.Text> ().text = raceTime.ToString ("0.00") + "s";
				// The per-scene PlayerPrefs value is only ever raised: 1st stores 3, 2nd stores 2
				// only if the stored value is below 3, and 3rd stores 1 only if it is below 2.
				// GetInt returns 0 for a scene never finished.
				if (PlayerPrefs.GetInt (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.ToString ()) < 3 && !isAI)
				{
					PlayerPrefs.SetInt (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.ToString (), 2);
				}
				break;
			case 3: 
				destination = GameObject.Find ("Pedestal").transform.Find ("3rd").position;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player3Name").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player3Time").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player3Name").GetComponent<UnityEngine.UI.Text> ().text = "3. " + gameObject.name;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player3Time").GetComponent<UnityEngine.UI.Text> ().text = raceTime.ToString ("0.00") + "s";
				if (PlayerPrefs.GetInt (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.ToString ()) < 2 && !isAI)
				{
					PlayerPrefs.SetInt (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.ToString (), 1);
				}
				break;
			case 4: 
				destination = GameObject.Find ("Pedestal").transform.Find ("4th").position;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player4Name").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player4Time").gameObject.SetActive (true);
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Name").Find ("Player4Name").GetComponent<UnityEngine.UI.Text> ().text = "4. " + gameObject.name;
				gm.canvasInGame.transform.Find ("RankingPanel").Find ("Time").Find ("Player4Time").GetComponent<UnityEngine.UI.Text> ().text = raceTime.ToString ("0.00") + "s";
				break;
			}

			StartCoroutine (CheckGameState ());
            break;

        case "SawDetection":
			  
			// A shield child named Bubble absorbs the hit and grants the 2 s invincibility. The
			// return also skips the wall-tag check at the end of this method.
			foreach(Transform t in transform){
				if (t.name.ToUpper ().Contains ("BUBBLE")&&!t.name.Contains("Mark")) {
					PhotonNetwork.Destroy (t.gameObject);
					StartCoroutine ("Invincible");
					isInvincible = true;
					return;
				}
			}  
            if (!animState.Equals(AnimationState.isDying)&&!isInvincible)
            {
				animState = AnimationState.isDying;
				if (!isAI)
				{
					aSource.PlayOneShot (StaticInfo.clipDict ["Splat"]);
					aSource.PlayOneShot (StaticInfo.clipDict ["Die"]);
				}

				Instantiate (Resources.Load<GameObject>("TrollItems/Bam"), transform.Find("Bam").position, Quaternion.identity);
                StopCoroutines();
				animState = AnimationState.isDying;
				Dying (PhotonNetwork.player);
				// Kill credit is sent as the saw owner's name and this racer's name joined by "-".
				gm.GetKill(col.gameObject.transform.parent.GetComponent<SawBehaviour> ().ownerName+"-"+name);
			}
            break;

        case "GiftBoxDetection":
            // Touching a gift box's detector starts its punch with punchTime 2.
            col.gameObject.transform.parent.GetComponent<GiftboxBehaviour>().punchTime = 2;
            col.gameObject.transform.parent.GetComponent<GiftboxBehaviour>().isPunching = true;
            break;

        case "BoxingGlove":
			foreach(Transform t in transform){
				if (t.name.ToUpper ().Contains ("BUBBLE")&&!t.name.Contains("Mark")) {
					PhotonNetwork.Destroy (t.gameObject);
					StartCoroutine ("Invincible");
					isInvincible = true;
					return;
				}
			}
			if (!animState.Equals(AnimationState.isDying)&&!isInvincible)
			{
				animState = AnimationState.isDying;
				if (!isAI)
				{
					aSource.PlayOneShot (StaticInfo.clipDict ["Splat"]);
					aSource.PlayOneShot (StaticInfo.clipDict ["Die"]);
				}
				// punchTime -1 is written to the box whose glove made the kill.
				col.transform.parent.GetComponent<GiftboxBehaviour>().punchTime = -1;
				Instantiate (Resources.Load<GameObject>("TrollItems/Bam"), transform.Find("Bam").position, Quaternion.identity);
				StopCoroutines();
				animState = AnimationState.isDying;
				Dying (PhotonNetwork.player);
				gm.GetKill(col.gameObject.transform.parent.GetComponent<GiftboxBehaviour> ().ownerName+"-"+name);
			}
            break;
		// These three names share one handler; kill credit comes from the SpikeBehaviour on the
		// collider's parent.
		case "Spike":
		case "Zoombie":
		case "SpikeDetection":
			foreach(Transform t in transform){
				if (t.name.ToUpper ().Contains ("BUBBLE")&&!t.name.Contains("Mark")) {
					PhotonNetwork.Destroy (t.gameObject);
					StartCoroutine ("Invincible");
					isInvincible = true;
					return;
				}
			}
			if (!isInvincible && !animState.Equals(AnimationState.isDying))
			{
				animState = AnimationState.isDying;
				if (!isAI)
				{
					aSource.PlayOneShot (StaticInfo.clipDict ["Splat"]);
					aSource.PlayOneShot (StaticInfo.clipDict ["Die"]);
				}
				Instantiate (Resources.Load<GameObject>("TrollItems/Bam"), transform.Find("Bam").position, Quaternion.identity);
				StopCoroutines();
				animState = AnimationState.isDying;
				Dying (PhotonNetwork.player);
				gm.GetKill(col.gameObject.transform.parent.GetComponent<SpikeBehaviour> ().ownerName+"-"+name);
			}
			break;
		case "MBox":
			// The 1 s cooldown stops one box from giving several items. A human racer gets a
			// random item from the manager and the box sprite is hidden. For an AI racer
			// Random.Range(0, 100) gives 0 to 99, so rand <= 60 is a 61% chance to use one of
			// items 0 to 8 at once.
			if (mBoxDelay < 0) {
				mBoxDelay = 1;
				if (!isAI) {
					aSource.PlayOneShot (StaticInfo.clipDict ["MBox"]);
					gm.RandomItem ();
					col.gameObject.GetComponent<SpriteRenderer> ().enabled = false;
				} else {
					int rand = Random.Range (0, 100);
					if (rand <= 60) {
						int itemIndex = Random.Range (0, 9);
						gm.AIUseItem (itemIndex, this.gameObject);
					}
				}
			}
            break;
        case "CannonTrigger":
            // Being kinematic keeps gravity off while the racer sits at the Center child. The
            // isLaunching state stops Translate movement and makes Grounding and OffGround ignore
            // the racer until CannonFire sets isJumping.
            StopCoroutines();
			isInvincible = true;
			isFalling = true;
            rb2d.isKinematic = true;
			animState = AnimationState.isLaunching;
			transform.position = col.gameObject.transform.parent.Find("Center").position;
			transform.Find("_Normal").localScale = new Vector3(0.3f,0.3f,1f);
			transform.Find("_Normal").GetComponent<MeshRenderer>().material.shader = normalShader;
			StartCoroutine("Invincible");
            StartCoroutine("CannonFire", col.gameObject);
            break;

        default:
            break;
        }
		if (col.gameObject.tag.Equals ("Wall")) {
			isTouchingWall = true;
		}
    }

	public void OnTriggerExit2D(Collider2D col){
		if (col.gameObject.tag.Equals ("Wall")) {
			isTouchingWall = false;
		}
	}
	/// <summary>
	/// This fires on each physics step during overlap. For AI racers, a marker tagged AIJumpMust
	/// always causes a jump. Other AIJump markers roll 0 to 9 and jump on 4 to 9, a 60% chance per
	/// step, so staying inside longer raises the odds.
	/// </summary>
	public void OnTriggerStay2D(Collider2D col){
		if (animState.Equals (AnimationState.isDying))
		{
			return;
		}
		if (col.gameObject.tag.Equals ("Wall")) {
			isTouchingWall = true;
		}
		if (isAI)
		{
			if (col.gameObject.name.Equals ("AIJump")&&animState.Equals (AnimationState.isRunning))
			{
				if (col.tag.Equals ("AIJumpMust"))
				{
					animState = AnimationState.isJumping;
					StartCoroutine ("Jump");
				} else {
					int rd = Random.Range (0, 10);
					if(rd>3){
						animState = AnimationState.isJumping;
						StartCoroutine ("Jump");
					}
				}
			} 
			if (col.gameObject.name.Equals ("AIItem")&&animState.Equals (AnimationState.isRunning))
			{
				animState = AnimationState.isJumping;
				StartCoroutine ("Jump");
			} 
		}
	}

	/// <summary>
	/// The press time is recorded even while airborne so that Grounding can replay it on landing;
	/// the jump happens at once only while running and not finished.
	/// </summary>
	public void JumpBTN(){
		if (!isAI) {
			jumpCache = 0;
			if (!isFinished && animState.Equals (AnimationState.isRunning))
			{
				animState = AnimationState.isJumping;
				StartCoroutine ("Jump");
			}
		}
	}

	public void InputController(){
		if (isAI)
		{
			return;
		}
	}

}
