using System;
using UnityEngine.Events;

/// <summary>vg_IAPManagers: the store could not start; listeners get the reason.</summary>
[Serializable]
public class onInitializeFailEvent : UnityEvent<string>
{
}
