/*
 * Keeps a resource building's sign sprite in step with its collector. When bound to an entity, it
 * subscribes to the building's signal and capacity events. It sorts the amount against the
 * collector's maximum into one of three fill buckets, and swaps the sprite only when the bucket
 * changes. The sign stays hidden until the building signals, and the handlers are removed on
 * rebinding or destruction.
 */
using UnityEngine;

/// <summary>
/// The "ready to collect" / "storage full" sign over a resource building (a SpriteRenderer on the
/// entity's GUI). It shows while the building raises its signal, with the picture of how full its
/// collector is: "&lt;resource&gt;_&lt;mine|collector|storage&gt;_&lt;empty|half|full&gt;".
/// </summary>
public class BHUDStorageImage : BHUD
{
    public enum TCapacity
    {
        EMPTY,
        HALF,
        FULL
    }

    private BuildingResource _building;
    private SpriteRenderer _renderer;
    private TCapacity _capacity = TCapacity.EMPTY;

    public override void setBuildingAndRegisterListeners(BattleMapGameEntity entity)
    {
        // Drops the handlers on any building bound before, so rebinding never leaves two buildings
        // driving this sign.
        unregister();
        base.setBuildingAndRegisterListeners(entity);
        _renderer = GetComponent<SpriteRenderer>();
        _building = entity as BuildingResource;
        // Non-resource entities leave the sign unbound; unregister has already set _building to
        // null.
        if (_building == null)
            return;
        _building.OnShowSignal += showSignal;
        _building.OnAddCapacity += onAmountChanged;
        // Starts from the collector's current amount, or 0 without a collector, then hides the
        // sign until the building raises its signal.
        onAmountChanged(_building.getCollector() == null ? 0 : _building.getCollector().getAmount());
        showSignal(false);
    }

    private void showSignal(bool show)
    {
        if (_renderer != null)
            _renderer.enabled = show;
    }

    private void onAmountChanged(int amount)
    {
        Collector collector = _building.getCollector();
        int max = collector == null ? 0 : collector.getMaxCapacity();
        // With a maximum of 100: 0 gives EMPTY, 40 gives HALF, and 100 or more gives FULL. A
        // maximum of 0 or less always gives EMPTY.
        TCapacity capacity = max <= 0 || amount <= 0 ? TCapacity.EMPTY : amount >= max ? TCapacity.FULL : TCapacity.HALF;
        // _capacity starts at EMPTY, so the null-sprite check forces the first load even when the
        // first bucket is EMPTY.
        if (capacity == _capacity && _renderer != null && _renderer.sprite != null)
            return;
        _capacity = capacity;
        EResource res = _building.getResource();
        // A gold collector uses "mine", so a gold collector at 40 of 100 loads gold_mine_half.
        string kind = _building.isBuildingCollector() ? (res == EResource.GOLD ? "mine" : "collector") : "storage";
        string name = res.ToString().ToLower() + "_" + kind + "_" + capacity.ToString().ToLower();
        if (_renderer != null)
            _renderer.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(name, "FullAtlas/buildings_and_misc");
    }

    private void unregister()
    {
        if (_building == null)
            return;
        _building.OnShowSignal -= showSignal;
        _building.OnAddCapacity -= onAmountChanged;
        _building = null;
    }

    void OnDestroy()
    {
        // Stops the building's events from calling into a destroyed sign.
        unregister();
    }
}
