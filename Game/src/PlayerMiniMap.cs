/*
 * Places a minimap marker across its parent's width in proportion to how far target has travelled
 * toward the Flag. The marker destroys itself once target is gone, after a 2 second grace period.
 */
using UnityEngine;

public class PlayerMiniMap : MonoBehaviour
{
    public GameObject target;
    public int startPoint, endPoint;
    public float delayCheck;
	// Use this for initialization
	void Start ()
    {
        delayCheck = 2;
        Vector2 defaultPosition = new Vector2(0, 1f);
        GetComponent<RectTransform>().localPosition = defaultPosition;
        startPoint = 0;
        endPoint = (int)GameObject.Find("Flag").transform.position.x;
    }
	
	// Update is called once per frame
	void Update ()
    {
        delayCheck -= Time.deltaTime;
        // The 2 s grace lets target be assigned after Start without the marker being destroyed at
        // once.
        if(delayCheck < 0 && target == null)
        {
            Destroy(gameObject);
        }
        if(target)
        {
            UpdatePosition();
        }
	}

    public void SetName()
    {
        transform.Find("PlayerName").GetComponent<UnityEngine.UI.Text>().text = target.name;
    }

    public void UpdatePosition()
    {
        // Position x is divided by the Flag's x, which Start truncated to an int. With the Flag at
        // 200 and a 400-wide parent, a player at x 50 sits at 100.
        Vector2 newPoint = new Vector2((target.transform.position.x / endPoint) * transform.parent.GetComponent<RectTransform>().rect.width, 1f);
        transform.localPosition = newPoint;
    }
}
