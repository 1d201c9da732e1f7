/*
 * Gives a tk2d sprite squash-and-stretch each frame from the jump state of one of three sources.
 * Guide is used when isGuide is set, otherwise playerController if assigned, otherwise
 * playerAIController. While the source is jumping and rising, height stretches along a curve
 * driven by vertical speed, and width is set to the inverse to keep the area constant. On the
 * first frame out of the jump, a squash timer starts and the sprite flattens until the timer runs
 * out. All three branches share _wasOnGround and _squashTimer and run the same logic.
 */
using UnityEngine;

public class PlayerStretcher : MonoBehaviour {
	
	public bool isGuide;
	public GameObject player;
	public PlayerController playerController;
	public PlayerAIController playerAIController;
	public Guide guide;

	
	[SerializeField]
	private tk2dSprite _sprite;
	
	[SerializeField]
	private AnimationCurve _jumpStretching = AnimationCurve.Linear(0f, 1f, 20f, 1.5f);
	[SerializeField]
	private float _landSquashDuration = 0.3333f;
	[SerializeField]
	private AnimationCurve _landSquashing = AnimationCurve.Linear(0f, 1f, 1f, 1.5f);
	private float _squashTimer = 0f;
	/// <summary>
	/// Remembers whether the previous frame was out of the jump, so landing is detected only on the
	/// transition.
	/// </summary>
	private bool _wasOnGround = true;

	// Update is called once per frame
	void Update () 
	{
		if (!isGuide) 
		{
			if(playerController != null) 
			{
				// The scale is reset every frame, so falling, idle and finished squashes all draw
				// at 1.
				Vector3 scale = new Vector3 (1f, 1f, 1f);
				
				if (playerController.animState.Equals (PlayerController.AnimationState.isJumping)) {
					_wasOnGround = false;
					float velocityY = player.GetComponent<Rigidbody2D> ().velocity.y;

					if (velocityY > 0f) {
						// Example on the default curve: a velocity of 10.2 evaluates at 10, giving
						// y = 1.25 and x = 1 / 1.25 = 0.8.
						float yAxis = _jumpStretching.Evaluate (velocityY - 0.2f);
						scale.y = yAxis;
						scale.x = (1f / yAxis);
					}
				} else {
					if (!_wasOnGround) {
						// The timer starts at 0.5, so the squash begins mid-curve: x = 1.25 and y
						// = 0.8 by default. It drops by about 3 per second with a duration of
						// 0.3333, so it reaches zero in about 0.17 s.
						_squashTimer = 0.5f;
					}
					_wasOnGround = true;
					
					if (_squashTimer > 0f) {
						float xAxis = _landSquashing.Evaluate (_squashTimer);
						scale.x = xAxis;
						scale.y = (1f / xAxis);
					}
					
					// This keeps running on every grounded frame and goes negative; only the sign
					// is checked above.
					_squashTimer -= (Time.deltaTime / _landSquashDuration);
				}
				
				_sprite.scale = scale;
			}
			else
			{
				Vector3 scale = new Vector3 (1f, 1f, 1f);
				
				if (playerAIController.animState.Equals (PlayerAIController.AnimationState.isJumping)) {
					_wasOnGround = false;
					float velocityY = player.GetComponent<Rigidbody2D> ().velocity.y;
					
					if (velocityY > 0f) {
						float yAxis = _jumpStretching.Evaluate (velocityY - 0.2f);
						scale.y = yAxis;
						scale.x = (1f / yAxis);
					}
				} else {
					if (!_wasOnGround) {
						_squashTimer = 0.5f;
					}
					_wasOnGround = true;
					
					if (_squashTimer > 0f) {
						float xAxis = _landSquashing.Evaluate (_squashTimer);
						scale.x = xAxis;
						scale.y = (1f / xAxis);
					}
					
					_squashTimer -= (Time.deltaTime / _landSquashDuration);
				}
				
				_sprite.scale = scale;
			}
		}
		else
		{
			Vector3 scale = new Vector3 (1f, 1f, 1f);
			
			if (guide.animState.Equals (Guide.AnimationState.isJumping)) {
				_wasOnGround = false;
				// Even for a guide, the speed comes from the Rigidbody2D on the assigned player
				// object.
				float velocityY = player.GetComponent<Rigidbody2D> ().velocity.y;
				
				if (velocityY > 0f) {
					float yAxis = _jumpStretching.Evaluate (velocityY - 0.2f);
					scale.y = yAxis;
					scale.x = (1f / yAxis);
				}
			} else {
				if (!_wasOnGround) {
					_squashTimer = 0.5f;
				}
				_wasOnGround = true;
				
				if (_squashTimer > 0f) {
					float xAxis = _landSquashing.Evaluate (_squashTimer);
					scale.x = xAxis;
					scale.y = (1f / xAxis);
				}
				
				_squashTimer -= (Time.deltaTime / _landSquashDuration);
			}
			
			_sprite.scale = scale;
		}

	}
}
