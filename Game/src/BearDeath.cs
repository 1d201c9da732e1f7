using UnityEngine;
using System.Collections;

public class BearDeath : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve _deathVibrateProfile;

	[SerializeField]
	private tk2dSpriteAnimation _jungleAnimationLibrary;
	[SerializeField]
	private tk2dSpriteAnimation _wilAnimationLibrary;
	[SerializeField]
	private tk2dSpriteAnimation _wilJungleAnimationLibrary;

	[SerializeField]
	private CachedComponents _cachedComponents;

	[SerializeField]
	private AudioClip[] _landOnBack;

	[SerializeField]
	private LayerMask _whatIsGround;	

	private Transform _transform;

	private bool _grounded = true;

	private void Awake()
	{
		_transform = transform;
	}

	private IEnumerator BodyShake(float shakeTimer)
	{
		while(shakeTimer > 0f)
		{
			// Dividing by 0.5 makes the shake run twice as fast, so a start value of 1 lasts about
			// 0.5 seconds and the profile curve is read from 1 down to 0.
			shakeTimer -= Time.deltaTime / .5f;
			Vector3 vibrateOffset = Vector3.zero;
			// Each frame the offset has a random direction and a random size between zero and the
			// curve's current value.
			float magnitude = _deathVibrateProfile.Evaluate(shakeTimer) * Random.value;
			float angle = Random.value * Mathf.PI * 2f;
			vibrateOffset.x += Mathf.Cos(angle) * magnitude;
			vibrateOffset.y += Mathf.Sin(angle) * magnitude;
			_cachedComponents.powerUpTransform.localPosition = vibrateOffset;
			yield return null;
		}
	}

	public void WilDeath(DeathInfo[] deathInfos, Movement movement, Enums.PlayerSkinType skin, DeathType death = DeathType.None, DeadlyObstacle killer = null)
	{
		DeathInfo info = GetDeathInfo(deathInfos, movement, death, killer);

		// If no entry matches the resolved type, the death causes no sound, movement or animation.
		if(info == null || info.Type == DeathType.None) return;

		PlayDeathSounds(info, killer);

		if(info.ShakePlayer)
		{
			StartCoroutine(BodyShake(1f));
		}

		// The body is placed first, velocities are set next, and any force is then added on top of
		// those velocities.
		SetPosition(info, movement, killer);
		
		StopPlayer(info, killer);

		SetAnimation(info, killer, skin);

		HandlePhysics(info);

		// disable colliders
		if(killer != null && killer.Right != null)
		{
			// Turning off both colliders stops the obstacle and its award from reporting more
			// contacts.
			killer.Right.collider2D.enabled = false;
			killer.Right.PAward.collider2D.enabled = false;
		}
	}

	/// <summary>
	/// Determines the type of the death.  The original type may not be the final type because if the Kill[xxx] is a general case we may override it if we need to.
	/// </summary>
	/// <param name="death">Death.</param>
	/// <param name="killer">Killer.</param>
	/// <param name="movement">Movement.</param>
	private DeathType DetermineDeathType(DeathType death, DeadlyObstacle killer, Movement movement)
	{
		Debug.Log("Original death type is " + death.ToString());
		if(death == DeathType.None) return DeathType.None;

		switch(death)
		{
		case DeathType.KillStop:
			// Above 0.75 counts as airborne. With no ground below, the distance is infinity, which
			// also counts as airborne.
			return (DistanceToGround() > .75f ? DeathType.KillStopInAir : DeathType.KillStop);
		case DeathType.KillCeiling:
			return DeathType.KillCeiling;
		case DeathType.KillFloor:
			// Check if a KillFloor should turn into a KillGrass
			return (movement.CurrentYDirection == Enums.YDirection.Constant || DistanceToGround() <= .5f && movement.CurrentYDirection == Enums.YDirection.MaintainVelocity ? DeathType.KillGrass : DeathType.KillSneakyGround);
		case DeathType.KillLeft:
		case DeathType.KillNightFloor:
		case DeathType.KillNightCeiling:
		case DeathType.KillNightDoubleRight:
		case DeathType.KillNightDoubleLeft:
			// For these types the obstacle supplies the final type, so killer must not be null
			// here.
			return killer.ObstacleDeathType;
		}
		
		return death;
	}

	/// <summary>
	/// Gets the death info.
	/// </summary>
	/// <returns>The death info.</returns>
	/// <param name="deathInfos">Death infos.</param>
	/// <param name="movement">Movement.</param>
	/// <param name="type">Type.</param>
	/// <param name="killer">Killer.</param>
	private DeathInfo GetDeathInfo(DeathInfo[] deathInfos, Movement movement, DeathType type, DeadlyObstacle killer)
	{
		DeathType damagedDeathType = DetermineDeathType(type, killer, movement);
		
		foreach(DeathInfo info in deathInfos)
		{
			// The first entry with a matching type wins, and later duplicates are ignored.
			if(info.Type == damagedDeathType) return info;
		}

		return null;
	}

	private void PlayDeathSounds(DeathInfo info, DeadlyObstacle killer)
	{
		if(EventManager.PlayDeathSound != null)
			EventManager.PlayDeathSound(info.Type);
	}

	private void SetPosition(DeathInfo info, Movement movement, DeadlyObstacle killer)
	{
		// If there's a killer attached then align the bear to the killer position (ie going into the jaws)
		if(killer != null)
		{
			AlignWilToDeath(killer.transform.position, info.Offset);
		}
		// Otherwise the bear isn't colliding directly with the obstacle, so keep it where it was in the last frame.
		else
		{
			_transform.position = movement.LastPosition;
		}
	}

	private void StopPlayer(DeathInfo info, DeadlyObstacle killer)
	{
		// This is assigned on every death, so it can also clear an earlier kinematic state.
		_cachedComponents.rigidbody.isKinematic = info.BecomeKinematic;
		if(info.SetVelocity) _cachedComponents.rigidbody.velocity = info.Velocity;
		if(info.SetAngularVelocity) _cachedComponents.rigidbody.angularVelocity = info.AngularVelocity;
	}

	private void SetAnimation(DeathInfo info, DeadlyObstacle killer, Enums.PlayerSkinType skin)
	{
		// Wil
		if(skin == Enums.PlayerSkinType.Wil)
		{
			// Jungle
			if(UnlockManager.Instance.CurrentLevelSkin == Enums.LevelSkinType.Jungle)
			{
				_cachedComponents.goatAnimator.Library = _wilJungleAnimationLibrary;
			}
			else
			{
				_cachedComponents.goatAnimator.Library = _wilAnimationLibrary;	
			}
		}
		// Jungle Bear
		else
		{
			// A non-Wil skin outside the jungle keeps whatever library the animator already has.
			if(UnlockManager.Instance.CurrentLevelSkin == Enums.LevelSkinType.Jungle)
			{
				_cachedComponents.goatAnimator.Library = _jungleAnimationLibrary;
			}
		}
		// For nighttime skins the death animation occurs on the killer prefab due to layering issues.
		_cachedComponents.goatAnimator.Play(info.AnimationName);

		switch(info.Type)
		{
		case DeathType.KillNightFloor:
		case DeathType.KillNightCeiling:
		case DeathType.KillNightDoubleRight:
		case DeathType.KillNightDoubleLeft:
			// Night types play their death animation on the killer, so killer must not be null.
			killer.PlayDeathAnimation(false);
			break;
		}
	}

	private void HandlePhysics(DeathInfo info)
	{
		if(info.ApplyForce)
		{
			Debug.Log("Adding this force" + info.Force);
			_cachedComponents.rigidbody.AddForce(info.Force);
		}

		if(info.WaitForGround)
		{
			StartCoroutine(WaitForGround());
		}
	}

	/// <summary>
	/// Aligns Wil to death.
	/// </summary>
	/// <param name="colliderPosition">Collider position.</param>
	/// <param name="offset">Offset.</param>
	private void AlignWilToDeath(Vector3 colliderPosition, Vector3 offset)
	{
		Vector3 position = _transform.position;
		position.x = colliderPosition.x + offset.x;
		position.y = colliderPosition.y + offset.y;
		// Only z goes through the flip scale. x and y were already set from the unscaled offset.
		offset = Vector3.Scale(offset, CameraRunnerScript.Instance.ControlForZFlip);
		position.z = colliderPosition.z + offset.z;

		_transform.position = position;
	}

	/// <summary>
	/// Waits for the bear to touch the ground before performing a squish animation. If it's already touching the ground, keep going until it isn't then wait until it is.
	/// </summary>
	private IEnumerator WaitForGround()
	{
		// So we don't get stuck in the coroutine, have a maximum wait timer
		float waitCounter = 2.5f;

		// If we're grounded, keep waiting until we aren't
		if(_grounded)
		{
			// Both waiting phases share one 2.5 second budget. If it runs out, the landing
			// animation and sounds are skipped.
			while(_grounded)
			{
				waitCounter -= Time.deltaTime;
				// Exit if the wait timer is up
				if(waitCounter < 0)
					yield break;

				yield return null;
			}
		}

		while(!_grounded)
		{
			waitCounter -= Time.deltaTime;
			// Exit if the wait timer is up
			if(waitCounter < 0)
				yield break;
			
			yield return null;
		}

		_cachedComponents.goatAnimator.Play("Land");
		StartCoroutine(PlayPausePlay(_landOnBack, 0.1f));
	}

	/// <summary>
	/// When the currentAnimation has finished playing it will play the nextAnimation and the specified sound.
	/// </summary>
	private IEnumerator PlayAfterAnimationEnd(string currentAnimation, string nextAnimation, tk2dSpriteAnimator anim)
	{
		while(anim.IsPlaying(currentAnimation))
			yield return null;

		StartCoroutine(PlayPausePlay(_landOnBack, 0.1f));
		anim.Play(nextAnimation);
	}

	private IEnumerator PlayPausePlay(AudioClip[] clips, float pause = 0f)
	{
		foreach(AudioClip clip in clips)
		{
			SoundManager.Instance.Play(clip, false);
			// The pause also follows the last clip. An empty array plays nothing.
			yield return new WaitForSeconds(pause);
		}
	}

	private float DistanceToGround()
	{
		RaycastHit2D hit = Physics2D.Raycast(new Vector2(_transform.position.x, _transform.position.y), new Vector2(0, -1), Mathf.Infinity, _whatIsGround);

		if(hit)
		{
			// This measures down to the hit collider's transform origin, not to the ray's hit
			// point.
			return _transform.position.y - hit.collider.transform.position.y;
		}

		return Mathf.Infinity;
	}
}
