/*
 * When the network is reachable, logs one event to each of two analytics services and opens an
 * external link in the system browser. Offline, it shows the no-connectivity popup and neither
 * logs nor opens anything.
 */
using UnityEngine;

public class JacksItunesLink : MonoBehaviour 
{
    //---------------------------------------------------
    // PRIVATE FUNCTIONS
    //---------------------------------------------------   
    void Awake()
    {
    }
    
    //---------------------------------------------------
    // PUBLIC FUNCTIONS
    //---------------------------------------------------
	public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            // Both events are sent before the link opens.
            FlurryCombo.Instance.LogEvent("Jack_And_Jack_Songs");
            UpsightManager.CustomEvent("Jack_And_Jack_Songs", "External_Links", null, null, null, false);
            Application.OpenURL("https://control.kochava.com/v1/cpi/click?campaign_id=YOUR_SONGS_CAMPAIGN_ID&session_id=%25click_id%25&site_id=1");
        } else {
			Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }
}
