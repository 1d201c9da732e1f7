/*
 * Toggles the MeshRenderer of any collider tagged "Button" each time it enters this trigger, so a
 * second entry hides it again.
 */
using UnityEngine;
using System.Collections;

public class SettingsVisible : MonoBehaviour
{
    private Stack visibilityCheck;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Button")
        {
            other.GetComponent<MeshRenderer>().enabled = !other.GetComponent<MeshRenderer>().enabled;
        }
    }
}
