using System;
using System.Collections.Generic;
using GarnoVik.Game;
using UnityEngine;

/// <summary>
/// A cart at the main player's village: it drives in from the map's edge to its slot, waits to be
/// collected until its completion time (its TimePlanner) and then drives off. A resource cart carries
/// resources (and the treasure its model names); a support cart carries troops a clan mate sent.
/// Collecting it gives the player what it carries (CollectCaravan), and it drives off.
/// </summary>
public class Caravan : MonoBehaviour
{
    /// <summary>The support troops a cart carries.</summary>
    public class Squad
    {
        private readonly UnitProfiles supportArmy;

        public Squad(UnitProfiles supportArmy)
        {
            this.supportArmy = supportArmy;
        }

        public UnitProfiles getSupportArmy()
        {
            return supportArmy;
        }
    }

    private enum State { Arriving, Parked, Leaving, Gone }

    public CartModel _model;

    private CaravanManager manager;
    private CaravanSlot slot;
    private int id;
    private TimePlanner timePlanner;
    private Dictionary<EResource, int> resources = new Dictionary<EResource, int>();
    private Squad squad = new Squad(new UnitProfiles());
    private string playerName = string.Empty;
    private State state;
    private float moveLeft;
    private Vector2 from;
    private Vector2 to;

    /// <summary>Starts the cart towards slot; it stays until completeTime.</summary>
    public void init(CaravanManager manager, CaravanSlot slot, CartModel model, int id, double completeTime)
    {
        this.manager = manager;
        this.slot = slot;
        _model = model;
        this.id = id;
        GlobalTimePlanner time = SingletonEntity<GlobalTimePlanner>.Instance;
        timePlanner = time.createAndRegisterTimePlanner(id, Math.Max(0, time.remainingTimeSec(completeTime)), completeTime, leave, 1f);
        to = GridExtensions.gridSpaceToWorldSpace(slot.cell, Constants.BATTLE_MAP_GRID_SPACE);
        from = GridExtensions.gridSpaceToWorldSpace(new Point(0, slot.cell.y), Constants.BATTLE_MAP_GRID_SPACE);
        drive(State.Arriving);
    }

    public void setResources(Dictionary<EResource, int> resources)
    {
        this.resources = resources ?? new Dictionary<EResource, int>();
    }

    public void setSupportArmy(UnitProfiles units, string playerName)
    {
        squad = new Squad(units ?? new UnitProfiles());
        this.playerName = playerName ?? string.Empty;
    }

    public int getID()
    {
        return id;
    }

    public TimePlanner getTimePlanner()
    {
        return timePlanner;
    }

    public int getResourceLoot(EResource resource)
    {
        int amount;
        return resources.TryGetValue(resource, out amount) ? amount : 0;
    }

    /// <summary>The treasure the cart's model carries (its LootItem), TID_NONE for none.</summary>
    public TID getTreasure()
    {
        TID tid;
        if (_model == null || string.IsNullOrEmpty(_model.LootItem) || !Enum.TryParse(_model.LootItem, out tid))
            return TID.TID_NONE;
        return tid;
    }

    public int getTreasureLevel()
    {
        return _model == null ? 0 : _model.Level;
    }

    public string getPlayerName()
    {
        return playerName;
    }

    public Squad getSquadRepresentation()
    {
        return squad;
    }

    public bool isMoving()
    {
        return (state == State.Arriving || state == State.Leaving) && moveLeft > 0;
    }

    public bool isBeingRemoved()
    {
        return state == State.Leaving || state == State.Gone;
    }

    /// <summary>
    /// The player takes what the parked cart carries: its resources, or its troops into support
    /// (CollectCaravan tells the server); then it drives off. False when it is not parked.
    /// </summary>
    public bool collect()
    {
        if (state != State.Parked)
            return false;
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        foreach (KeyValuePair<EResource, int> r in resources)
            p.getResourceM().modifyCurrentValue(r.Key, r.Value, this);
        if (!squad.getSupportArmy().isEmpty())
            p.getSupportSys().instantiateUnit(squad.getSupportArmy());
        Client.sendCmd(CMD.CollectCaravan, id.ToString());
        leave();
        return true;
    }

    /// <summary>The cart drives off (its time is up, or it was collected); it is removed when out of sight.</summary>
    public void leave()
    {
        if (isBeingRemoved())
            return;
        SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlanner);
        Vector2 slotPos = to;
        to = from;
        from = slotPos;
        drive(State.Leaving);
    }

    /// <summary>Stops the cart's timer and takes it away at once.</summary>
    public void remove()
    {
        SingletonEntity<GlobalTimePlanner>.Instance.unRegisterPlanner(timePlanner);
        state = State.Gone;
        Destroy(gameObject);
    }

    void Update()
    {
        if (!isMoving())
            return;
        moveLeft = Mathf.Max(0, moveLeft - Time.deltaTime);
        place();
        if (moveLeft > 0)
            return;
        if (state == State.Arriving)
            state = State.Parked;
        else
        {
            state = State.Gone;
            manager.removeCaravan(this);
        }
    }

    private void drive(State newState)
    {
        state = newState;
        moveLeft = manager.getDriveSec();
        place();
    }

    private void place()
    {
        float total = manager.getDriveSec();
        float t = total > 0 ? 1 - moveLeft / total : 1;
        CSTransform.setPosition(transform, from + (to - from) * t);
    }
}
