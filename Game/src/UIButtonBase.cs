using UnityEngine;

/// <summary>
/// Base for tk2d buttons; subclasses supply ClickEvent and may override the press hooks.
/// </summary>
[RequireComponent(typeof(tk2dUIItem))]
[RequireComponent(typeof(BoxCollider))]
public abstract class UIButtonBase : MonoBehaviour {

    private tk2dUIItem _ui;

    //This does the what it needs to do like show the next menu when pressed 
    public abstract void ClickEvent ();
    
    //Check whether or nto to listen for the release event
    public virtual void OnEnable()
	{
        // Handlers are added on enable and removed on disable so a re-enabled button never fires
        // twice per click.
        if ((_ui = GetComponent<tk2dUIItem>()) != null)
        {
            _ui.OnClick += ClickEvent;

            _ui.OnUp += UpEvent;
            _ui.OnDown += DownEvent;
            _ui.OnRelease += ReleaseEvent;
        }else
            Debug.Log("Attach Tk 2d UIItem Script to: " + gameObject.name);
    }

    public virtual void DownEvent ()
    {

    }

    public virtual void UpEvent ()
    {

    }

    public virtual void ReleaseEvent()
    {

    }

    public virtual void OnDisable()
    {
        // Skipped when enable found no tk2dUIItem, since nothing was subscribed.
        if(_ui != null)
        {
            _ui.OnClick -= ClickEvent;

            _ui.OnUp -= UpEvent;
            _ui.OnDown -= DownEvent;
            _ui.OnRelease -= ReleaseEvent;
        }
    }
}
