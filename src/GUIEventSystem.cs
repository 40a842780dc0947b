using UnityEngine;

/// <summary>
/// The GUI's event system (BothGUIManager._eventSystem): the scene object through which the GUI gets
/// its clicks and touches.
/// </summary>
public class GUIEventSystem : MonoBehaviour
{
}
