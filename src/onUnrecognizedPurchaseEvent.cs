using System;
using UnityEngine.Events;

/// <summary>vg_IAPManagers: the store sold a product the game does not know; listeners get the reason and the store's product id.</summary>
[Serializable]
public class onUnrecognizedPurchaseEvent : UnityEvent<string, string>
{
}
