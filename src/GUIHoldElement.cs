using UnityEngine.UI;

/// <summary>
/// A GUI element that runs an action each time it is pressed (its Button's click), while it is
/// clickable.
/// </summary>
public class GUIHoldElement : UnityEngine.MonoBehaviour
{
    public delegate void HoldAction();

    private HoldAction _action;
    private bool _clickable = true;
    private bool _listening;

    public void init(HoldAction action)
    {
        _action = action;
        if (!_listening)
        {
            _listening = true;
            GetComponent<Button>().onClick.AddListener(press);
        }
    }

    public void setClickable(bool clickable)
    {
        _clickable = clickable;
    }

    private void press()
    {
        if (_clickable && _action != null)
            _action();
    }
}
