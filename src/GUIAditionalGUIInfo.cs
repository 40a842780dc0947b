using UnityEngine;

/// <summary>
/// The GUI's information bubble (GUIManager._guiInfo), held for whoever shows extra information.
/// </summary>
public class GUIAditionalGUIInfo : MonoBehaviour
{
}
