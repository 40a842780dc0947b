/*
 * Tracks the main player's achievement progress, loading completed names and points from local
 * saves. When a village or big-map scene loads, or the player levels up, it rebuilds the
 * in-progress list from every model not yet completed whose level and prerequisites are met.
 * In-progress entries are grouped by action. Each action with a response class gets a TriggerSys
 * trigger whose fire calls updateAllPerAction, which recomputes status from live game state and
 * raises onFinishAchievement. Claiming through removeAchievements marks the name completed,
 * rebuilds, raises onClaimAchievement and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using GarnoVik;
using PelriTor.Framework.TriggerSys;

public class AchievementSys
{
    //*******************************event stuff****************************************

    public delegate void AchievementStatusChange(AchievementInfo info);
    /// <summary>
    /// Raised by checkFinish on updates after a rebuild, never during the rebuild itself.
    /// </summary>
    public event AchievementStatusChange onFinishAchievement;
    public event AchievementStatusChange onClaimAchievement;

    public delegate void AchievementLoaded();
    /// <summary>
    /// Raised at the end of every rebuild in calculateCurrentAchievement, not only the first.
    /// </summary>
    public event AchievementLoaded onFinishLoad;

    //************************~event stuff****************************************

    private const char SEPARATOR = '$';

    private int _achievementsPoints;
    private bool _finishLoad;

    /// <summary>
    /// Names of claimed achievements; this set gates availability and prerequisites, and it is what
    /// gets saved.
    /// </summary>
    private HashSet<string> _completedAchievements;
    /// <summary>
    /// first key: PelriTor.Framework.TriggerSys.TActions
    /// </summary>
    private Dictionary<TAction, List<AchievementInfo>> _currentAchievements;
    /// <summary>
    /// Ids of the triggers this class added to the player's TriggerSys, kept so each rebuild can
    /// remove them before adding new ones.
    /// </summary>
    private List<int> _triggerList;

    public AchievementSys(JSONNode completedAchievements, int currentPoints)
    {
        _finishLoad = false;
        // loadCompletedAchievements, called next, overwrites this with the locally saved points,
        // or with 0 when none are saved.
        _achievementsPoints = currentPoints;
        loadCompletedAchievements(completedAchievements);
        // Removing before adding leaves at most one subscription of this handler per instance.
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapLoaded;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapLoaded;
    }

    private void loadCompletedAchievements(JSONNode completedAchievements)
    {
        _completedAchievements = new HashSet<string>();

        string strPoints = SaveSys.getString("ACHIEVEMENT_POINTS", string.Empty, SaveSys.Mode.Local);
        // int.Parse throws if the saved text is not a number.
        _achievementsPoints = string.IsNullOrEmpty(strPoints)? 0: int.Parse(strPoints);

        string completedStr = SaveSys.getString("ACHIEVEMENTS", string.Empty, SaveSys.Mode.Local);
        // Names are stored joined by '$' with a trailing separator. Trimming and skipping empty
        // pieces discards the empty last piece and any blank entries, so an empty saved string
        // yields an empty set.
        string[] names = completedStr.Split(SEPARATOR);
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = names[i].Trim();
            if (!string.IsNullOrEmpty(names[i]))
            {
                _completedAchievements.Add(names[i]);
            }
        }
    }

    private void onBattleMapLoaded()
    {
        // The rebuild runs only in these two scenes, while the level-up subscription below is set
        // up on every battle map scene load.
        if(Singleton<SceneManager>.Instance.isVillage() || Singleton<SceneManager>.Instance.isBigMapScene())
           calculateCurrentAchievement();

        // This runs on each scene load, so the remove-then-add keeps OnPlayerLevelUp subscribed
        // only once.
        Singleton<DataPersistent>.Instance.getMainPlayer().OnPlayerLevelUp -= OnPlayerLevelUp;
        Singleton<DataPersistent>.Instance.getMainPlayer().OnPlayerLevelUp += OnPlayerLevelUp;
    }

    private void OnPlayerLevelUp(int level)
    {
        calculateCurrentAchievement();
    }

    private void calculateCurrentAchievement()
    {
        // A fresh dictionary replaces the old one, so statuses are recomputed from game state
        // rather than carried over.
        _currentAchievements = new Dictionary<TAction, List<AchievementInfo>>();
        IEnumerable<AchievementModel> models = BaseModel<AchievementModel>.getAllExcelRows();
        List<AchievementInfo> list;
        AchievementInfo info;
        TAction action;

        // Collects each distinct action once, so createAllTriggers adds at most one trigger per
        // action.
        HashSet<TAction> createTrigger = new HashSet<TAction>();

        foreach (AchievementModel model in models)
        {
            if(checkIfIsCurrentAvailable(model))
            {
                info = new AchievementInfo(model);
                action = stringToEAchivemenetActions(info.model.Action);
                if (_currentAchievements.TryGetValue(action, out list))//check if is already on list
                {
                    list.Add(info);
                }
                else//new
                {
                    list = new List<AchievementInfo>();
                    list.Add(info);
                    _currentAchievements.Add(action, list);
                }

                if (!createTrigger.Contains(action))
                {
                    createTrigger.Add(action);
                }

                // checkIfFinish is false here, so a rebuild raises no onFinishAchievement, even
                // for achievements already at their target.
                updateCurrentStatus(info, false);
            }
        }

        createAllTriggers(createTrigger);

        _finishLoad = true;

        if (onFinishLoad != null)
        {
            onFinishLoad();
        }
    }

    private void createAllTriggers(HashSet<TAction> createTrigger)
    {
        if (_triggerList == null)
        {
            _triggerList = new List<int>();
        }

        TriggerSys triggerSys = Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys();

        // Triggers from the previous rebuild are removed first, so repeated rebuilds do not stack
        // duplicate triggers.
        for (int i = _triggerList.Count - 1; i >= 0; --i)
        {
            triggerSys.removeTrigger(_triggerList[i]);
        }
        _triggerList.Clear();

        TriggerCondition condition;
        Trigger trigger = null;
        bool validTrigger = false;

        foreach (TAction action in createTrigger)
        {
            condition = new TriggerCondition(999999, action, string.Empty, -1, -1, 0);
            validTrigger = true;

            // ach_reach_crowns and any other action without a case here fall to the default branch
            // and get no trigger.
            switch (action)
            {
                case TAction.ach_join_clan:
                    trigger = new Trigger(Connector.AND, new TriggerResponseJoinClan(), condition, false); 
                    break;
                case TAction.ach_upgrade:
                    trigger = new Trigger(Connector.AND, new TriggerResponseUpgradeBuilding(), condition, false); 
                    break;
                case TAction.ach_remove:
                    trigger = new Trigger(Connector.AND, new TriggerResponseRemoveEnvironment(), condition, false);
                    break;
                case TAction.ach_finish_daily_quest:
                    trigger = new Trigger(Connector.AND, new TriggerResponseFinishDailyQuest(), condition, false);
                    break;
                case TAction.ach_finish_quest:
                    trigger = new Trigger(Connector.AND, new TriggerResponseFinishAreaDailyQuest(), condition, false);
                    break;
                case TAction.ach_research:
                    trigger = new Trigger(Connector.AND, new TriggerResponseResearch(), condition, false);
                    break;
                default:
                    validTrigger = false;
                    break;
            }

            if (validTrigger)
            {
                // The id is kept so the next rebuild can remove this trigger.
                _triggerList.Add(trigger.id);
                triggerSys.addTrigger(trigger);
            }
        }
    }

    private bool checkIfIsCurrentAvailable(AchievementModel model)
    {
        // A model is unavailable if it is completed, if its level is too high, or if any
        // prerequisite is missing, checked in that order.
        if (_completedAchievements.Contains(model.Name))
        {
            return false;
        }

        if (model.LevelRequired > Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel())
        {
            return false;
        }

        // PreRequisite is a comma-separated list of names, matched without trimming, and empty
        // entries are ignored. Example: "A,B" with only A completed returns false, while an empty
        // PreRequisite passes.
        string[] prerequisites = model.PreRequisite.Split(',');
        for (int i = prerequisites.Length - 1; i >= 0; --i)
        {
            if (!string.IsNullOrEmpty(prerequisites[i]))
            {
                if (!_completedAchievements.Contains(prerequisites[i]))
                    return false;
            }
        }

        return true;
    }

    //***

    private void checkFinish(AchievementInfo info)
    {
        // isFinish is checked on every call, so each later update of a finished but unclaimed
        // achievement raises the event again.
        if (info.isFinish() && onFinishAchievement != null)
        {
            onFinishAchievement(info);
        }
    }

    private void updateCurrentStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        // Enum.Parse throws for an Action string that is not a TAction name; a valid action with
        // no case here leaves the status unchanged.
        TAction action = (TAction)Enum.Parse(typeof(TAction), info.model.Action);
        switch (action)
        {
            case TAction.ach_join_clan:
                updateJoinClanStatus(info, checkIfFinish);
                break;
            case TAction.ach_upgrade:
                updateUpgradeStatus(info, checkIfFinish);
                break;
            case TAction.ach_remove:
                updateRemoveStatus(info, checkIfFinish);
                break;
            case TAction.ach_reach_crowns:
                updateReachCrownStatus(info, checkIfFinish);
                break;
            case TAction.ach_research:
                updateResearchStatus(info, checkIfFinish);
                break;
            case TAction.ach_finish_daily_quest:
                updateFinishDailyQuestStatus(info, checkIfFinish);
                break;
            case TAction.ach_finish_quest:
                updateFinishAreaQuestStatus(info, checkIfFinish);
                break;
        }
    }

    private void updateJoinClanStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        // The status is binary: 1 with a clan, 0 without.
        info.currentStatus = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan()? 1: 0;

        if (checkIfFinish)
        {
            checkFinish(info);
        }
    }

    private void updateUpgradeStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        // ActionData lists building or trap names, ActionTarget is the minimum level, and
        // ActionCount caps the status.
        List<TID> actionDataModelsTID = updateUpgradeStatusActionDataBuildingToTID(info);
        info.currentStatus = 0;

        List<BattleMapGameEntity> entities;

        for (int j = actionDataModelsTID.Count - 1; j >= 0; --j)
        {
            entities = new List<BattleMapGameEntity>();
            // Buildings are fetched by type directly, while traps are filtered by TID from the
            // full trap list.
            if (actionDataModelsTID[j].isBuildingTid())
            {
                IList<Building> builds = Singleton<BattleMap>.Instance.getAllBuidingsByType(actionDataModelsTID[j]);
                foreach (Building b in builds)
                {
                    entities.Add(b);
                }
            }
            else
            {                
                IList<Trap> traps = Singleton<BattleMap>.Instance.getAllTraps();
                foreach (Trap t in traps)
                {
                    if (t.getCommonModel().getTID() == actionDataModelsTID[j])
                        entities.Add(t);
                }
            }

            for (int i = entities.Count - 1; i >= 0; --i)
            {
                // Entities still being created do not count.
                if (entities[i].getController().isCreating())
                {
                    continue;
                }
                if (entities[i].getCommonModel().getLevel() >= info.model.ActionTarget)
                {
                    // Counts across all listed types, capped at ActionCount. Example: with
                    // ActionCount 3, four entities at or above ActionTarget give a status of 3.
                    info.currentStatus = Mathf.Min(info.currentStatus + 1, info.model.ActionCount);
                }
            }
        }

        if (checkIfFinish)
        {
            checkFinish(info);
        }
    }

    private List<TID> updateUpgradeStatusActionDataBuildingToTID(AchievementInfo info)
    {
        List<TID> actionDataModelsTID = new List<TID>();
        // Each name is trimmed and looked up at level 1, first as a building and then as a trap; a
        // name found as neither is left out.
        string[] names = info.model.ActionData.Split(',');
		
		for (int j = names.Length - 1; j >= 0; --j)
		{
            names[j] = names[j].Trim();
            if (!string.IsNullOrEmpty(names[j]))
            {
                try
                {
                    BuildingModel build = BaseModel<BuildingModel>.FindByName(names[j], 1);
                    if (build != null)
                    {
                        actionDataModelsTID.Add(build.TID);
                    }
                    else
                    {
                        TrapModel trap = BaseModel<TrapModel>.FindByName(names[j], 1);
                        if (trap != null)
                        {
                            actionDataModelsTID.Add(trap.TID);
                        }
                    }
                }
                catch(Exception e)
                {
                    // A lookup that throws only logs a warning, so one bad name does not stop the
                    // remaining names.
                    Debug.LogWarning("buildnig |" + names[j] + "| not found");
                }
            }
        }

        return actionDataModelsTID;

    }

    /// <summary>
    /// TriggerResponses
    /// </summary>
    /// <param name="action"></param>
    public void updateAllPerAction(TAction action)
    {
        // Called by the trigger responses below, and does nothing for an action with no
        // in-progress achievement. Updates run with checkIfFinish true, so finished entries raise
        // onFinishAchievement.
        List<AchievementInfo> list;
        if (_currentAchievements.TryGetValue(action, out list))
        {
            for (int i = list.Count - 1; i >= 0; --i)
            {
                updateCurrentStatus(list[i]);
            }
        }
    }

    private void updateRemoveStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        int smalls = 0;
        int bigs = 0;
        // Counts the environment entities still on the map, split by size.
        foreach (EnvironmentEntity env in Singleton<BattleMap>.Instance.getEnvEntities())
        {

            if (env.envModel.isBig())
            {
                bigs++;
            }
            else if (env.envModel.isSmall())
            {
                smalls++;
            }
        }
        // Progress is the fixed count minus how many remain; for example, 10 small ones left gives
        // 13 - 10 = 3. ActionData other than "small" or "big" leaves the status as it was.
        smalls = 13 - smalls;
        bigs = 52 - bigs;
        if (info.model.ActionData == "small")
        {
            info.currentStatus = Mathf.Min(smalls, info.model.ActionCount);
        }
        else if (info.model.ActionData == "big")
        {
            info.currentStatus = Mathf.Min(bigs, info.model.ActionCount);
        }

        if (checkIfFinish)
        {
            checkFinish(info);
        }
    }

    private void updateReachCrownStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        int crowns = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns();
        // Capped at ActionTarget, which is what getTargetCount returns for this action, so
        // reaching that crown count finishes it.
        info.currentStatus = Mathf.Min(crowns, info.model.ActionTarget);

        if (checkIfFinish)
        {
            checkFinish(info);
        }
    }

    private void updateFinishDailyQuestStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        // With no main player, the status is left untouched and no event is raised.
        if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            int counter = Singleton<DataPersistent>.Instance.getMainPlayer().getDailyQuestSys().getQuestCounter();
            info.currentStatus = Mathf.Min(counter, info.getTargetCount());

            if (checkIfFinish)
            {
                checkFinish(info);
            }
        }
    }

    private void updateFinishAreaQuestStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            int counter = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys().getQuestCounter();
            info.currentStatus = Mathf.Min(counter, info.getTargetCount());

            if (checkIfFinish)
            {
                checkFinish(info);
            }
        }
    }

    private void updateResearchStatus(AchievementInfo info, bool checkIfFinish = true)
    {
        if (Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            int total = 0;
            foreach (var pair in Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getAllResearch())
            {
                // Each research entry adds its value minus one; for example, values 3 and 1 add up
                // to 2.
                total += pair.Value - 1;
            }

            info.currentStatus = Mathf.Min(total, info.getTargetCount());

            if (checkIfFinish)
            {
                checkFinish(info);
            }
        }
    }

    //***

    public void removeAchievements(AchievementInfo info, bool checkIfFinish = true)
    {
        // This overload ignores checkIfFinish.
        TAction eAction = stringToEAchivemenetActions(info.model.Action);
        removeAchievements(eAction, info.model.Name);
    }

    public void removeAchievements(TAction action, string name)
    {
        AchievementInfo remove = null;
        List<AchievementInfo> list;
        // With no list for the action, nothing happens: no rebuild, no event and no save.
        if (_currentAchievements.TryGetValue(action, out list))
        {
            for (int i = list.Count - 1; i >= 0; --i)
            {
                // Every entry with this name is removed and its name marked completed.
                if (list[i].model.Name == name)
                {                    
                    remove = list[i];
                    _completedAchievements.Add(name);
                    list.RemoveAt(i);
                    if (list.Count <= 0)
                    {
                        // An emptied action is dropped from the dictionary.
                        _currentAchievements.Remove(action);
                    }
                }
            }

            // The rebuild excludes the claimed name and may add achievements whose prerequisites
            // were just met.
            calculateCurrentAchievement();

            if (onClaimAchievement != null)
            {
                // remove is null when no entry matched the name.
                onClaimAchievement(remove);
            }

            saveCompletedAchievementInPlayerPref();
        }
    }

    private void saveCompletedAchievementInPlayerPref()
    {
        string strCompleted = string.Empty;
        // Each name is followed by '$' in the set's enumeration order, so A and B become "A$B$",
        // which the loader splits back.
        foreach (string s in getAchivementsFinished())
        {
            strCompleted += s + SEPARATOR;
        }

        SaveSys.setString("ACHIEVEMENT_POINTS", _achievementsPoints.ToString(), SaveSys.Mode.Local);
        // Points are saved only locally, while the completed list is saved with the
        // LocalGoogleCloud mode.
        SaveSys.setString("ACHIEVEMENTS", strCompleted, SaveSys.Mode.LocalGoogleCloud);
    }

    public void addAchievementsPoints(int amount)
    {
        // Changes only the in-memory value, which is written out on the next claim.
        _achievementsPoints += amount;
    }

    public int getAchievementsPoints()
    {
        return _achievementsPoints;
    }

    public Dictionary<TAction, List<AchievementInfo>> getAllAchivementsInProgress()
    {
        // Returns the live dictionary, which is null until the first rebuild.
        return _currentAchievements;
    }

    public List<string> getAchivementsFinishedList()
    {
        List<string> list = new List<string>();
        foreach (string s in _completedAchievements)
        {
            list.Add(s);
        }

        return list;
    }

    public HashSet<string> getAchivementsFinished()
    {
        // Returns the live set, so changes made by callers alter what is saved and what counts as
        // completed.
        return _completedAchievements;
    }

    public List<AchievementModel> getAchivementsModelsFinished()
    {
        List<AchievementModel> list = new List<AchievementModel>();
        foreach (string s in _completedAchievements)
        {
            // Looks up each completed name at level 1 and adds whatever FindByName returns.
            list.Add(BaseModel<AchievementModel>.FindByName(s, 1));
        }

        return list;
    }

    public int getNumAchievementsToClaim()
    {
        int total = 0;

        foreach(var pairs in _currentAchievements)
        {
            for(int i = pairs.Value.Count - 1; i >= 0; --i)
            {
                // Counts achievements at or past their target that are still unclaimed.
                if (pairs.Value[i].currentStatus >= pairs.Value[i].getTargetCount())
                    total++;
            }
        }

        return total;
    }

    public static TAction stringToEAchivemenetActions(string actionStr)
    {
        // This Enum.Parse overload is case-sensitive and throws for an unknown name.
        return (TAction)Enum.Parse(typeof(TAction), actionStr);
    }

    public bool isLoading()
    {
        // True until the first rebuild finishes; later rebuilds do not set it back.
        return !_finishLoad;
    }

    //************************ TRIGGERS ****************************

    public class TriggerResponseJoinClan : TriggerResponse
    {
        public TriggerResponseJoinClan() { }

        /// <summary>
        /// Each response reaches the achievement system through the main player's singleton,
        /// holding no reference of its own.
        /// </summary>
        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_join_clan);
        }

    }

    public class TriggerResponseUpgradeBuilding : TriggerResponse
    {
        public TriggerResponseUpgradeBuilding() { }

        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_upgrade);
        }

    }

    public class TriggerResponseRemoveEnvironment : TriggerResponse
    {
        public TriggerResponseRemoveEnvironment() { }

        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_remove);
        }

    }

    public class TriggerResponseFinishDailyQuest : TriggerResponse
    {
        public TriggerResponseFinishDailyQuest() { }

        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_finish_daily_quest);
        }

    }

    public class TriggerResponseFinishAreaDailyQuest : TriggerResponse
    {
        public TriggerResponseFinishAreaDailyQuest() { }

        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_finish_quest);
        }

    }

    public class TriggerResponseResearch : TriggerResponse
    {
        public TriggerResponseResearch() { }

        override public void fire()
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getAchievementSys().updateAllPerAction(TAction.ach_research);
        }

    }

}
