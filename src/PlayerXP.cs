/*
 * Adds experience to the player's info; when the total reaches the current level's MaxExp, it
 * carries the rest over and raises the level by one.
 */
using UnityEngine;

public class PlayerXP {

  private Player player;

  public PlayerXP(Player p)
  {
    player = p;
  }

  public void incXP(int xp)
  {
    Player.PlayerInfo info = player.getPlayerInfo();
    int level = info.getPlayerLevel();
    int currentXp = info.getPlayerXP();
    // At most one level is gained per call: level 2 with MaxExp 100, XP 90 and +250 gives XP 240
    // at level 3.
    int sum = currentXp + xp;
    int neededXP = BaseModel<PowerLevelExperienceModel>.FindByName(level.ToString(), 1).MaxExp;
    if (sum >= neededXP)
    {
      info.setPlayerXP(sum - neededXP);
      info.setPlayerLevel(level+1);
      Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys().trigger(TriggerContants.EImplicitEvent.PlayerLevelUp, string.Empty, -1, info.getPlayerLevel());
    }
    else
    {
      info.setPlayerXP(sum);
    }

  }
}
