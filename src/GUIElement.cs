using UnityEngine;

/// <summary>
/// Base of the game's pop-ups and panels. An element starts hidden (Awake); show() activates its object
/// and, with addToPopUpOpen, tells the GUIManager a pop-up is open; hide() deactivates it, has the
/// GUIManager recount the open pop-ups without it, and raises OnHide.
/// </summary>
public class GUIElement : MonoBehaviour
{
    public delegate void Hidden();
    public event Hidden OnHide;

    protected GUIManager _GUIManager;

    private bool _visible;
    private bool _hiding;

    protected virtual void Awake()
    {
        _GUIManager = Singleton<GUIManager>.Instance;
        _visible = false;
        gameObject.SetActive(false);
    }

    public virtual void show(bool addToPopUpOpen = true)
    {
        CancelInvoke("hideDelayed");
        _hiding = false;
        _visible = true;
        gameObject.SetActive(true);
        if (addToPopUpOpen && _GUIManager != null)
        {
            _GUIManager.setSomePopUpOpen(true);
        }
    }

    public virtual void hide()
    {
        hideNow();
    }

    /// <summary>Hides after delay seconds (0: now); until then isHiding() is true.</summary>
    public void hide(float delay)
    {
        if (delay <= 0)
        {
            hide();
            return;
        }
        _hiding = true;
        Invoke("hideDelayed", delay);
    }

    private void hideDelayed()
    {
        hide();
    }

    private void hideNow()
    {
        _hiding = false;
        _visible = false;
        if (_GUIManager != null)
        {
            _GUIManager.checkSomePopUpOpen(this);
        }
        gameObject.SetActive(false);
        if (OnHide != null)
        {
            OnHide();
        }
    }

    public bool isVisible()
    {
        return _visible;
    }

    public bool isHiding()
    {
        return _hiding;
    }
}
