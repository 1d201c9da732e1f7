using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 2D Toolkit Demo Reload Controller
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoReloadController")]
public class tk2dDemoReloadController : MonoBehaviour
{
    private void Reload()
    {
        // Loading the active scene by name restarts it from scratch.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
