/*
 * A single pooled alert line. init binds it to its manager, writes text and color into the child
 * TextMeshPro label, places it, and schedules a wait-then-fade action on the label. The manager
 * shifts it with modifyPosition, stops its actions with removeEffects before reuse, and pools it
 * through removeMessage.
 */
using Cocos2D;
using TMPro;
using UnityEngine;

public class GUIAlertMessage : MonoBehaviour
{
    public float _timeToFade = 1f;
    private GUIAlertMessageManager _messageManager;
    private Transform _transform;
    private TextMeshProUGUI _text;

    private int _invokeId;

    public void init(GUIAlertMessageManager messageManager, float time, Vector3 position, string text, Color color)
    {
        _transform = transform;
        _messageManager = messageManager;
        // Expects a child named Text that carries a TextMeshProUGUI.
        _text = transform.Find("Text").GetComponent<TextMeshProUGUI>();

        _text.text = text;
        _text.color = color;
        _transform.position = position;

        // Visible time is time plus _timeToFade; a 2-second hold with the default 1-second fade
        // lasts 3 seconds.
        CCFiniteTimeAction delay = new CCDelayTime(time);
        CCFiniteTimeAction fade = new CCFadeOut(_timeToFade);
        CCSequence sequence = new CCSequence(delay, fade);

        Singleton<CCActionManager>.Instance.AddAction(sequence, _text, false);
    }

    public void removeEffects()
    {
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_text);
    }

    public void removeMessage()
    {
        _messageManager.removeMessage(this);
    }

    public void modifyPosition(Vector3 modifyPos)
    {
        _transform.localPosition += modifyPos;
    }
}
