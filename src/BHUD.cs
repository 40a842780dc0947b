using UnityEngine;

/// <summary>
/// A building HUD: a piece of GUI bound to one battle map entity. HUDs on an entity's own
/// "EntityGUI" are bound once by setBuildingAndRegisterListeners. The shared HUDs of the GUIManager
/// (name, level, bars, arrows, placing buttons) are slots: setupWith(entity, true) binds a slot to
/// an entity and shows it over the entity, setupWith(x, false) frees it (entity null) and hides it.
/// </summary>
public class BHUD : MonoBehaviour
{
    protected BattleMapGameEntity _entity;
    private bool _slot;

    /// <summary>Looks up the HUD's parts; called once before the first setupWith.</summary>
    public virtual void init()
    {
    }

    public BattleMapGameEntity getBattleMapEntity()
    {
        return _entity;
    }

    public virtual void setBuildingAndRegisterListeners(BattleMapGameEntity entity)
    {
        _entity = entity;
    }

    public virtual void setupWith(BattleMapGameEntity entity, bool selected)
    {
        _slot = true;
        if (selected && entity != null)
        {
            _entity = entity;
            gameObject.SetActive(true);
            followEntity();
            refresh();
        }
        else
        {
            _entity = null;
            gameObject.SetActive(false);
        }
    }

    /// <summary>Updates what the HUD shows of its entity; runs on binding and then every frame.</summary>
    protected virtual void refresh()
    {
    }

    protected virtual void LateUpdate()
    {
        if (!_slot || (object)_entity == null)
            return;
        if (_entity == null)
        {
            // The entity was destroyed while bound: the slot frees itself.
            setupWith(null, false);
            return;
        }
        followEntity();
        refresh();
    }

    /// <summary>Keeps the HUD over the entity's centre.</summary>
    protected void followEntity()
    {
        Vector2 center = _entity.getCenter();
        transform.position = new Vector3(center.x, center.y, transform.position.z);
    }
}
