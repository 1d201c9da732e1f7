/*
 * Rotates the object about its own up axis at spinSpeed degrees per second. SpinLeft, SpinRight
 * and StopSpinning set that speed to 4, -4 or 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 2D Toolkit Demo Button Controller
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoButtonController")]
public class tk2dDemoButtonController : MonoBehaviour
{
	private float spinSpeed = 0;
	void Update ()
	{
		transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime);
	}
	
	void SpinLeft()
	{
		spinSpeed = 4;
	}
	
	void SpinRight()
	{
		spinSpeed = -4;
	}
	
	void StopSpinning()
	{
		spinSpeed = 0;
	}
}
