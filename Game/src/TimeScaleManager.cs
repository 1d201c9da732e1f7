using UnityEngine;
using System.Collections;

/// <summary>
/// Speeds the game up with the player's x distance while a session runs, then restores normal
/// speed.
/// </summary>
public class TimeScaleManager : MonoBehaviour
{
    //private vars
    Transform _player;

    //serialized fields
    [SerializeField] AnimationCurve _timeScaleProfile = AnimationCurve.Linear(0, 1f, 1000f, 1.25f);

    void OnEnable() {
        // GetPlayer has to be subscribed first so _player is set before the coroutine starts.
        EventManager.OnStartGame += GetPlayer;
        EventManager.OnStartGame += CallManageTimeScale;
    }
    void OnDisable() {
        EventManager.OnStartGame -= GetPlayer;
        EventManager.OnStartGame -= CallManageTimeScale;
    }
    void OnDestroy() {
        // A running session's coroutine ends with this object, before it resets the speed.
        Time.timeScale = 1f;
    }


    /// <summary>
    /// Fetch the player GameObject
    /// </summary>
    void GetPlayer() {
        // Throws if no object is tagged Player when the game starts.
        _player = GameObject.FindWithTag("Player").transform;
    }
    /// <summary>
    /// FSM did not work properly for this purpose- called from ^^
    /// </summary>
    void CallManageTimeScale() {
        StartCoroutine(ManageTimeScale());
    }


    /// <summary>
    /// Modifies the game's timescale based on how far along the player is on a line
    /// </summary>
    IEnumerator ManageTimeScale() {
        while (Interface.Instance.CurrentGameState == Enums.GameState.InSession) {
            // Waiting at the start of each pass means the scale is also set once after the session
            // has ended, before it is reset below.
            yield return new WaitForEndOfFrame();
            Time.timeScale = _timeScaleProfile.Evaluate(_player.position.x);
        }

        // Reset so menus and later runs are not left at the sped-up scale.
        Time.timeScale = 1f;
    }
}
