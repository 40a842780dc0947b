using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The carts at the main player's village: a fixed number of slots, laid out in rows of slotsPerRow
/// near the battle map's edge, slotSpacing cells apart; a cart takes driveSec seconds to drive in or
/// out. A cart arrives on the first free slot (none arrives when all are taken).
/// </summary>
public class CaravanManager
{
    public const string CARAVAN_PREFAB = "items/caravans/Caravan";
    /// <summary>The battle-map cell of the first slot.</summary>
    public const int FIRST_SLOT_X = 4;
    public const int FIRST_SLOT_Y = 8;

    private readonly List<CaravanSlot> slots = new List<CaravanSlot>();
    private readonly List<Caravan> caravans = new List<Caravan>();
    private readonly int driveSec;

    public CaravanManager(int nSlots, int slotsPerRow, int driveSec, int slotSpacing)
    {
        this.driveSec = driveSec;
        for (int i = 0; i < nSlots; i++)
            slots.Add(new CaravanSlot(new Point(FIRST_SLOT_X + (i % slotsPerRow) * slotSpacing, FIRST_SLOT_Y + (i / slotsPerRow) * slotSpacing)));
    }

    /// <summary>A resource cart of model with the resources, under id, until completeTime; null when no slot is free.</summary>
    public Caravan addCaravan(CartModel model, Dictionary<EResource, int> resources, int id, double completeTime)
    {
        Caravan c = add(model, id, completeTime);
        if (c != null)
            c.setResources(resources);
        return c;
    }

    /// <summary>A support cart of model with the troops playerName sent, under id, until completeTime; null when no slot is free.</summary>
    public Caravan addCaravan(CartModel model, int id, UnitProfiles units, double completeTime, string playerName)
    {
        Caravan c = add(model, id, completeTime);
        if (c != null)
            c.setSupportArmy(units, playerName);
        return c;
    }

    public IList<CaravanSlot> getCaravanSlots()
    {
        return slots;
    }

    /// <summary>The carts at the village, in the order they came.</summary>
    public List<Caravan> getCaravans()
    {
        return caravans;
    }

    public int getDriveSec()
    {
        return driveSec;
    }

    /// <summary>The cart has gone: its slot is free again.</summary>
    public void removeCaravan(Caravan caravan)
    {
        caravans.Remove(caravan);
        foreach (CaravanSlot slot in slots)
            if (slot.caravan == caravan)
            {
                slot.caravan = null;
                slot.occupy = false;
            }
        caravan.remove();
    }

    /// <summary>The game closes the player: every cart is taken away.</summary>
    public void onGameClose()
    {
        foreach (Caravan c in caravans.ToArray())
            removeCaravan(c);
    }

    private Caravan add(CartModel model, int id, double completeTime)
    {
        CaravanSlot slot = slots.Find(s => !s.occupy);
        if (slot == null)
            return null;
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(CARAVAN_PREFAB));
        go.name = "Caravan " + id;
        Caravan c = go.GetComponent<Caravan>();
        slot.occupy = true;
        slot.caravan = c;
        caravans.Add(c);
        c.init(this, slot, model, id, completeTime);
        return c;
    }
}
