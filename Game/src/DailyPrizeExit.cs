/*
 * A button that grows in from zero scale each time it is enabled and, when clicked, destroys the
 * assigned daily menu object.
 */
using System.Collections;
using UnityEngine;

public class DailyPrizeExit : UIButtonBase
{
    [SerializeField] AnimationCurve _curve;
    [SerializeField] GameObject     _menuDaily;

    Transform _transform;

    public override void OnEnable()
    {
        base.OnEnable();
        _transform = transform;
        StartCoroutine(GrowIntoPlace());
    }

    public override void ClickEvent()
    {
        Destroy(_menuDaily);
    }

    IEnumerator GrowIntoPlace()
    {
        float timer    = 0;
        float duration = 0.66f;

        while (timer < 1f)
        {
            // The timer runs from 0 to 1 over 0.66 seconds. The curve shapes the 1.5 target size,
            // and the timer blends it up from zero. No final scale is set after the loop ends.
            _transform.localScale = Vector3.Slerp(Vector3.zero, new Vector3(1.5f, 1.5f, 1) * _curve.Evaluate(timer), timer);
            timer += Time.deltaTime / duration;
            yield return null;
        }
    }
}
