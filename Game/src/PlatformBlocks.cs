/*
 * Ground blocks that pick a day or night ground sprite and add or remove themselves in the
 * interface's list of blocks on screen.
 */
using UnityEngine;

public class PlatformBlocks : MonoBehaviour
{
    [SerializeField]
    private bool _addQueue = true;

    #region skinning

    public void SetupSkin(LevelSpawnInfo spawnInfo)
    {
        // The id is "Night/Ground" or "Day/Ground". It is first set by name in the current
        // collection, then in the level's collection when one is given.
        string id = (spawnInfo.MoonIsOut ? "Night" : "Day") + "/Ground";

        GetComponent <tk2dTiledSprite>().SetSprite(id);

        if (spawnInfo.SpriteCollection != null)
        {
            GetComponent<tk2dTiledSprite>().SetSprite(spawnInfo.SpriteCollection, id);
        }
    }

    #endregion

    #region visibility

    void OnBecameVisible()
    {
        // Blocks with _addQueue off are never listed; the Contains check keeps a block from being
        // added twice.
        if ((_addQueue) && 
            (Interface.Instance.BlocksOnScreen != null) &&
            (!Interface.Instance.BlocksOnScreen.Contains(this.gameObject)))
        {
            Interface.Instance.AddBlock(this.gameObject);
        }
    }

    void OnBecameInvisible()
    {
        if ((_addQueue) &&
            (Interface.Instance.BlocksOnScreen != null))
        {
            // Removed both when it leaves the screen and when it is destroyed, so the list holds
            // no destroyed blocks.
            Interface.Instance.BlocksOnScreen.Remove(this.gameObject);
        }
    }

    void OnDestroy()
    {
        if ((_addQueue) &&
            (Interface.Instance.BlocksOnScreen != null))
        {
            Interface.Instance.BlocksOnScreen.Remove(this.gameObject);
        }
    }

    #endregion

}
