/*
 * Converts a player's game state between SimpleJSON trees and the game's runtime objects, in both
 * directions. loadPlayerGameState is the loading entry point: it reads the meta node and then, by
 * scene type, builds either the full main player (village) or a reduced enemy player (attack,
 * scout, replay). Each branch fills the battle map through loadBattleMap in the fixed order traps,
 * environment, buildings, defense units. getPlayerGameState builds the save tree with the same
 * short keys the loaders read. Most loaders work on shared instances (BattleMap, DataPersistent,
 * GlobalTimePlanner) and report the entity ids they read to AdminID, while the static big-map
 * helpers convert move and node records on their own.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;


/// <summary>
/// Keeps only the JSONManager it notifies around loading stages; every other input is passed in as
/// a parameter or read from the shared instances.
/// </summary>
public class GameStateVP400{ 
	/// <summary>
	/// Receives the start and finish callbacks (environment, buildings, support units, defense
	/// units) and the replays-loaded callback that the loaders fire around each stage.
	/// </summary>
	protected JSONManager jsonManager;
	public GameStateVP400(JSONManager jsonManager){
		this.jsonManager = jsonManager;
	}

	//-----------------LOAD------------------
#region LOAD
	//-----------------------PLAYER GAME STATE------------------------
	protected void loadQuestSys(JSONNode node, DailyQuestSys questSys, int playerLvl){
		// Fills a one-slot quest array. Done entries under r are looked up by TID and level, and
		// any slot left over, or every slot when r is absent, gets the model flagged IsDailyQuest.
		// getQuestStateNode writes r as an empty array, so a state saved here reloads with that
		// daily model in the slot.
		JSONNode doneArr = node["r"];
		
		// qi is narrowed to a byte in an unchecked cast, so only its low 8 bits survive; for
		// example 300 becomes 44.
		byte questInfo = (byte)node["qi"].AsInt;
		int value = node["c"].AsInt;
		int completeTimeSec = node["ct"].AsInt;
		QuestModel[] quests = new QuestModel[1];
		QuestModel q0 = BaseModel<QuestModel>.findByProperty("IsDailyQuest", true);
		if(doneArr!=null){
			int i = 0;
			for(; i < doneArr.Count; i++){
				TID doneTID = (TID)doneArr[i]["t"].AsInt;
				int doneLvl = doneArr[i]["l"].AsInt;			
				quests[i] = BaseModel<QuestModel>.getByTID(doneTID, doneLvl);
			}
			for(; i < quests.Length; i++){
				quests[i] = q0;
			}
		}else{
			for (int i = 0; i < quests.Length; i++) {
				quests[i] = q0;
			}
		}
		// The history takes the quest array, qi and ct. The value from c goes separately to init.
		QuestHistory newHistory = new QuestHistory(quests, questInfo, completeTimeSec);
		questSys.init(newHistory, value);
	}

	/// <summary>
	/// Each entry rebuilds one Chapter from its model (t, l), the path indexes under p, the index
	/// in d and the value in c. getChapterPerAreaNode writes d as -1 and c as 0 when no quest is
	/// under way.
	/// </summary>
	protected void loadChapterPerArea(JSONArray areaQuests, ChapterPerArea chPerArea){
		// Load each chapter of the state
		// One by One
		if(areaQuests!=null){
			for(int i = 0; i < areaQuests.Count; i++){
				JSONNode node = areaQuests[i];
				TID doneTID = (TID)node ["t"].AsInt;
				int doneLvl = node ["l"].AsInt;
				JSONArray pathN = node["p"].AsArray;
				// The save side writes the path indexes as strings, and AsInt parses them back in
				// the same order.
				IList<int> pathI = new List<int>(pathN.Count);
				for(int path = 0; path < pathN.Count; path++){
					pathI.Add(pathN[path].AsInt);
				}
				int indxDoingQuest = node["d"].AsInt;
				int valueDoingQuest = node["c"].AsInt;
				QuestChapterModel ChModel = BaseModel<QuestChapterModel>.getByTID(doneTID, doneLvl);
				Chapter ch = new Chapter(ChModel, pathI, indxDoingQuest, valueDoingQuest);
				chPerArea.addChapter(ch);
			}
		}
		// Runs even when the array is null, and only after every chapter has been added.
		chPerArea.checkIfDoingChapterQuest();
	}
	/// <summary>
	/// Rebuilds the inventory from the i array written by getItemInventoryNode. In that array, idle
	/// and active items are mixed, and ct tells them apart again.
	/// </summary>
	protected void loadItemInventory(JSONNode invNode, ItemInventory itemInv) {
		// k is the start index of the locked slots. It is restored before any item is placed.
		itemInv.setIndexStartLocked(invNode["k"].AsInt);
		JSONArray itemsArr = invNode["i"].AsArray;
		for(int i = 0; i < itemsArr.Count; i++) {
			JSONClass itemData = itemsArr[i].AsObject;			

			int ItemID = itemData["i"].AsInt;
			TID TID = (TID)itemData["t"].AsInt;
			int Level = itemData["l"].AsInt;
			double time = itemData["ct"].AsDouble;
			// ct also acts as the in-use flag: above zero or exactly -1 means in use, and 0 means
			// idle. For example, ct 0 gives false, ct -1 gives true and ct 1700000 gives true.
			// getItemInventoryNode writes 0 for idle items and the time planner's complete time
			// for items in use.
			bool isInUse = time > 0 || time == -1;
			Item item = Singleton<BattleMap>.Instance.createItem(ItemID, TID, Level);
			// A container item must carry a c node with the inner item's TID and level.
			// getItemInventoryNode always writes one for such items, picking a chest's best item
			// when none was set.
			if(item._model.ContainsItem == true) {
				JSONNode itemJsonNode = itemData["c"];
				TID containsItemTID = (TID)itemJsonNode["t"].AsInt;
				int containsItemLevel = itemJsonNode["l"].AsInt;
				Debug.Log("containsItemTID " + containsItemTID);
				ItemModel containItemModel = BaseModel<ItemModel>.getByTID(containsItemTID, containsItemLevel);
				item.setContainsItemModel(containItemModel);
			}
			item.setUsing(isInUse);
			if(isInUse) {
				// An in-use item whose complete time has already passed is put neither in the
				// active list nor in the idle list, so it does not come back into the inventory.
				// Its id is still reported below.
				if(SingletonEntity<GlobalTimePlanner>.Instance.isComplete(time)) {
					// Dont add the item
				}else{
					// The affected entity ids under ei are handed, together with the complete
					// time, to the item's behavior before the item joins the active list.
					JSONArray ArrayEntitiesID = itemData["ei"].AsArray;
					IList<int> affEntitiesList = new List<int>(ArrayEntitiesID.Count);
					for(int iEntity = 0; iEntity < ArrayEntitiesID.Count; iEntity++) {
						affEntitiesList.Add(ArrayEntitiesID[iEntity].AsInt);
					}
					item.getBehavior().loadFromJson(affEntitiesList, time);
					itemInv.addItemToActive(item);
				}
			}else{
				itemInv.addNewItemToList(item, true);
			}
			// Every item id read here is passed to AdminID.lastUsedID, including the ids of
			// dropped items.
			AdminID.lastUsedID(ItemID);
		}	

	}


	/// <summary>
	/// The array position becomes the slot index. getSpellsEquipped skips empty slots, so after a
	/// reload the spells fill slots 0, 1, 2… in the order the non-empty slots were saved.
	/// </summary>
	protected void loadSpellsEquipped(JSONNode spellEpNode, SpellEquipped spellEquipped){
		JSONArray spellsArr = spellEpNode.AsArray;
		for(int i = 0; i < spellsArr.Count; i++) {		
			spellEquipped.equipSpell((TID)spellsArr[i].AsInt, i, true);
		}		
	}

	/// <summary>
	/// Each entry sets one TID's research level. Later loaders in this class read these levels for
	/// units and defense armies.
	/// </summary>
	protected void loadResearchInfo(JSONNode node, ResearchInfo researchInfo) {
		JSONArray researchItemsArr = node.AsArray;
		for(int i = 0; i < researchItemsArr.Count; i++) {
			researchInfo.setLevel((TID)researchItemsArr[i]["t"].AsInt, researchItemsArr[i]["l"].AsInt);
		}
	}

	/// <summary>
	/// Each entry becomes one CaptureInfo: the id is taken as a raw string, the position from m.x
	/// and m.y, and the two times as doubles.
	/// </summary>
	protected void loadCaptureManager(JSONNode node, CaptureManager captureMan){
		JSONArray arr = node.AsArray;
		CaptureInfo pveInfo;
		for(int i = 0; i < arr.Count; i++){
			pveInfo = new CaptureInfo();
			pveInfo.PVEId = arr[i]["i"].Value;
			pveInfo.PVELvl = (int)arr[i]["l"].AsInt;
			pveInfo.PVEPos = new Point(arr[i]["m"]["x"].AsInt, arr[i]["m"]["y"].AsInt);
			pveInfo.PVEType = (TID)arr[i]["t"].AsInt;
			pveInfo.timeCaptured = arr[i]["cpt"].AsDouble;
			pveInfo.lastProcessTime = arr[i]["s"].AsDouble;
			captureMan.addCaptureInfo(pveInfo);
		}
	}
	/// <summary>
	/// Each array entry is handed whole to a ReplayLog constructor, and the log is added to the
	/// replay system.
	/// </summary>
	protected void loadReplays(JSONNode node, GarnoVik.Replay.ReplaySys replaySys){
		JSONArray nodes = node.AsArray;
		// Get Recents
		for(int i = 0; i < nodes.Count; i++){
			JSONNode ReplayStateNode = nodes [i];
			GarnoVik.Replay.ReplayLog auxLog = new GarnoVik.Replay.ReplayLog(ReplayStateNode);
			replaySys.addReplayLog(auxLog);
		}
		// Fires once after all logs are added, even when the array is empty.
		jsonManager.onReplaysWereLoaded();
	}

	//-----------------------BATTLE MAP STATE----------------------	
	protected void loadBattleMap(JSONNode battleMap, JSONNode gameState,IDictionary<int, UnitProfiles> supportUnitsDict){
		// Traps and environment are placed before buildings. Defense units come last because
		// loadDefenseUnits fetches each DefenseArmy by id from EntityManager, and those buildings
		// exist only after loadBuildings.
		JSONNode trapstateNode = battleMap["t"];
		loadTraps(trapstateNode);
		
		JSONNode envNode = battleMap["e"];
		loadEnvEntities(envNode);
		
		JSONNode buildingsNode = battleMap["b"];
		// gameState is null when the main player's base is loaded. loadBuildingsByType reads it
		// only when the scene reports attack or replay.
		loadBuildings(buildingsNode, gameState, supportUnitsDict);
		
		JSONNode defunitsStateNode = battleMap["du"];
		loadDefenseUnits(defunitsStateNode, Singleton<BattleMap>.Instance);
	}
	

	/// <summary>
	/// Places every saved trap on the defender team of the shared battle map.
	/// </summary>
	protected void loadTraps(JSONNode trapsNode){
		BattleMap battleMap = Singleton<BattleMap>.Instance;
		JSONArray arr = trapsNode.AsArray;
		for(int i = 0; i < arr.Count; i++){
			JSONNode trapNode = arr[i];
			TID tid = (TID)trapNode["t"].AsInt;
			// Level, id and tr go through int.Parse on the node's string. int.Parse throws
			// FormatException on a non-integer string, whereas AsInt elsewhere in this class does
			// not throw.
			int level = int.Parse(trapNode["l"]);
			Point cell = new Point(trapNode["x"].AsInt, trapNode["y"].AsInt);
			
			int entityID = int.Parse(trapNode["i"]);
			// tr equal to 1 gives isReady. getTrapsNode writes 1 for a trap that is not alive and
			// 0 for one that is alive.
			bool isReady = int.Parse(trapNode["tr"]) == 1;
			double ct = trapNode["ct"].AsDouble;			
			bool isNotBuilt = false;
			// A level of 0 or below marks an unbuilt trap. For example, a saved l of 0 gives
			// isNotBuilt true and the level-1 model, and isNotBuilt is then passed to
			// continueToUpgrade when a timer is pending.
			if(level <= 0){
				isNotBuilt = true;
				level = 1;
			}
			TrapModel model = BaseModel<TrapModel>.getByTID(tid, level);
			Trap trap = battleMap.addTrap(model, cell, battleMap.getDefenderTeam(), entityID, isReady);
			// ct 0 means no pending timer. getTrapsNode writes 0 unless the trap is upgrading.
			if(ct > 0){
				trap.getController().continueToUpgrade(ct, isNotBuilt);
			}
			AdminID.lastUsedID(entityID);
		}
	}

	/// <summary>
	/// Every environment entity uses its model at level 1, since level is not part of the saved
	/// record.
	/// </summary>
	protected void loadEnvEntities(JSONNode envNode){
		jsonManager.onEnvStartLoading();
		BattleMap battleMap = Singleton<BattleMap>.Instance;
		JSONArray arr = envNode.AsArray;
		for(int i = 0; i < arr.Count; i++){
			// Each entry sits in its own try block, so a bad entry is logged and skipped while the
			// rest still load.
			try{
				JSONNode n = arr[i];
				TID tid = (TID)n["t"].AsInt;
				Point cell = new Point(n["x"].AsInt, n["y"].AsInt);
				
				int uniqueID = int.Parse(n["i"]);
				double ct = n["ct"].AsDouble;
				EnvironmentModel model = BaseModel<EnvironmentModel>.getByTID(tid, 1);
				// Entities are added in the Bottom processing state.
				EnvironmentEntity env = battleMap.addEnvEntity(EntityProcessor.EntityState.Bottom, model, cell, uniqueID);
				if(ct > 0){
					// A positive ct resumes a removal. getJSONNodeOf writes a nonzero ct only
					// while the entity is being removed.
					env.getController().continueToRemove(ct);
				}
				AdminID.lastUsedID(uniqueID);
			}catch(Exception e){
				Debug.Log(e.ToString());
			}
		}
		// Water processing runs once, after every entry has been placed.
		EntityProcessor.processEntities(TID.TID_ENV_WATER);
		jsonManager.onEnvWereLoaded();	
	}

	/// <summary>
	/// Recreates each saved building on the shared battle map, resumes its timer and then applies
	/// its type-specific data.
	/// </summary>
	protected void loadBuildings(JSONNode buildingsNode, JSONNode gameState, IDictionary<int, UnitProfiles> supportUnitsDict){
		jsonManager.onBuildingsStartLoading();
		TID bTid;
		BattleMap battleMap = Singleton<BattleMap>.Instance;
		Point cell;
		Building b = null;
		JSONArray arr = buildingsNode.AsArray;
		for(int i = 0; i < arr.Count; i++){
			JSONClass bJson = arr[i].AsObject;
			bTid = (TID) bJson["t"].AsInt;
			cell = new Point(bJson["x"].AsInt, bJson["y"].AsInt);
			int entityID = int.Parse(bJson["i"]);
			int lvl = bJson["l"].AsInt;
			bool isBuilt = bJson["u"].AsInt == 1;
			double ct = bJson["ct"].AsDouble;
			// Level 0 marks a building still under first construction. It is loaded at level 1 and
			// then clamped to the TID's level count. For example, l 0 gives level 1 with
			// isNotBuilt true, and l 12 with 10 levels gives level 10.
			bool isNotBuilt = lvl == 0;
			lvl = lvl == 0 ? 1 : lvl;
			int maxLvltid = BaseModel<BuildingModel>.getLevelCount(bTid);
			lvl = lvl > maxLvltid ? maxLvltid : lvl;
			b = battleMap.createAndAddBuilding(bTid, lvl, cell, entityID);
			// When u is 1, the building's ConstructionXP is added to the main player's EXPERIENCE
			// and the completion effect plays. buildingData always writes u as 0, so states saved
			// by this class never take this branch.
			if(isBuilt){
				int experience = b.buildingModel.ConstructionXP;
				Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.EXPERIENCE, experience);
				Singleton<BattleMap>.Instance.addEffectAndPlay("Building Complete", 0f, 0f);
			}else if(ct > 0){
				b.getController().continueToUpgrade(ct, isNotBuilt);
			}
			// finishLoadFromServer runs for every building before its type-specific data is
			// applied.
			b.getController().finishLoadFromServer();
			loadBuildingsByType(b, bJson, gameState, supportUnitsDict	);
			// The id reported is the created building's own id, which is not necessarily the
			// parsed entityID.
			AdminID.lastUsedID(b.getID());
		}
		jsonManager.onBuildingsWereLoaded();
	}

	/// <summary>
	/// Applies per-type state after a building has been created. The switch is on the TID of the
	/// created building's model.
	/// </summary>
	protected void loadBuildingsByType(Building building, JSONNode node, JSONNode gameState,IDictionary<int, UnitProfiles> supportUnitsDict){
		TID bTid = building.buildingModel.TID;
		switch(bTid){
		case TID.TID_BUILDING_DEFENSE_ARMY:
		case TID.TID_BUILDING_PVE_DEFENSE_ARMY:
			// Only in attack or replay does a defense army get its unit model here.
			// loadDefenseUnits later sets the model again for every entry in du.
			if(Singleton<SceneManager>.Instance.isAttackOrReplay()){
				DefenseArmy da = (DefenseArmy)building;
				// Scans the du array inside bm for the entry whose id matches this building, and
				// stops at the first match.
				JSONArray defStates = gameState["bm"]["du"].AsArray;
				for(int i = 0; i < defStates.Count; i++){
					JSONNode defenseUnitNode = defStates[i];
					int id = defenseUnitNode["i"].AsInt;
					if(id == da.getID()){
						TID tid = (TID)defenseUnitNode["t"].AsInt;
						// The unit level comes from the battle-map player's research, not from the
						// saved record.
						int unitLvl = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getReserachInfo().getLevel(tid);
						UnitModel model = BaseModel<UnitModel>.getByTID(tid, unitLvl);
						da.setUnitModel(model);
						break;
					}
				}			
			}
			break;

		case TID.TID_BUILDING_SUPPORT_ARMY:{
			bool isMyHomeData = Singleton<SceneManager>.Instance.isAttackOrReplay();
			JSONArray units = node["p"].AsArray;
			SupportArmy da = (SupportArmy)building;
			UnitProfiles uRepresentation = new UnitProfiles();
			// The profile is registered under the building id before it is filled. Dictionary.Add
			// throws ArgumentException if two support buildings share an id.
			supportUnitsDict.Add(da.getID(), uRepresentation);
			for(int i = 0; i < units.Count; i++){
				JSONNode u = units[i];
				TID tid = (TID)u["t"].AsInt;
				int level = u["l"].AsInt;
				double ct = u["ct"].AsDouble;
				// Only units whose ct has already passed are kept. A unit with a complete time
				// still ahead is left out of both the battle list and the profile.
				bool isComplete = SingletonEntity<GlobalTimePlanner>.Instance.isComplete(ct);
				if(isComplete){
					// This flag is true when the scene is attack or replay. Only then are the unit
					// models added for battle, while the profile always counts the unit.
					if(isMyHomeData){
						UnitModel model = BaseModel<UnitModel>.getByTID(tid, level);
						da.addUnitModelForBattle(model);
					}
					uRepresentation.addUnits(tid, level, 1);
				}			
			}
			break;
		}
		// The town hall refreshes its storage and restores its lives. A repair resumes only when
		// lives are below MAX_TOWN_HALL_LIVES and the repair time is still ahead; for example,
		// with a max of 3, thl 2 and rct one minute away, continueToRepair is called.
		case TID.TID_BUILDING_TOWN_HALL:
			TownHall th = building as TownHall;
			th.updateStorage(true);
			int th_lives = node["thl"].AsInt;
			th.setCurrentLifes(th_lives);
			int max_lives = (int)BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
			if(th_lives < max_lives){
				double repairCompleteTime = node["rct"].AsDouble;
				double remainingTimeSec = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(repairCompleteTime);
				if(remainingTimeSec > 0){
					th.getController().continueToRepair(repairCompleteTime);
				}
			}
			break;
		default: //Resources
			// Non-resource buildings that reach the default case get no extra data.
			if(PathFinderExtensions.isAnyResource(bTid)){
				BuildingResource br = (BuildingResource)building;
				// Collectors restore their stored amount from v before refreshing storage.
				// buildingDataByType writes v for four collector TIDs.
				if(br.isBuildingCollector()){
					br.setCurrentAmount(node["v"].AsInt);
					br.updateStorage(true);
				}
				else{
					br.updateStorage(true);
				}
			}
			break;
		}
	}
	/// <summary>
	/// Static, and works on the main player's caravan manager, so the main player must be
	/// registered in DataPersistent before this is called.
	/// </summary>
	public static void loadCaravans(JSONNode caravansNode){
		JSONArray arr = caravansNode.AsArray;
		CaravanManager CM = Singleton<DataPersistent>.Instance.getMainPlayer ().getCaravanM ();
		for(int i = 0; i < arr.Count; i++){
			JSONNode caravNode = arr[i];
			double ct = caravNode["ct"].AsDouble;
			bool isFinish = SingletonEntity<GlobalTimePlanner>.Instance.isComplete(ct);
			// Caravans whose complete time has passed are skipped entirely, and their ids are not
			// reported.
			if(!isFinish){

				int uniqueID = caravNode["i"].AsInt;
				TID tid = (TID)caravNode["t"].AsInt; 

				switch(tid){
				case TID.TID_RESOURCE_KART:
					//Resources
					Dictionary<EResource, int> resources= new Dictionary<EResource, int>();
					int gold = caravNode["g"].AsInt;
					int food = caravNode["f"].AsInt;
					int stone = caravNode["s"].AsInt;
					int Gems = caravNode["ge"].AsInt;
					// Only positive amounts enter the dictionary, so a kart carrying only stones
					// holds a single STONES entry.
					if(gold > 0) resources.Add(EResource.GOLD, gold);
					if(food > 0) resources.Add(EResource.FOOD, food);
					if(stone > 0) resources.Add(EResource.STONES, stone);
					if(Gems > 0) resources.Add(EResource.GEMS, Gems);

					CartModel model = null;
					IList<CartModel> cartModels = BaseModel<CartModel>.getAllLevelsByTID(tid);
					// Keeps the last cart level whose gold, food and gem flags all match the
					// amounts; stones take no part in the match. For example, gold 500, food 0 and
					// gems 0 pick the last level with ContainsGold true and the other two false.
					// If no level matches, the model stays null.
					for(int j=0; j<cartModels.Count; j++){
						if( 
							(gold > 0) == cartModels[j].ContainsGold &&
							(food > 0) == cartModels[j].ContainsFood &&
							(Gems > 0) == cartModels[j].ContainsGem){
							model = cartModels[j];
						}
					}

					CM.addCaravan(model, resources, uniqueID, ct);
					break;
				case TID.TID_SUPPORT_ARMY_KART:
					//Support Units
					string playerName = caravNode["pn"].Value;
					JSONArray unitsArr = caravNode["u"].AsArray;
					UnitProfiles uph = new UnitProfiles();
					for(int j = 0; j < unitsArr.Count; j++){
						JSONNode unit = unitsArr[j];
						uph.addUnits((TID)unit["t"].AsInt, unit["l"].AsInt, unit["c"].AsInt);
					}	
					// A support kart always uses the level-1 cart model and carries the player
					// name and the unit counts from u.
					CM.addCaravan(BaseModel<CartModel>.getByTID(tid, 1), uniqueID, uph, ct, playerName);
					break;
				}
				// For any other TID nothing is added, but the id is still reported.
				AdminID.lastUsedID(uniqueID);
			}
		}
	}
#endregion
//-----------------SAVE------------------
#region SAVE
	//-----------------------------PLAYER GAME STATE--------------------------------
	protected JSONNode buildingData(Building building){
		// Builds one building record whose keys loadBuildings reads back. Every number is written
		// as a string, except x, y and u, which are set through AsInt.
		BuildingModel bModel = building.buildingModel;
		JSONNode bJson = JSONNode.Parse("{}").AsObject;
		bJson["i"] = building.getID().ToString();
		bJson["t"] = ((int)bModel.TID).ToString();
		// h is always written as 1.
		bJson["h"] = 1.ToString();
		double ct = 0;
		// ct stays 0 unless the building is upgrading, and 0 makes loadBuildings skip resuming a
		// timer.
		if(building.getController().isUpgrading()){
			ct = building.getController().getBarHelper().getCompletedTimeSec();
		}
		bJson["ct"] = ct.ToString();
		// s records the planner's current time at save.
		bJson["s"] = SingletonEntity<GlobalTimePlanner>.Instance.nowSec().ToString();
		int level = bModel.Level;
		// A building still being created is saved at level 0, which loadBuildings reads back as an
		// unbuilt level-1 building.
		if(building.getController().isCreating()){
			level = 0;
		}
		bJson["l"] = level.ToString();
		bJson["x"].AsInt = building.getCell().x;
		bJson["y"].AsInt = building.getCell().y;
		bJson["u"].AsInt = 0;
		buildingDataByType(bJson, building);
		return bJson;
	}
	/// <summary>
	/// Only the four collector TIDs store v, the amount their collector currently holds.
	/// </summary>
	protected void buildingDataByType(JSONNode buildingNode, Building building){
		// By TID
		if(building.buildingModel.TID == TID.TID_BUILDING_FOOD_COLLECTOR ||
		   building.buildingModel.TID == TID.TID_BUILDING_GOLD_MINE ||
		   building.buildingModel.TID == TID.TID_BUILDING_ANCIENT_FOOD_COLLECTOR ||
		   building.buildingModel.TID == TID.TID_BUILDING_ANCIENT_GOLD_MINE){
			BuildingResource br = (BuildingResource) building;
			buildingNode["v"].AsInt = br.getCollector().getAmount();
		}
	}
	/// <summary>
	/// Recreates attack units from t and c. Enum.Parse accepts either the enum name or a numeric
	/// string, and getAttackUnitsData writes the number.
	/// </summary>
	protected void loadAttackUnits(JSONNode attackUnitsNode, AttackSys attackSys){
		JSONArray arr = attackUnitsNode.AsArray;
		int nUnits = 0;
		for(int i = 0; i < arr.Count; i++) {
			JSONNode node = arr[i]; 
			TID tid = (TID)Enum.Parse(typeof(TID), node["t"]);
			int count = node["c"].AsInt;
			// The level comes from the main player's current research, not from the saved l.
			int lvl = Singleton<DataPersistent>.Instance.getMainPlayer ().getReserachInfo().getLevel(tid);
			// The post-decrement runs the body exactly count times. For example, c 3 gives three
			// units with three new ids, and 0 or a negative count gives none.
			while (count-- > 0) {
				int id = AdminID.getNextValidID ();
				attackSys.instantiateUnit(id, tid, lvl);
				AdminID.lastUsedID(id);		
			}
		}	
	}
	/// <summary>
	/// Must run after loadBattleMap, because loadBuildingsByType fills this dictionary while the
	/// support buildings load. Each building's profile is instantiated at (-1,-1) with the building
	/// id.
	/// </summary>
	protected void loadSupportUnits(IDictionary<int, UnitProfiles> supportUnitsDict, SupportSys supportSys){
		jsonManager.onSupportUnitsStartLoading();
		foreach(int bID in supportUnitsDict.Keys){
			UnitProfiles currUP = supportUnitsDict[bID];
			supportSys.instantiateUnitAt(currUP, new Point(-1,-1), bID);
		}
		jsonManager.onSupportUnitsWereLoaded();
	}



	
	
	/// <summary>
	/// Each identify call runs only when the matching system reports that it is not at the base.
	/// </summary>
	private void identifyWhichUnitsAreSentToAttakOrSupport(SupportSys supportSys, AttackSys attackSys){
		if(attackSys.isAtMyBase() == false){
			attackSys.identifyWhichUnitsAreSentToAttack();
		}
		if(supportSys.isAtMyBase() == false){
			attackSys.identifyWhichUnitsAreSentToSupport();
		}
	}		

	/// <summary>
	/// Restores the lab's running research. It acts only when there is exactly one queue entry and
	/// exactly one research lab; otherwise nothing happens.
	/// </summary>
	protected void loadResearchLabQueue(JSONNode researchLabQ, BattleMap battleMap){
		JSONArray queueArr = researchLabQ.AsArray;
		if(queueArr.Count == 1){
			IList<Building> researchLabs = battleMap.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB);
			if(researchLabs.Count == 1){
				ResearchLab rl = (ResearchLab) researchLabs[0];
				JSONNode rq = queueArr[0];
				int labID = rq["i"].AsInt;
				int level = rq["l"].AsInt;
				// getResearchLabQueue saves l as the current research level, and the model is
				// fetched one level below; for example, l 3 gives the level-2 model.
				level--;
				TID tid = (TID)rq["t"].AsInt;
				TID tidType = (TID)rq["ty"].AsInt;
				double ct = rq["ct"].AsDouble;
				double totalTimeSec = 0;
				// An id mismatch throws, which also stops the rest of loadMainPlayerGameState.
				if(labID != rl.getID()){
					throw new UnityException("Research lab Ids are not equal");
				}
				ICommonModel model = null;
				if(tidType == TID.TID_RESEARCH_TYPE_UNIT){
					model = BaseModel<UnitModel>.getByTID(tid, level);
				}else if(tidType == TID.TID_RESEARCH_TYPE_SPELL){
					model = BaseModel<SpellModel>.getByTID(tid, level);
				}else if(tidType == TID.TID_RESEARCH_TYPE_MISC){
					model = BaseModel<ResearchesMiscModel>.getByTID(tid, level);
				}
				rl.setElementResearching(model);
				totalTimeSec = model.getTotalUpgradeInSec();
				// A planner already registered under the lab id is kept. Otherwise a new one is
				// created from the model's total upgrade time and the saved ct.
				TimePlanner tp = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(rl.getID());
				if(tp == null){
					tp = SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanner(rl.getID(), totalTimeSec, ct, new ResearchLabTimeFinish(rl), 1f);
				}
				rl.setResearching(true);
				rl.setTimePlanner(tp);
			}
		}
	}

	/// <summary>
	/// Rebuilds the unit queues under aq and the single resource queue under rq in the shared
	/// production manager.
	/// </summary>
	protected void loadProductions(JSONNode prodNode, UnitProductionManager UPM){
		JSONArray unitQueues = prodNode["aq"].AsArray;
		JSONNode resourceQueue = prodNode["rq"].AsObject;
		bool isFirstUnit = true;
		int buildingID = 0;
		for(int i = 0; i < unitQueues.Count; i++){
			JSONArray queue = unitQueues[i]["q"].AsArray;
			buildingID = unitQueues[i]["i"].AsInt;
			// Reset for each queue, so each building's first unit gets that queue's timing.
			isFirstUnit = true;
			for(int j = 0; j < queue.Count; j++){
				JSONNode unitNode = queue[j];
				TID tid = (TID)unitNode["t"].AsInt;
				int lvl = unitNode["l"].AsInt;
				int unitCount = unitNode["c"].AsInt;
				// Saved counts expand into one production per unit, each with a fresh id reported
				// to AdminID. For example, entries {A, c 2} and {B, c 1} give three addProduction
				// calls.
				for(int k = 0; k < unitCount; k++){
					int id = AdminID.getNextValidID();
					AdminID.lastUsedID(id);
					// Only a queue's first unit carries its tl and ct. The remaining units get -1
					// for both.
					if(isFirstUnit){
						isFirstUnit = false;
						int timeLeft = unitQueues[i]["tl"].AsInt;
						double ct = unitQueues[i]["ct"].AsDouble;
						UPM.addProduction(buildingID, 1, id, tid, lvl, timeLeft, ct, false);
					}else{
						UPM.addProduction(buildingID, 1, id, tid, lvl, -1, -1, false);
					}
				}
			}
		}
		if(resourceQueue != null){
			buildingID = resourceQueue["i"].AsInt;
			int timeLeft = resourceQueue["tl"].AsInt;
			double ct = resourceQueue["ct"].AsDouble;
			int nResourceUnits = resourceQueue["n"].AsInt;
			// A resource queue is added only when n is above 0. It is always registered as the
			// spell house producing mana.
			if(nResourceUnits > 0){
				UPM.addResourceProduction(buildingID, 1, TID.TID_BUILDING_SPELL_HOUSE, TID.TID_MANA, nResourceUnits, ct, timeLeft);
			}
		}
	}

	/// <summary>
	/// Serialises idle and active items into one array under i, with k holding the locked-start
	/// index.
	/// </summary>
	protected JSONNode getItemInventoryNode(ItemInventory itemInventory){
		List<Item> items = itemInventory.getAllItems();
		Dictionary<EItemCategory, ItemCategory> activeItems = itemInventory.getAllActiveItems();
		// Active items are appended to the list from getAllItems. loadItemInventory later
		// separates them again by ct.
		foreach(KeyValuePair<EItemCategory, ItemCategory> category in activeItems){
			for(int i = 0; i < category.Value.getActiveItems().Count; i++){
				Item activeItem = category.Value.getActiveItems()[i];
				Debug.Log(activeItem.getTID() + " item is lock " + activeItem.isLock() + " item is Empty " + activeItem.isEmpty());
				items.Add(activeItem);
			}
		}
		JSONNode invNode = JSONNode.Parse("{}");
		JSONArray itemsArr = new SimpleJSON.JSONArray();
		invNode["k"].AsInt = itemInventory.getIndexStartLocked();
		for(int i = 0; i < items.Count; i++){
			Item item = items[i];
			// Locked or empty items are not written.
			if(!item.isLock() && !item.isEmpty()){
				JSONClass itemData = new SimpleJSON.JSONClass();
				itemData["i"] = item.getID().ToString();
				itemData["t"] = ((int)item._model.TID).ToString();
				itemData["l"] = item._model.Level.ToString();
				if(item._model.ContainsItem){
					JSONClass containsNode = new SimpleJSON.JSONClass();
					ItemModel containsModel = item.getContainsItemModel();
					// A container with no chosen inner model gets the best item of the chest at
					// its chest TID and level, using ProbType.Choosen.
					if(containsModel == null){
						ChestProb chestProb = new ChestProb();
						TID chestTID = item.getChestTID();
						int chestLevel = item.getlevel();
						containsModel = chestProb.getBestItemModel(BaseModel<ChestModel>.getByTID(chestTID, chestLevel), ChestProb.ProbType.Choosen);
					}
					containsNode["t"] = ((int)containsModel.TID).ToString();
					containsNode["l"] = containsModel.Level.ToString();
					itemData["c"] = containsNode;
				}
				// Idle items save ct as 0. In-use items save their planner's complete time and the
				// affected entity ids.
				itemData["ct"] = "0";
				if(item.isInUse()){
					IItemBehavior behavior = item.getBehavior();
					TimePlanner tp = behavior.getTimePlanner();
					itemData["ct"] = tp.completeTimeSec.ToString();
					JSONArray entitiesArr = new SimpleJSON.JSONArray();
					IList<int> affEntities = behavior.getAffectedEntitiesID();
					for(int iEntity = 0; iEntity < affEntities.Count; iEntity++){
						entitiesArr.Add(affEntities[iEntity].ToString());
					}
					itemData["ei"] = entitiesArr;
				}
				itemsArr.Add(itemData);
			}
		}
		invNode["i"] = itemsArr;
		return invNode;
	}

	/// <summary>
	/// Writes the TIDs of non-empty slots as numeric strings, in slot order.
	/// </summary>
	protected JSONNode getSpellsEquipped(SpellEquipped spellEquipped){
		JSONArray spellsArr = new SimpleJSON.JSONArray();
		List<TID> spells = spellEquipped.getSpells();
		for(int i = 0; i < spells.Count; i++){
			// default(TID) marks an empty slot.
			if(spells[i] != default(TID)){
				spellsArr.Add(((int)spells[i]).ToString());
			}
		}
		return spellsArr;
	}

	/// <summary>
	/// One t/l pair per research entry, read back by loadResearchInfo.
	/// </summary>
	protected JSONNode getReserachInfo(ResearchInfo researchInfo){
		JSONArray researchArr = new SimpleJSON.JSONArray();
		foreach(KeyValuePair<TID, int> research in researchInfo.getAllResearch()){
			JSONNode researchNode = JSONNode.Parse("{}");
			researchNode["t"] = TIDExtensions.ToStringAsInt(research.Key);
			researchNode["l"] = research.Value.ToString();
			researchArr.Add(researchNode);
		}
		return researchArr;
	}

	/// <summary>
	/// One buildingData record for each building on the map.
	/// </summary>
	protected JSONNode getBuildingsNode(BattleMap battleMap){
		JSONArray buildingsArr = new SimpleJSON.JSONArray();
		foreach(Building building in battleMap.getAllBuidings()){
			buildingsArr.Add(buildingData(building));
		}
		return buildingsArr;
	}

	/// <summary>
	/// Collects one record per environment entity, read from the shared battle map instance.
	/// </summary>
	protected JSONNode getEnvEntitiesNode(BattleMap battleMap){
		JSONArray envArr = new SimpleJSON.JSONArray();
		foreach(EnvironmentEntity env in Singleton<BattleMap>.Instance.getEnvEntities()){
			envArr.Add(getJSONNodeOf(env));
		}
		return envArr;
	}

	/// <summary>
	/// Writes id, TID, cell and removal time. There is no level, since loadEnvEntities always uses
	/// level 1.
	/// </summary>
	protected JSONNode getJSONNodeOf(EnvironmentEntity envEntity){
		JSONNode envJson = JSONNode.Parse("{}").AsObject;
		EnvironmentModel model = envEntity.envModel;
		BattleMapEntityController controller = envEntity.getController();
		envJson["i"] = envEntity.getID().ToString();
		envJson["t"] = ((int)model.TID).ToString();
		envJson["x"] = envEntity.cell.x.ToString();
		envJson["y"] = envEntity.cell.y.ToString();
		double ct = 0;
		// ct is nonzero only while the entity is being removed.
		if(controller.isRemoving()){
			ct = controller.getBarHelper().getCompletedTimeSec();
		}
		envJson["ct"] = ct.ToString();
		return envJson;
	}

	/// <summary>
	/// Writes id, TID, level, cell, tr and ct for every trap.
	/// </summary>
	protected JSONNode getTrapsNode(BattleMap battleMap){
		JSONArray trapsArr = new SimpleJSON.JSONArray();
		foreach(Trap trap in Singleton<BattleMap>.Instance.getAllTraps()){
			JSONNode trapJson = JSONNode.Parse("{}").AsObject;
			TrapModel model = trap.trapModel;
			BattleMapEntityController controller = trap.getController();
			trapJson["i"] = trap.getID().ToString();
			trapJson["t"] = ((int)model.TID).ToString();
			trapJson["l"] = model.Level.ToString();
			trapJson["x"] = trap.cell.x.ToString();
			trapJson["y"] = trap.cell.y.ToString();
			// An alive trap is written as 0 and any other trap as 1.
			trapJson["tr"] = trap.isAlive() ? "0" : "1";
			double ct = 0;
			if(controller.isUpgrading()){
				ct = controller.getBarHelper().getCompletedTimeSec();
			}
			trapJson["ct"] = ct.ToString();
			trapsArr.Add(trapJson);
		}
		return trapsArr;
	}

	/// <summary>
	/// Writes one record per occupied caravan slot.
	/// </summary>
	protected JSONNode getCaravansNode(){
		IList<CaravanSlot> slots = new List<CaravanSlot>();
		CaravanManager caravanM = Singleton<DataPersistent>.Instance.getMainPlayer().getCaravanM();
		// With no caravan manager the slot list stays empty, and the result is an empty array.
		if(caravanM != null){
			slots = caravanM.getCaravanSlots();
		}
		JSONArray caravansArr = JSONNode.Parse("[]").AsArray;
		for(int i = 0; i < slots.Count; i++){
			CaravanSlot slot = slots[i];
			if(!slot.occupy){
				continue;
			}
			Caravan caravan = slot.caravan;
			string caravanID = caravan.getID().ToString();
			TimePlanner tp = caravan.getTimePlanner();
			CartModel model = caravan._model;
			JSONNode caravNode = JSONNode.Parse("{}");
			caravNode["i"] = caravanID;
			caravNode["t"] = ((int)model.TID).ToString();
			caravNode["ct"] = tp.completeTimeSec.ToString();
			switch(model.TID){
			case TID.TID_RESOURCE_KART:
				// Resource amounts are written only when the cart model holds resources. Treasure
				// data is written when the model names a loot item.
				if(model.containsResource()){
					caravNode["g"] = caravan.getResourceLoot(EResource.GOLD).ToString();
					caravNode["f"] = caravan.getResourceLoot(EResource.FOOD).ToString();
					caravNode["s"] = caravan.getResourceLoot(EResource.STONES).ToString();
					caravNode["ge"] = caravan.getResourceLoot(EResource.GEMS).ToString();
				}
				if(!string.IsNullOrEmpty(model.LootItem)){
					caravNode["tt"] = TIDExtensions.ToStringAsInt(caravan.getTreasure());
					caravNode["cl"] = caravan.getTreasureLevel().ToString();
				}
				break;
			case TID.TID_SUPPORT_ARMY_KART:
				// Support karts store the sender's name and their unit counts.
				caravNode["pn"] = caravan.getPlayerName();
				caravNode["u"] = unitProfilesToJsonNode(caravan.getSquadRepresentation().getSupportArmy());
				break;
			}
			caravansArr.Add(caravNode);
		}
		return caravansArr;
	}

	/// <summary>
	/// Spreads the gold, food and stones from pi across the storages of the shared BuildingManager.
	/// </summary>
	protected void distributeAttackScoutCurResources(JSONNode playerInfoNode){
		int gold = playerInfoNode["g"].AsInt;
		int food = playerInfoNode["f"].AsInt;
		int stones = playerInfoNode["s"].AsInt;
		Singleton<BuildingManager>.Instance.distributeResourcesAmoungStorages(EResource.GOLD, gold);
		Singleton<BuildingManager>.Instance.distributeResourcesAmoungStorages(EResource.FOOD, food);
		Singleton<BuildingManager>.Instance.distributeResourcesAmoungStorages(EResource.STONES, stones);
	}

	/// <summary>
	/// Writes one t/l/c record for each unit profile in the main player's attack system.
	/// </summary>
	protected JSONNode getAttackUnitsData(){
		JSONArray unitsArr = new SimpleJSON.JSONArray();
		AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
		IIterator unitsIt = attackSys.getCurUnitsIter();
		while(unitsIt.hasNext()){
			JSONNode unitNode = JSONNode.Parse("{}").AsObject;
			UnitProfiles.UnitP uP = (UnitProfiles.UnitP)unitsIt.next();
			unitNode["t"] = ((int)uP.tid).ToString();
			unitNode["l"] = uP.level.ToString();
			unitNode["c"] = uP.count.ToString();
			unitsArr.Add(unitNode);
		}
		return unitsArr;
	}

	/// <summary>
	/// Writes qi, ct, c and an always-empty r array for loadQuestSys.
	/// </summary>
	public static SimpleJSON.JSONNode getQuestStateNode(DailyQuestSys questSys){
		SimpleJSON.JSONNode q = new SimpleJSON.JSONClass();
		SimpleJSON.JSONNode quests = new SimpleJSON.JSONArray();

		QuestHistory qGuyHistory = questSys.getQuestGuyHistory();
		int nDone = 0;
		
		bool doingAQuest = qGuyHistory.isDoingAQuest();
		q["qi"].AsInt = qGuyHistory.getQuestInfo();
		q["ct"].AsDouble = qGuyHistory.getNextAvailableQuestCt();
		// c holds the current quest's value only while a quest is being done; otherwise it is 0.
		q["c"].AsInt = (doingAQuest ? questSys.getCurQuest().getValue() : 0);
		q["r"] = quests;
		return q;
	}
	/// <summary>
	/// Writes each chapter's model, path, doing index and value in the layout loadChapterPerArea
	/// reads.
	/// </summary>
	public static SimpleJSON.JSONNode getChapterPerAreaNode(ChapterPerArea chPerArea){
		
		SimpleJSON.JSONArray chapters = new SimpleJSON.JSONArray();
		// Get List of Chapters Per Area
		IList<Chapter> areaChapters = chPerArea.getAreaChapters();
		for(int i = 0; i < areaChapters.Count; i++){
			SimpleJSON.JSONNode q = new SimpleJSON.JSONClass();
			Chapter indChapter = areaChapters[i];
			QuestChapterModel indChModel = indChapter.getChModel();
			q["t"]= TIDExtensions.ToStringAsInt(indChModel.TID);
			q["l"]= indChModel.Level.ToString();
			// to avoid delegate problems, we convert all indexes into a JSONArray
			JSONArray pathIndx = new SimpleJSON.JSONArray();
			// end of chapter the indexes are being converted into JSONArray
			IList<int> pathOfChapter =  indChapter.getPath();
			for(int path = 0; path < pathOfChapter.Count; path++){
				pathIndx.Add(pathOfChapter[path].ToString());
			}
			q["p"] = pathIndx;
			q["d"].AsInt = indChapter.getIndxDoing();
			int value = 0;
			// An index of -1 means no quest is under way, so the saved value stays 0.
			if(indChapter.getIndxDoing() != -1)
				value = indChapter.getQuestDoing().getValue();
			q["c"].AsInt = value;
			chapters.Add(q);
		}
		return chapters;
	}
	/// <summary>
	/// Uses the keys e, t, b and du that loadBattleMap reads.
	/// </summary>
	protected SimpleJSON.JSONNode getBattleMapNode(BattleMap battleMap, bool isVillage){
		JSONNode node = JSONNode.Parse("{}");
		node["e"] = getEnvEntitiesNode(battleMap);
		node["t"] = getTrapsNode(battleMap);
		node["b"] = getBuildingsNode(battleMap);
		node["du"] = getDefenseUnits(Singleton<BattleMap>.Instance);
		return node;
	}
	/// <summary>
	/// Writes at most one entry, and only when there is exactly one lab and it is researching or
	/// paused.
	/// </summary>
	protected JSONNode getResearchLabQueue(BattleMap battleMap){
		JSONArray researchLabsQueues = new SimpleJSON.JSONArray();
		IList<Building> researchLab = battleMap.getAllBuidingsByType(TID.TID_BUILDING_RESEARCH_LAB);
		if(researchLab.Count == 1){
			ResearchLab rl = (ResearchLab) researchLab[0];
			if(rl.isResearchingOn() || rl.isResearchPaused()){
				JSONNode rq = JSONNode.Parse("{}").AsObject;
				rq["i"] = ((SimpleJSON.JSONNode)rl.getID().ToString());
				ICommonModel model = rl.getElementResearching();
				// l is the current research level from ResearchInfo. loadResearchLabQueue
				// subtracts one before it looks up the model.
				rq["l"].AsInt = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo().getLevel(model.getTID());
				rq["t"] = ((SimpleJSON.JSONNode)((int)model.getTID()).ToString());
				rq["ty"] = ((SimpleJSON.JSONNode)((int)model.getTIDType()).ToString());
				TimePlanner tp = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(rl.getID());
				rq["ct"] = ((SimpleJSON.JSONNode)tp.completeTimeSec.ToString());
				researchLabsQueues.Add(rq);
			}
		}
		return researchLabsQueues;
	}
	/// <summary>
	/// Writes unit queues under aq and one resource production under rq.
	/// </summary>
	private JSONNode getProductions(UnitProductionManager UPM){
		IList<Productions.Production> productions = UPM.getAllProductions();
		JSONNode prodNode = JSONNode.Parse("{}").AsObject;
		JSONArray arrProd = new SimpleJSON.JSONArray();
		JSONNode resourceProd = JSONNode.Parse("{}").AsObject;
		bool firstItProd = true;
		bool firstItResource = true;
		for(int i = 0; i < productions.Count; i++){
			Productions.Production item = productions[i];
			SimpleJSON.JSONNode n = JSONNode.Parse("{}").AsObject;
			n["i"].AsInt = item.buildingID;

			JSONArray qArray = new SimpleJSON.JSONArray();
			if(item.isUnitProdution()){
				Productions.UnitProduction up = (Productions.UnitProduction)item;
				IIterator units = up.getUnitProfiles().getIterator();
				// firstItProd is set once for the whole loop, so only the first unit production in
				// the list carries tl and ct, both truncated to whole seconds.
				if(firstItProd){
					n["tl"] = ((int)up.getTimeProtoypeInProgress().remainingSecPerUnit).ToString();
					n["ct"] = ((int)up.getTimeProtoypeInProgress().completeTimeFirstUnit).ToString();						
					firstItProd = false;
				}
				while(units.hasNext()){
					UnitProfiles.UnitP uP = (UnitProfiles.UnitP)units.next();
					int units2Prod = uP.count;
					TID uTID = uP.tid;
					int ulvl = uP.level;
					JSONClass jsUnit = new JSONClass();
					jsUnit["t"].AsInt = (int)uTID;
					jsUnit["l"].AsInt = (int)ulvl;
					jsUnit["c"].AsInt = (int)units2Prod;
					qArray.Add(jsUnit);
				}
				n["q"] = qArray;
				arrProd.Add(n);
			}else{
				Productions.ResourceProduction rp = (Productions.ResourceProduction) item;
				// Only the first resource production is kept. With none, rq is written as an empty
				// object.
				if(firstItResource){
					firstItResource = false;
					n["n"] = rp.nResourceUnits.ToString();
					n["tl"] = ((int)rp.remainingSec).ToString();
					n["ct"] = ((int)rp.completeTime).ToString();
					resourceProd = n;
				}
			}
		}
		prodNode["aq"] = arrProd;
		prodNode["rq"] = resourceProd;
		return prodNode;
	}

	/// <summary>
	/// Writes one record for each defense army building, holding its unit TID and its squad's unit
	/// ids.
	/// </summary>
	private JSONNode getDefenseUnits(BattleMap battleMap){
		IList<Building> buildings = battleMap.getAllBuidings();
		JSONArray defArr = new SimpleJSON.JSONArray();
		for(int i = 0; i < buildings.Count; i++){
			if(buildings[i].buildingModel.TID == TID.TID_BUILDING_PVE_DEFENSE_ARMY ||
			   buildings[i].buildingModel.TID == TID.TID_BUILDING_DEFENSE_ARMY){
				DefenseArmy d = (DefenseArmy) buildings[i];
				JSONNode node = JSONNode.Parse("{}").AsObject;
				JSONArray ids = new SimpleJSON.JSONArray();
				node["i"].AsInt = d.getID();
				node["t"] = TIDExtensions.ToStringAsInt(d.getUnitModel().TID);
				// l is written only for the PVE defense army. loadDefenseUnits takes the level
				// from research and reads neither l nor is.
				if(d.buildingModel.TID == TID.TID_BUILDING_PVE_DEFENSE_ARMY){
					node["l"].AsInt = d.getUnitModel().Level;
				}
				IList<Unit> units = d.getSquad();
				for(int j = 0; j < units.Count; j++){
					ids.Add(units[j].getID().ToString());
				}
				node["is"] = ids;
				defArr.Add(node);
			}
		}
		return defArr;
	}
	/// <summary>
	/// Must run after loadBuildings, because each entry's id is resolved through EntityManager to
	/// an already created DefenseArmy.
	/// </summary>
	private void loadDefenseUnits(JSONNode defenseUnitsNode, BattleMap battleMap){
		jsonManager.onDefUnitsStartLoading();
		JSONArray dAd = defenseUnitsNode.AsArray;
		for(int i = 0; i < dAd.Count; i++){
			JSONNode node = dAd[i];
			int id = node["i"].AsInt;
			TID tid = (TID)node["t"].AsInt;
			DefenseArmy d = (DefenseArmy)Singleton<EntityManager>.Instance.getEntityFromID(id);
			int lvl = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getReserachInfo().getLevel(tid);
			UnitModel uM = null;
			uM = BaseModel<UnitModel>.getByTID(tid, lvl);
			d.setUnitModel(uM);
			// The defense level model is found by name, using the building's level as text; for
			// example, level 3 looks up "3".
			DefenseArmyLevelModel defLevel = BaseModel<DefenseArmyLevelModel>.FindByName(d.buildingModel.Level.ToString());
			int maxUnitsInDefense = defLevel.getMaxUnits(uM.Name);
			// A building still being created or upgrading gets no units, but ids are still drawn
			// and reported. For example, with a max of 4 while upgrading, four ids are consumed
			// and no unit is created, so the id sequence moves on the same way in both cases.
			bool result = d.getController().isCreating() || d.getController().isUpgrading();
			for(int j = 0 ; j < maxUnitsInDefense; j++){
				int unitID = AdminID.getNextValidID();
				if(!result){
					d.createUnit(unitID);
				}
				AdminID.lastUsedID(unitID);
			}
			
		}
		jsonManager.onDefUnitsWereLoaded();
	}

	/// <summary>
	/// Acts only in the village scene.
	/// </summary>
	protected void loadMetaGameState(JSONNode metaGameState){
		if(Singleton<SceneManager>.Instance.isVillage()){
			double servTime = metaGameState["s"].AsDouble;
			Utils.initDeterministicRandom(0); // When sever is stuck or clock is reset
			// The server time is applied to the planner only on a load that is not the first one.
			if(!Singleton<SceneManager>.Instance.isLoadingForTheFirstTime()){
				SingletonEntity<GlobalTimePlanner>.Instance.startWithServerTimeSec(servTime);
			}
		}
	}
	
	/// <summary>
	/// Writes fixed values: vp "4.00" and s and sd as "0".
	/// </summary>
	protected SimpleJSON.JSONNode getMetaGameState(){
		
		SimpleJSON.JSONNode metaGameState = JSONNode.Parse("{}").AsObject;
		metaGameState["vp"] = "4.00";
		metaGameState["s"] = "0";
		metaGameState["sd"] = "0";
		return metaGameState;
		
	}

	/// <summary>
	/// Builds and registers the main player from the full state; the order below matters. Gems and
	/// builders are set before the base loads, and the other resources after it.
	/// </summary>
	protected void loadMainPlayerGameState(JSONNode gameState){
		JSONNode ppInfo = gameState["pi"];
		int gold = ppInfo["g"].AsInt;
		int food = ppInfo["f"].AsInt;
		int gems = ppInfo["ge"].AsInt;
		int stones = ppInfo["s"].AsInt;
		// b, xp and l are kept as strings and later go through int.Parse, which throws on a
		// non-integer string.
		string b = ppInfo["b"].Value;
		int mana = ppInfo["ma"].AsInt;
		string xp = ppInfo["xp"].Value;
		string l = ppInfo["l"].Value;
		int honor = ppInfo["h"].AsInt;
		short hon_coins = (short)ppInfo["hc"].AsInt;
		int pLvl = int.Parse(l);
		Player.PlayerInfo playerInfo = getPlayerInfo(gameState["pi"]);
		
		ResourceManager resourceM = new ResourceManager();
		resourceM.setCurrentValue(EResource.GEMS, gems);
		resourceM.setMaxValue(EResource.BUILDER, int.Parse(b));
		resourceM.setCurrentValue(EResource.BUILDER, int.Parse(b));
		// Stored experience is the accumulated XP of the previous level plus the in-level xp. For
		// example, l 5 with xp 120 gives getAcumXP(4) + 120. Buildings loaded with u 1 add their
		// ConstructionXP on top of this.
		int totalExperience = PowerLevelExperienceModel.getAcumXP(pLvl -1) + int.Parse(xp);
		resourceM.setCurrentValue(EResource.EXPERIENCE, totalExperience);

		SupportSys supportSys = new SupportSys();
		AttackSys attackSys = new AttackSys(supportSys);		
		MoveBaseSys moveBaseSys = new MoveBaseSys(gameState["mbcdct"].AsInt);
		ScoutSys scoutSys = new ScoutSys();
		ManaSys manaSys = new ManaSys();
		DailyQuestSys dQSys = new DailyQuestSys();
		ChapterPerArea ChPerArea = new ChapterPerArea();
		GarnoVik.Replay.ReplaySys replaySys = new GarnoVik.Replay.ReplaySys();

		CaravanManager caravanM  = new CaravanManager(6, 3, 5, 2);

		/// Big Map
		if(!Singleton<SceneManager>.Instance.isLoadingForTheFirstTime()){
			Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
			BigMapUnitMoveInfo aInfo = p.getAttackSys().getMoveInfo();
			BigMapUnitMoveInfo sInfo = p.getScoutSys().getMoveInfo();
			BigMapUnitMoveInfo suInfo = p.getSupportSys().getMoveInfo();
			BigMapUnitMoveInfo mbInfo = p.getBigMapMoveBaseSys().getMoveInfo();
			attackSys.setBigMapMoveInfo(aInfo);
			scoutSys.setBigMapMoveInfo(sInfo);
			supportSys.setBigMapMoveInfo(suInfo);
			moveBaseSys.setBigMapMoveInfo(mbInfo);
		}
		
		ItemInventory itemInventory = new ItemInventory();
		SpellEquipped spellEquipped = new SpellEquipped();
		ResearchInfo researchInfo = new ResearchInfo();
		Honor honor_System = new Honor();
		honor_System.setHonor(honor, hon_coins);
		ClanSys clanSys = new ClanSys(true);
		loadClanInfo(gameState["clan"], clanSys);

		// Achievements
		AchievementSys archAchievements = new AchievementSys(gameState["ach"], 0);

		// Capture Manager
		CaptureManager captureMan = new CaptureManager();
		JSONNode pvesNode = gameState["pves"];
		loadCaptureManager(pvesNode, captureMan);

		/// Research Info
		JSONNode researchInfoNode = gameState["ri"];
		loadResearchInfo(researchInfoNode, researchInfo);
		
		/// Spells Equipped
		JSONNode spellEquipped1Node = gameState["se"];
		loadSpellsEquipped(spellEquipped1Node, spellEquipped);
		/// Replays
		JSONNode recentListNode = gameState["ry"];
		loadReplays(recentListNode, replaySys);

		// The player is registered before the base and units load, because those loaders read
		// research, resources and caravans through the main player.
		Player player = new Player(true, playerInfo, attackSys, scoutSys, supportSys, moveBaseSys, 
			manaSys, dQSys, ChPerArea, itemInventory, spellEquipped, researchInfo, resourceM, 
			replaySys, caravanM, captureMan, honor_System, clanSys, archAchievements);
		Singleton<DataPersistent>.Instance.setPlayer(player, true);
		// In the tutorial's battle state, loading stops after registration, so level, XP, quests,
		// base, units, inventory, queues and the stored gold, food, mana and stones are not
		// loaded.
		if(Singleton<GameInfo>.Instance.playingTutorial && 
		   Singleton<TutorialDirector>.Instance.getState() == TutorialDirector.TutorialStates.battle){
			return;
		}

		player.getPlayerInfo().setPlayerLevel(int.Parse(l));
		player.getPlayerInfo().setPlayerXP(int.Parse(xp));

		JSONNode questNode = gameState["qst"];
		// Quests load only when the qst node exists and its text is not empty.
		if(questNode != null && !string.IsNullOrEmpty(questNode.ToString()))
			loadQuestSys(questNode, dQSys, pLvl);


		JSONArray chPerAreaNode = gameState["aqst"].AsArray;
		loadChapterPerArea(chPerAreaNode, ChPerArea);



		IDictionary<int, UnitProfiles> suDictionary = new Dictionary<int, UnitProfiles>(3); //3 buildings
		JSONNode battleMapNode = gameState["bm"];
		loadMainPlayerBase(battleMapNode, suDictionary);
		
		/// Attack Units
		JSONNode aUnitsNode = gameState["au"];
		// Attack units take their level from research, which was loaded above.
		loadAttackUnits(aUnitsNode, attackSys);
		/// Support Units
		loadSupportUnits(suDictionary, supportSys);
		/// Check if is attack on my Base, IMPORTANT!
		identifyWhichUnitsAreSentToAttakOrSupport(supportSys,  attackSys);

		/// Inventory
		JSONNode invNode = gameState["ii"];
		loadItemInventory(invNode, itemInventory);
		/// Load my Owned UnitProduction production queue
		JSONNode prodNode = gameState["pq"];
		loadProductions(prodNode, Singleton<UnitProductionManager>.Instance);
		
		/// Load my Owned ResearchLab research queue
		JSONNode researchLabQ = gameState["rq"];
		loadResearchLabQueue(researchLabQ, Singleton<BattleMap>.Instance);

		/// Load other player stuff
		resourceM.setCurrentValue(EResource.GOLD, gold);
		resourceM.setCurrentValue(EResource.FOOD, food);
		resourceM.setCurrentValue(EResource.MANA, mana);
		resourceM.setCurrentValue(EResource.STONES, stones);
		// Population is the housing space of the attack units that were just loaded.
		resourceM.setCurrentValue(EResource.POBLATION, attackSys.getHousingSpaceAllUnits());

		resourceM.distributeResourcesAmountStorages(EResource.GOLD);
		resourceM.distributeResourcesAmountStorages(EResource.FOOD);
		resourceM.distributeResourcesAmountStorages(EResource.MANA);
		resourceM.distributeResourcesAmountStorages(EResource.STONES);
	}

	/// <summary>
	/// Passes null as gameState, which is read only in loadBuildingsByType's attack or replay
	/// branch.
	/// </summary>
	protected void loadMainPlayerBase(JSONNode battleMapNode, IDictionary<int, UnitProfiles> supportUnitsDict){
		loadBattleMap(battleMapNode, null, supportUnitsDict);
	}	
	
	private Player.PlayerInfo getPlayerInfo(JSONNode playerInfoNode){
		return new Player.PlayerInfo(playerInfoNode);
	}
	
	//Enemy Player Attacking & Scouting
	protected void loadEnemyPlayerGameState(JSONNode gameState){
		// gameStateMeta keeps the whole received node, which is used for the replay log and its
		// id.
		JSONNode gameStateMeta = gameState;
		if(Singleton<SceneManager>.Instance.isReplay()){
			// In a replay, the defender's state sits under dgs, where prepareReplayLog put it.
			gameState = gameState["dgs"];
		}
		Player.PlayerInfo playerInfo = getPlayerInfo(gameState["pi"]);
		
		ResearchInfo researchInfo = new ResearchInfo();
		JSONNode researchInfoNode = gameState["ri"];
		loadResearchInfo(researchInfoNode, researchInfo);
		
		ClanSys clanSys = new ClanSys(false);
		loadClanInfo(gameState["clan"], clanSys);
		
		// The enemy player carries only player info, research and clan; every other system is
		// null.
		Player player = new Player(false, playerInfo, null, null, null,
			null, null, null, null, null, null, 
			researchInfo, null, null, null, null, null, clanSys, null);
		Singleton<DataPersistent>.Instance.setPlayer(player, false);

		IDictionary<int, UnitProfiles> suDictionary = new Dictionary<int, UnitProfiles>(3); //3 buildings
		JSONNode battleMapNode = gameState["bm"];
		// gameState is passed here, so defense armies get their unit models in attack or replay.
		loadBattleMap(battleMapNode, gameState, suDictionary);

		// Load Resources Available
		JSONNode ppInfo = gameState["pi"];
		distributeAttackScoutCurResources(ppInfo);

		SupportSys supportSys = new SupportSys();
		/// Support Units
		loadSupportUnits(suDictionary, supportSys);
		
		// An attack turns the recorder on and starts a replay log from the full received state.
		if(Singleton<SceneManager>.Instance.isAttack()){
			Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().setMediaRecorder(true);
			prepareReplayLog(gameStateMeta, Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys());
		}else if(Singleton<SceneManager>.Instance.isReplay()){
			// The recording gave its log this id here: the replay takes it too, so the ids given out in the
			// battle (a transformed unit's, ...) are the recording's.
			AdminID.lastUsedID(gameStateMeta["i"].AsInt);
		}
	}
	/// <summary>
	/// Writes one t/l/c record per unit profile. A null profile set gives an empty array.
	/// </summary>
	public static SimpleJSON.JSONArray unitProfilesToJsonNode(UnitProfiles uph){
		JSONArray jsArr = new SimpleJSON.JSONArray();
		if(uph != null){
			IIterator toSend = uph.getIterator();
			while(toSend.hasNext()){
				UnitProfiles.UnitP upAux = (UnitProfiles.UnitP)toSend.next();
				JSONNode node = new SimpleJSON.JSONClass();
				node["t"] = TIDExtensions.ToStringAsInt(upAux.tid);
				node["l"].AsInt = upAux.level;
				node["c"].AsInt = upAux.count;
				jsArr.Add(node);
			}
		}
		return jsArr;
	}
	/// <summary>
	/// Reverses unitProfilesToJsonNode, adding each record's count of units at its TID and level.
	/// </summary>
	public static UnitProfiles jsonNodeToUnitProfiles(JSONArray unitsArr){
		UnitProfiles uPAux = new UnitProfiles();
		for(int i=0; i<unitsArr.Count; i++){
			SimpleJSON.JSONNode unit = unitsArr[i].AsObject;
			TID t = (TID)unit["t"].AsInt;
			int l = unit["l"].AsInt;
			int c = unit["c"].AsInt;

			uPAux.addUnits(t, l, c);
		}
		return uPAux;
	}
	
	/// <summary>
	/// One record per TID: the level comes from the first info in the list, and the count is the
	/// list length. For example, infos at levels 2, 2 and 3 give l 2 and c 3.
	/// </summary>
	public static SimpleJSON.JSONArray unitControllerToJsonArr(UnitInfoController unitController){
		IDictionary<TID, List<UnitInfoController.UnitInfo>> unitInfosByTID = unitController.getUnitInfosByTID();
		SimpleJSON.JSONArray rez = new SimpleJSON.JSONArray();
		foreach(TID tid in unitInfosByTID.Keys){
			IList<UnitInfoController.UnitInfo> unitInfos = unitInfosByTID[tid];
			int level = unitInfos[0].level;
			int units2Prod = unitInfos.Count;
			SimpleJSON.JSONNode node = new SimpleJSON.JSONClass();
			node["t"] = TIDExtensions.ToStringAsInt(tid);
			node["l"].AsInt = level;
			node["c"].AsInt = units2Prod;
			rez.Add(node);
		}
		return rez;
	}
	
	public static UnitInfoController jsonNodeToUnitController(JSONArray unitsArr){
		UnitInfoController unitController = new UnitInfoController();
		for(int i=0; i<unitsArr.Count; i++){
			SimpleJSON.JSONNode unit = unitsArr[i].AsObject;
			TID t = (TID)unit["t"].AsInt;
			int l = unit["l"].AsInt;
			int c = unit["c"].AsInt;
			// Each count expands into that many unit infos, each with an id from getNextValidID.
			// lastUsedID is not called here.
			while(c-- > 0){
				int id = AdminID.getNextValidID();
				unitController.addUnitInfo(id, t, l);
			}
		}
		return unitController;
	}
	#endregion
	//---------------------Meta Requests---------------------
	private void loadClanInfo(JSONNode node, ClanSys clanSys){
		ClanInfo clanInfo = getGameStateClanInfo(node);
		clanSys.setClanInfo(clanInfo);
	}
	/// <summary>
	/// Reads clan name, tag, icon data, honor and id under the same keys that
	/// getGameStateClanInfoNode writes.
	/// </summary>
	public static ClanInfo getGameStateClanInfo(JSONNode node){
		ClanInfo claninfo = null;
		if(node!=null){
			claninfo = new ClanInfo();
			claninfo.name = node["cn"].Value;
			claninfo.tag = node["ct"].Value;
			claninfo.iconBannerColor = node["cbc"].AsInt;
			claninfo.iconSymbol = node["cic"].AsInt;
			claninfo.iconSymbolColor = node["cicc"].AsInt;
			claninfo.honor = node["ch"].AsInt;
			claninfo.id = node["ci"].Value;
		}
		return claninfo;
	}
	/// <summary>
	/// Numeric fields are written as strings through concatenation with "".
	/// </summary>
	private JSONNode getGameStateClanInfoNode(ClanSys clanSys){
		JSONNode node = new SimpleJSON.JSONClass();
		ClanInfo ci = clanSys.getClanInfo();
		node["cn"] = ci.name;
		node["ct"] = ci.tag;
		node["cbc"] = ci.iconBannerColor+"";
		node["cic"] = ci.iconSymbol+"";
		node["cicc"] = ci.iconSymbolColor+"";
		node["ch"] = ci.honor+"";
		node["ci"] = ci.id;
		return node;
	}
	/// <summary>
	/// Builds a new replay log from the attacker's current data, a pruned copy of the defender's
	/// state and an empty battle record, then hands it to the media recorder.
	/// </summary>
	private void prepareReplayLog(JSONNode playerState, GarnoVik.Replay.ReplaySys replaySys){
		Player me = Singleton<DataPersistent>.Instance.getMainPlayer();

		JSONNode node = JSONNode.Parse("{}").AsObject;
		// This id is drawn here. When the replay plays, loadEnemyPlayerGameState passes it to
		// AdminID.lastUsedID.
		node["i"] = AdminID.getNextValidID().ToString();
		int replayexpiredays = (int)BaseModel<GlobalsModel>.FindByName("REPLAY_EXPIRES_DAYS").NumberValue;
		// The expiry is the current time plus REPLAY_EXPIRES_DAYS whole days in seconds. For
		// example, 7 days adds 604800.
		node["ex"] = ((int)SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + replayexpiredays * 86400).ToString();
		// The attacker's player info is copied, and its resource fields are then overwritten with
		// current values.
		node["ai"]["pi"] = me.getPlayerInfo().getData();
		node["ai"]["pi"]["ma"] = me.getResourceM().getCurrentValue(EResource.MANA)+"";
		node["ai"]["pi"]["g"] = me.getResourceM().getCurrentValue(EResource.GOLD)+"";
		node["ai"]["pi"]["f"] = me.getResourceM().getCurrentValue(EResource.FOOD)+"";
		node["ai"]["pi"]["s"] = me.getResourceM().getCurrentValue(EResource.STONES)+"";
		node["ai"]["pi"]["ge"] = me.getResourceM().getCurrentValue(EResource.GEMS)+"";
		node["ai"]["pi"]["b"] = me.getResourceM().getMaxValue(EResource.BUILDER)+"";
		node["ai"]["pi"]["ma"] = me.getResourceM().getCurrentValue(EResource.MANA)+"";
		node["ai"]["pi"]["xp"] = me.getResourceM().getCurrentValue(EResource.EXPERIENCE)+"";

		if(me.getClanSys().hasClan()){
			node["ai"]["clan"] = getGameStateClanInfoNode(me.getClanSys());
		}
		// Re-parsing the text gives an independent copy, so the removals below leave playerState
		// untouched.
		JSONNode deffender = JSONNode.Parse(playerState.ToString()).AsObject;
		// Removes queues, attack units, quests, spells, inventory, replays, captures and caravans.
		// What stays, such as pi, ri, bm and clan, is what loadEnemyPlayerGameState reads back
		// from dgs.
		deffender.Remove("pq");
		deffender.Remove("rq");
		deffender.Remove("au");
		deffender.Remove("qst");
		deffender.Remove("se");
		deffender.Remove("ii");
		deffender.Remove("ry");
		deffender.Remove("pves");
		deffender.Remove("c");
		node["dgs"] = deffender;

		JSONNode a = JSONNode.Parse("{}").AsObject;
		// The battle record starts with ts times of -1, zero g and f, d 0, and empty ai and sq
		// arrays.
		a["ts"]["st"] = -1+"";
		a["ts"]["ct"] = -1+"";
		a["r"]["g"] = 0+"";
		a["r"]["f"] = 0+"";
		a["d"] = 0+"";
		a["ai"] = new SimpleJSON.JSONArray();
		a["sq"] = new SimpleJSON.JSONArray();
		node["bi"] = a;
		replaySys.getMediaRecorder().createReplayLog(node);
	}
	/// <summary>
	/// Wraps the whole received state in a ReplayLog and prepares it for playback.
	/// </summary>
	private void loadReplayLog(JSONNode gameState, GarnoVik.Replay.ReplaySys replaySys){
		GarnoVik.Replay.ReplayLog replayLog = new GarnoVik.Replay.ReplayLog(gameState);
		replaySys.aboutToPlayReplay(replayLog);
	}

	/// <summary>
	/// Assembles the main player's save tree under meta, pi, au, qst, se, ii, ri, bm, pq, rq and c.
	/// </summary>
	public JSONNode getPlayerGameState(Player player){

		#region Meta
		JSONNode metaState = getMetaGameState();
		#endregion
		#region PlayerInfo

		Player.PlayerInfo ppInfo =  player.getPlayerInfo();
		ResourceManager resourceM = player.getResourceM();

		// Starts from the player info's own data, then overwrites resources, builders and
		// experience with current values.
		JSONNode ppinstate = ppInfo.getData();
		ppinstate["g"].AsInt = resourceM.getCurrentValue(EResource.GOLD);
		ppinstate["f"].AsInt = resourceM.getCurrentValue(EResource.FOOD);
		ppinstate["s"].AsInt = resourceM.getCurrentValue(EResource.STONES);
		ppinstate["ge"].AsInt = resourceM.getCurrentValue(EResource.GEMS);
		ppinstate["b"].AsInt = resourceM.getMaxValue(EResource.BUILDER);
		ppinstate["ma"].AsInt = resourceM.getCurrentValue(EResource.MANA);
		ppinstate["xp"].AsInt = resourceM.getCurrentValue(EResource.EXPERIENCE);
		#endregion
		JSONNode attackUnitsNode = new SimpleJSON.JSONArray();
		JSONNode qsn = new SimpleJSON.JSONClass();
		attackUnitsNode = getAttackUnitsData();
		qsn = getQuestStateNode(player.getDailyQuestSys());
		JSONNode invNode = getItemInventoryNode(player.getItemInventory());
		JSONNode spells = getSpellsEquipped(player.getSpellEquipped());
		JSONNode researchInfoNode = getReserachInfo(player.getReserachInfo());
		JSONNode battleMapNode = getBattleMapNode(Singleton<BattleMap>.Instance, true);
		JSONNode uSpells = getProductions(Singleton<UnitProductionManager>.Instance);
		JSONNode researchLab = getResearchLabQueue(Singleton<BattleMap>.Instance);

		JSONNode playerState = JSONNode.Parse("{}").AsObject;
		playerState["meta"] = metaState;
		playerState["pi"] = ppinstate;
		playerState["au"] = attackUnitsNode;
		playerState["qst"] = qsn;
		playerState["se"] = spells;
		playerState["ii"] = invNode;
		playerState["ri"] = researchInfoNode;
		playerState["bm"] = battleMapNode;
		playerState["pq"] = uSpells;
		playerState["rq"] = researchLab;
		playerState["c"] = getCaravansNode ();
		return playerState;
	}

	/// <summary>
	/// Loads count node records starting at fromIndx in n into the big-map graph for one cell id.
	/// </summary>
	public void loadBigMapNodesState(JSONNode cellIDState, int fromIndx, int count, BigMap bigMap)
	{
		JSONArray nodesArr = cellIDState["n"].AsArray;
		int cellID = cellIDState["i"].AsInt;
		TID tidType = (TID) cellIDState["t"].AsInt;
		
		// The buffer has a fixed size of 1369. More distinct positions than that in one call would
		// index past its end and throw.
		BigMapNodeInfo[] infoArr = new BigMapNodeInfo[1369];
		int nNodes = infoArr.Length;
		
		IDictionary<Point, int> nodeInfosWhoseKeysPointAtPointIndices = new Dictionary<Point, int>();
		int j = nodeInfosWhoseKeysPointAtPointIndices.Count;
		Point p;
		p = new Point();
		for(int i = 0; i < count; i++){
			
			JSONClass bigMapNode = nodesArr[i+fromIndx].AsObject;
			JSONClass mNode = (JSONClass) bigMapNode["m"].AsObject;
			// p is a single point reused as the lookup key for every record.
			p.@set((int.Parse((string)mNode["x"])),(int.Parse((string)mNode["y"])));
			BigMapNodeInfo info = null;
			int valueAux = 0;
			bool alreadyExists = nodeInfosWhoseKeysPointAtPointIndices.TryGetValue(p, out valueAux);
			// if already exists, the server is sending repeated nodes, ignore this.
			if(alreadyExists){
				// A repeated position reuses its earlier slot, and setBigMapNodeInfoFromJSON below
				// rewrites that slot with the later record, so the last record for a position
				// wins.
				info = infoArr[valueAux];
			}else{
				infoArr[j] = new BigMapNodeInfo();
				info = infoArr[j];
			}
			
			// If a new record were not set, j would not advance and the next record would reuse
			// the same slot.
			bool infoIsSet = setBigMapNodeInfoFromJSON(info, bigMapNode);
			if(!infoIsSet){
				continue;
			}
			if(!alreadyExists){
				// The stored key is built fresh from p's coordinates, rather than from p itself,
				// which the loop keeps resetting.
				nodeInfosWhoseKeysPointAtPointIndices[new Point(p.x, p.y)] = j;
				j++;
			}
		}
		// Only the first j slots hold distinct nodes, so only that many are passed to the graph.
		nNodes = j;
		bigMap.getGraph().addNodeInfosBatch(infoArr, cellID, nNodes);
	}
	public void loadPlayerGameState(JSONNode gameState){
		SceneManager sceneM = Singleton<SceneManager>.Instance;
		
		bool isMainPlayer = sceneM.isVillage();
		bool isAttack = sceneM.isAttack();
		bool isScout = sceneM.isScout();
		bool isReplay = sceneM.isReplay(); 
		
		// Records whether the battle map's player is the main player before any loading starts.
		Singleton<DataPersistent>.Instance.updatePlayerOfTheBattleMap(isMainPlayer);
		
		JSONNode metaState = gameState["meta"];
		loadMetaGameState(metaState);
		// Village loads the main player; scout or attack loads the enemy. Replay first builds the
		// replay log from the whole state and then loads the defender from it.
		if(isMainPlayer){
			loadMainPlayerGameState(gameState);
		}else if(isScout || isAttack){
			loadEnemyPlayerGameState(gameState);
		}else if(isReplay){
			loadReplayLog(gameState, Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys());
			loadEnemyPlayerGameState(gameState);
		}
	}

	/// <summary>
	/// Serialises the given nodes, leaving out move-base nodes and environment nodes.
	/// </summary>
	public JSONNode getBigMapNodesCellIDState(IList<BigMapNodeInfo> cellIdNodes){
		
		JSONArray nodesArr = new SimpleJSON.JSONArray();
		for(int i = 0; i < cellIdNodes.Count; i++){
			if(cellIdNodes[i].model.TID == TID.TID_BIG_MAP_NODE_MOVE_BASE || cellIdNodes[i].model.isEnv())
				continue;
			JSONNode nodeInfo = getBigMapGNState( cellIdNodes[i]);
			nodesArr.Add(nodeInfo);
		}

		return nodesArr;
	}
	public JSONNode getBigMapCellIDState(int cellID){
		return null;
	}
	
	/// <summary>
	/// Writes one node record. Shield, fire and dead times are truncated to whole seconds, and the
	/// captured data is nested under c.
	/// </summary>
	protected JSONNode getBigMapGNState(BigMapNodeInfo nodeInfo) {
		JSONClass jsonNod = new SimpleJSON.JSONClass().AsObject;
		jsonNod["i"] = nodeInfo.ID.ToString();
		jsonNod["t"] = TIDExtensions.ToStringAsInt(nodeInfo.model.TID);

		jsonNod["m"]["x"] = nodeInfo.cell.x.ToString();
		jsonNod["m"]["y"] = nodeInfo.cell.y.ToString();
		jsonNod["n"] = nodeInfo.playerName;
		jsonNod["sct"]  =((int)nodeInfo.shieldCompleteTime).ToString(); 
		jsonNod["fct"] =((int)nodeInfo.fireCompleteTime).ToString(); 
		jsonNod["dct"] =((int)nodeInfo.deadCompleteTime).ToString();
		jsonNod["ai"] = nodeInfo.area;
		jsonNod["o"] = ((int)nodeInfo.online).ToString();
		jsonNod["ua"] = ((int)nodeInfo.underAttack).ToString();
		jsonNod["l"] = nodeInfo.model.Level.ToString();
		jsonNod["c"]["i"] = ""+nodeInfo.capturedId;
		jsonNod["c"]["n"] = ""+nodeInfo.capturedName;
		jsonNod["c"]["fct"] = ""+nodeInfo.freeCt.ToString();
		return jsonNod;
	}
	
	
	
	/// <summary>
	/// Serialises a big-map move to a JSON string. The fields every move shares come first, then
	/// per-type data chosen by the move's TID.
	/// </summary>
	public static string getBigMapMoveInfoAsJSON(BigMapMoveInfo moveInfo){
		JSONNode moveN = JSONNode.Parse("{}").AsObject;
		moveN["i"].AsInt = moveInfo.moveID;
		moveN["t"].AsInt = (int)moveInfo.moveTID;
		moveN["l"].AsInt = moveInfo.level;
		moveN["n"] = ""+moveInfo.name;
		moveN["pid"] = ""+moveInfo.playerID;
		moveN["oid"] = moveInfo.nodeOriginID;
		moveN["did"] = moveInfo.nodeDestinationID;
		moveN["ox"] = moveInfo.origin.x+"";
		moveN["oy"] = moveInfo.origin.y+"";
		moveN["dx"] = moveInfo.dest.x+"";
		moveN["dy"] = moveInfo.dest.y+"";
		moveN["ct"] = moveInfo.completeTime+"";
		// Army and support moves add their army and support army. Resource moves add their rewards
		// and chest list. Scout and base moves add nothing more.
		switch(moveInfo.moveTID){
		case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
		case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
			BigMapUnitMoveInfo uMInfo = (BigMapUnitMoveInfo)moveInfo;
			moveN["u"]= unitProfilesToJsonNode(uMInfo.army);
			moveN["su"] = unitProfilesToJsonNode(uMInfo.supportArmy);
			break;
		case TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT:
		case TID.TID_BIG_MAP_MOVABLE_BASE:
			break;
		case TID.TID_BIG_MAP_MOVABLE_RESOURCE:
			BigMapResourceMoveInfo mRInfo = (BigMapResourceMoveInfo)moveInfo;
			JSONNode resources = new SimpleJSON.JSONClass();
			
			resources["g"] = mRInfo.goldReward+"";
			resources["f"] = mRInfo.foodReward+"";
			resources["s"] = mRInfo.stonesReward+"";
			resources["ge"] = mRInfo.gemsReward+"";
			
			JSONArray chests = new SimpleJSON.JSONArray();
			IList<ChestModel> mChests=mRInfo.chestsModels;
			if(mChests != null){
				for(int i = 0; i < mChests.Count; i++){
					JSONNode ch = JSONNode.Parse("{}").AsObject;
					ch["t"]= TIDExtensions.ToStringAsInt(mChests[i].TID);
					ch["l"].AsInt= mChests[i].Level;
					chests.Add(ch);
				}
			}
			moveN["ch"]= chests;
			moveN["r"]= resources;
			break;
		}
		return moveN.ToString();
	}
	
	/// <summary>
	/// Rebuilds a move from the record getBigMapMoveInfoAsJSON writes, using the move controller's
	/// factory.
	/// </summary>
	public static BigMapMoveInfo getBigMapMoveInfoFromJSON(JSONNode moveN, MoveController moveController){
		int id = moveN["i"].AsInt;
		TID tidType = (TID) moveN["t"].AsInt;
		int lvl = moveN["l"].AsInt;
		// A level of 0 or below is read as 1.
		lvl = lvl > 0 ? lvl : 1;
		string name = moveN["n"].Value;
		string pid = moveN["pid"].Value;
		string oid = moveN["oid"].Value;
		string did = moveN["did"].Value;
		Point origin = new Point(moveN["ox"].AsInt, moveN["oy"].AsInt);
		Point dest = new Point(moveN["dx"].AsInt, moveN["dy"].AsInt);
		double completTT = moveN["ct"].AsDouble;
		BigMapMoveInfo moveInfo = null;
		
		switch(tidType){
		case TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT:
		case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
		case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
		case TID.TID_BIG_MAP_MOVABLE_BASE:
			UnitProfiles army, sArmy;
			army = sArmy = null;
			if(tidType == TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY
			   || tidType == TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT){
				army = jsonNodeToUnitProfiles(moveN["u"].AsArray);
				sArmy = jsonNodeToUnitProfiles(moveN["su"].AsArray);
			}else if(tidType == TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT){
				// A scout move carries one level-1 scouter, and a base move carries one level-1
				// donkey, in place of saved units.
				army = new UnitProfiles();
				army.addUnits(TID.TID_SCOUTER, 1, 1);
			}else if(tidType == TID.TID_BIG_MAP_MOVABLE_BASE){
				army = new UnitProfiles();
				army.addUnits(TID.TID_DONKEY, 1, 1);
			}
			BigMapMoveInfo.Action action;
			// The move is destroyed on arrival when the player id equals the destination id, or
			// when it is a base or support move. Any other unit move waits and then returns.
			if(pid == did || tidType == TID.TID_BIG_MAP_MOVABLE_BASE || tidType == TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT){
				action = BigMapMoveInfo.Action.Destroy;
			}else{
				action = BigMapMoveInfo.Action.WaitThenReturn;
			}
			moveInfo = moveController.getBigMapMovesFactory().createBigMapUnitMoveInfo(id, name, pid, oid, did, origin, dest, BigMapMoveInfo.Action.ReadyToSend,
				action, completTT, army, sArmy,
				tidType, lvl, null);
			break;
		case TID.TID_BIG_MAP_MOVABLE_RESOURCE:
			int gold = moveN["r"]["g"].AsInt;
			int food = moveN["r"]["f"].AsInt;
			int Gems = moveN["r"]["ge"].AsInt;
			int stone = moveN["r"]["s"].AsInt;
			
			JSONArray chests = moveN["ch"].AsArray;
			IList<ChestModel> chestsModelsAux = null;
			// An empty chest array leaves the chest list null rather than empty.
			if(chests.Count > 0){
				chestsModelsAux = new List<ChestModel>();
				for(int i = 0; i < chests.Count; i++){
					JSONNode ch = chests[i];
					chestsModelsAux.Add(BaseModel<ChestModel>.getByTID((TID)ch["t"].AsInt, ch["l"].AsInt));
				}
			}
			moveInfo = moveController.getBigMapMovesFactory().createBigMapResourceMoveInfo(id, name, pid, oid, did, origin, dest, BigMapMoveInfo.Action.ReadyToSend,
				BigMapMoveInfo.Action.Destroy, completTT, gold, food, Gems, stone, chestsModelsAux, null);
			break;
		}

		// Every rebuilt move starts with an empty list of boost time stamps.
		moveInfo.boostsTimeStamps = new List<double>();
		return moveInfo;		
	}	
	/// <summary>
	/// Fills one node info from its record and returns true.
	/// </summary>
	public static bool setBigMapNodeInfoFromJSON(BigMapNodeInfo nodeInfo, JSONNode bigMapNode){
		JSONClass m = bigMapNode["m"].AsObject;
		Point p = new Point((int.Parse(m["x"])),(int.Parse(m["y"])));
		
		TID tid = (TID)bigMapNode["t"].AsInt;
		int lvl = bigMapNode["l"].AsInt;
		// A level of 0 or below is read as 1 before the model lookup.
		lvl = lvl > 0 ? lvl : 1;
		nodeInfo.model = BaseModel<BigMapNodeModel>.getByTID(tid, lvl); 
		nodeInfo.ID = bigMapNode["_id"].Value;
		nodeInfo.cell = p;
		nodeInfo.playerName = bigMapNode["n"].Value;
		nodeInfo.shieldCompleteTime = bigMapNode["sct"].AsInt;
		nodeInfo.fireCompleteTime = bigMapNode["fct"].AsInt;
		nodeInfo.deadCompleteTime = bigMapNode["dct"].AsInt;
		nodeInfo.crowns = bigMapNode["cr"].AsInt;
		nodeInfo.online = bigMapNode["o"].AsDouble;
		nodeInfo.underAttack = bigMapNode["ua"].AsDouble;
		nodeInfo.honorPoints = bigMapNode["h"].AsInt;
		nodeInfo.capturedId = ""+bigMapNode["c"]["i"].Value;
		nodeInfo.capturedName = ""+bigMapNode["c"]["n"].Value;
		nodeInfo.freeCt = bigMapNode["c"]["fct"].AsDouble;
		nodeInfo.stars = bigMapNode["s"].AsByte;
		nodeInfo.repairCompleteTime = bigMapNode["rct"].AsDouble;
		nodeInfo.lifes = bigMapNode["thl"].AsByte;
		// A lives value of 0 is replaced by MAX_TOWN_HALL_LIVES.
		if(nodeInfo.lifes <= 0){
			nodeInfo.lifes = (byte)BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
		}
		// Without a clan node, clan text fields are set to empty strings and the clan numbers to
		// 0.
		JSONNode clan = bigMapNode["clan"];
		if(clan != null){
			nodeInfo.clanId = clan["ci"].Value;
			nodeInfo.clanTag = clan["ct"].Value;
			nodeInfo.clanHonor = clan["ch"].AsInt;
			nodeInfo.clanBannerColor = clan["cbc"].AsByte;
			nodeInfo.clanIcon = clan["cic"].AsByte;
			nodeInfo.clanIconColor = clan["cicc"].AsByte;
		}else{
			nodeInfo.clanId = nodeInfo.clanTag = string.Empty;
			nodeInfo.clanHonor = nodeInfo.clanBannerColor = nodeInfo.clanIcon = nodeInfo.clanIconColor = 0;
		}
		return true;
	}	
}
