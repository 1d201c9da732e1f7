/*
 * Destroys the whole game object once no camera renders it.
 */
using UnityEngine;

public class DestroyInvisible : MonoBehaviour {

	void OnBecameInvisible () 
	{
        Destroy(gameObject);   
	}

}
