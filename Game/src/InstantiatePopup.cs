/*
 * A button that creates a fresh copy of the assigned popup on every click. The copy keeps the
 * prefab's own position and rotation, and nothing limits how many copies can exist.
 */
using UnityEngine;

public class InstantiatePopup : UIButtonBase
{
	//---------------------------------------------------
    // PRIVATE VARIABLES
    //---------------------------------------------------
	[SerializeField] GameObject _popup;

    //---------------------------------------------------
    // PUBLIC FUNCTIONS
    //---------------------------------------------------	
    public override void ClickEvent()
    {
		Instantiate(_popup);
    }
}
