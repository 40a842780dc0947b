/*
 * Common base for attack, scout and replay battles. The constructor resets unit production, clears
 * big-map moves not involving the main player, turns big-map move notifications off, and builds
 * the BattleInfo and BattleController. endBattle is hooked to the controller's post-end event so
 * that subclasses can override it. onGameClose undoes the hook and restores notifications.
 */
using UnityEngine;
using System.Collections.Generic;
using Replay=GarnoVik.Replay;

public abstract class BattleMode
{
	protected BattleManager attackM;
	
	protected BattleController battleCtrl;
	
	public BattleMode(BattleManager attackM, int preBattleSec, int battleSec)
	{
		this.attackM = attackM;
		
		Singleton<UnitProductionManager>.Instance.reset();
			
		Singleton<BigMap>.Instance.getMoveController().clearMovesButInvolvesMainPlayer();
		
		//ws is turned off in order to avoid war moves notifications when player attacks or scouts 
		GarnoVik.Game.Client.turnBigMapMovesNotificationsOn(false);
		
		// During the tutorial the battle time is set to int.MaxValue, whatever the subclass
		// passed.
		if(Singleton<GameInfo>.Instance.playingTutorial) {
			battleSec = int.MaxValue;
		}
			
		BattleInfo info = new BattleInfo( 3, preBattleSec, battleSec);
		IStarsBehaviour sBehaviour = new PVEStarsBehaviour(info);
		
		//init the battle
		battleCtrl = new BattleController(info,sBehaviour);
		
		// Because endBattle is virtual, this subscription runs the subclass override.
		battleCtrl.OnPostEndBattle += endBattle;
	}
	
	public virtual void onGameClose()
	{
		battleCtrl.OnPostEndBattle -= endBattle;
		
		// Notifications come back on, and all moves are requested again, since move updates were
		// muted for the whole battle.
		GarnoVik.Game.Client.turnBigMapMovesNotificationsOn(true);
		GarnoVik.Game.Client.emitCmd(GarnoVik.Game.CMD.AllMoves);
	}
	
	public virtual void update(float dt)
	{
		
	}
	
	public BattleController getBattleCntrl() { return battleCtrl; }
	
	/// <summary>
	/// Subclasses subscribe this to the buildings-loaded event. It initialises the battle map and
	/// hands the attack items built from that map to the controller, and both the handlers and
	/// endBattle later read those items.
	/// </summary>
	protected void prepareForBattle()
	{
		attackM.getBattleMap().initTPS();
		
		PrepareForBattle prepare = new PrepareForBattle(attackM.getBattleMap());
		
		battleCtrl.setAttackItems(prepare.getAttackItems());
	}
	
	protected virtual void endBattle()
	{
		
	}
	
	protected void loadUnitInBattleCount()
	{
		int totalInBattle = 0;
		IList< AttackItem > items = attackM.getAttackItems().getItems();
		for(int i=0;i<items.Count;i++)
		{
			TID itemTID = items[i].getAttackItemTID();
			if(itemTID == TID.TID_ATTACK_ITEM_UNIT || itemTID == TID.TID_ATTACK_ITEM_SQUAD)
			{
				totalInBattle += items[i].getStartCount();
			}
		}
	}
}
