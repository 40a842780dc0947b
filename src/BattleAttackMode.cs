/*
 * Runs an attack on a big-map node. It listens to controller, battle-map entity and scene events,
 * turns them into trigger-system actions, and outside the tutorial reports battle start, unit
 * spawns and spell casts to the server. The constructor subscribes most handlers, but the spawn,
 * death and spell handlers are only attached once the battle map scene has loaded. When the
 * controller raises its post-end event, endBattle sends an analytics event. It then calls
 * generateBigMapBattleInfo, which records losses on the army's move, sends the army home and posts
 * the EndBattle result. Finally checkDestroyedNode recalls a scout aimed at the same node if any
 * star was won.
 */
using System.Collections.Generic;using UnityEngine;
using System.Text;
using SimpleJSON;
using GarnoVik;

using PelriTor.Framework.TriggerSys;

using Replay=GarnoVik.Replay;

public class BattleAttackMode : BattleScoutMode
{
	private int manaBattleDiff;
	/// <summary>
	/// Move record of the main player's army travelling to the player shown in the current scene.
	/// generateBigMapBattleInfo writes the dead units and the support-army flag into it, and
	/// checkDestroyedNode compares its destination node.
	/// </summary>
	private BigMapUnitMoveInfo attackUnitMoveInfo;
	
	/// <summary>
	/// Makes sure destroy_3 fires at most once per battle. startBattle clears it, and the first
	/// star gain on a quest-target node sets it.
	/// </summary>
	bool questNotifyOnce;
	
	GarnoVikTriggerSys triggerSys;
	
	bool isPve;
	
	protected Point origin;
	protected Point dest;
	
	/// <summary>
	/// By the time this body runs, the BattleScoutMode base has already set nodeInfo, so
	/// nodeInfo.model can be read here. prepareForBattle runs when the buildings finish loading and
	/// builds the attack items that later handlers and endBattle read.
	/// </summary>
	public BattleAttackMode(BattleManager attackM) : base(attackM)
	{
		battleCtrl.OnCurStarsChanged += onCurStarsChanged;
		battleCtrl.OnStartBattle += startBattle;
		
		BattleMapGameEntity.ResourceStolenEvent  += onResourceStolenHandler;
		BattleMapGameEntity.BuildingDestroyedEvent += onBuildingDestroyed;
		
		Singleton<JSONManager>.Instance.OnBuildingsWereLoaded += prepareForBattle;
		
		isPve = nodeInfo.model.isPVE();
		
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;
		Singleton<SceneManager>.Instance.OnMapSceneStartLoading += onBigMapStartLoading;
		
		triggerSys = Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys();
		
		string attackPlayerID = Singleton<SceneManager>.Instance.getCurScenePlayerID();
		string myPlayerID = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		
		// The move is looked up by the main player's ID, the scene player's ID and the army unit
		// type. The result is cast to BigMapUnitMoveInfo, so it must be a unit move for the cast
		// to succeed.
		attackUnitMoveInfo = (BigMapUnitMoveInfo)Singleton<BigMap>.Instance.getMoveController().getMoveInfo(myPlayerID,attackPlayerID,TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY);
		
		origin = attackUnitMoveInfo.origin;
		dest = attackUnitMoveInfo.dest;
	}
	
	private void onBattleMapSceneWasLoaded() {
		// Outside the tutorial, a NodeUpdate goes to the server with the defender's ID, map cell
		// and a "ua" value 240 seconds past now. For example, nowSec 1000 gives "1240".
		if(!Singleton<GameInfo>.Instance.playingTutorial) {
			Point battleMapPlayerCell = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell();
			
			JSONNode json = JSONNode.Parse("{}").AsObject;
				json["i"] = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getPlayerID();
				json["m"]["x"] = battleMapPlayerCell.x.ToString();
				json["m"]["y"] = battleMapPlayerCell.y.ToString();
				json["n"]["ua"] = ((int)(SingletonEntity<GlobalTimePlanner>.Instance.nowSec()+240)).ToString();
			GarnoVik.Game.Client.emitCmd(GarnoVik.Game.CMD.NodeUpdate,json.ToString());
		}
		
		// These three handlers are attached only after the scene has loaded. Spawns, deaths or
		// spells raised before that point produce no triggers or server commands.
		BattleMapGameEntity.UnitPostSpawnEvent  += onUnitSpawnHandler;
		BattleMapGameEntity.UnitDiedEvent 		+= onUnitDiedHandler;
		
		BattleMapGameEntity.SpellSpawnEvent 	+= onSpellSpawnHandler;
		
		loadUnitInBattleCount();
	}
	
	private void onCurStarsChanged(int curStars, int incremented) {
		// Only star gains during a running battle count. The increment is passed through as the
		// amount, so jumping from 1 to 3 stars reports 2 for destroy_1_2.
		if(battleCtrl.isBattleStarted() && incremented >= 1) {
			bool questMayTrigger = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys().isNodeATargetOfQuestSys(nodeInfo);
			
			// destroy_3 is raised with amount 1 the first time stars rise on a node that the quest
			// system targets, and never again until startBattle resets the flag.
			if( questMayTrigger && !questNotifyOnce) {
				questNotifyOnce = true;
				triggerSys.trigger((int)TAction.destroy_3,nodeInfo.model.Name,nodeInfo.model.Level,1);
			}
			
			triggerSys.trigger((int)TAction.destroy_1_2, 
				nodeInfo.model.Name,nodeInfo.model.Level, incremented);
		}
	}
	
	
	
	private void onResourceStolenHandler(BuildingResource buildingResource, int stolen)
	{
		TID buildingTID = buildingResource.resourceModel.TID;

		TAction action = TAction.none;
		// Only gold, food and stones map to a steal action. Any other resource type leaves the
		// action as none and no trigger fires.
		switch(buildingTID)
		{
		case TID.TID_GOLD:
			action = TAction.steal_gold;
			break;
		case TID.TID_FOOD:
			action =  TAction.steal_food;
			break;
		case TID.TID_STONES:
			action =  TAction.steal_stones;
			break;
		}
		
		if(action != TAction.none)
		{
			triggerSys.trigger((int)action,nodeInfo.model.Name,nodeInfo.model.Level, stolen);
		}
	}
	
	private void onBuildingDestroyed( Building building )
	{
		// Wall pieces are excluded, so only non-wall buildings count toward building_destroyed.
		if( building.buildingModel.TID != TID.TID_BUILDING_WALL )
		{
			triggerSys.trigger((int)TAction.building_destroyed,nodeInfo.model.Name,nodeInfo.model.Level, 1);
		}
	}
	
	private void onUnitDiedHandler(Unit unit)
	{
		// Only units on the attacking team count as unit_died. Defender deaths are ignored.
		if(unit.getTeamAction() == TID.TID_BIG_MAP_TEAM_ACTION_ATTACK) 
		{
			triggerSys.trigger((int)TAction.unit_died,nodeInfo.model.Name,nodeInfo.model.Level, 1);
		}
	}

	private int debug;
	private void onUnitSpawnHandler(Unit unit)
	{
		if(debug++ > 5) {
		}
		
		// Each spawn reports one produced unit by name and level, plus its housing space under an
		// empty name and level -1.
		triggerSys.trigger((int)TAction.unit_produced,unit.unitModel.Name,unit.unitModel.Level, 1);
		triggerSys.trigger((int)TAction.housing_space, string.Empty, -1, unit.unitModel.HousingSpace);
		
		// Units created by spells are not reported to the server. SpawnUnit sends the type as an
		// integer string, then level and cell x and y.
		if(!Singleton<GameInfo>.Instance.playingTutorial && !unit.isCreatedFromSpell())
		{
			GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.SpawnUnit, new string[]{unit.unitModel.TID.ToStringAsInt(),unit.unitModel.Level.ToString(),unit.cell.x.ToString(),unit.cell.y.ToString() });
		}
	}
	
	private void onSpellSpawnHandler(Spell spell)
	{
		// Each cast reports one spell_casted and adds the spell's mana cost to mana_spent. Outside
		// the tutorial, CastSpell sends type, level and target cell.
		triggerSys.trigger((int)TAction.spell_casted,spell.spellModel.Name,spell.spellModel.Level, 1);
		triggerSys.trigger((int)TAction.mana_spent, string.Empty, -1, spell.spellModel.ManaCost);
		
		if(!Singleton<GameInfo>.Instance.playingTutorial ){
			GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.CastSpell, new string[]{spell.spellModel.TID.ToStringAsInt(),spell.spellModel.Level.ToString(),spell.cell.x.ToString(),spell.cell.y.ToString()});
		}
	}
	
	private void startBattle() {
		// Resetting here lets destroy_3 fire once in each battle.
		questNotifyOnce = false;
		
		if(!Singleton<GameInfo>.Instance.playingTutorial)
		{
			GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.StartBattle, new string[]{nodeInfo.ID.ToString()});
		}
	}
	
	protected override void endBattle()
	{
		// base.endBattle runs first. The rest only reads battle state and reports it.
		base.endBattle();
		
		// The destroyed fraction becomes a whole percentage. For example, 0.456 gives 45.6, which
		// rounds to 46.
		int percentageDestroyed = Mathf.RoundToInt(battleCtrl.getBattleInfo().getCurPercentageDestroyed()*100f);
		
		string nodeType = string.Empty;
		// Node TIDs not listed below leave nodeType empty in the analytics event.
		switch(nodeInfo.model.TID)
		{		
		case TID.TID_BIG_MAP_NODE_PVP:
			nodeType = "pvp";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_GOLD_A:
			nodeType =  "pve_gold";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_FOOD_A:
			nodeType =  "pve_food";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_GOLDFOOD_A:
			nodeType =  "pve_goldfood";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_CHEST_A:
			nodeType =  "pve_chest";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_BOSS_A:
			nodeType =  "pve_boss";
			break;
		
		case TID.TID_BIG_MAP_NODE_PVE_FOOD_MINE_A:
			nodeType = "pve_food_mine";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_GOLD_MINE_A:
			nodeType = "pve_gold_mine";
			break;
		case TID.TID_BIG_MAP_NODE_PVE_GOLDFOOD_MINE_A:
			nodeType = "pve_goldfood_mine";
			break;
		}
		
		int attackerLevel = battleCtrl.getBattleInfo().getLevel();
		
		int unitSent = 0;
		
		 IList<AttackItem> items = attackM.getAttackItems().getItems();
		// unitSent adds up the spawn counts of unit and squad items only. Other attack item types
		// are skipped.
		for(int i=0;i<items.Count;i++)
		{
			TID itemTID = items[i].getAttackItemTID();
			if(itemTID == TID.TID_ATTACK_ITEM_UNIT || itemTID == TID.TID_ATTACK_ITEM_SQUAD)
			{
				int spawnCount = items[i].getSpawnCount();
				
				unitSent+=spawnCount;
			}
		}
		
		// Leftover mana is capped at storage. For example, with 100 mana before battle, 130
		// current, a cap of 120 and 40 stolen: stored is 120, and used is 100 - (120 - 40) = 20.
		int manaStored = Mathf.Min(battleCtrl.getAttackItems().getCurrentMana(),Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.MANA));
		int manaUsed = Singleton<DataPersistent>.Instance.getMainPlayer().getAvaliableManaSys().getManaBeforeBattle() - (manaStored - battleCtrl.getManaStolenOnBattle());
		
		int goldStolen = battleCtrl.getBattleInfo().getCurResourceReward(EResource.GOLD);
		int foodStolen = battleCtrl.getBattleInfo().getCurResourceReward(EResource.FOOD);
		
		CustomEventsSystem.sendEvent_end_battle(percentageDestroyed,nodeType, attackerLevel, unitSent, manaUsed,goldStolen,foodStolen);
		
		// Losses and the return move are handled before checkDestroyedNode runs. In the tutorial
		// both the server result and the scout check are skipped.
		generateBigMapBattleInfo();
		
		if(!Singleton<GameInfo>.Instance.playingTutorial) {
			checkDestroyedNode();
		}
	}
	
	private void generateBigMapBattleInfo() 
	{
		Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
		 BattleInfo info = battleCtrl.getBattleInfo();
		
		int goldStolen = info.getCurResourceReward(EResource.GOLD);
		int foodStolen = info.getCurResourceReward(EResource.FOOD);
		int stonesStolen = info.getCurResourceReward(EResource.STONES);
		
		int extraGold = info.getCurExtraLootPerStarReward(EResource.GOLD);
		int extraFood = info.getCurExtraLootPerStarReward(EResource.FOOD);
		int extraStones = info.getCurExtraLootPerStarReward(EResource.STONES);
		
		int starsAchieved = info.getCurStars();
		
		IDictionary<ChestModel,int> chests = info.getCurTreasures();
		
		AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
		AttackItems items = attackM.getAttackItems();
		
		IList<AttackItem> listItems = items.getItems();
		
		AttackItem item;
		// Items with no spawns are ignored. Spawned units are added by type and level to armyDead,
		// which is created on first use. Any spawned squad only sets supportArmyDead, which later
		// decides whether "su" is filled.
		for(int i = 0; i < listItems.Count; i++)
		{
			item = listItems[i];
			
			switch(item.getAttackItemTID())
			{
			case TID.TID_ATTACK_ITEM_UNIT: 
			case TID.TID_ATTACK_ITEM_SQUAD:
				bool isUnit = item.getAttackItemTID() == TID.TID_ATTACK_ITEM_UNIT;
				
				int count = item.getSpawnCount();
				if(count == 0) {
					break;
				}
				
				if(isUnit) {
					if(attackUnitMoveInfo.armyDead == null) {
						attackUnitMoveInfo.armyDead = new UnitProfiles();
					}
					attackUnitMoveInfo.armyDead.addUnits(item.getTID(), item.getLevel(), count);
					
				}else {	attackUnitMoveInfo.supportArmyDead = true; }
				
				break;
			}//switch
		}
		
		MovableItem mvItem = null;
		// mvItem is filled through ref. It is only touched when the send succeeds, and is then
		// advanced once with update(0).
		bool sent = attackSys.sendUnitMoveToMyBase(ref mvItem,BigMapMoveInfo.Action.SendInmediate, BigMapMoveInfo.Action.MoveRecall);
		
		if(sent) {
			mvItem.update(0);
		}
		
		
		// The tutorial stops here: no crowns, triggers, EndBattle command or quest update follow.
		if(Singleton<GameInfo>.Instance.playingTutorial)
		return;
		
		
		int attackerCrownsMax = info.getAtkWinCrownsMax();
		int attackerCrownsCur = player.getPlayerInfo().getCrowns();
		int defenderCrownsCur = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getCrowns();
		
		int attackerCrownsInGame = 0;
		int defenderCrownsInGame = 0;
		// Crowns after the battle come from the node model, both players' current crowns and the
		// stars won. attack_win receives only a positive gain; for example, 120 becoming 135
		// reports 15.
		BattleUtils.calculateCrownsAfterBattle(nodeInfo.model,attackerCrownsCur,defenderCrownsCur,starsAchieved,out attackerCrownsInGame,out defenderCrownsInGame);
		
		//notify to trigger if the attacker win crowns
		if(attackerCrownsInGame > attackerCrownsCur)
		{
			triggerSys.trigger((int)TAction.attack_win, string.Empty,-1,attackerCrownsInGame - attackerCrownsCur);
		}
		
		player.getLeagues().checkStateChanged(attackerCrownsInGame);
		
		JSONNode battleResult = new JSONClass ();
		
		JSONArray buildingCollectorsStolen = new JSONArray();
		
		
		// The array is attached before it is filled. SimpleJSON nodes are references, so entries
		// added in the loop below still appear under r.b. The same applies to lootNode.
		battleResult["r"]["b"] = buildingCollectorsStolen;
		battleResult["d"] = info.getCurPercentageDestroyed().ToString("0.00");
		

		IList< Building > allBuildings = Singleton<BattleMap>.Instance.getAllBuidings();
		int stPb = 0;
		int stBg = 0;
		
		//Considerar los stolen de cada per building
		for( int i = 0; i < allBuildings.Count;i++ )
		{
			if(allBuildings[i].buildingModel.TID == TID.TID_BUILDING_FOOD_COLLECTOR ){
				BuildingResource buildingResource = (BuildingResource)allBuildings[i];
				stPb += buildingResource.getLootyStolen();
				
				JSONNode json = JSONNode.Parse("{}").AsObject;
					json["i"] =  buildingResource.getID().ToString();
					json["v"] = buildingResource.getLootyStolen().ToString();
				
				buildingCollectorsStolen.Add(json);
				
			}else if(allBuildings[i].buildingModel.TID == TID.TID_BUILDING_GOLD_MINE ){
				BuildingResource buildingResource = (BuildingResource)allBuildings[i];
				stBg += buildingResource.getLootyStolen();
				
				JSONNode json = JSONNode.Parse("{}").AsObject;
					json["i"] =  buildingResource.getID().ToString();
					json["v"] = buildingResource.getLootyStolen().ToString();
				
				buildingCollectorsStolen.Add(json);
			}
		}
		
		// The reported gold and food exclude what came from collectors. For example, 500 gold
		// stolen with 120 taken from gold mines reports 380. Stones have no collector share and
		// are reported whole.
		int goldStolenNet = goldStolen - stBg;
		int foodStolenNet = foodStolen - stPb;
		
		// calcular cap 
		int currentGold = player.getResourceM().getMaxValue(EResource.GOLD) - player.getResourceM().getCurrentValue(EResource.GOLD); 
		// Loot added to the attacker is the gross steal plus the per-star extra, clamped to free
		// storage. With max 1000 and current 900, a steal of 500 plus 50 extra adds only 100.
		int goldToAdd = Mathf.Clamp( goldStolen + extraGold , 0 , currentGold);
		
		int currentFood = player.getResourceM().getMaxValue(EResource.FOOD) - player.getResourceM().getCurrentValue(EResource.FOOD);
		int foodToAdd = Mathf.Clamp( foodStolen + extraFood , 0, currentFood); 
		
		int currentStones = player.getResourceM().getMaxValue(EResource.STONES) - player.getResourceM().getCurrentValue(EResource.STONES); 
		int stonesToAdd = Mathf.Clamp( stonesStolen + extraStones , 0 , currentStones);
		
		battleResult["ai"] = player.getPlayerInfo().getPlayerID(); // ID del ataccante
		battleResult["di"] = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getPlayerID(); // ID del defensor
		
		battleResult["r"]["g"] = goldStolenNet.ToString();
		battleResult["r"]["f"] = foodStolenNet.ToString();
		battleResult["r"]["s"] = stonesStolen.ToString();
		
		JSONNode lootNode = JSONNode.Parse("{}").AsObject;
		
		battleResult["r"]["l"] =  lootNode;
		
		lootNode["g"] = goldToAdd.ToString();
		lootNode["f"] = foodToAdd.ToString();
		lootNode["s"] = stonesToAdd.ToString();
		
		if(chests.Count > 0)
		{
			foreach(ChestModel key in chests.Keys)
			{
				battleResult["r"]["ch"]["t"] = key.TID.ToStringAsInt();
				battleResult["r"]["ch"]["l"] = key.Level.ToString();
			}
		}
		battleResult["s"] = info.getCurStars().ToString();
		
		//maná que acabó el ataque
		battleResult["ma"].AsInt =  Mathf.Min(battleCtrl.getAttackItems().getCurrentMana(),Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.MANA));
		
		int mana = Singleton<DataPersistent>.Instance.getMainPlayer().getAvaliableManaSys().getManaBeforeBattle() - (battleResult["ma"].AsInt - battleCtrl.getManaStolenOnBattle());
		battleResult["mau"].AsInt = mana; 
		
		JSONArray attArmy = new JSONArray();
		battleResult["u"] = attArmy;
		
		JSONArray attArmySupport = new JSONArray();
		battleResult["su"] = attArmySupport;
		
		{
			//array of AttackItem 
			IList< AttackItem  > aItems = attackM.getAttackItems().getItems();
			for(int i=0;i<aItems.Count;i++)
			{
				TID idAux = aItems[i].getAttackItemTID();
				// Only unit items with at least one spawn are listed in "u", each with its type,
				// level and spawn count.
				if(idAux == TID.TID_ATTACK_ITEM_UNIT)
				{
					int countAux = aItems[i].getSpawnCount();
					if(countAux == 0) { continue; }
					
					TID idType = aItems[i].getTID();
					int levelType = aItems[i].getLevel();
						
					JSONNode json = JSONNode.Parse("{}").AsObject;
						json["t"] = idType.ToStringAsInt();
						json["l"] = levelType.ToString();
						json["s"] = countAux.ToString();
					
					attArmy.Add(json);
				}
			}

			// The whole support army is listed only when a squad was spawned in this battle, which
			// is what set supportArmyDead above.
			if(attackUnitMoveInfo.supportArmy != null && attackUnitMoveInfo.supportArmyDead) {
				IIterator it = attackUnitMoveInfo.supportArmy.getIterator();
				while(it.hasNext()) {
					UnitProfiles.UnitP p = (UnitProfiles.UnitP)it.next();
					JSONNode json = JSONNode.Parse("{}").AsObject;
						json["t"] = p.tid.ToStringAsInt();
						json["l"] = p.level.ToString();
						json["s"] = p.count.ToString();
					
					attArmySupport.Add(json);
				}
			}
		}
		
		
		battleResult["acr"] = attackerCrownsInGame.ToString(); 
		battleResult["dcr"] = defenderCrownsInGame.ToString(); 
		
		// The recorder's short and long replays go with the result under "ry".
		Replay.MediaRecorder mediaRecorder = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getMediaRecorder();
		JSONNode ry = JSONNode.Parse("{}").AsObject;
			ry["sry"] = mediaRecorder.getShortReplay();
			ry["lry"] = mediaRecorder.getLongReplay();
			
		battleResult["ry"] = ry;
		
		GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.EndBattle, new string[]{battleResult.ToString()});
		
		QuestSys quest = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
		
		// Chapter progress is sent only when a quest is active or waiting to be claimed.
		if(quest.isDoingAQuest() || quest.isThereAnyQuestToClaim() ) {
			Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().sendCmd();
		}
		
	}
	
	private void onBigMapStartLoading(IScene oldScene, IScene newScene)
	{
		// The handler detaches itself on the first big-map load after the battle has ended. Loads
		// that start earlier leave it subscribed.
		if(!battleCtrl.isBattleEnded()) return;
		
		Singleton<SceneManager>.Instance.OnMapSceneStartLoading -= onBigMapStartLoading;
	}
	
	private void checkDestroyedNode()
	{
		int curStars = battleCtrl.getBattleInfo().getCurStars();
		// Only a battle that won at least one star can recall the scout. The scout is sent home
		// immediately if it is heading to, or waiting at, the same destination node as the
		// attacking army.
		if(curStars > 0)
		{
			//if the player has an scout in movement targeting to the node he has destroyed
			ScoutSys ss = Singleton<DataPersistent>.Instance.getMainPlayer().getScoutSys();
			if( ss.getMoveInfo() != null ) {
				if(	ss.getMoveInfo().moveState == BigMapMoveInfo.MoveState.WaitAtDest
				 || ss.getMoveInfo().moveState == BigMapMoveInfo.MoveState.GoToDest ) {
					bool againstDestroyedNode = ss.getMoveInfo().nodeDestinationID == attackUnitMoveInfo.nodeDestinationID; 
					
					if(againstDestroyedNode) {
						MovableItem mvItem0 = null;
						ss.sendUnitMoveToMyBase(ref mvItem0,BigMapMoveInfo.Action.SendInmediate, BigMapMoveInfo.Action.MoveOnNodeDestroyed);
					}
				}
			}
		}
	}
	
	private void updateMana() {
		ManaSys manaSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAvaliableManaSys();
		
		if(!manaSys.hasSpellHouse()) return;
		
		int beforeBattle = manaSys.getManaBeforeBattle();
		int afterBattle = battleCtrl.getAttackItems().getCurrentMana();
		
		manaBattleDiff = afterBattle - beforeBattle;
		
		bool battleManaIncreased = manaBattleDiff > 0;
		
		int productionQueueOnStart = manaSys.getManaUnitsInQueueBeforeBattle();
		
		int resMgrMana = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.MANA);
		int resMgrMaxMana = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.MANA);
		
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.MANA,manaBattleDiff,null);
		
		bool wasProducing = productionQueueOnStart > 0;
		int curProdQueue = 0;
		
		int manaProducedWhileCombat = 0;
		if(wasProducing && battleManaIncreased) {
			int manaStorageDiff = resMgrMana - beforeBattle;
			
			manaProducedWhileCombat = manaStorageDiff;
			
			int battleManaAdapted = beforeBattle+manaBattleDiff;
			battleManaAdapted = battleManaAdapted > resMgrMaxMana ? resMgrMaxMana : battleManaAdapted;
			
			curProdQueue = productionQueueOnStart - manaStorageDiff + battleManaAdapted + manaStorageDiff - resMgrMaxMana;
		}
		
		int manaAfterBattle = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.MANA);
		int manaMaximum = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.MANA);
		
		StringBuilder str = new StringBuilder();
		str.Append("MANA AFTER BATTLE").AppendLine()
		.Append("RESOURCE MANAGER MANA: ").Append(manaAfterBattle).Append("/").Append(manaMaximum ).AppendLine()
		.Append("MANA BEFORE BATTLE: ").Append(beforeBattle).AppendLine()
		.Append("MANA AFTER BATTLE: ").Append(afterBattle).AppendLine()
		.Append("MANA BATTLE DIFF: ").Append(manaBattleDiff).AppendLine()
		.Append("MANA PROD WHILE COMBAT: ").Append(manaProducedWhileCombat).AppendLine()
		.Append("WasProducing: ").Append(wasProducing).AppendLine()
		.Append("MANA PROD QUEUE: ").Append(curProdQueue);
	}
	
	public override void onGameClose()
	{
		base.onGameClose();
		
		// Battle-map event handlers are only detached when a controller exists. The JSON and
		// scene-load handlers are detached in every case.
		if(battleCtrl != null) {
			
			battleCtrl.OnStartBattle -= startBattle;

			BattleMapGameEntity.ResourceStolenEvent  -= onResourceStolenHandler;
			BattleMapGameEntity.BuildingDestroyedEvent -= onBuildingDestroyed;
			BattleMapGameEntity.UnitPostSpawnEvent  -= onUnitSpawnHandler;
			BattleMapGameEntity.UnitDiedEvent 		-= onUnitDiedHandler;
			
			BattleMapGameEntity.SpellSpawnEvent 	-= onSpellSpawnHandler;
		}
		
		Singleton<JSONManager>.Instance.OnBuildingsWereLoaded -= prepareForBattle;
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;
	}
}
