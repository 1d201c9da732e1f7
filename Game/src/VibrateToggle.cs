/*
 * Flips Interface.VibrateOn on each click and logs the new state to both analytics services. It
 * shows "vibration_01" or "vibration_off_01" to match; Awake sets the first sprite from the stored
 * value. The name is also copied to UIButton.normalSprite so the button's normal state shows the
 * new image.
 */
using UnityEngine;

public class VibrateToggle : MonoBehaviour
{
    private UISprite _vibrateSprite;
    private UIButton _vibrateButton;

    private void Awake()
    {
        _vibrateSprite = GetComponent<UISprite>();
        _vibrateButton = GetComponent<UIButton>();

        _vibrateSprite.spriteName = Interface.Instance.VibrateOn ? "vibration_01" : "vibration_off_01";
        _vibrateButton.normalSprite = _vibrateSprite.spriteName;
    }

    public void ClickEvent()
    {
        Interface.Instance.VibrateOn = !Interface.Instance.VibrateOn;
        FlurryCombo.Instance.LogEvent(Interface.Instance.VibrateOn ? "Vibrate_On" : "Vibrate_Off");
        UpsightManager.CustomEvent(Interface.Instance.VibrateOn ? "Vibrate_On" : "Vibrate_Off", "Settings", null);
        _vibrateSprite.spriteName = Interface.Instance.VibrateOn ? "vibration_01" : "vibration_off_01";
        _vibrateButton.normalSprite = _vibrateSprite.spriteName;
    }
}
