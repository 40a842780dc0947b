using UnityEngine.UI;

/// <summary>
/// The game's button: a UnityEngine.UI.Button (onClick, interactable), so the same component is reached as either.
/// </summary>
public class UIButton : Button
{
}
