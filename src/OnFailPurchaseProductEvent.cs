using System;
using UnityEngine.Events;
using PelriTor.IAP;

/// <summary>vg_IAPManagers: a purchase failed; listeners get the reason and the product.</summary>
[Serializable]
public class OnFailPurchaseProductEvent : UnityEvent<string, vg_IAPManagers.IAPProduct>
{
}
