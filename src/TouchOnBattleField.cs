using UnityEngine;

/// <summary>
/// The attacker's taps on the battle field (registered in the attack scene): a tap puts the attack item selected
/// (GUIBattle) on the cell under the finger, a unit or the clan squad through BattleMap.tryToSpawnUnit (refused in
/// the spawn-protection area or when the item is used up) and a spell through BattleMap.tryToSpawnSpell. Nothing is
/// put once the battle has ended.
/// </summary>
public class TouchOnBattleField : TouchDelegate
{
    private const float TAP_PIXELS = 15f;

    private Vector2 _touchStart;

    public override bool onTouchBegan(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        _touchStart = touch[0].position;
        return false;
    }

    public override bool onTouchMoved(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        return false;
    }

    public override bool onTouchReleased(TouchData[] touch, TouchController.TouchState state, int numberTouches)
    {
        BattleMap map = Singleton<BattleMap>.Instance;
        BattleManager battle = map.getAttackManager();
        if (numberTouches != 1 || battle == null || battle.getAttackItems() == null || battle.getAttackItems().getItemSelected() == null
            || battle.getBattleController().isBattleEnded() || Vector2.Distance(_touchStart, touch[0].position) > TAP_PIXELS)
            return false;
        Vector2 world = Camera.main.ScreenToWorldPoint(touch[0].position);
        Point cell = GridExtensions.worldSpaceToGridSpace(world, Constants.BATTLE_MAP_GRID_SPACE);
        if (battle.getAttackItems().getItemSelected().getAttackItemTID() == TID.TID_ATTACK_ITEM_SPELL)
            return map.tryToSpawnSpell(cell);
        return map.tryToSpawnUnit(cell);
    }
}
