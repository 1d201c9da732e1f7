/*
 * One day slot on a daily reward screen. It can pulse a glow sprite. Once SetImportantObjects has
 * supplied its scene references, GetDailyReward waits for any zoom to end and then runs the claim
 * step. That step clones this slot's reward image as a large copy, shows the count text, a sparkle
 * and a checkmark, and credits gems and powerups to Interface. It then plays a particle burst, and
 * after the particles' lifetime it reveals the close button.
 */
using UnityEngine;
using System.Collections;

public class DailyRewardButton : UIButtonBase
{    
    Vector3 _checkMarkLocalPlacement = new Vector3(-.15f, -.7f, -0.5f);
    Vector3 _bigRewardLocalPlacement = new Vector3(0f, 1.5f, -0.2f);
    float _bigRewardScaleAmount = 2f;

    Rewards _myRewards;

    GameObject _checkMark;
    GameObject _closeButton;
    GameObject _gemBurst;
	GameObject _goatBurst;
    GameObject _anchoredParent;
    GameObject _rewardText;
    GameObject _sparkle;

    AudioClip _click;
    tk2dSprite _glow;

    Color transparent;

    void Awake()
    {
        // The glow sprite must be child 1. Child 0 is the reward image that GetDailyReward clones.
        _glow = transform.GetChild(1).gameObject.GetComponent<tk2dSprite>();
    }

    /// <summary>
    /// Loops forever. The timer climbs to 1 over 0.5 seconds and falls back to 0, so one pulse
    /// takes about a second. The color blends between the starting glow color and the same color at
    /// alpha 0.6.
    /// </summary>
    IEnumerator Glow()
    {
        float timer = 0f;
        float duration = 0.5f;
        // The starting color is kept in a field so GetDailyReward can restore it.
        transparent = _glow.color;

        Color translucent = new Color(transparent.r, transparent.g, transparent.b, 0.6f);

        while (true)
        {
            while (timer < 1f)
            {
                _glow.color = Colorx.Slerp(transparent, translucent, timer);

                timer += Time.deltaTime / duration;
                yield return null;
            }
            while (timer > 0f)
            {
                _glow.color = Colorx.Slerp(transparent, translucent, timer);

                timer -= Time.deltaTime / duration;
                yield return null;
            }
        }
    }

    public override void ClickEvent()
    { }

    /// <summary>
    /// Must be called before GetDailyReward, which uses every one of these references.
    /// </summary>
    public void SetImportantObjects(GameObject anchoredParent, GameObject checkMark, GameObject closeButton, GameObject gemBurst, GameObject goatBurst, GameObject rewardText, GameObject sparkle, Rewards myRewards, AudioClip click)
    {
        _anchoredParent = anchoredParent;
        _checkMark      = checkMark;
        _closeButton    = closeButton;
        _gemBurst       = gemBurst;
		_goatBurst		= goatBurst;
        _rewardText     = rewardText;
        _sparkle        = sparkle;
        _myRewards      = myRewards;
        _click          = click;
    }

    public IEnumerator GetDailyReward()
    {
        // Yields one frame before checking the zoom state, then keeps yielding while a zoom is in
        // progress.
        yield return null;
        while (ZoomTransitioner.Instance.Zooming)
        {
            yield return null;
        }

        StopCoroutine("Glow");
        _glow.color = transparent;

        Interface.Instance.CollectedDailyReward = true;
        collider.enabled = false;
        SoundManager.Instance.Play(_click);

        GameObject bigReward    = Instantiate(transform.GetChild(0).gameObject);
        Transform bigTrans      = bigReward.transform;

        Transform _anchorTrans = _anchoredParent.transform;

        bigTrans.parent = _anchorTrans;
        bigTrans.localPosition = _bigRewardLocalPlacement;
        // Doubles the clone's scale, then multiplies by the anchor's x scale. With an anchor x
        // scale of 0.5, the net result is 1.0 times the original.
        bigTrans.localScale *= _bigRewardScaleAmount;
        bigTrans.localScale *= _anchorTrans.localScale.x;

        // Shows the gem count when gems are above 0, otherwise the powerup count. For example,
        // Gems 0 and Powerup 2 gives "x 2".
        _rewardText.GetComponent<tk2dTextMesh>().text = "x " + (_myRewards.Gems > 0 ? _myRewards.Gems.ToString() : _myRewards.Powerup.ToString());
        _rewardText.SetActive(true);

        GameObject sparkleClone = Instantiate(_sparkle);
        sparkleClone.transform.parent = _anchorTrans;
        sparkleClone.transform.localPosition = new Vector3(0f, 1.1f, -.3f);
        sparkleClone.transform.localScale *= _anchorTrans.localScale.x;

        GameObject checkClone = Instantiate(_checkMark);
        checkClone.transform.parent = transform;
        checkClone.transform.localPosition = _checkMarkLocalPlacement;
        checkClone.transform.localScale *= _anchorTrans.localScale.x;

        Interface.Instance.GemScore += _myRewards.Gems;
        Interface.Instance.PowerSuitCount += _myRewards.Powerup;

        // The burst type follows the reward type. It sits at the big reward's x and y and one unit
        // in front of this button on z.
        GameObject partClone = Instantiate(_myRewards.Gems > 0 ? _gemBurst : _goatBurst, new Vector3(bigReward.transform.position.x, bigReward.transform.position.y, gameObject.transform.position.z - 1f), Quaternion.identity); 
        ParticleSystem prt = partClone.GetComponent<ParticleSystem>();
        // Emits one particle per gem, or 40 per powerup. Powerup 2 emits 80.
        prt.Emit(_myRewards.Gems > 0 ? _myRewards.Gems : _myRewards.Powerup * 40);
        // Waits one particle lifetime so the emitted particles can play out before the clone is
        // destroyed and the close button appears.
        float wait = prt.startLifetime;

        yield return new WaitForSeconds(wait);
        
        Destroy(partClone); 

        _closeButton.SetActive(true);
    }
}
