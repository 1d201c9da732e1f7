/*
 * Absorbs up to three suckable deadly obstacles instead of letting them kill the player. Each
 * suckable hit increments _timesUsed and plays a numbered activate animation. For the local player
 * the obstacle is reparented, spun and shrunk into the power-up, then hidden and kept in
 * _itemsInBuster. The third hit calls OnUsedUp, whose FinalRoutine throws the stored items out
 * with random forces, plays an explosion and then runs the base used-up handling.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Buster power up.  When you bust it creates a gust which sucks stuff in.
/// </summary>
public class BusterPowerUp : PowerUp
{
    [SerializeField]
    private AudioClip _explodeSound;
    [SerializeField]
    private LayerMask _whatIsGround;
    [SerializeField]
    private AnimationCurve _suckCurve;

    /// <summary>
    /// Counts suckable hits. Hits 1 to 3 are absorbed, and a fourth falls through to the player's
    /// default hit handling.
    /// </summary>
    private int _timesUsed = 0;

    // Holds the reference to the list of trashed gos
    List<GameObject> _itemsInBuster = new List<GameObject>();

    public override void OnStartGame()
    {
        _components.powerUpAnimator.Play("Buster/Start");
    }

    public override void OnHitObstacle(DeadlyObstacle obstacle)
    {
        // Obstacles that report they cannot be sucked are ignored entirely, so they cause no death
        // and no count.
        if (obstacle.BusterCanSuck())
        {
            _timesUsed += 1;

            if (_timesUsed < 4)
            {
                StartCoroutine(SuckRoutine(obstacle));

            }
            else
            {
                // Reached only if a suckable hit arrives after the third one, for example while
                // the explosion plays. The player takes the normal hit and the base used-up runs
                // without the explosion.
                _player.DefaultHitObstacle(obstacle);

                base.OnUsedUp();

            }

        }
    }

    public override void OnUsedUp()
    {
        StartCoroutine(FinalRoutine());
    }

    /// <summary>
    /// Returns the vertical gap between the transform and the first _whatIsGround collider straight
    /// below it, or infinity if nothing is below. The gap is measured to that collider's transform
    /// rather than to the hit point.
    /// </summary>
    float DistanceToGround(Transform transform)
    {
        RaycastHit2D ray = Physics2D.Raycast(new Vector2(transform.position.x, transform.position.y),
                                        new Vector2(0, -1), // Directly below the player
                                        Mathf.Infinity, _whatIsGround);
        if (ray)
        {
            return transform.position.y - ray.collider.transform.position.y;
        }
        else
        {
            return Mathf.Infinity;
        }
    }
  
    // Called when the item first impacts the goat
    // Plays the 'sucking in' animation and coroutines
    // a pull down to the goat's transform
    IEnumerator SuckRoutine(DeadlyObstacle obstacle)
    {
        if (_timesUsed == 1 && _player.OnUsedPowerUp != null)
            _player.OnUsedPowerUp(Type);

        SoundManager.Instance.Play(ActivateSound);

        _components.powerUpAnimator.Play("Buster/Activate/0" + _timesUsed);

        float timer = 0f;
        // Gives the clip length in seconds, so 12 frames at 24 fps gives 0.5. Advancing timer by
        // deltaTime / duration makes the loop below take about that long.
        float duration = _components.powerUpAnimator.CurrentClip.frames.Length / _components.powerUpAnimator.CurrentClip.fps;
        Debug.Log("Duration is : " + duration);
        
        if (_player.Type == PlayerType.Local) // needs to have no colliders on it(ghosts, people with coins, etc)
        {
            _itemsInBuster.Add(obstacle.gameObject);

            Transform suckedUp = obstacle.transform;

            suckedUp.parent = transform;

            Vector3 originalPosition = suckedUp.localPosition;
            Quaternion originalRotation = suckedUp.rotation;
            Vector3 originalScale = suckedUp.localScale;
            Vector3 smallScale = Vector3.one * .01f;

            while (timer < 1f)
            {
                suckedUp.localPosition = Vector3.Slerp(originalPosition, _components.powerUpTransform.localPosition, _suckCurve.Evaluate(timer));
                suckedUp.rotation = Quaternion.Euler(new Vector3(0f, 0f, _suckCurve.Evaluate(timer) * 365));
                suckedUp.localScale = Vector3.Lerp(originalScale, smallScale, _suckCurve.Evaluate(timer));

                timer += Time.deltaTime / duration;

                yield return null;
            }

            // The item stays parented and hidden until FinalRoutine shows and releases it. Scale
            // and rotation are restored so it reappears at its normal size.
            suckedUp.renderer.enabled = false;

            suckedUp.localScale = originalScale;
            suckedUp.rotation = originalRotation;
        }

        if (_timesUsed == 3)
            OnUsedUp();

        yield break;
    }

    IEnumerator FinalRoutine()
    {
        int[] xForceMin = {-250,800};
        int[] xForceMax = {-750,1500};
        int yForceMax = 1500;
        int yForceMin = 750;

        foreach (GameObject go in _itemsInBuster)
        {
            if (go != null)
            {
                go.renderer.enabled = true;
                go.collider2D.enabled = false;
                go.transform.parent = null;

                Rigidbody2D rig = go.AddComponent<Rigidbody2D>();

                if (rig != null)
                {
                    rig.gravityScale = 6;
                    rig.fixedAngle = false;
                    int rand = UnityEngine.Random.Range(0, 2);
                    // rand picks one of two horizontal force ranges, between -250 and -750 or
                    // between 800 and 1500. The upward force lies between 750 and 1500.
                    rig.AddForce(new Vector2(UnityEngine.Random.Range(xForceMin[rand], xForceMax[rand]), UnityEngine.Random.Range(yForceMin, yForceMax)));
                    rig.AddTorque(UnityEngine.Random.Range(-1000f, 1000f));
                }
            }
        }

        _components.powerUpAnimator.Play("Explosion");

        SoundManager.Instance.Play(_explodeSound);

        while (_components.powerUpAnimator.IsPlaying("Explosion"))
            yield return null;

        // Calls the base version so that the override, which would start FinalRoutine again, is
        // skipped.
        base.OnUsedUp();
    }
}
