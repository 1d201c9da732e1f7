/// <summary>
/// Deactivates its own game object on Awake, so this button starts hidden; clicking does nothing.
/// </summary>
public class GameCenterLogin : UIButtonBase
{
    void Awake()
    {
       gameObject.SetActive(false);
    }
    
    public override void ClickEvent() {
    
    }
    
    void LoadLocalLeaderboard() {
    }
}
