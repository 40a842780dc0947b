/// <summary>
/// The scenes the game shows: the start (loading), the main player's village, another player's base
/// attacked, scouted or replayed, the world map and the quest guy. A battle map scene is named after its
/// member (BattleMapScene.getSceneName: "VillageScene", "AttackScene", ...).
/// </summary>
public enum EScene
{
    Loading,
    Village,
    Attack,
    Scout,
    Replay,
    BigMap,
    QuestGuy
}
