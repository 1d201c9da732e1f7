/*
 * Clicking this object calls AddFriend on the grandparent's PlayerController.
 */
using UnityEngine;

public class AddFriendBTN : MonoBehaviour {

	
	
	void OnMouseDown () 
    {
        transform.parent.parent.GetComponent<PlayerController>().AddFriend();
	}
}
