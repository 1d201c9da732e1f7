/*
 * A click opens a flag-record popup only when nothing has been posted yet, the network is
 * reachable and the user is logged in. Otherwise it shows the login or no-connectivity popup. The
 * submit tutorial advances on every click either way.
 */
using ValraNix;
using UnityEngine;

public class FlagButton : MonoBehaviour
{
    [SerializeField] GameObject _flagButton;
    [SerializeField] GameObject _popupPrefab;

    bool _alreadyPosted;

    public void Click()
    {
        if (!_alreadyPosted)
        {
            if (Interface.Instance.NetworkReachable)
            {
                if (UserManager.IsLoggedIn)
                {
                    GameObject clone = Instantiate(_popupPrefab);
                    var flagRecord = clone.GetComponent<UIFlagRecordPopup>();

                    // Subscribes on each popup that opens. Once any of them reports a successful
                    // post, later clicks spawn no popups.
                    flagRecord.OnSuccessfulPost += DisablePosting;
                }
                else
                {
                    Instantiate(Interface.Instance.PopupFBLogin, new Vector3(-50.5f, 0, 0), Quaternion.identity);
                }
            }
            else
            {
                Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
            }
        }
        
        if (Interface.Instance.ShowSubmitTutorial)
        {
            EventManager.OnAdvanceSubmitTutorial(null, null, null);
        }
    }

    private void DisablePosting()
    {
        _alreadyPosted = true;
    }
}
