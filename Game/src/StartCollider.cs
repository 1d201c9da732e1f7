/*
 * Starts a run when the start area is clicked. From standby it enters the jump tutorial on the
 * first run and the regular session otherwise. It then hides the listed UI, makes the camera
 * follow and attaches the background to the camera. Finally it sends analytics events naming the
 * level, player skin and powerup. Enum values without a matching case are sent as an empty string.
 */
using UnityEngine;

public class StartCollider : MonoBehaviour
{
    public GameObject[] HiddenUI;
    public Transform Background;

    public void ClickedStartCollider()
    {
        // The state changes only from StandBy. In any other state, hiding the UI, camera follow
        // and logging still run.
        if (Interface.Instance.CurrentGameState == Enums.GameState.StandBy)
        {
            // Only a TotalRuns value of exactly 1 counts as the first run, so the tutorial is
            // chosen only then.
            if (Interface.Instance.TotalRuns == 1)
            {
                Interface.Instance.CurrentGameState = Enums.GameState.JumpTutorial;
            }
            else
            {
                Interface.Instance.CurrentGameState = Enums.GameState.InSession;
            }
        }

        HideUI();

        CameraRunnerScript.Instance.Follow = true;
        
        // With the camera as its parent, the background moves along with the camera once it starts
        // following.
        Background.parent = Camera.main.transform;
        LogUpsightBegin();
    }

    private void LogUpsightBegin()
    {
        string level = GetLevelName();
        string playerSkin = GetPlayerSkinName();
        string powerUp = GetPowerUpName();

        // Sends one combined Begin event, then one comparison event each for level, skin and
        // powerup, using the names returned below.
        UpsightManager.CustomEvent("Begin", level, null, playerSkin, powerUp, true);
        UpsightManager.CustomEvent(level, "Comparison", null, "Level", null, true);
        UpsightManager.CustomEvent(playerSkin, "Comparison", null, "PlayerSkin", null, true);
        UpsightManager.CustomEvent(powerUp, "Comparison", null, "PowerUp", null, true);
    }

    private string GetLevelName()
    {
        switch (UnlockManager.Instance.CurrentLevelSkin)
        {
            case Enums.LevelSkinType.Classic:
                return "Classic";
            case Enums.LevelSkinType.Frozen:
                // These display strings are what analytics receives, so renaming them splits the
                // reported data.
                return "Froozen";
            case Enums.LevelSkinType.Jungle:
                return "WildLife";
        }
        return string.Empty;
    }

    private string GetPlayerSkinName()
    {
        switch (UnlockManager.Instance.CurrentPlayerSkin)
        {
            case Enums.PlayerSkinType.Classic:
                return "Mounty";
            case Enums.PlayerSkinType.FlappyBird:
                return "Gappy";
            case Enums.PlayerSkinType.Elsa:
                return "Gelsa";
            case Enums.PlayerSkinType.Mario:
                return "Gario";
            case Enums.PlayerSkinType.JackBlonde:
                return "Jack_Johnson";
            case Enums.PlayerSkinType.JackBrown:
                return "Jack_Galinsky";
            case Enums.PlayerSkinType.Pony:
                return "Gony";
        }
        // Any skin without a case above is reported as an empty string.
        return string.Empty;
    }

    private string GetPowerUpName()
    {
        switch (LocalPlayer.Instance.CurrentPowerUp) {
            case Enums.PowerUpType.Bear:
                return "Buddy";
            case Enums.PowerUpType.Buster:
                return "Vacuum";
            case Enums.PowerUpType.PrincessFloat:
                return "Floaty";
        }
        return string.Empty;
    }
    
    private void HideUI()
    {
        // Deactivates every entry in the list. An empty slot in the array makes this throw.
        foreach (GameObject go in HiddenUI)
            go.SetActive(false);
    }
}
