using UnityEngine;
using TMPro;

/// <summary>
/// The name label of a building HUD (its TextMeshProUGUI).
/// </summary>
public class BHUDName : MonoBehaviour
{
    public void setText(string text)
    {
        GetComponent<TextMeshProUGUI>().text = text;
    }
}
