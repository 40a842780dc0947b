/*
 * Keeps a capped stack of on-screen alerts. Start registers this object with BothGUIManager and
 * subscribes to the action manager's reset so alerts are cleared then. Each addMessage first
 * pushes existing alerts up by _distance, then places the new one at this object's position,
 * recycling the oldest alert once _maxMessages is reached.
 */
using System.Collections.Generic;
using Cocos2D;
using UnityEngine;

public class GUIAlertMessageManager : MonoBehaviour
{
    public float _timeToDisapear = 0;
    public float _distance = 0;

    public int _maxMessages = 10;

    private BothGUIManager _bothGUIManager;
    private List<GUIAlertMessage> _alertMessages;
    private Vector3 _distBetweenMessages;
    private Transform _transform;

    private void Start()
    {
        _bothGUIManager = Singleton<BothGUIManager>.Instance;
        _bothGUIManager.setAlertMessages(this);
        _transform = transform;

        // Only y is set, so with the default _distance of 0 all alerts overlap.
        _distBetweenMessages = Vector2.up * _distance;
        _alertMessages = new List<GUIAlertMessage>();

        // Removing before adding keeps a single subscription if Start runs again.
        Singleton<CCActionManager>.Instance.onReset -= clearAllMessages;
        Singleton<CCActionManager>.Instance.onReset += clearAllMessages;
    }

    public void addMessage(string text, Color color)
    {
        moveAllTop();

        GUIAlertMessage alertMessage;


        // At the cap (10 by default) the oldest alert at index 0 has its fade stopped, moves to
        // the end of the list and is drawn last, so an eleventh alert reuses the first.
        if (_alertMessages.Count < _maxMessages)
        {
            alertMessage = PoolSystem.guiMessagesPrefabPool.newObject().GetComponent<GUIAlertMessage>();
            alertMessage.transform.SetParent(_transform);
            alertMessage.transform.localScale = Vector3.one;
            alertMessage.init(this, _timeToDisapear, transform.position, text, color);
            _alertMessages.Add(alertMessage);
        }
        else
        {
            alertMessage = _alertMessages[0];
            alertMessage.removeEffects();
            _alertMessages.RemoveAt(0);
            alertMessage.transform.SetAsLastSibling();
            alertMessage.init(this, _timeToDisapear, transform.position, text, color);
            _alertMessages.Add(alertMessage);
        }

        // Red alerts also play the battle map's "Error Msg" effect.
        if (color == Color.red)
        {
            Singleton<BattleMap>.Instance.addEffectAndPlay("Error Msg", 0, 0, 0, 0, 0);
        }

    }

    public void moveAllTop()
    {
        for (int i = 0; i < _alertMessages.Count; i++)
        {
            _alertMessages[i].modifyPosition(_distBetweenMessages);
        }
    }

    public void removeMessage(GUIAlertMessage alertMessage)
    {
        _alertMessages.Remove(alertMessage);

        PoolSystem.guiMessagesPrefabPool.free(alertMessage.gameObject);



    }

    public void clearAllMessages()
    {
        // Walks backwards because removeMessage deletes from the list being indexed.
        for (int i = _alertMessages.Count - 1; i >= 0; i--)
        {
            removeMessage(_alertMessages[i]);
        }
        _alertMessages.Clear();
    }
}
