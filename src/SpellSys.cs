/*
 * SpellInfo pairs a spell TID with its level. SpellSys keeps one SpellInfo per TID and unlocks new
 * ones from the spell model table when the town level changes, or when checkNewSpells is called
 * with the main base level. The unlock only adds missing TIDs, so levels set through spellLevelUp
 * or setSpellLevel survive it.
 */
using System.Collections.Generic;
using UnityEngine;
using GarnoVik;

public class SpellInfo
{
    TID _tid;
    int _level;

    public SpellInfo(TID tid, int level = 0)
    {
        _tid = tid;
        _level = level;
    }

    public void setLevel(int level)
    {
        _level = level;
    }

    public void levelUp()
    {
        ++_level;
    }

    public TID getTID()
    {
        return _tid;
    }

    public int getLevel()
    {
        return _level;
    }
}

public class SpellSys
{
    Dictionary<TID, SpellInfo> _spells;

    public SpellSys()
    {
        _spells = new Dictionary<TID, SpellInfo>();

        if (BuildingManager.Instance != null)
            BuildingManager.Instance.OnTownLevelChange += checkNewSpellsWithLevel;

        // Removing before adding keeps this instance's handler subscribed at most once.
        SceneManager.Instance.OnBattleMapSceneWasLoaded -= handleFinishLoadScene;
        SceneManager.Instance.OnBattleMapSceneWasLoaded += handleFinishLoadScene;
    }

    private void handleFinishLoadScene()
    {
    }

    public void checkNewSpells()
    {
        int townHallLevel = BuildingManager.Instance.getMainBaseLevel();
        checkNewSpellsWithLevel(townHallLevel);
    }

    void checkNewSpellsWithLevel(int townHallLevel)
    {
        List<SpellModel> spellModels = SpellModel.getAllExcelRows();
        foreach (SpellModel spellModel in spellModels)
        {
            // With main base level 3, a model with SpellHouseLevel 2 is added at level 0, and one
            // with 4 is skipped until the level reaches 4.
            if (!_spells.ContainsKey(spellModel.TID) &&
                spellModel.SpellHouseLevel <= townHallLevel)
            {
                addSpell(spellModel.TID);
            }
        }
    }

    public void addSpell(TID newSpell, int level = 0)
    {
        if (!_spells.ContainsKey(newSpell))
        {
            _spells.Add(newSpell, new SpellInfo(newSpell, level));
        }
    }

    public void spellLevelUp(TID tid)
    {
        SpellInfo spellInfo;

        if (_spells.TryGetValue(tid, out spellInfo))
        {
            spellInfo.levelUp();
        }
    }

    public void setSpellLevel(TID tid, int level)
    {
        SpellInfo spellInfo;

        if (_spells.TryGetValue(tid, out spellInfo))
        {
            spellInfo.setLevel(level);
        }
    }

    public void setSpells(Dictionary<TID, SpellInfo> spells)
    {
        // Keeps the caller's dictionary itself, not a copy.
        _spells = spells;
    }

    public List<SpellInfo> getAllSpellsInfo()
    {
        // The list is new, but its SpellInfo objects are the stored ones, so changing them changes
        // the stored levels.
        List<SpellInfo> allSpelsInfo = new List<SpellInfo>();
        
        foreach (SpellInfo spellInfo in _spells.Values)
        {
            allSpelsInfo.Add(spellInfo);
        }

        return allSpelsInfo;
    }
}
