/*
 * Slides a settings panel in or out along x and swaps the button sprite on press and release.
 * ClickEvent flips _trainOut and starts MoveTrain only when no move is running. MoveTrain steps
 * _timer by deltaTime/_duration each frame, toward 1 when sliding out and toward 0 when sliding
 * in. It sets x from _trainCurve and snaps to the end value when the move finishes.
 */
using UnityEngine;
using System.Collections;

public class SettingsButton : UIButtonBase
{
    [SerializeField]
    private Transform _settingsTrain;
    [SerializeField]
    private AnimationCurve _trainCurve;
    /// <summary>
    /// Clicks are ignored while _trainMoving is true, so every move starts with _timer at exactly 0
    /// or 1 and a reverse move retraces the same curve.
    /// </summary>
    private bool _trainOut;
    private bool _trainMoving;
    [SerializeField]
    private float _duration = 1.0f;
    private float _timer;

    private tk2dSprite _settingSprite;

    private void Awake()
    {
        _settingSprite = GetComponent<tk2dSprite>();
    }

    public override void ClickEvent()
    {
        if (!_trainMoving)
        {
            _trainOut = !_trainOut;
            FlurryCombo.Instance.LogEvent(_trainOut ? "Settings_Show" : "Settings_Hide");
            UpsightManager.CustomEvent(_trainOut ? "Show" : "Hide", "Settings", null, null, null);
            StartCoroutine(MoveTrain());
        }
    }

    public override void DownEvent()
    {
        string currentSprite = _settingSprite.CurrentSprite.name;
        // Every '1' in the name becomes '2' on press and back on release, so a name ending "01"
        // shows "02" while held; other 1s or 2s in the name change too.
        currentSprite = currentSprite.Replace('1', '2');
        _settingSprite.SetSprite(currentSprite);
    }

    public override void UpEvent()
    {
        string currentSprite = _settingSprite.CurrentSprite.name;
        currentSprite = currentSprite.Replace('2', '1');
        _settingSprite.SetSprite(currentSprite);
    }

    private IEnumerator MoveTrain()
    {
        _trainMoving = true;
        if (_trainOut)
        {
            // One step is taken before the loop so _timer leaves 0 or 1; otherwise the loop
            // condition would fail at once and the panel would snap.
            _timer += Time.deltaTime / _duration;
        }
        else
        {
            _timer -= Time.deltaTime / _duration;
        }
        while (_timer > 0 && _timer < 1)
        {
            _trainCurve.Evaluate(_timer);
            _settingsTrain.localPosition = new Vector3(_trainCurve.Evaluate(_timer), _settingsTrain.localPosition.y, _settingsTrain.localPosition.z);
            if (_trainOut)
            {
                _timer += Time.deltaTime / _duration;
            }
            else
            {
                _timer -= Time.deltaTime / _duration;
            }
            yield return null;
        }
        if (_timer >= 1)
        {
            _settingsTrain.localPosition = new Vector3(_trainCurve.Evaluate(1), _settingsTrain.localPosition.y, _settingsTrain.localPosition.z);
            _timer = 1;
        }
        else
        {
            _settingsTrain.localPosition = new Vector3(_trainCurve.Evaluate(0), _settingsTrain.localPosition.y, _settingsTrain.localPosition.z);
            _timer = 0;
        }
        // Child renderers are enabled only when fully out (_timer exactly 1) and hidden at 0;
        // every child must have a MeshRenderer.
        for (int i = 0; i < _settingsTrain.childCount; i++)
        {
            _settingsTrain.GetChild(i).gameObject.GetComponent<MeshRenderer>().enabled = _timer == 1;
        }
        _trainMoving = false;
    }
}
