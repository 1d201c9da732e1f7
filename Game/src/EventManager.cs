using System;
using UnityEngine;

/// <summary>
/// The runner's game events. They are plain static delegates, so any class may raise one: raisers check for
/// null unless a subscriber always exists in the game scene.
/// </summary>
public static class EventManager
{
	/// <summary>A run starts (Interface: the state turns InSession).</summary>
	public static Action OnStartGame;
	/// <summary>The first run starts as the jump tutorial (Interface: the state turns JumpTutorial).</summary>
	public static Action OnStartJumpTutorial;
	/// <summary>The tutorial's tap is done; the runner jumps and plays on.</summary>
	public static Action OnEndJumpTutorial;
	public static Action<DeathInfo> OnLocalPlayerDeath;
	/// <summary>A bear dies in the runner's place.</summary>
	public static Action<DeathType> PlayDeathSound;
	public static Action<Enums.LevelSkinType> OnLevelSkinChange;
	public static Action<Enums.PlayerSkinType, Enums.LevelSkinType> OnPlayerSkinChange;
	/// <summary>The runner cleared an obstacle while rising.</summary>
	public static Action OnCloseCall;
	public static Action<PointComboLevel, DeadlyObstacle> OnJumpOverSpike;
	public static Action OnCatchFire;
	public static Action<UIButtonType> OnUIButtonClicked;
	/// <summary>The submit-run tutorial moves on to the given object and buttons.</summary>
	public static Action<GameObject, UIButton[], GameObject> OnAdvanceSubmitTutorial;
	public static Action OnEndSubmitTutorial;
}
