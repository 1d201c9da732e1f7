/*
 * Empty subclass of the Prime31 MonoBehaviourGUI base, adding no members.
 */
using UnityEngine;
using Prime31;



public class GUIManager : MonoBehaviourGUI
{
}
