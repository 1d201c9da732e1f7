/*
 * A popup that stores itself in a static field during Awake, so IsActive reports true once an
 * instance exists.
 */
using UnityEngine;

public class UIFBLoginPopup : UIPopup
{
	private static UIFBLoginPopup _instance = null;
	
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
}
