/*
 * A button that opens the purchase menu when the network is reachable, and otherwise spawns the
 * no-connectivity popup.
 */
using UnityEngine;

public class FreeGemsLink : UIButtonBase
{
	//---------------------------------------------------
    // PRIVATE VARIABLES
    //---------------------------------------------------
	[SerializeField] GameObject _purchaseMenu;

    //---------------------------------------------------
    // PUBLIC FUNCTIONS
    //---------------------------------------------------	
    public override void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            // Activates the referenced menu instead of creating a copy, so repeated clicks reuse
            // the same object.
            _purchaseMenu.SetActive(true);
        } else {
			// Every no-connectivity popup is spawned at x -50.5.
			Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }
}
