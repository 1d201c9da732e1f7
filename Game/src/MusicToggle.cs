/*
 * Keeps the music button in step with SoundManager.MusicEnabled. Start picks "music_01" or
 * "music_off_01" from the current setting. Each click toggles music, logs the new state and
 * refreshes the sprite. The name is also copied to UIButton.normalSprite so the button's normal
 * state shows the new image.
 */
using UnityEngine;

public class MusicToggle : MonoBehaviour
{
    private UISprite _musicSprite;
    private UIButton _musicButton;

    private void Start()
    {
        _musicSprite = GetComponent<UISprite>();
        _musicButton = GetComponent<UIButton>();

        _musicSprite.spriteName = SoundManager.Instance.MusicEnabled ? "music_01" : "music_off_01";
        _musicButton.normalSprite = _musicSprite.spriteName;
    }

    public void ClickEvent()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.ToggleMusic();
            FlurryCombo.Instance.LogEvent(SoundManager.Instance.MusicEnabled ? "Music_On" : "Music_Off");
            UpsightManager.CustomEvent(SoundManager.Instance.MusicEnabled ? "Music_On" : "Music_Off", "Settings", null);
            _musicSprite.spriteName = SoundManager.Instance.MusicEnabled ? "music_01" : "music_off_01";
            _musicButton.normalSprite = _musicSprite.spriteName;
        }
    }
}
