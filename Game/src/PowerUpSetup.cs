using System;
using UnityEngine;

[Serializable]
public class PowerUpSetup
{
    // The name of the power-up, primarily used as an in code description
    public string Description;

    // Power Up Type
    public Enums.PowerUpType Type;

    // The event handler associated with the PowerUp
    public GameObject PowerUpEventHandler;

    // The sprite collection to swap out to
    public tk2dSpriteCollectionData SpriteCollection;

    // The sprite in the sprite collection to use
    public string SpriteName;

    // Animation to play for the goat
    public string PowerUpAnimation;

    // Idle animation
    public string GoatIdleAnimation;

    // Run animation
    public string GoatRunAnimation;

    // Jump animation
    public string GoatJumpAnimation;

    // Transform to place the power up
    public Transform PowerUpTransform;

    public Transform GoatTransform;

    // Particle Effect that plays when we get the power up
    public GameObject OnEquipEffect;

    // Initiate the sprite and event handler for the powerup
    public void Init(Player player, Transform powerUp, Transform goat, ref GameObject currentPowerUp, tk2dSpriteAnimation animationLibrary)
    {
        // The None setup hides the power-up sprite but still runs the rest, resetting animations
        // and transforms.
        if (Type == Enums.PowerUpType.None)
            powerUp.renderer.enabled = false;
        else
            powerUp.renderer.enabled = true;

        // delete current power up event handler before adding new one
        if (Interface.Instance.CurrentGameState == Enums.GameState.Running || Interface.Instance.CurrentGameState == Enums.GameState.ShoppingTutorial)
        {
            if (currentPowerUp != null)
                UnityEngine.Object.Destroy(currentPowerUp);
        }

        // Parenting and Init follow instantiation, so the handler hooks into the player before any
        // sprite or animation changes.
        currentPowerUp = GameObject.Instantiate(PowerUpEventHandler);
        var powerUpScript = currentPowerUp.GetComponent<PowerUp>();
        powerUpScript.transform.parent = powerUp;
        powerUpScript.Init(player);

        // Reset the power up sprite
        if (SpriteCollection != null)
        {
            powerUp.GetComponent<tk2dSprite>().SetSprite(SpriteCollection, SpriteName);
        }

        else if (animationLibrary != null && Type != Enums.PowerUpType.None)
        {
            tk2dSpriteAnimator anim = powerUp.GetComponent<tk2dSpriteAnimator>();
            anim.Library = animationLibrary;
            anim.StopAndResetFrame();
            anim.Play(PowerUpAnimation);
        }

        // The idle animation is forced only while the player is idle; in other states the run and
        // jump names take effect on their next play.
        if (GoatIdleAnimation != null && player.CurrentPlayerState == Enums.PlayerState.Idle)
        {
            tk2dSpriteAnimator anim = goat.GetComponent<tk2dSpriteAnimator>();
            anim.StopAndResetFrame();
            anim.Play(GoatIdleAnimation);
        }

        if (GoatJumpAnimation != null)
            player.JumpAnimation = GoatJumpAnimation;

        if (GoatRunAnimation != null)
            player.RunAnimation = GoatRunAnimation;

        if (OnEquipEffect != null)
        {
            GameObject particleEffect = GameObject.Instantiate(OnEquipEffect);
            // The effect is offset along z by the camera's flip control so it draws on the correct
            // side of the runner.
            particleEffect.transform.position = new Vector3(goat.position.x, goat.position.y, goat.position.z - CameraRunnerScript.Instance.ControlForZFlip.z);
            particleEffect.GetComponent<ParticleSystem>().Play();
        }

        // Do a bit of power up/goat transform
        if (PowerUpTransform != null)
        {
            // Scaling by ControlForZFlip mirrors the configured offset when the camera is flipped;
            // the goat offset below is not mirrored.
            powerUp.localPosition = Vector3.Scale(PowerUpTransform.position, CameraRunnerScript.Instance.ControlForZFlip);
            powerUp.localRotation = PowerUpTransform.rotation;
            powerUp.localScale = PowerUpTransform.localScale;
        }
        else
        {
            // With no template the transforms go back to identity so a previous power-up's offset
            // doesn't linger.
            powerUp.localPosition = Vector3.zero;
            powerUp.localRotation = Quaternion.Euler(Vector3.zero);
            powerUp.localScale = Vector3.one;
        }

        if (GoatTransform != null)
        {
            goat.localPosition = GoatTransform.position;
            goat.localRotation = GoatTransform.rotation;
            goat.localScale = GoatTransform.localScale;
        }
        else
        {
            goat.localPosition = Vector3.zero;
            goat.localRotation = Quaternion.Euler(Vector3.zero);
            goat.localScale = Vector3.one;
        }
    }
}
