using UnityEngine;


/// <summary>
/// This interface can be used to make PUN spawn and destroy GameObjects while you can control allocation and re-use.
/// </summary>

public interface IPunPrefabPool
{
    /// <summary>
    /// Returns the object to use for prefabId at the given position and rotation.
    /// </summary>
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}
