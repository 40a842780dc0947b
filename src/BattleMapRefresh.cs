/// <summary>
/// The battle map's refresh handle (BattleMap.getBattleMapRefresh). The game's code asks nothing of
/// it yet, so it holds no state.
/// </summary>
public class BattleMapRefresh
{
}
