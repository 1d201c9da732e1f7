/*
 * Gem purchase menu that opens and closes as a popup. OpenMenu adds the popup to the queue, turns
 * on both fade overlays and plays the two camera tweens forward. CloseMenu reverses these steps
 * and leaves the queue, but does nothing while the menu is shut or another app has the focus. The
 * static Instance lets other objects close the menu through TryCloseMenu.
 */
using UnityEngine;

public class UIPurchaseMenu : UIPopup
{
    [SerializeField]
    private GameObject _bundleFreeGems;

    [SerializeField]
    private GameObject _bundlePlayBBG;

    public TweenPosition UICameraTween;

    public TweenPosition MainCameraTween;

    public GameObject FadeOut;

    public GameObject FadeOutLower;

    public bool MenuOpen;

    /// <summary>
    /// Points at the last instance to run Awake.
    /// </summary>
    public static UIPurchaseMenu Instance { get; private set; } //It's so an external object can tell the menu to go away.

    protected override void Awake()
    {
        Instance = this;
    }

    public static void TryCloseMenu()
    {
        if (Instance != null)
        {
            Instance.CloseMenu();
        }
    }

    public void ClickedGemsButton()
    {
        // The analytics event name comes from the name of the button that was clicked.
        UpsightManager.CustomEvent("Clicked_" + UIButton.current.name, "Gems_Menu");

        if (!MenuOpen)
        {
            OpenMenu();
        }
        else
        {
            CloseMenu();
        }
    }

    public override bool ClosePopup()
    {
        // Reports whether the menu was open before the close attempt, even if CloseMenu then
        // returns early because another app has the focus.
        bool result = MenuOpen;
        CloseMenu();

        return result;
    }

    private void OpenMenu()
    {
        AddToQueue();

        FadeOut.SetActive(true);
        FadeOutLower.SetActive(true);
        UICameraTween.PlayForward();
        MainCameraTween.PlayForward();
        MenuOpen = true;
    }

    public void CloseMenu()
    {
        //We won't want to close if another app has the focus
        if (MenuOpen && !SocialMediaManager.Instance.OtherAppFocus)
        {
            FadeOut.SetActive(false);
            FadeOutLower.SetActive(false);
            UICameraTween.PlayReverse();
            MainCameraTween.PlayReverse();
            MenuOpen = false;

            RemoveFromQueue();
        }
    }
}
