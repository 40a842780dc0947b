/*
 * Serializable pairing of a building TID with its button types.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class GUIBuildingButtonsINFO
{
    public TID typeBuilding;
    public List<GUIBuildingButtonsManager.TYPE_BUTTON> buttons;
}
