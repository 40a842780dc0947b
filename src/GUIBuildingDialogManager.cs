using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the building dialogs under it (GUIBuildingDialog children, each with its DIALOG_TYPE) and
/// opens the one a building button asks for. Registers itself with the GUIManager.
/// </summary>
public class GUIBuildingDialogManager : MonoBehaviour
{
    private List<GUIBuildingDialog> _dialogs;

    void Awake()
    {
        _dialogs = new List<GUIBuildingDialog>(GetComponentsInChildren<GUIBuildingDialog>(true));
        Singleton<GUIManager>.Instance.setGUIDialogManager(this);
    }

    public List<GUIElement> getAllDialogs()
    {
        return new List<GUIElement>(_dialogs.ToArray());
    }

    /// <summary>
    /// Shows the dialog of the button's type, filled with entity. False when no dialog here answers
    /// that button (the button then acts by itself).
    /// </summary>
    public bool showDialog(GUIBuildingButton button, BattleMapGameEntity entity)
    {
        GUIBuildingDialog.DIALOG_TYPE type;
        if (!dialogTypeOf(button.getTypeButton(), out type))
            return false;
        GUIBuildingDialog dialog = _dialogs.Find(d => d.getDialogType() == type);
        if (dialog == null)
            return false;
        dialog.show(true);
        dialog.updateData(entity);
        return true;
    }

    private static bool dialogTypeOf(GUIBuildingButtonsManager.TYPE_BUTTON button, out GUIBuildingDialog.DIALOG_TYPE type)
    {
        switch (button)
        {
            case GUIBuildingButtonsManager.TYPE_BUTTON.INFO: type = GUIBuildingDialog.DIALOG_TYPE.INFO; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.UPGRADE: type = GUIBuildingDialog.DIALOG_TYPE.UPGRADE; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.BARRACK_TROOPS: type = GUIBuildingDialog.DIALOG_TYPE.BARRACK; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.TROOPS: type = GUIBuildingDialog.DIALOG_TYPE.DEFENSE_ARMY; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.SPELLS: type = GUIBuildingDialog.DIALOG_TYPE.SPELL; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.ARMY_CAMP: type = GUIBuildingDialog.DIALOG_TYPE.ARMY_CAMP; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.RESEARCH: type = GUIBuildingDialog.DIALOG_TYPE.RESEARCH_LAB; return true;
            case GUIBuildingButtonsManager.TYPE_BUTTON.REPAIR_TOWN_HALL: type = GUIBuildingDialog.DIALOG_TYPE.REPAIR; return true;
            default: type = GUIBuildingDialog.DIALOG_TYPE.CONFIG; return false;
        }
    }
}
