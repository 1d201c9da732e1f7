using UnityEngine;


public class Cannon : MonoBehaviour
{

    public int dir;

    // Use this for initialization
    void Start()
    {
        // Every cannon starts with dir 1, overriding any Inspector value.
        dir = 1;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
