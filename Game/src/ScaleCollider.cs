/*
 * Scales a BoxCollider2D's size and offset by the ratio of screen width to a 1072-pixel reference.
 * Both axes use xRatio, so the collider keeps its proportions.
 */
using UnityEngine;

public class ScaleCollider : MonoBehaviour {

    public float xRatio;
    public float yRatio;

	// Use this for initialization
	void Start () {
        // Example: a 2144-pixel-wide screen gives 2, so a collider of size (1, 0.5) becomes (2,
        // 1).
        xRatio = Screen.width / 1072f;
        yRatio = Screen.height / 603f;
        // Any exception, such as a missing collider, is swallowed, and the collider stays
        // unchanged.
        try{
            GetComponent<BoxCollider2D>().size = new Vector2(GetComponent<BoxCollider2D>().size.x * xRatio,GetComponent<BoxCollider2D>().size.y*xRatio);
            GetComponent<BoxCollider2D>().offset = new Vector2(GetComponent<BoxCollider2D>().offset.x * xRatio, GetComponent<BoxCollider2D>().offset.y * xRatio);
		}catch(System.Exception){

		}
    }

    // Update is called once per frame
    void Update () {
		
	}
}
