/*
 * Shows a pooled, pulsing cross at a battle-map entity's center. Entries are keyed by entity id,
 * so a repeat create reuses the running cross instead of taking a new one from the pool. Awake
 * builds a sequence of six 0.12 s scale steps alternating 0.7 and 1, followed by onComplete.
 * onComplete returns the object to the pool, removes its dictionary entry and unsubscribes from
 * OnEndBattle. init subscribes to OnEndBattle only for a newly created cross.
 */
using UnityEngine;
using Cocos2D;
using System.Timers;
using System.Collections.Generic;

public class BuildingTargetCross : BaseGameEntity {
	private static IDictionary<int, BuildingTargetCross> idToBuildingCross = new Dictionary<int, BuildingTargetCross>(20);
	public SpriteRenderer spRenderer;
	private bool actionsFinish;
	private int idKey;
	public static void create(BattleMapGameEntity entity){
		BuildingTargetCross tmpBuild = null;
		// If the entity already has a cross, isContained is true and init only changes the step
		// durations instead of repositioning it or adding the sequence again.
		bool isContained = idToBuildingCross.TryGetValue(entity.getID(), out tmpBuild);
		if(!isContained){
			tmpBuild = PoolSystem.newObject("buildingTargetCrossPool").GetComponent<BuildingTargetCross>();
			idToBuildingCross.Add(entity.getID(), tmpBuild);
		}
		tmpBuild.init(entity, isContained);
	}
	
	private CCScaleTo[] scaleTo;
	private CCSequence seq;
	protected override void Awake(){
		base.Awake();
		scaleTo = new CCScaleTo[6];
		scaleTo[0] = new CCScaleTo(0.12f, 0.7f);
		scaleTo[1] = new CCScaleTo(0.12f, 1f);
		scaleTo[2] = new CCScaleTo(0.12f, 0.7f);
		scaleTo[3] = new CCScaleTo(0.12f, 1f);
		scaleTo[4] = new CCScaleTo(0.12f, 0.7f);
		scaleTo[5] = new CCScaleTo(0.12f, 1f);
		CCCallFunc triggerOnComplete = new CCCallFunc(onComplete);
		seq = new CCSequence(scaleTo[0], scaleTo[1], scaleTo[2], scaleTo[3], scaleTo[4], scaleTo[5], triggerOnComplete);
	}
	
	public bool init(BattleMapGameEntity entity, bool isStillPlaying){
		if(isStillPlaying){
			for(int i = 0; i< scaleTo.Length; ++i){
				// Each scale step is set to 0.1 s. No new subscription or action is added.
				scaleTo[i].InitWithDuration(0.1f);
			}
		}else{
	        idKey = entity.getID();
			setPos(entity.getCenter());
			Singleton<BattleMap>.Instance.getAttackManager().getBattleController().OnEndBattle += onEndBattle;
			Singleton<CCActionManager>.Instance.AddAction(seq, myTransform, false);
		}
		actionsFinish = false;
		return true;
	}

	private void onComplete()
	{
		actionsFinish = true;
		Singleton<BattleMap>.Instance.getAttackManager().getBattleController().OnEndBattle -= onEndBattle;
		PoolSystem.free("buildingTargetCrossPool", gameObject);
		idToBuildingCross.Remove(idKey);
		// After being returned to the pool, the cross is moved to −1000, −1000.
		setPos(-1000,-1000);
	}

	private void onEndBattle()
	{
		// Running actions are stopped only if the sequence has not yet reached onComplete.
		// onComplete then runs in either case, releasing the cross.
		if(!actionsFinish){
			Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(spRenderer);
			Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(myTransform);
		}
		onComplete();
	}
}
