using UnityEngine.UI;

/// <summary>
/// Shared HUD shown over a new building being placed: child "Accept" places it (BuildingManager
/// addCurrentEntity), child "Cancel" gives it up. Accept works only while the spot is free.
/// </summary>
public class BHUDConstruction : BHUD
{
    private Button _accept;
    private Button _cancel;

    public override void init()
    {
        _accept = transform.Find("Accept").GetComponent<Button>();
        _cancel = transform.Find("Cancel").GetComponent<Button>();
        _accept.onClick.AddListener(clickInAccept);
        _cancel.onClick.AddListener(clickInCancel);
    }

    public override void setupWith(BattleMapGameEntity entity, bool selected)
    {
        if (_entity != null)
            _entity.getController().getListeners().removeCanBuildListener(onCanBuild);
        base.setupWith(entity, selected);
        if (_entity != null)
        {
            _entity.getController().getListeners().addCanBuildListener(onCanBuild);
            onCanBuild(_entity.getController().canBuild());
        }
    }

    private bool onCanBuild(bool canBuild)
    {
        _accept.interactable = canBuild;
        return true;
    }

    private void clickInAccept()
    {
        if (_entity != null && _entity.getController().canBuild())
            Singleton<BuildingManager>.Instance.addCurrentEntity();
    }

    private void clickInCancel()
    {
        Singleton<BuildingManager>.Instance.deleteBuildingIfCreating();
    }
}
