using UnityEngine;

/// <summary>
/// Whether the player may do an action now. The world-map checks tell the player why not (a red
/// message) when showMessage is set; the battle checks say nothing.
/// </summary>
public static class ActionConstraints
{
    /// <summary>
    /// Moving the village to the move-base marker needs: the marker, the village not moving already,
    /// no army, scout or support away, no other player's move coming to the village, no node on or
    /// next to the marker's cell, and a cell inside the map's sectors.
    /// </summary>
    public static bool checkCanSendMoveBaseInfo(BigMapNodeInfo marker, MoveBaseSys moveBaseSys, ScoutSys scoutSys, AttackSys attackSys, SupportSys supportSys)
    {
        if (marker == null)
            return fail(TID.TID_TEXT_BIG_MAP_CELL_OCCUPIED, true);
        if (!moveBaseSys.isAtMyBase())
            return fail(TID.TID_TEXT_BIG_MAP_BASE_MOVE_IS_MOVING, true);
        if (!scoutSys.isAtMyBase() || !attackSys.isAtMyBase() || !supportSys.isAtMyBase())
            return fail(TID.TID_TEXT_MOVE_BASE_FAIL_MOVES_SENT, true);
        Player.PlayerInfo pi = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo();
        string me = pi.getPlayerID();
        foreach (MovableItem item in Singleton<BigMap>.Instance.getMoveController().getMovesThatInvolve(me, me))
            if (item.moveInfo.playerID != me && item.moveInfo.nodeDestinationID == me)
                return fail(TID.TID_TEXT_MOVE_BASE_FAIL_OTHER_MOVES_COME, true);
        if (BigMapNodeExtensions.isThereAnyNeighbourNodeAt(marker.cell, pi.getMapCell()))
            return fail(TID.TID_TEXT_BIG_MAP_BASE_MOVE_NEIGHBOUR_FAIL, true);
        if (BigMapSectorRulesModel.getSectorRuleModel(marker.cell) == null)
            return fail(TID.TID_TEXT_BIG_MAP_BASE_MOVE_SECTOR_NOT_ALLOWED, true);
        return true;
    }

    /// <summary>Teleporting needs the teleport active and no army, scout, support or village move under way.</summary>
    public static bool checkCanTeleport(Teleport teleport, bool showMessage)
    {
        if (teleport == null || !teleport.isActive())
            return fail(TID.TID_TEXT_TELEPORT_INACTIVE, showMessage);
        if (anyMoveAway())
            return fail(TID.TID_TEXT_TELEPORT_FAIL_MOVES_ACTIVE, showMessage);
        return true;
    }

    /// <summary>
    /// Attacking the node needs an army at the base (none away), the village not moving, and a
    /// target without shield, not under attack, not online (a player's base) and not of the
    /// player's clan.
    /// </summary>
    public static bool checkCanSendAttack(BigMapNodeInfo target, bool showMessage)
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        GlobalTimePlanner time = SingletonEntity<GlobalTimePlanner>.Instance;
        if (!p.getAttackSys().isAtMyBase())
            return fail(TID.TID_ATTACK_FAIL_ARMY_NOT_IN_BASE, showMessage);
        if (p.getAttackSys().getUnitProfiles().isEmpty())
            return fail(TID.TID_ATTACK_FAIL_NO_ARMY, showMessage);
        if (!p.getBigMapMoveBaseSys().isAtMyBase())
            return fail(TID.TID_TEXT_ARMY_FAIL_BASE_MOVE_IS_MOVING, showMessage);
        if (!time.isComplete(target.shieldCompleteTime))
            return fail(TID.TID_ATTACK_FAIL_SHIELD, showMessage);
        if (!time.isComplete(target.underAttack))
            return fail(TID.TID_ATTACK_FAIL_ALREADY_UNDER_ATTACK, showMessage);
        if (target.model.isPVP() && !time.isComplete(target.online))
            return fail(TID.TID_ATTACK_FAIL_TARGET_ONLINE, showMessage);
        if (!string.IsNullOrEmpty(target.clanId) && p.getClanSys().belongsToMyClan(target.clanId))
            return fail(TID.TID_ATTACK_FAIL_SAME_CLAN, showMessage);
        return true;
    }

    /// <summary>Scouting needs the scout at the base and the village not moving.</summary>
    public static bool checkCanSendScout(BigMapNodeInfo target, bool showMessage)
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (!p.getScoutSys().isAtMyBase())
            return fail(TID.TID_ATTACK_FAIL_SCOUT_NOT_IN_BASE, showMessage);
        if (!p.getBigMapMoveBaseSys().isAtMyBase())
            return fail(TID.TID_TEXT_SCOUT_FAIL_BASE_MOVE_IS_MOVING, showMessage);
        return true;
    }

    /// <summary>Supporting needs no support move under way, the army at the base and the village not moving.</summary>
    public static bool checkCanSendSupport(BigMapNodeInfo target, bool showMessage)
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (!p.getSupportSys().isAtMyBase())
            return fail(TID.TID_ALREADY_HAS_ANOTHER_SUPPORT_MOVEMENT, showMessage);
        if (!p.getAttackSys().isAtMyBase())
            return fail(TID.TID_SUPPORT_FAIL_ARMY_NOT_IN_BASE, showMessage);
        if (!p.getBigMapMoveBaseSys().isAtMyBase())
            return fail(TID.TID_TEXT_SUPPORT_FAIL_BASE_MOVE_IS_MOVING, showMessage);
        return true;
    }

    /// <summary>A unit or squad spawns only while its item has some left, outside the spawn protection area.</summary>
    public static bool checkCanSpawnUnitConstraints(BattleMap battleMap, SpawnProtectionArea area, AttackItems attackItems, AttackItem item, int x, int y)
    {
        if (item == null || !item.canSpawn())
            return false;
        return area == null || !area.isProtectedCell(x, y);
    }

    /// <summary>An attack-building spell needs a building on its cell.</summary>
    public static bool checkCanSpawnSpellConstraints(BattleMap battleMap, AttackItem item, Point cell)
    {
        if (item == null)
            return false;
        if (item.getTID() == TID.TID_SPELL_ATTACK_BUILDING && battleMap.getBuildingAtCell(cell) == null)
            return fail(TID.TID_TEXT_CANNOT_SPAWN_ATTACK_BUILDING_SPELL, true);
        return true;
    }

    private static bool anyMoveAway()
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        return !p.getAttackSys().isAtMyBase() || !p.getScoutSys().isAtMyBase() || !p.getSupportSys().isAtMyBase() || !p.getBigMapMoveBaseSys().isAtMyBase();
    }

    private static bool fail(TID text, bool showMessage)
    {
        if (showMessage)
            Singleton<BothGUIManager>.Instance.showMessage(TextModel.findByNameAndReplaceLbs(text), Color.red);
        return false;
    }
}
