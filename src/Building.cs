/*
 * A battle-map building entity. Awake finds the Sprite child and builds the animator. init must
 * run afterwards: it sizes the building from its BuildingModel, places it on the grid, loads its
 * animations and adds it to the static non-wall tallies. handleMessage applies damage, ends
 * upgrades and toggles detectability from telegrams, and it keeps three static counters in step:
 * total, destroyed and undetectable non-wall buildings. Every instance shares these counters. The
 * static queries read them, and clearStaticVars resets them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Building : BattleMapGameEntity {

	/// <summary>
	/// These counters are shared by every Building instance until clearStaticVars runs. Walls never
	/// change them.
	/// </summary>
	private static short NUM_TOTAL_BUILDINGS_BUT_WALLS = 0;
	private static short NUM_BUILDINGS_DESTROYED_BUT_WALLS = 0;
	private static short NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS = 0;

	private BuildingGraphic _graphic;
	public BuildingModel buildingModel;
	/**
	 * This is how far away the center of the object is
     * from the center of the cell. In "cell space" units.
     */
    protected Point _offsetFromPivotCell;
    public bool isWall;
	/// <summary>
	/// Set true in Awake and flipped only by the detectability messages, which adjust the
	/// undetectable counter at the same time.
	/// </summary>
	protected bool detectable;
	protected bool _isFromItem;
	
	protected TimePlanner _timePlanner;
	protected BuildingAnimatorSystem animSys;

	
	/// <summary>
	/// Assigning a planner also marks the building as coming from an item.
	/// </summary>
	public void setTimePlanner(TimePlanner planner){
		_timePlanner = planner;
		_isFromItem = true;
	}
	
	public TimePlanner getTimePlanner(){
		return _timePlanner;
	}
	
	public bool isFromItem(){
		return _isFromItem;
	}
	
	public void setIsFromItem(bool fromItem){
		_isFromItem = fromItem;
	}
	
	/// <summary>
	/// Suffixes that loadAnimations tries in order. Index 0, "idle", is the animation started right
	/// after loading.
	/// </summary>
	private static readonly string[] buildingAnims = {"idle", "attack", "attack_cool_down" };
	public override void onGUI(){
		if(!isDead()){
			Vector3 tmp = Camera.main.WorldToScreenPoint(getPos());
		
			Vector2 pos = tmp;
			//Render the name above
			pos.y += 15;
		}
	}

	protected override void Awake(){
		base.Awake();
		base.Awake();
		var tmp = transform.Search<Transform>("Sprite");
		
		animSys = new BuildingAnimatorSystem(tmp);
		animSys.setTransform(tmp);
		detectable = true;
		
		GenericSpriteRendererCtrl targetCross = myTransform.Search<GenericSpriteRendererCtrl> ("TargetCrossSprite");
		customizationSys.addGenericSpriteRendererCtrl("targetCross", targetCross);
	}

	/// <summary>
	/// Always returns true. buildingModel is assigned before calculateOffsetPivotToCell reads it,
	/// and the cell is set before the position and center are derived from it.
	/// </summary>
	public virtual bool init (BattleMap world, BuildingModel buildingModel, Team team, Point cell, int level,  int id)
	{
		init (id,world);
		setBounds(buildingModel.BuildingW, buildingModel.BuildingH, buildingModel.Width, buildingModel.Height);
		this.isWall = buildingModel.TID == TID.TID_BUILDING_WALL;
		if(!isWall){
			++NUM_TOTAL_BUILDINGS_BUT_WALLS;
		}
		this.team = team;
		this.buildingModel = buildingModel;
		
		animSys.init(this);
		animSys.scheduleUpdate();
		loadAnimations();
		
		initTriggers(team.action == TeamAction.defender, true);
		setCell (cell);
		updatePosFromCell (Constants.BATTLE_MAP_GRID_SPACE);
		updateCenter();
		// For example, a model 3 wide and 2 high gives 3 × 0.275 × 3 = 2.475.
		boundingRadius = Mathf.Max (buildingModel.Width, buildingModel.Height) * 0.275f * 3f;
		
		calculateOffsetPivotToCell();

		state = Status.alive;

		GenericSpriteRendererCtrl undetectableCross = myTransform.Search<GenericSpriteRendererCtrl> ("UndetectableSprite");
		customizationSys.addGenericSpriteRendererCtrl("undetectable", undetectableCross);
		_graphic = GetComponentInChildren<BuildingGraphic>();

		return true;
	}

	public override void update(float dt) {
		battleMapEntityController.update(dt);
	}

	/**
     * See documentation for _offsetFromPivotCell.
     * This method calculates where it is.
     */
	public void calculateOffsetPivotToCell(){
        // This uses integer division. For example, Width 4 and BuildingW 2 give 2 − 1 = 1, and
        // Width 3 and BuildingW 2 give 1 − 1 = 0.
        int indexX = buildingModel.Width/2 - buildingModel.BuildingW/2;
        int indexY = buildingModel.Height/2 - buildingModel.BuildingH/2;
		_offsetFromPivotCell = new Point(indexX,indexY);
	}
	
	/// <summary>
	/// This is the grid cell of the blocking footprint: the building's cell shifted by the offset
	/// computed in calculateOffsetPivotToCell.
	/// </summary>
	public Point getBlockingPivotCell(){
		return getCell() + _offsetFromPivotCell;
	}

	public override Vector2 getCenter(){
		return center;
	}
	public override Point getCenterCell () {
		return centerCell;
	}
	public Point getOffsetFromPivotCell(){
		return _offsetFromPivotCell;
	}
	
	/// <summary>
	/// With the debug flag on, a defense building samples a 100 × 100 block of cells whose corner
	/// is AttackRange cells up and left of its cell. It draws red where its combat range can attack
	/// a 1 × 1 target and blue elsewhere. Other buildings draw nothing here.
	/// </summary>
	public override void render(){
		base.render();
		if(Singleton<DebugConstants>.Instance.drawBuildingsAttackRange){
			Point tmp = new Point(-(buildingModel.AttackRange), -(buildingModel.AttackRange));
			for(int y = 0;y<100;++y){
				for(int x = 0; x<100;++x){
					Point auxP = tmp + new Point(x,y) + getCell();
					if(this is DefenseBuilding){
						DefenseBuilding defence = (DefenseBuilding)this;
						if(defence != null){
							if(defence.getSensorMem().getCombatRangeBehavior().isTargetAttackable(getBlockingPivotCell(), cellsCollW, cellsCollH, auxP, 1, 1)){
								DebugUtils.drawCircle(auxP.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE), 0.02f, Color.red, 3);
							}else{
								DebugUtils.drawCircle(auxP.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE), 0.02f, Color.blue, 3);
							}
						}
					}
				}
			}
		}
	}
	protected override void takeHitPoints (int val)
	{
		base.takeHitPoints (val);
		BattleMapGameEntity.onBuildingTakeHitPoints(this);
		// At zero hit points the destroy effect plays, the state becomes destroyed and the static
		// destroyed hook runs.
		if(hitPoints <= 0){
			battleMap.addEffectAndPlay( buildingModel.DestroyEffect, 0f,0f,0f,0f,0f);
			state = Status.destroyed;
			onBuildingDestroyed(this);
		}
	}
	public override bool handleMessage (Telegram msg)
	{
		if (base.handleMessage (msg)) {
			return true;
		}
		switch (msg.msg) {
			case MessageType.Msg_TakeHitPoints:
				// Damage is applied only while the building is alive, so hits arriving after
				// destruction do not count it as destroyed twice.
				bool isAlive = hitPoints > 0;
				if(isAlive){
					takeHitPoints((int)msg.extraInfo);
					if(isDestroyed()){
						if(!isWall){
							++NUM_BUILDINGS_DESTROYED_BUT_WALLS;
							// A destroyed building that was undetectable leaves the undetectable
							// tally. Otherwise onlyRemainUndetectablesButWalls would count it
							// twice.
							if(!detectable){
								--NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS;
							}
						}
                        // On destruction the building frees its blocked cells, sends Msg_YouKillMe
                        // back to the sender, switches to the destroyed graphic and is disabled.
                        battleMap.unblockAndDecrementCount(this);
						//inform the attacker that it killed this building
						Singleton<MessageDispatcher>.Instance.DispatchMsg(
		                    0, getID (), msg.sender, 
		                    MessageType.Msg_YouKillMe,
							0, true, true);

						myTransform.Search<BuildingGraphic>("Sprite").setDestroyedGraphic();
						setDisabled();
					}
				}
				// Reports the message as handled even when the building was already dead.
				return true;
			case MessageType.Msg_BuildingUpgradeTimeFinished :
				getController().setUpgrading(false);
				return true;
			case MessageType.Msg_MakeBuildingDetectable :
				// The guard makes each transition count once. The opposing team is notified with
				// this building, and the undetectable marker is hidden.
				if(!detectable){
					if(!isWall){
						--NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS;
					}
					team.getOpponent().notifyTeam(0,0, MessageType.Msg_MakeBuildingDetectable,this);
					setCustomization("undetectable", false);
					detectable = true;
				}
				return true;
			case MessageType.Msg_MakeBuildingUndetectable :
				// This mirrors the detectable case: the tally rises for non-walls, the opponent is
				// notified and the marker is shown.
				if(detectable){
					if(!isWall){
						++NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS;
					}
					team.getOpponent().notifyTeam(0,0, MessageType.Msg_MakeBuildingUndetectable,this);
					setCustomization("undetectable", true);
					detectable = false;
				}
				return true;
				
		}
		return false;
	}
	
	public override void finalize(){
		// Calling base
		base.finalize();
		hpBar.finalize();
		animSys .finalize();
		animSys .finalize();
	}
	
	public bool isDetectable(){
		return detectable;
	}

	/// <summary>
	/// For each suffix it looks up "&lt;ExportName&gt;_&lt;suffix&gt;" in the sprite pack and loads
	/// the entries that exist. If none exist, the Sprite child's SpriteRenderer gets a single frame
	/// named after ExportName. The result comes from loadAnimation, which returns true.
	/// </summary>
	public bool loadAnimations(){
		string pack = "buildings_and_misc";
		SpriteInfo spInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(pack);
		string buildingName = buildingModel.ExportName;
		
		bool loadOk = true;
		string buildingAnimInfo = null;
		SpriteInfo.AnimationInfo animInfo;
		bool atLeastOneAnim = false;
		var tmpT = transform.Find("Sprite");
		for(int i =0; i < buildingAnims.Length; ++i){
			//Check if the anim exist, if it does, load it
			buildingAnimInfo = buildingName +"_"+ buildingAnims[i];
			if(spInfo.animationsDic.TryGetValue(buildingAnimInfo, out animInfo)){
				loadOk = loadAnimation(buildingAnimInfo, buildingAnims[i],spInfo, true);
				if(i==0 && loadOk){
	                animSys.setAnim(buildingAnims[0]);
	                animSys.update(0f);
				}
				atLeastOneAnim = true;
			}
		}
		//else load single sprite
		if( !atLeastOneAnim){
			Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(buildingName, spInfo.fileName);
			SpriteRenderer auxSpR = tmpT.GetComponent<SpriteRenderer>();
			auxSpR.sprite = sprite;
		}
		return loadOk;
	}

	/// <summary>
	/// Loads with a fixed 0.5 s per frame, 60 and a repeat value of −1. A UnityException is logged
	/// rather than passed on, and the method returns true either way.
	/// </summary>
	public bool loadAnimation(string buildingName_anim, string buildingAnim, SpriteInfo spInfo, bool looping){
		float delayPerUnit = 0.5f;
		short s = 60;
		short repeatForever = -1;
		try{
			if(animSys.loadAnimation(buildingName_anim, buildingAnim, spInfo, looping, delayPerUnit, s, repeatForever)){
				//nothing!
			}
		}catch(UnityException e){
			Debug.LogError (e);
		}
		return true;
	}
	/// <summary>
	/// Wraps one action in a list and binds it to the given frame of the named animation.
	/// </summary>
	protected void loadAnimationsEvents(string animStr, int frame, Action action){
		IList<Action> ce = new List<Action>();
		ce.Add(action);
		animSys.setActionFrames(animStr, frame, ce);
	}
	
	public BuildingAnimatorSystem getBuildingAnimSys(){
		return animSys;
	}
	
	/// <summary>
	/// True when every non-wall building still standing is undetectable. For example, 10 total, 7
	/// destroyed and 3 undetectable gives 0, so it returns true.
	/// </summary>
	public static bool onlyRemainUndetectablesButWalls(){
		return NUM_TOTAL_BUILDINGS_BUT_WALLS - NUM_BUILDINGS_DESTROYED_BUT_WALLS - NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS == 0;
	}
	public static int getRemainingButWalls(){
		return NUM_TOTAL_BUILDINGS_BUT_WALLS - NUM_BUILDINGS_DESTROYED_BUT_WALLS;
	}
	public static short getDestroyedButWalls(){
		return NUM_BUILDINGS_DESTROYED_BUT_WALLS;
	}
	
	/// <summary>
	/// Sets all three shared counters back to zero. Otherwise they keep accumulating across later
	/// init calls.
	/// </summary>
	public static void clearStaticVars(){
		NUM_TOTAL_BUILDINGS_BUT_WALLS = sbyte.Parse("0");
		NUM_BUILDINGS_DESTROYED_BUT_WALLS = sbyte.Parse("0");
		NUM_BUILDINGS_NOT_DETECTABLE_BUT_WALLS = sbyte.Parse("0");
	}
	public override void entityLevelUp(){
		// Only the model is swapped for the next level of the same TID. Bounds, offset and radius
		// are not recomputed here.
		buildingModel = buildingModel.getBMNextLevel(buildingModel.TID);
    }
    public override ICommonModel getCommonModel(){
    	return buildingModel;
    }
    
    public override ICommonEffectModel getCommonEffectModel(){
    	return buildingModel;
    }

	public BuildingGraphic getGraphic(){
		return _graphic;
	}
}	
