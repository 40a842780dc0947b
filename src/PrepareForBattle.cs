using System.Collections.Generic;
using SimpleJSON;
using GarnoVik.Replay;

/// <summary>
/// Makes the attacker's items for a battle and puts their units on the map, not yet spawned
/// (BattleMap.preSpawnUnitForBattle), so that a spawn only places a unit that exists. In an attack the
/// items are the army on its way to the node (the main player's attack move: its units, and its clan
/// support squad as one item) and the equipped spells at their researched level, with the mana the
/// player had before the battle; in a replay they are the items and mana the replay log recorded.
/// </summary>
public class PrepareForBattle
{
    private readonly BattleMap battleMap;
    private readonly List<AttackItem> items = new List<AttackItem>();
    private readonly AttackItems attackItems;

    public PrepareForBattle(BattleMap battleMap)
    {
        this.battleMap = battleMap;
        int mana = Singleton<SceneManager>.Instance.isReplay() ? addRecordedItems() : addArmyAndSpells();
        attackItems = new AttackItems(items, mana);
    }

    public AttackItems getAttackItems()
    {
        return attackItems;
    }

    private int addArmyAndSpells()
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        BigMapUnitMoveInfo move = player.getAttackSys().getMoveInfo();
        if (move != null)
        {
            if (move.army != null)
            {
                IIterator it = move.army.getIterator();
                while (it.hasNext())
                {
                    UnitProfiles.UnitP units = (UnitProfiles.UnitP)it.next();
                    addUnitItem(units.tid, units.level, units.count);
                }
            }
            if (move.supportArmy != null && move.supportArmy.getIterator().hasNext())
                addSquadItem(move.supportArmy);
        }

        foreach (TID spell in player.getSpellEquipped().getSpells())
        {
            if (spell != TID.TID_NONE)
                items.Add(new AttackItem(TID.TID_ATTACK_ITEM_SPELL, spell, player.getReserachInfo().getLevel(spell), 0));
        }
        return player.getAvaliableManaSys().getManaBeforeBattle();
    }

    private int addRecordedItems()
    {
        ReplayLog log = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getMediaReplay().getReplayLog();
        foreach (JSONNode item in log.getAttackItems().Children)
        {
            TID tid = (TID)item["t"].AsInt;
            int level = item["l"].AsInt;
            switch ((TID)item["at"].AsInt)
            {
                case TID.TID_ATTACK_ITEM_UNIT:
                    addUnitItem(tid, level, item["c"].AsInt);
                    break;
                case TID.TID_ATTACK_ITEM_SQUAD:
                    addSquadItem(GameStateVP400.jsonNodeToUnitProfiles(item["u"].AsArray));
                    break;
                default:
                    items.Add(new AttackItem(TID.TID_ATTACK_ITEM_SPELL, tid, level, 0));
                    break;
            }
        }
        return log.getStartMana();
    }

    private void addUnitItem(TID tid, int level, int count)
    {
        List<int> ids = new List<int>();
        preSpawn(BaseModel<UnitModel>.getByTID(tid, level), count, ids);
        items.Add(new UnitItem(tid, level, ids));
    }

    private void addSquadItem(UnitProfiles army)
    {
        List<int> ids = new List<int>();
        IIterator it = army.getIterator();
        while (it.hasNext())
        {
            UnitProfiles.UnitP units = (UnitProfiles.UnitP)it.next();
            preSpawn(BaseModel<UnitModel>.getByTID(units.tid, units.level), units.count, ids);
        }
        items.Add(new SquadItem(army, ids));
    }

    private void preSpawn(UnitModel model, int count, List<int> ids)
    {
        for (int i = 0; i < count; i++)
        {
            int id = AdminID.getNextValidID();
            battleMap.preSpawnUnitForBattle(model, id);
            ids.Add(id);
        }
    }
}
