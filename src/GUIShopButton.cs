/*
 * Button that shows a notification badge with a count when the amount is positive, and hides the
 * badge and clears the count otherwise.
 */
using UnityEngine;


using TMPro;
//GUIShopButton
public class GUIShopButton : GUISceneActivation
{
    private GameObject _notificationBadge;
    private TextMeshProUGUI _notificationNumber;

    protected override void Awake()
    {
        base.Awake();

        // Both named children must exist under this transform, since a missing one makes these
        // lookups throw.
        _notificationBadge = transform.Find("NotificationBadge").gameObject;
        _notificationNumber = transform.Find("NotificationText").GetComponent<TextMeshProUGUI>();
    }

    public void updateData(int amount)
    {
        if (amount > 0)
        {
            _notificationBadge.SetActive(true);
            _notificationNumber.text = amount.ToString();
        }
        else
        {
            _notificationBadge.SetActive(false);
            _notificationNumber.text = string.Empty;
        }
    }
}
