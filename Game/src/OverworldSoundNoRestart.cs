/// <summary>
/// Overworld sound no restart.
/// </summary>
using UnityEngine;

public class OverworldSoundNoRestart : MonoBehaviour
{

    public static OverworldSoundNoRestart Instance { get; private set; }

    private void Awake()
    {
        // A second copy loaded with a new scene is destroyed, so the first copy keeps playing
        // without restarting.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        //"play once" behavior
        Instance = this;
        // Survives scene loads; with the check above, the first copy is the only one left.
        DontDestroyOnLoad(gameObject);
    }

}//end OverworldSoundNoRestart
