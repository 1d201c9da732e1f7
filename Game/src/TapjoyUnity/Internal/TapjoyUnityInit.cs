/*
 * Initializes the plugin once per process. The first Awake installs the Android API binding and
 * points UnityDependency at Unity's scene events, scene queries and JSON serializer. A static flag
 * makes later instances skip this, so the scene event handlers are never added twice.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    /// <summary>
    /// Used to initialize the Tapjoy Unity Plugin. Auto-generated.
    /// </summary>
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        void Awake()
        {
            if (!initialized)
            {
                initialized = true;
                ApiBindingAndroid.Install();

                // Each lambda unpacks the scene fields, and for loads casts the mode to int,
                // before forwarding.
                SceneManager.sceneLoaded += (Scene scene, LoadSceneMode mode) =>
                    UnityDependency.OnSceneLoaded(scene, scene.buildIndex, scene.name, scene.path, (int)mode);
                SceneManager.sceneUnloaded += (Scene scene) =>
                    UnityDependency.OnSceneUnloaded(scene, scene.buildIndex, scene.name, scene.path);

                UnityDependency.sceneCount = () => SceneManager.sceneCount;
                UnityDependency.GetSceneAt = (int index) => SceneManager.GetSceneAt(index);
                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        /// <summary>
        /// Static, so the flag is shared by every instance and survives scene changes.
        /// </summary>
        static bool initialized = false;
    }
}
