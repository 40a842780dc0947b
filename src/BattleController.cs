using GarnoVik;

/// <summary>
/// Runs one battle. update steps the clock: the pre-battle countdown, after which the battle starts
/// on its own (the first spawn starts it sooner, through startTheBattle), then the battle clock. The
/// battle ends when its time is over, when the whole base is destroyed, or when the attacker has no
/// unit or squad left to spawn and none on the map (or through endTheBattle). Each frame the share
/// destroyed and the stars (IStarsBehaviour) are worked out again into the BattleInfo; stolen loot
/// goes into it from the buildings' events until the battle ends, stolen mana into the attack items.
/// Events: OnStartBattle; OnEndBattle, then OnPostEndBattle; OnCurStarsChanged(stars, stars won now).
/// </summary>
public class BattleController
{
    public delegate void BattleEvent();
    public delegate void StarsChanged(int curStars, int incremented);

    /// <summary>True from the start of a battle to its end.</summary>
    public static bool BATTLE_STARTED;

    public event BattleEvent OnStartBattle;
    public event BattleEvent OnEndBattle;
    public event BattleEvent OnPostEndBattle;
    public event StarsChanged OnCurStarsChanged;

    private readonly BattleInfo info;
    private readonly IStarsBehaviour starsBehaviour;
    private AttackItems attackItems;

    private bool started;
    private bool ended;
    private bool townHallDestroyed;
    private float preBattleTime;
    private float battleTime;
    private int manaStolen;

    public BattleController(BattleInfo info, IStarsBehaviour starsBehaviour)
    {
        this.info = info;
        this.starsBehaviour = starsBehaviour;
        BATTLE_STARTED = false;

        BattleMapGameEntity.BuildingDestroyedEvent += onBuildingDestroyed;
        BattleMapGameEntity.ResourceStolenEvent += onResourceStolen;
    }

    public void update(float dt)
    {
        if (ended)
            return;

        if (!started)
        {
            preBattleTime += dt;
            if (preBattleTime >= info.getPreBattleSec())
                startTheBattle();
            return;
        }

        battleTime += dt;
        updateStars();

        if (battleTime >= info.getTotalSec() || info.getCurPercentageDestroyed() >= 1f || isArmyGone())
            endTheBattle();
    }

    private void updateStars()
    {
        int destroyed = Building.getDestroyedButWalls();
        int total = Building.getRemainingButWalls() + destroyed;
        float percentage = total == 0 ? 0f : (float)destroyed / total;
        info.setCurPercentageDestroyed(percentage);

        int stars = starsBehaviour.calculateStars(percentage, townHallDestroyed);
        int incremented = stars - info.getCurStars();
        if (incremented > 0)
        {
            info.setCurStars(stars);
            if (OnCurStarsChanged != null)
                OnCurStarsChanged(stars, incremented);
        }
    }

    private bool isArmyGone()
    {
        return attackItems != null && !attackItems.hasArmyLeft()
            && Singleton<BattleMap>.Instance.getAttackerTeam().getNumUnits() == 0;
    }

    public void startTheBattle()
    {
        if (started || ended)
            return;
        started = true;
        BATTLE_STARTED = true;
        if (OnStartBattle != null)
            OnStartBattle();
    }

    public void endTheBattle()
    {
        if (ended)
            return;
        if (started)
            updateStars();
        ended = true;
        BATTLE_STARTED = false;
        if (OnEndBattle != null)
            OnEndBattle();
        if (OnPostEndBattle != null)
            OnPostEndBattle();
    }

    public bool isBattleStarted() { return started; }

    /// <summary>Seconds left on the clock that runs: the pre-battle countdown, then the battle's.</summary>
    public float getTimeLeft() { return started ? info.getTotalSec() - battleTime : info.getPreBattleSec() - preBattleTime; }

    public bool isBattleEnded() { return ended; }

    public BattleInfo getBattleInfo() { return info; }

    public void setAttackItems(AttackItems items) { attackItems = items; }

    public AttackItems getAttackItems() { return attackItems; }

    /// <summary>The mana taken from the defender's mana buildings in this battle.</summary>
    public int getManaStolenOnBattle() { return manaStolen; }

    /// <summary>Leaves the buildings' events and the battle-started flag.</summary>
    public void clear()
    {
        BattleMapGameEntity.BuildingDestroyedEvent -= onBuildingDestroyed;
        BattleMapGameEntity.ResourceStolenEvent -= onResourceStolen;
        BATTLE_STARTED = false;
    }

    private void onBuildingDestroyed(Building building)
    {
        if (building.buildingModel.TID == TID.TID_BUILDING_TOWN_HALL)
            townHallDestroyed = true;
    }

    private void onResourceStolen(BuildingResource building, int stolen)
    {
        if (ended)
            return;
        switch (building.resourceModel.TID)
        {
            case TID.TID_GOLD:
                info.addResourceReward(EResource.GOLD, stolen);
                break;
            case TID.TID_FOOD:
                info.addResourceReward(EResource.FOOD, stolen);
                break;
            case TID.TID_STONES:
                info.addResourceReward(EResource.STONES, stolen);
                break;
            case TID.TID_MANA:
                manaStolen += stolen;
                if (attackItems != null)
                    attackItems.addMana(stolen);
                break;
        }
    }
}
