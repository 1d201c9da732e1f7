using UnityEngine;

/// <summary>
/// The runner curled up in a ball (after a continue, or when the bear takes a hit): StartJump bounces it up, and
/// while it is in the ball an obstacle, a fall or a wall bounces it again instead of killing it. It is used up
/// when it lands.
/// </summary>
public class PowerBallPowerUp : PowerUp
{
	[SerializeField]
	private string _ballAnimation = "PowerBall/Jump";

	private bool _launched;

	/// <summary>Throws the ball up at the runner's jump speed.</summary>
	public void StartJump()
	{
		Movement move = _player.CurrentMovement;
		Rigidbody2D body = _components.rigidbody;

		move.Grounded = false;
		move.Jumping = true;
		body.velocity = new Vector2(move.MoveSpeed, move.JumpSpeed);
		if (_components.powerUpAnimator != null) _components.powerUpAnimator.Play(_ballAnimation);
		if (ActivateSound != null) SoundManager.Instance.Play(ActivateSound);
		_launched = true;
		// The landing is taken from the player's own event: a tap buffered for that step jumps again before the
		// next FixedUpdate could see the runner grounded.
		_player.OnBecameGrounded -= Landed;
		_player.OnBecameGrounded += Landed;
	}

	public override void OnHitObstacle(DeadlyObstacle obstacle)
	{
		StartJump();
	}

	public override void OnFall()
	{
		StartJump();
	}

	public override void OnStuck()
	{
		StartJump();
	}

	private void Landed()
	{
		if (!_launched || _components.rigidbody.velocity.y > 0f) return;
		_launched = false;
		_player.OnBecameGrounded -= Landed;
		OnUsedUp(true);
	}

	private void OnDestroy()
	{
		if (_player != null) _player.OnBecameGrounded -= Landed;
	}
}
