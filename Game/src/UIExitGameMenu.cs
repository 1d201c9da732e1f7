/*
 * A popup that registers itself in a static field on Awake, so IsActive can report it, and quits
 * the application on request.
 */
using UnityEngine;

public class UIExitGameMenu : UIPopup
{
	private static UIExitGameMenu _instance = null;
	
	public static bool IsActive
    {
        get
        {
            return _instance != null;
        }
    }	

	protected override void Awake ()
	{
		base.Awake ();
		_instance = this;
	}
	
	public void ExitGame()
	{
		// Application.Quit has no effect when running inside the Unity editor.
		Application.Quit();
	}
}
