/// <summary>
/// Shared HUD slot showing the selected entity's name (child "Name", a BHUDName).
/// </summary>
public class BHUDNameParent : BHUD
{
    private BHUDName _name;

    public override void init()
    {
        _name = transform.Find("Name").GetComponent<BHUDName>();
    }

    public BHUDName getBHUDName()
    {
        return _name;
    }

    public override void setupWith(BattleMapGameEntity entity, bool selected)
    {
        base.setupWith(entity, selected);
        if (_entity != null)
            _name.setText(TextModel.findByNameAndReplaceLbs(_entity.getCommonModel().getNameTID()));
    }
}
