/*
 * Picks and owns the battle mode for the current scene and exposes that mode's BattleController
 * for per-frame updates, attack items and shutdown.
 */
using UnityEngine;

public class BattleManager 
{
	private BattleController battleCtrl;
	private BattleMap battleMap;
	
	private BattleMode battleMode;
	
	public BattleManager(BattleMap battleMap)
	{
		this.battleMap = battleMap;
		
		initBattleMode();
	}
	
	/// <summary>
	/// Each later flag replaces the earlier choice, so replay beats scout and scout beats attack.
	/// If none of the flags is set, battleMode stays null and the next line throws.
	/// </summary>
	public void initBattleMode()
	{
		bool attack = Singleton<SceneManager>.Instance.isAttack();
		bool scout = Singleton<SceneManager>.Instance.isScout();
		bool replay = Singleton<SceneManager>.Instance.isReplay();
		
		if(attack) {
			battleMode = new BattleAttackMode(this);
		}
		if(scout) {
			battleMode = new BattleScoutMode(this);
		}
		if(replay) {
			battleMode = new BattleReplayMode(this);
		}
		
		battleCtrl = battleMode.getBattleCntrl();
	}
	
	public BattleController getBattleController()
	{
		return battleCtrl;
	}
	
	public void update(float dt)
	{
		battleCtrl.update(dt);
	}
	
	public void onGameClose()
	{
		// The mode detaches its handlers before the controller is cleared.
		battleMode.onGameClose();
		battleCtrl.clear();
	}
	
	public AttackItems getAttackItems()
	{
		return battleCtrl.getAttackItems();
	}
	
	public BattleMode getBattleMode () 
	{
		return battleMode;
	}
	
	public BattleMap getBattleMap()
	{
		return battleMap;
	}
}
