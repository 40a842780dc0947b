using System;
using UnityEngine.Events;
using PelriTor.IAP;

/// <summary>vg_IAPManagers: a purchase went through; listeners get the product bought.</summary>
[Serializable]
public class OnProductPurchaseEvent : UnityEvent<vg_IAPManagers.IAPProduct>
{
}
