/*
 * Kills the player on contact as a floor spike, ceiling spike or missile, and records what killed
 * them. At night it swaps to animated night sprites. SetupSkin reskins the obstacle from a
 * LevelSpawnInfo. When the moon is out, floor spikes raycast sideways for neighbours and sort
 * themselves into pairs: a hidden DoubleLeft half with a visible DoubleRight partner, plus Single
 * leftovers. Middle and right-end spikes wait at least a frame and then take their left
 * neighbour's result, so the pairing runs from left to right along a row. OnTriggerEnter2D,
 * KillObstacle and PlayDeathAnimation then act on the night type and death type, which are kept in
 * the shared ObstacleInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Enums;

public class DeadlyObstacle : MonoBehaviour
{
    // Serialized
    [SerializeField] DeathType _deathType;
    /// <summary>
    /// Prefab that DetachHead instantiates; it is given a night trash sprite that matches this
    /// obstacle's Night type.
    /// </summary>
    [SerializeField] GameObject _doubleRightTrash;
    /// <summary>
    /// Child object holding the point trigger. It is switched off when this obstacle kills or is
    /// killed, and deactivated for the first spike on the ExplosionBay skin.
    /// </summary>
    [SerializeField] GameObject _pointCollider;
    /// <summary>
    /// Activated at night with the "Night/Overlay" sprite from the spike's own collection;
    /// BusterCanSuck hides it again.
    /// </summary>
    [SerializeField] GameObject _overlay;
    /// <summary>
    /// Only when this is set does SetupSkin show or hide the obstacle depending on the level skin.
    /// </summary>
    [SerializeField] bool _firstSpike;

    /// <summary>Reference between DeathType and their associated string</summary>
    private Dictionary<DeathType, string> _deathDict = new Dictionary<DeathType, string>()
    {
        {DeathType.KillFloor,               "Spike_Floor"},
        {DeathType.KillCeiling,             "Spike_Ceiling"},
        {DeathType.KillLeft,                "Spike_Side"},
        {DeathType.KillNightFloor,          "Zombie_Arm_Floor"},
        {DeathType.KillNightCeiling,        "Zombie_Arm_Ceiling"},
        {DeathType.KillNightDoubleRight,    "Zombie_Torso"},
        {DeathType.Missile,                 "Missile"},
        {DeathType.KillNightDoubleLeft,     "Zombie_Torso_Invisible_Half"}
    };

    /// <summary>layers for spikes</summary>
    private LayerMask _spikes;
    /// <summary>for caching this.transform</summary>
    private Transform _transform;
    /// <summary>tells you where the night model is in a group of non-full spikes</summary>
    private SpikeClusterPosition _clusterPosition;
    /// <summary>for caching on sprite</summary>
    private tk2dSprite _sprite;
    /// <summary>for caching night spike animation</summary>
    private tk2dSpriteAnimator _anim;
    
    /// <summary>the spike or spike cluster to the left</summary>
    private DeadlyObstacle _left;
    /// <summary>the spike or spike cluster to the right</summary>
    private DeadlyObstacle _right;
    /// <summary>for awarding points to the player</summary>
    private PointAwarder _pAward;
    /// <summary>color assigned to spike when player awarded with point</summary>
    private Color _spikeColor;

    /// <summary>For returning all spike info to GameLevel</summary>
    private ObstacleInfo _obstacleInfo = new ObstacleInfo();

    /// <summary>For determining sprite when night time</summary>
    private LevelSpawnInfo _spawnInfo;

    /// <summary>Definition of upwards force</summary>
    private float minYForce = 1200f;
    /// <summary>Definition of leftwards force</summary>
    private float minXForce = 50f;
    /// <summary>Definition of rightwards force</summary>
    private float maxXForce = 75f;
    /// <summary>Definition of upwards force</summary>
    private float maxYForce = 1500f;
    /// <summary>for when ghost player dies before player, reference is needed</summary>
    private GhostPlayer _killedGhost;

    /// <summary>
    /// Read by the right-hand neighbour in WhoAreMyNeighbours, which runs at least one frame after
    /// this spike's DetermineSprite has set it.
    /// </summary>
    public SpikeClusterPosition ClusterPosition
    {
        get
        {
            return _clusterPosition;
        }
    }

    /// <summary>
    /// WaitForNeighborZType in the right-hand neighbour polls this every frame until it stops being
    /// NA.
    /// </summary>
    public NightType Night
    {
        get
        {
            return _obstacleInfo.Night;
        }
    }
    public tk2dSprite ObstacleSprite
    {
        get
        {
            return _sprite;
        }
        set
        {
            _sprite = value;
        }
    }
    public tk2dSpriteAnimator Anim
    {
        get
        {
            return _anim;
        }
        set
        {
            _anim = value;
        }
    }
    public PointAwarder PAward
    {
        get
        {
            return _pAward;
        }
    }
    public Transform ObstacleTransform
    {
        get
        {
           return _transform;
        }
    }
    /// <summary>
    /// Comes from ObstacleInfo, so after night conversion it gives the night death type (for
    /// example KillNightFloor) rather than the serialized _deathType.
    /// </summary>
    public DeathType ObstacleDeathType
    {
        get
        {
            return _obstacleInfo.Death;
        }
    }
    public bool FirstSpike
    {
        get
        {
            return _firstSpike;
        }
    }
    public DeadlyObstacle Right
    {
        get
        {
            return _right;
        }
        set
        {
            _right = value;
        }
    }
    /// <summary>
    /// SpikeToNightSprite changes this same instance in place, so any holder of it sees the night
    /// type and death type once they are assigned.
    /// </summary>
    public ObstacleInfo Info
    {
        get
        {
            return _obstacleInfo;
        }
    }

    #region monobehaviour functions

    private void Awake()
    {
        _transform = transform;
        _pAward = GetComponentInChildren<PointAwarder>();
        _anim = GetComponent<tk2dSpriteAnimator>();
        // Builds a one-bit mask from the "Spikes" layer index for the CloseSpike raycasts; a layer
        // index of 9, for example, gives 1 << 9 = 512.
        _spikes |= 1 << LayerMask.NameToLayer("Spikes");
        _sprite = GetComponent<tk2dSprite>();

        // Fills ObstacleInfo from the cached components here, before SetupSkin or any night
        // conversion changes Death and Night.
        _obstacleInfo.Death = _deathType;
        _obstacleInfo.PointAward = _pAward;
        _obstacleInfo.Animator = _anim;
        _obstacleInfo.Sprite = _sprite;
        _obstacleInfo.Trans = _transform;
    }

    public void SetupSkin(LevelSpawnInfo spawnInfo)
    {
        // On the ExplosionBay skin the first spike is hidden, has no collision or point trigger,
        // and returns before reskinning; on any other skin all three are switched back on.
        if (_firstSpike)
        {
            if (spawnInfo.CurrentSkin == LevelSkinType.ExplosionBay)
            {
                renderer.enabled = false;
                collider2D.enabled = false;
                _pointCollider.SetActive(false);
                return;
            }
            else
            {
                renderer.enabled = true;
                collider2D.enabled = true;
                _pointCollider.SetActive(true);
            }
        }

        // Kept so DetachHead can take trash sprites from the level's collection later; SetupSkin
        // must have run before DetachHead is called.
        _spawnInfo = spawnInfo;
        string id;

        if(_sprite != null && spawnInfo.SpriteCollection != null)
        {
            // Keeps the current sprite name and looks it up in the level's collection, so every
            // collection needs a sprite with the same name.
            id = _sprite.CurrentSprite.name;
            _sprite.SetSprite(spawnInfo.SpriteCollection, id);
        }

        if(_anim != null && spawnInfo.SpriteCollection != null)
        {
            _anim.Library = spawnInfo.Library;
            // Replays the clip that was playing, looked up by name in the newly assigned library.
            if(_anim.CurrentClip != null)
            {
                id = _anim.CurrentClip.name;
                _anim.Play(id);
            }
        }

        if(spawnInfo.MoonIsOut)
        {
            BecomeNightSprites();
        }
    }

    private void BecomeNightSprites()
    {
        // Only floor spikes, ceiling spikes and missiles change at night; every other death type
        // keeps its day sprite.
        if(_deathType == DeathType.KillFloor ||
            _deathType == DeathType.KillCeiling ||
            _deathType == DeathType.Missile)
        {
            if(_deathType == DeathType.KillCeiling)
            {
                // Ceiling spikes are never clustered; each one becomes a Single night spike
                // straight away.
                _obstacleInfo.Night = NightType.Single;
                SpikeToNightSprite(_obstacleInfo, "Night/Spike/Idle");
            }
            else if(_deathType == DeathType.Missile)
            {
                // Missiles keep their death type and ObstacleInfo.Night; only the idle clip
                // changes.
                _anim.Play("Night/Spike/Idle");
            }
            else
            {
                // Floor spikes have to find their neighbours before their night type can be
                // chosen.
                DetermineSprite();
            }
        }

    }

    /// <summary>
    /// Sets the night obstacle type, death type and sprite that go with obstacle.Night. Single,
    /// DoubleRight and DoubleLeft are handled; any other value changes none of these but still
    /// reaches the overlay and idle steps below.
    /// </summary>
    private void SpikeToNightSprite(ObstacleInfo obstacle, string idleAnimation)
    {
        switch(obstacle.Night)
        {
            case (NightType.Single):
                {
                    // Both floor and ceiling singles get ObstacleType.NightSpikeFloor; only the
                    // death type tells them apart.
                    obstacle.Obstacle = ObstacleType.NightSpikeFloor;
                    obstacle.Death = _deathType == DeathType.KillFloor ? DeathType.KillNightFloor : DeathType.KillNightCeiling;
                    _sprite.SetSprite("Night/Spike/01");
                }
                break;
                
            case (NightType.DoubleRight):
                {
                    obstacle.Obstacle = ObstacleType.NightDoubleRight;
                    obstacle.Death = DeathType.KillNightDoubleRight;
                    _sprite.SetSprite("Night/DoubleRight/01");
                }
                break;

            case (NightType.DoubleLeft):
                {
                    obstacle.Obstacle = ObstacleType.NightDoubleLeft;
                    obstacle.Death = DeathType.KillNightDoubleLeft;
                    // A DoubleLeft half is invisible and returns before the overlay and idle
                    // animation; its DoubleRight partner draws the pair, and PlayDeathAnimation
                    // plays this half's clips on _right.
                    renderer.enabled = false;
                    return;
                }
        }
        _sprite.color = Color.white;
        _overlay.SetActive(true);
        _overlay.GetComponent<tk2dSprite>().SetSprite(_sprite.Collection, "Night/Overlay");
        Vector3 position = transform.localPosition;
        // Only the local z changes, to -0.1; x and y are kept.
        transform.localPosition = new Vector3(position.x, position.y, -0.1f);
        // Delays the idle clip by a random 0–1 second so neighbouring night spikes don't animate
        // in step.
        StartCoroutine(OffsetAndPlayIdleAnimation(Random.value, idleAnimation));
    }

    /// <summary>
    /// Works out where the spike sits in its cluster from the neighbours on each side. A spike with
    /// no right neighbour decides at once (Single, or DoubleLeft for a left end); the others defer.
    /// For example, in a row A B C, A is LeftEnd and becomes DoubleLeft, B sees a LeftEnd and
    /// becomes DoubleRight, and C waits for B and becomes Single. In a row of four, C becomes
    /// DoubleLeft and D becomes DoubleRight.
    /// </summary>
    private void DetermineSprite()
    {
        // look at left
        _left = CloseSpike(-Vector2.right);

        // look at right
        _right = CloseSpike(Vector2.right);

        if (_left == null && _right == null)
        {
            _clusterPosition = SpikeClusterPosition.Alone;
            _obstacleInfo.Night = NightType.Single;
            SpikeToNightSprite(_obstacleInfo, "Night/Spike/Idle");

        }
        else if (_left == null && _right != null)
        {
            _clusterPosition = SpikeClusterPosition.LeftEnd;
            _obstacleInfo.Night = NightType.DoubleLeft;
            SpikeToNightSprite(_obstacleInfo, string.Empty);

        }
        else if (_left != null && _right != null)
        {
            _clusterPosition = SpikeClusterPosition.Middle;
            StartCoroutine(WhoAreMyNeighbours());

        }
        else if(_left != null && _right == null)
        {
            _clusterPosition = SpikeClusterPosition.RightEnd;
            StartCoroutine(WhoAreMyNeighbours());
        }
    }

    /// <summary>
    /// The one-frame wait gives every spike in the row the chance to run DetermineSprite and set
    /// ClusterPosition before it is read here.
    /// </summary>
    private IEnumerator WhoAreMyNeighbours()
    {
        yield return null;

        // Middle and right-end spikes follow the same rule: next to a LeftEnd they close a pair as
        // DoubleRight; next to a Middle they must wait for that neighbour's night type.
        if (_clusterPosition == SpikeClusterPosition.Middle)
        {
            if (_left.ClusterPosition == SpikeClusterPosition.LeftEnd)
            {
                _obstacleInfo.Night = NightType.DoubleRight;
                SpikeToNightSprite(_obstacleInfo, "Night/DoubleRight/Idle");
            }

            else if (_left.ClusterPosition == SpikeClusterPosition.Middle)
            {
                StartCoroutine(WaitForNeighborZType());
            }
        }
        else if(_clusterPosition == SpikeClusterPosition.RightEnd)
        {
            if (_left.ClusterPosition == SpikeClusterPosition.LeftEnd)
            {
                _obstacleInfo.Night = NightType.DoubleRight;
                SpikeToNightSprite(_obstacleInfo, "Night/DoubleRight/Idle");
            }

            else if (_left.ClusterPosition == SpikeClusterPosition.Middle)
            {
                StartCoroutine(WaitForNeighborZType());
            }
        }
    }

    /// <summary>
    /// Polls every frame until the left neighbour has a night type. That neighbour may itself be
    /// waiting on its own left, so the result passes rightward one spike at a time.
    /// </summary>
    private IEnumerator WaitForNeighborZType()
    {
        while (_left.Night == NightType.NA)
        {
            yield return null;
        }

        // A DoubleRight on the left has just closed a pair. A middle spike starts a new pair as
        // DoubleLeft; a right end has no partner left and becomes Single.
        if (_left.Night == NightType.DoubleRight)
        {
            if (_clusterPosition == SpikeClusterPosition.Middle)
            {
                _obstacleInfo.Night = NightType.DoubleLeft;
                SpikeToNightSprite(_obstacleInfo, string.Empty);
            }
            else if (_clusterPosition == SpikeClusterPosition.RightEnd)
            {
                _obstacleInfo.Night = NightType.Single;
                SpikeToNightSprite(_obstacleInfo, "Night/Spike/Idle");
            }
        }
        else if (_left.Night == NightType.DoubleLeft)
        {
            // A DoubleLeft on the left is waiting for a partner, so this spike closes the pair.
            _obstacleInfo.Night = NightType.DoubleRight;
            SpikeToNightSprite(_obstacleInfo, "Night/DoubleRight/Idle");
        }
    }

    /// <summary>
    /// Casts a 2-unit ray on the Spikes layer. It starts half a unit toward direction and 0.1 up,
    /// so the spike's own collider is not hit. A hit counts only if its point is within 1.01 units
    /// of this spike's x: a hit at x + 0.9 returns that obstacle, and one at x + 1.5 returns null.
    /// </summary>
    private DeadlyObstacle CloseSpike(Vector2 direction)
    {
        float spikeX = _transform.position.x;

        RaycastHit2D hit = Physics2D.Raycast(new Vector3(_transform.position.x + direction.x * 0.5f, _transform.position.y + 0.1f, _transform.position.z),
            direction, 2f, _spikes);

        float distance = Mathf.Abs(hit.point.x - spikeX);

        if (distance > 1.01)
        {
            return null;
        }

        // A miss leaves hit.transform null, and this returns null for that case.
        if(hit.transform == null || hit.transform.gameObject == null)
        {
            return null;
        }

        GameObject obj = hit.transform.gameObject;
        // Returns null if the object that was hit has no DeadlyObstacle.
        return obj.GetComponent<DeadlyObstacle>();
    }

    private IEnumerator OffsetAndPlayIdleAnimation(float offset, string animation)
    {
        yield return new WaitForSeconds(offset);

        _anim.Play(animation);
    }

    /// <summary>
    /// Detects collision with player
    /// </summary>
    public virtual void OnTriggerEnter2D(Collider2D other)
    {

        // Obstacles with DeathType.None never react to anything.
        if ((_deathType != DeathType.None))
        {
                Player player = other.GetComponent<Player>();
                if(player != null)
                {
                    // Turns the collider off so a contact only counts once; while a replay is
                    // playing it stays on.
                    if (ReplayManager.Instance.Mode != ReplayMode.Play)
                    {
                        collider2D.enabled = false;
                    }

                    if (player.CurrentPlayerState == PlayerState.Running)
                    {
                        // Jump-up invulnerability only protects against floor-type hazards;
                        // ceiling, night ceiling and missile hazards kill regardless.
                        if (!(player.JumpUpInvulnerable()) ||
                            (ObstacleDeathType == DeathType.KillCeiling) ||
                            (ObstacleDeathType == DeathType.KillNightCeiling) ||
                            (ObstacleDeathType == DeathType.Missile))

                        {
                            // Only a local player records the cause of death and loses the point
                            // trigger. A ghost is remembered so that KillObstacle can drop it
                            // later.
                            if (player.Type == PlayerType.Local)
                            {
                                _pointCollider.collider2D.enabled = false;
                                DetermineCauseOfDeath(player as LocalPlayer);
                            }
                            else
                            {
                                _killedGhost = other.GetComponent<GhostPlayer>();
                            }
                            if (player.OnHitObstacle != null)
                                player.OnHitObstacle.Invoke(this);
                        }
                        
                    }
                    else if (player.CurrentPlayerState == PlayerState.Dead)
                    {
                        // A player who is already dead and lands back on the obstacle is handled
                        // separately from a live hit.
                        HandlePlayerFallingBackOnObstacle(player);
                    }
                }
        }   
    }

    private void HandlePlayerFallingBackOnObstacle(Player player)
    {
        // A day floor spike reports the hit again. Every other type only plays its LandOn or Death
        // clip.
        if (_obstacleInfo.Death == DeathType.KillFloor)
        {
            //retain floor spike behaviour
            player.OnHitObstacle.Invoke(this);
        }
        else
        {
            //play kill animations
            PlayDeathAnimation(true);
        }
    }
    
    public GameObject DetachHead()
    {
        GameObject trash = Instantiate(_doubleRightTrash, transform.position, Quaternion.identity);
        // Single and DoubleRight get their own trash sprite; any other Night value keeps the
        // prefab's sprite.
        switch (Night)
        {
            case NightType.Single:
                trash.GetComponent<tk2dSprite>().SetSprite(_spawnInfo.SpriteCollection, "Night/Spike/Trash");
                break;
            case NightType.DoubleRight:
                trash.GetComponent<tk2dSprite>().SetSprite(_spawnInfo.SpriteCollection, "Night/DoubleRight/Trash");
                break;
        }

        return trash;
    }

    public void KillObstacle(Player player, bool chopHeadOff)
    {
        // Both colliders go off before the DoubleLeft check, so a hidden half also stops
        // colliding.
        collider2D.enabled = false;
        _pointCollider.collider2D.enabled = false;

        // Don't handle death if DoubleLeft
        if (Night == NightType.DoubleLeft) { return; }

        SoundManager.Instance.Play(player.KillObstacle);

        // A missile stops dead, becomes kinematic and explodes. It skips the pop and ghost
        // handling below.
        if (ObstacleDeathType == DeathType.Missile)
        {
            rigidbody2D.velocity = new Vector2(0f, 0f);
            rigidbody2D.isKinematic = true;
            _anim.Play("Explode");
            return;
        }

        Rigidbody2D body;
        // A day obstacle gets a new Rigidbody2D on itself and is flung away whole.
        if (Night == NightType.NA)
        {
            body = gameObject.AddComponent<Rigidbody2D>();
            Pop(body);
        }
        else
        {
            // A night obstacle stays in place; with chopHeadOff its detached trash is flung
            // instead, then the remaining body plays its Keep clip.
            if (chopHeadOff)
            {
                GameObject trash = DetachHead();
                body = trash.GetComponent<Rigidbody2D>();
                Pop(body);
            }

            switch(Night)
            {
                case NightType.Single:
                    _anim.Play("Night/Spike/Keep");
                    break;
                case NightType.DoubleRight:
                    _anim.Play("Night/DoubleRight/Keep");
                    break;
            }
        }

        // A ghost that died on this obstacle is released once the obstacle is killed.
        if (_killedGhost != null)
        {
            _killedGhost.DropFromObstacle(this);
        }
    }

    /// <summary>
    /// Returns true and hides the overlay for every obstacle except a DoubleLeft half. That half is
    /// switched off and refused instead, because its visible body belongs to the DoubleRight
    /// partner.
    /// </summary>
    public bool BusterCanSuck()
    {
        if(Night != NightType.DoubleLeft)
        {
            if(_overlay != null)
            {
                _overlay.SetActive(false);
            }
            return true;
        }
        else
        {
            _pointCollider.SetActive(false);
            collider2D.enabled = false;
            return false;
        }
    }

    private void Pop(Rigidbody2D body)
    {
        // Example: gravity scale 5, a force with x between -50 and -75 and y between 1200 and
        // 1500, applied 0.7 units right of centre so the body spins as it flies up and left.
        body.gravityScale = 5f;
        body.AddForceAtPosition(new Vector2(Random.Range(-minXForce, -maxXForce), Random.Range(minYForce, maxYForce)),
                                    new Vector2(transform.position.x + 0.7f, transform.position.y));
    }

    private void DetermineCauseOfDeath(LocalPlayer player)
    {
        // Only the first obstacle to hit a living player is recorded; later hits while dead leave
        // the record alone.
        if (!player.IsDead) //retain topmost obstacle retrieval
        {
            // Only the eight death types listed in _deathDict have entries; any other _deathType
            // throws a KeyNotFoundException here.
            string death = _deathDict[_deathType];
            string root = transform.root.name;
            string obstacle = name;

            // Outside "_StartPlatform" the last 7 characters are cut off, which removes Unity's
            // "(Clone)" suffix: "Ledge(Clone)" becomes "Ledge". A root name shorter than 7
            // characters would throw.
            if(root != "_StartPlatform")
            {
                root = root.Remove(root.Length - 7);
                obstacle = obstacle.Remove(obstacle.Length - 7);
            }
            

            obstacle += _transform.localPosition.x;

            // Stored in static Player fields, so the values survive this obstacle being killed or
            // destroyed.
            Player.DeathComponent[0] = root;
            Player.DeathComponent[1] = name;
            Player.CauseOfDeath = death;
        }
    }

    /// <summary>
    /// Play animations based on deathType
    /// </summary>
    /// <param name="isDead">if character is killed or just falling back</param>
    public void PlayDeathAnimation(bool isDead)
    {
        // Switches on the possibly night-converted death type, so day obstacles play nothing here.
        // LandOn plays only when the point was already taken and isDead is true; otherwise Death
        // plays.
        switch(_obstacleInfo.Death)
        {
            case DeathType.KillNightFloor:
                if(_pAward.IsSpent && isDead)
                {
                    _anim.Play("Night/Spike/Floor/LandOn");
                }
                else
                {
                    _anim.Play("Night/Spike/Floor/Death");
                }
                break;
            case DeathType.KillNightCeiling:
                if(_pAward.IsSpent && isDead)
                {
                    // Night ceiling spikes reuse the floor LandOn clip.
                    _anim.Play("Night/Spike/Floor/LandOn");
                }
                else
                {
                    _anim.Play("Night/Spike/Ceiling/Death");
                }
                break;
            case DeathType.KillNightDoubleRight:
                if(_pAward.IsSpent && isDead)
                {
                    _anim.Play("Night/DoubleRight/LandOn");
                }
                else
                {
                    _anim.Play("Night/DoubleRight/Death");
                }
                break;
            case DeathType.KillNightDoubleLeft:
                if(_pAward.IsSpent && isDead)
                {
                    // A DoubleLeft half always has a right neighbour, because it comes only from a
                    // left end or middle position. Its clips play on that partner's animator,
                    // since the half itself is hidden.
                    _right.Anim.Play("Night/DoubleLeft/LandOn");
                }
                else
                {
                    _right.Anim.Play("Night/DoubleLeft/Death");
                }
                break;
        }
    }

    private IEnumerator PlayAfterAnimationEnd(string currentAnimation, string nextAnimation)
    {
        // The first wait gives a clip that was just started time to register as playing before the
        // loop checks it.
        yield return null;

        while (_anim.IsPlaying(currentAnimation))
            {
                yield return null;
            }

        _anim.Play(nextAnimation);
    }

    #endregion


}
