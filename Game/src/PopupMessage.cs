/*
 * A popup that scales in along an in-curve over 0.5 seconds when it starts. On the first click it
 * plays a sound, scales along an out-curve over 0.35 seconds and then destroys its grandparent
 * object.
 */
using UnityEngine;
using System.Collections;

public class PopupMessage : UIButtonBase
{
    [SerializeField] AnimationCurve _inCurve;
    [SerializeField] AnimationCurve _outCurve;

    Transform _transform;
    
    bool _clicked;

    // Use this for initialization
    public virtual void Start()
    {
        _transform = transform;
        StartCoroutine(GrowIntoPlace(_inCurve, 0.5f));
    }
    
    IEnumerator GrowIntoPlace(AnimationCurve curve, float duration)
    {
        float timer = 0;
       
		while (timer < 1f)
		{
			_transform.localScale = Vector3.one * curve.Evaluate(timer);
				
			timer += Time.deltaTime / (duration);
			
			yield return null;
		}
        
        // Snaps to the curve's end value, since the last loop step can stop with the timer short
        // of 1.
        _transform.localScale = Vector3.one * curve.Evaluate(1f);
    }
    
    IEnumerator ClickRoutine()
    {
        yield return StartCoroutine(GrowIntoPlace(_outCurve, 0.35f));
        Destroy(transform.parent.parent.gameObject);
    }
    
    public override void ClickEvent()
    {
    	// This guard keeps further clicks from starting a second close animation and destroy.
    	if (!_clicked)
		{
			_clicked = true;
			SoundManager.Instance.PlayClick();
			StartCoroutine(ClickRoutine()        );
		}
    }
}
