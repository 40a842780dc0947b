/*
 * Declares a GUI element type that adds nothing to GUIElement.
 */
using UnityEngine;
using TMPro;

public class GUIDefenseHistory : GUIElement {
}
