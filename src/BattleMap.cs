/*
 * Runs the battle map for village, scout, attack and replay scenes. It holds the attacker and
 * defender teams, the per-kind lists of projectiles, spells, traps, environment entities, dead
 * characters and floating elements, and the factories that create them. Awake builds the
 * containers, factories and map systems, and then waits for scene and JSON events; onGameOpen sets
 * the scene mode and battle manager, and onGameClose empties everything so the same instance can
 * be reused. Each Update advances battle time, records or replays frames, and updates the battle
 * systems, teams, path searches and floating elements. Spawn, add, remove and lookup methods keep
 * the map's blocking grid, the team lists and EntityManager registration in step, and SaveState
 * and AssertState walk units, defense buildings and projectiles in one fixed order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarnoVik.Game;
using GarnoVik.MemStream;
using GarnoVik.Replay;
using GarnoVik.Ai.TPS;
using System;
using static Utils;
/// <summary>
/// Through Singleton, other code reaches the one shared Instance, which SaveState and AssertState
/// also read through. ITMemoryStream lets replay code write this battle state to a stream and
/// compare it against a stream.
/// </summary>
public class BattleMap : Singleton<BattleMap>, ITMemoryStream 
{
    /// <summary>
    /// Used as the starting capacity of several lists and to derive fixedDeltaTime: with 10 per
    /// second, 1f / 10 gives 0.1 seconds.
    /// </summary>
    private const int fixedUpdatesPerSecond = 10;
    public Map map;
    private Team attackerTeam;
    private Team defenderTeam;
    /// <summary>
    /// Keyed by building-group TID. Awake adds only the army-camp group, so lookups through
    /// getBuildingGroup or getBuildingCanHoldUnit with any other key throw KeyNotFoundException.
    /// </summary>
    private IDictionary<TID, BuildingGroup> buildingGroups;
    /// <summary>
    /// Dead projectiles are taken out in updateProjectiles and handed back to projectileFactory.
    /// onGameClose destroys whatever is left.
    /// </summary>
    private List<Projectile> _projectiles;
    private IList<Spell> spells;
    /// <summary>
    /// Floating damage, critical and image elements. When one reports done, it is returned to the
    /// PoolSystem pool that matches its type.
    /// </summary>
    private IList<FloatingElement> damageFloatNumbers;
    private IList<EnvironmentEntity> _environmentEntities;
    private IList<Trap> traps;
    /// <summary>
    /// Holds the GameObjects that ClanFlagSpawner returns for squad spawns; clearOtherGameObjects
    /// destroys them when the game closes.
    /// </summary>
    private IList<GameObject> others;
    private IList<DeadCharacter> deadCharacters;
    /// <summary>
    /// Checked first in Update. The field starts as true, but init sets it to false during Awake.
    /// pause() leaves it alone and disables the component instead.
    /// </summary>
    public  bool bPaused = true;
    public PathManager pathManager;
    private SpatialHashGrid spatialGrid;
    private TacticalPositionSystem TPSystem;
    private UnitFactory unitFactory;
    private ProjectileFactory projectileFactory;
    private BuildingFactory buildingFactory;
    private ComplementFactory complementFactory;
    private FloatingElementFactory floatingElementFactory;
    private EnvironmentFactory envFactory;
    private SpellFactory spellFactory;
    private TrapFactory trapFactory;
    private EffectManager effectManager;
    private ItemFactory itemFactory;
    private DeadCharacterFactory deadCharFactory;
    public BuildingClassesCounter buildingClassesCounter;
    private SpawnProtectionArea spawnProtectionArea;
    private Regulator wallsDestroyedRegulator;
    private WallDestroyedSystem wallDestroyedSys;
    /// <summary>
    /// Counts calls to tryToSpawnUnit that get past the cap check, including calls that are later
    /// refused. It is reset to 0 in onGameClose.
    /// </summary>
    private int unitsDebugCounter = 0;
    /// <summary>
    /// Once unitsDebugCounter is greater than this value, tryToSpawnUnit refuses further spawns.
    /// </summary>
    public int totalSpawnUnitsDebug = 99999;
    private BattleMapEditor battleMapEditor;
    private BattleManager attackManager;
    private BattleBatchUpdate battleBatchUpdate;
    public SpriteRenderer[] grids;
    /// <summary>
    /// Set by updateBattleMapSprites when the sector rules differ between two cached village
    /// visits. The same method refreshes the forest sprites and then clears the flag.
    /// </summary>
    public bool updateEnvEntitySprites = false;
    /// <summary>
    /// The sector rules seen on the last cached village load. The next load compares against it to
    /// detect a sector change.
    /// </summary>
    private BigMapSectorRulesModel sectorRuleModel;
    private bool fixedTimeStep = true;
    float deltaTime;
    float fixedDeltaTime;
	/// <summary>
	/// Set from the current scene's open mode in onGameOpen. Update uses it to choose between
	/// recording and replaying, and to decide whether the battle-only systems run.
	/// </summary>
	EScene sceneMode;
    BattleMapRefresh battleMapRefresh;


    public BattleMap()
	{
	}
	/// <summary>
	/// Waits s seconds of scaled time, then runs the main player's daily-quest debug action. It
	/// only works when started as a coroutine.
	/// </summary>
	IEnumerator delayedDailyQuestDebugAction(float s)
	{
        yield return new WaitForSeconds(s);
      
        Singleton<DataPersistent>.Instance.getMainPlayer().getDailyQuestSys().doActionDebug();
    }

    void Awake()
    {
        // The component stays disabled until onBattleMapSceneWasLoaded enables it, so Update
        // cannot run while the map, teams and factories are still being built.
        enabled = false;
		InputOutputString.init();
      
        buildingGroups = new Dictionary<TID, BuildingGroup>(1);
        // The army-camp group is the only building group that exists.
        buildingGroups.Add(TID.TID_BUILDING_ARMY_CAMP, new BuildingGroup());

        _projectiles = new List<Projectile>(fixedUpdatesPerSecond);
        spells = new List<Spell>(5);
        traps = new List<Trap>(5);
        others = new List<GameObject>();
        deadCharacters = new List<DeadCharacter>(fixedUpdatesPerSecond);
        _environmentEntities = new List<EnvironmentEntity>();
        damageFloatNumbers = new List<FloatingElement>(fixedUpdatesPerSecond);
        // The map is created before init runs, because init calls map.init and then passes map to
        // the PathManager.
        map = new Map(this);
		
        buildingClassesCounter = new BuildingClassesCounter();


        // The factories are created before init and before any spawn, because spawn and add
        // methods use them with no null checks.
        initFactories();

        // Clears bPaused and builds the map, the teams, the spatial grid, the path manager and the
        // wall-destroyed system.
        init();

        ///We have to find the gameobject without getting it from their prefabs because we need a reference every time.
        GameObject spawnProtectionAreaGameObject = GameObject.Find("SpawnProtectionArea");
        // When the scene has no object named SpawnProtectionArea, spawnProtectionArea stays null.
        if (spawnProtectionAreaGameObject != null)
        {
            spawnProtectionArea = spawnProtectionAreaGameObject.GetComponent<SpawnProtectionArea>();
        }



        battleBatchUpdate = Singleton<BattleBatchUpdate>.Instance;

        // The handlers are registered once here; clearEvents removes them, except the disconnect
        // handler, which removes itself.
        registerEvents();

        // This evaluates to 0.1 with the value of fixedUpdatesPerSecond above.
        fixedDeltaTime = (float)1f / (float)fixedUpdatesPerSecond;
        battleMapRefresh = new BattleMapRefresh();
    }

    /// <summary>
    /// Find and GetComponent are chained with no null check, so the GarnoVikGameClientStatus object
    /// must already be in the scene when Awake runs.
    /// </summary>
    void registerEvents()
    {
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;
        Singleton<SceneManager>.Instance.OnBattleMapSceneStartLoading += onBattleMapStartLoading;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded += onMapSceneWasLoaded;
        Singleton<JSONManager>.Instance.OnMapWasLoaded += onJSONMapWasLoaded;

        Singleton<JSONManager>.Instance.OnDefUnitsWereLoaded += onUnitsWereLoaded;
        Singleton<JSONManager>.Instance.OnHeroEquipmentWereLoaded += onHeroEquipmentWereLoaded;
        var gameClientStatus = GameObject.Find("GarnoVikGameClientStatus").GetComponent<GameClientStatus>();
        gameClientStatus.OnGameClientIsAboutToDisconnect += onDisconnecting;

    }

    /// <summary>
    /// If a battle or replay is running, it is ended first. Then Update is disabled and this
    /// handler unsubscribes itself, so it fires at most once per registration.
    /// </summary>
    void onDisconnecting()
    {
        if (Singleton<SceneManager>.Instance.isAttackOrReplay())
        {
            attackManager.getBattleController().endTheBattle();
        }

        enabled = false;
        var gameClientStatus = GameObject.Find("GarnoVikGameClientStatus").GetComponent<GameClientStatus>();
        gameClientStatus.OnGameClientIsAboutToDisconnect -= onDisconnecting;
    }

    /// <summary>
    /// Mirrors registerEvents for the SceneManager and JSONManager events only.
    /// </summary>
    void clearEvents()
    {
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;
        Singleton<SceneManager>.Instance.OnBattleMapSceneStartLoading -= onBattleMapStartLoading;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded -= onMapSceneWasLoaded;
        Singleton<JSONManager>.Instance.OnMapWasLoaded -= onJSONMapWasLoaded;

        Singleton<JSONManager>.Instance.OnDefUnitsWereLoaded -= onUnitsWereLoaded;
        Singleton<JSONManager>.Instance.OnHeroEquipmentWereLoaded -= onHeroEquipmentWereLoaded;
    }

    /// <summary>
    /// Builds the map-level systems. It is called once from Awake, after the map object and the
    /// factories exist.
    /// </summary>
    public void init()
    {
       bPaused = false;
       map.init();
       initTeams();
       // The spatial hash grid is passed to pathManager on the next line and also answers
       // getUnitPotentialColliders.
       spatialGrid = new SpatialHashGrid(44f, 29.474998f, 2.5f, new Vector2(0, 16.94f));
       pathManager = new PathManager(250, map, spatialGrid);
       // wallsDestroyedRegulator limits how often Update runs wallDestroyedSys.update during a
       // battle.
       wallsDestroyedRegulator = new Regulator(0, true);
       wallDestroyedSys = new WallDestroyedSystem(this);

        // Pools the building target-cross prefab under a scene object named
        // BuildingTargetCrossPool, so that object must exist before init runs.
        PoolSystem.initPrefabPool("buildingTargetCrossPool", Resources.Load<GameObject>("items/buildings/BuildingTargetCross"), GameObject.Find("BuildingTargetCrossPool").transform, 5, 20);
       
    }

    /// <summary>
    /// Creates the tactical position system on the first call and clears the existing one on later
    /// calls. getTPS also calls this when the system is still null.
    /// </summary>
    public void initTPS()
    {
        
        if (TPSystem == null)
        {
            TPSystem = new TacticalPositionSystem(this);
        }
        else
        {
            TPSystem.clear();

        }
    }
    /// <summary>
    /// The event handlers with empty bodies are still subscribed in registerEvents and unsubscribed
    /// in clearEvents.
    /// </summary>
    void onJSONMapWasLoaded()
    {
       
    }

    void onMapSceneWasLoaded()
    {
     
    }

    void onBattleMapStartLoading(IScene oldScene, IScene newScene)
    {
      
    }

    void onBattleMapSceneWasLoaded()
    {
        // Turns Update back on, after Awake or pause() disabled it.
        enabled = true;

        // The spawn protection grid and its sprites are rebuilt for attack, replay and scout
        // scenes.
        if (Singleton<SceneManager>.Instance.isAttackOrReplay() || Singleton<SceneManager>.Instance.isScout())
        {
            recreateSpawnProtectionArea();
        }
        if (Singleton<SceneManager>.Instance.isScout())
        {
            // For a scout, the trigger system is fired with the name of the last visited big-map
            // node's model.
            var node = Singleton<BigMap>.Instance.getLastVisitedNodeInfo();
            var model = node.model;
            
            Singleton<DataPersistent>.Instance.getMainPlayer().getTriggerSys().trigger(1, model.Name);
        }

        // The path manager is told whether this scene is a real battle, the same test used to
        // choose battle-only behaviour elsewhere.
        pathManager.setAttackOrReplayMode(Singleton<SceneManager>.Instance.isAttackOrReplay());

        updateBattleMapSprites();
    }

    void updateBattleMapSprites()
    {
        Point cell = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell();
        BigMapSectorRulesModel sectorModel = BigMapSectorRulesModel.getSectorRuleModel(cell);
        // Only a village load with a cached main-player battle scene compares sector rules. The
        // flag is set only when a previous model existed and differs: previous A and new B gives
        // true, while previous null gives false.
        if (Singleton<SceneManager>.Instance.isVillage() && Singleton<SceneManager>.instance.isMainPlayerBattleMapSceneCached())
        {
            updateEnvEntitySprites = sectorRuleModel != null && sectorRuleModel != sectorModel ? true : false;
            sectorRuleModel = sectorModel;
        }

        GarnoVikSpriteCache spriteCache = GarnoVikSpriteCache.Instance;
        // Volcano sectors get the volcano grid sprites. A null sector model or any other sector
        // gets the normal grid sprites.
        if (sectorModel != null && sectorModel.IsVolcano)
        {
            grids[0].sprite = spriteCache.spriteByName("FullAtlas/battlemap_volcano_grid1");
            grids[1].sprite = spriteCache.spriteByName("FullAtlas/battlemap_volcano_grid2");
        }
        else
        {
            grids[0].sprite = spriteCache.spriteByName("FullAtlas/battlemap_normal_grid1");
            grids[1].sprite = spriteCache.spriteByName("FullAtlas/battlemap_normal_grid2");
        }

        //update env entities
        if (updateEnvEntitySprites)
        {
            int i = _environmentEntities.Count;
            // Walks the environment entities from last to first and refreshes each forest sprite,
            // then clears the flag so the refresh runs once per change.
            while (i-- > 0)
            {
                envFactory.updateForestSprite(_environmentEntities[i]);
            }
            updateEnvEntitySprites = false;
        }
    }


    void onUnitsWereLoaded()
    {
    }

    void onHeroEquipmentWereLoaded()
    {
    }

    /// <summary>
    /// Each pool parent is looked up under SwapActive/Pools below this object. complementFactory is
    /// created first because the unit and building factories take it as an argument.
    /// </summary>
    void initFactories()
    {
        Transform transform = base.transform;
        complementFactory = new ComplementFactory();
        unitFactory = new UnitFactory(this, complementFactory, transform.Find("SwapActive/Pools/UnitsPool"));
        envFactory = new EnvironmentFactory(transform.Find("SwapActive/Pools/EnvPool"));
        spellFactory = new SpellFactory(this, transform.Find("SwapActive/Pools/SpellsPool"));
        trapFactory = new TrapFactory(this, transform.Find("SwapActive/Pools/TrapsPool"));
        projectileFactory = new ProjectileFactory(this, transform.Find("SwapActive/Pools/ProjectilesPool"));
        buildingFactory = new BuildingFactory(complementFactory, transform.Find("SwapActive/Pools/BuildingsPool"));
        floatingElementFactory = new FloatingElementFactory(transform.Find("SwapActive/Pools/FloatingElementPool"));
        effectManager = new EffectManager(this);
        itemFactory = new ItemFactory();
        deadCharFactory = new DeadCharacterFactory(this, transform.Find("SwapActive/Pools/DeadCharactersPool"));
    }

	/// <summary>
	/// Both teams must exist before setOpponent is called, because each one is linked to the other.
	/// The attacker is built with false and the defender with true.
	/// </summary>
	void initTeams()
    {
        attackerTeam = new Team(this, false);
        defenderTeam = new Team(this, true);
        attackerTeam.setOpponent(defenderTeam);
        defenderTeam.setOpponent(attackerTeam);
    }

    /// <summary>
    /// The removal is forwarded to both teams, so every unit on either side hears about it.
    /// </summary>
    public void notifyAllUnitsOfUnitRemoval(Unit unitRemoved)
    {
        attackerTeam.notifyTeamOfUnitRemoval(unitRemoved);
        defenderTeam.notifyTeamOfUnitRemoval(unitRemoved);
    }
    void Update()
    {
        // bPaused is checked first, so nothing, including battle time, advances while it is true.
        if (bPaused)
            return;
        bool isBattle = sceneMode == EScene.Attack || sceneMode == EScene.Replay;
        // Every step below uses the battle delta from GlobalTimePlanner rather than Unity's frame
        // time.
        float dt = SingletonEntity<GlobalTimePlanner>.Instance.battleDt;

        // Frames are recorded or replayed only after the battle has started, so deployment before
        // the first spawn is not part of the stream.
        if (BattleController.BATTLE_STARTED)
        {
            if (sceneMode == EScene.Attack)
            {

                Singleton<DataPersistent>.instance.getMainPlayer().getReplaySys().getMediaRecorder().recordFrame(dt);
            }
            if (sceneMode == EScene.Replay)
            {
                // dt is passed by ref, so the replay may change it, and the changed value is the
                // one every later step in this frame uses.
                Singleton<DataPersistent>.instance.getMainPlayer().getReplaySys().getMediaReplay().update(ref dt);
            }
        }
        SingletonEntity<GlobalTimePlanner>.Instance.addBattleSec(dt);
        battleBatchUpdate.update(dt);
        // The battle manager, projectiles, game triggers and wall-destroyed system run only in
        // Attack or Replay mode. Teams, path searches and floating elements run in every mode.
        if (isBattle)
        {
            attackManager.update(dt);

            updateProjectiles(dt);

            map.updateGameTriggerSystem(defenderTeam.getUnits(), defenderTeam.getBuildings(), attackerTeam.getUnits(), deadCharacters, dt);
            if (wallsDestroyedRegulator.isReady())
            {
                wallDestroyedSys.update();
            }
        }
        updateTeams(dt);
        // The path-search budget scales with frame time: with dt = 0.02, FloorToInt(15625 × 0.02)
        // gives 312 cycles, and with dt = 0 no search cycle runs.
        int numSearchCycles = 15625;
        int updateCyclesLeftWithFPSFactored = Mathf.FloorToInt(numSearchCycles * dt);
        pathManager.updateSearches(updateCyclesLeftWithFPSFactored);
        updateDamageFloatingNumbers(dt);

        // Traps and environment entities are only updated in the village and big-map scenes.
        if (Singleton<SceneManager>.instance.isVillage() || Singleton<SceneManager>.instance.isBigMapScene())
        {
            updateTraps(dt);
            updateEnviroment(dt);
        }

    }

    /// <summary>
    /// Iterates from last to first, so if the current trap leaves the list during its update, no
    /// other trap is skipped.
    /// </summary>
    void updateTraps(float dt)
    {
        for (int i = traps.Count - 1; i >= 0; i--)
        {
            traps[i].update(dt);
        }
    }

    void updateEnviroment(float dt)
    {
        for (int i = _environmentEntities.Count - 1; i >= 0; i--)
        {
            _environmentEntities[i].update(dt);
        }
    }

    /// <summary>
    /// Only disables the component; bPaused stays as it is, so updates resume when enabled is set
    /// to true again, for example when a battle-map scene loads.
    /// </summary>
    public void pause()
    {
        enabled = false;
    }

    void updateTeams(float dt)
    {
        attackerTeam.update(dt);
        defenderTeam.update(dt);
    }


    /// <summary>
    /// Iterates from last to first, so RemoveAt(i) shifts only entries that were already visited. A
    /// dead projectile goes back to the factory without a final update.
    /// </summary>
    void updateProjectiles(float dt)
    {
        for (int i = _projectiles.Count - 1; i >= 0; i--)
        {
            if (_projectiles[i].isDead())
            {
                Projectile par_system = _projectiles[i];
                _projectiles.RemoveAt(i);
                projectileFactory.free(par_system);
            }
            else
            {
                _projectiles[i].update(dt);
            }
        }
    }

    /// <summary>
    /// A forward walk with a shrinking bound. On removal, i stays put and counter drops, so the
    /// element that slid into slot i is checked next. Example [done, live, done]: slot 0 is
    /// removed, then live is updated at slot 0, then done is removed at slot 1, and the loop stops
    /// with counter 1.
    /// </summary>
    void updateDamageFloatingNumbers(float dt)
    {
        int i = 0, counter = damageFloatNumbers.Count;
        while (i < counter)
        {
            if (damageFloatNumbers[i].done)
            {
                FloatingElement DFN = damageFloatNumbers[i];
                damageFloatNumbers.RemoveAt(i);
                // An element whose type matches no case is still removed from the list, but it is
                // not freed to any pool.
                switch (DFN.type)
                {
                    case FloatingElementType.TEXT:
                        PoolSystem.floatingElementPrefabPool.free(DFN.gameObject);
                        break;
                    case FloatingElementType.CRITICAL_TEXT:
                        PoolSystem.criticalDamageFloatingNumberPrefabPool.free(DFN.gameObject);
                        break;
                    case FloatingElementType.IMAGE:
                        PoolSystem.imageFloatingElementPrefabPool.free(DFN.gameObject);
                        break;
                }
                counter--;
            }
            else
            {
                damageFloatNumbers[i].update(dt);
                i++;
            }
        }
    }
    #region spawnRegion
    /// <summary>
    /// Returns false when the debug cap is exceeded, when the selected item is not a unit or a
    /// squad, or when the spawn constraints fail. Returns true after a spawn, and also for an
    /// invalid spawn cell, where nothing is spawned.
    /// </summary>
    public bool tryToSpawnUnit(Point cell)
    {
        if (unitsDebugCounter > totalSpawnUnitsDebug)
            return false;

        // The counter is incremented before the item type is checked, so refused calls count
        // toward the cap as well.
        unitsDebugCounter++;
        var attackManager = getAttackManager();
        var attackItems = attackManager.getAttackItems();
        TID TIDItemSlected = attackItems.getItemSelected().getAttackItemTID();

        if (TIDItemSlected != TID.TID_ATTACK_ITEM_UNIT && TIDItemSlected != TID.TID_ATTACK_ITEM_SQUAD)
            return false;


        // A cell outside the valid spawn area returns true without spawning, unlike a failed
        // constraint check, which returns false.
        if (!GridExtensions.validSpawnCell(cell.x, cell.y, Constants.BATTLE_MAP_GRID_SPACE.numCols, Constants.BATTLE_MAP_GRID_SPACE.numRows))
        {
            return true;
        }

        var itemSelected = attackItems.getItemSelected();
        bool canSpawnUnits = ActionConstraints.checkCanSpawnUnitConstraints(this, spawnProtectionArea, attackItems, itemSelected, cell.x, cell.y);

        if (!canSpawnUnits)
        {
            return false;
        }

        // A unit item spawns its next unit ID at the cell. A squad item creates a clan-flag object
        // that is kept in others until the game closes.
        if (TIDItemSlected == TID.TID_ATTACK_ITEM_UNIT)
        {
            var oUnit = (UnitItem)itemSelected;
            spawnUnitInBattle(oUnit.getNextId(), cell);
        }
        else
        {
            others.Add(ClanFlagSpawner.create(this, (SquadItem)itemSelected, cell));
        }

        // Reports the spawn to the attack items, for both units and squads.
        attackManager.getAttackItems().spawnSelectedItem(cell);
        return true;
    }

    /// <summary>
    /// The first spawn starts the battle, so BATTLE_STARTED becomes true before the unit enters the
    /// attacker team.
    /// </summary>
    public Unit spawnUnitInBattle(int ID, Point cell)
    {
        //if this is a spawn from the first side, we have to start the battle. We have to force this behavior because the blending spawn.  
        if (!BattleController.BATTLE_STARTED)
        {
            attackManager.getBattleController().startTheBattle();
        }
        var unit = attackerTeam.spawnUnitInBattle(ID, cell);

        // addEffectAndPlay returns null for an empty or null effect name, so units with no deploy
        // effect spawn without one.
        addEffectAndPlay(unit.unitModel.DeployEffect);
        spawnProtectionArea.paintTransparentAfterFirstSpawn();
        return unit;
    }

    /// <summary>
    /// Creates and registers the unit without calling spawn, so the unit gets no cell placement
    /// here.
    /// </summary>
    public Unit preSpawnUnitForBattle(UnitModel unitModel, int unitID)
    {
        return fillSquad(unitID, unitModel, attackerTeam);
    }
    public Unit preSpawnUnitForBattle(UnitModel unitModel, int unitID, Team team)
    {
        return fillSquad(unitID, unitModel, team);
    }


    /// <summary>
    /// Returns false when the selected item is not a spell, the cell is invalid, the constraints
    /// fail or an anti-magic tower forbids the cell. Otherwise it returns true, even when
    /// itemSelected.canSpawn() is false and nothing is spawned.
    /// </summary>
    public bool tryToSpawnSpell(Point cell)
    {
        var attackManager = getAttackManager();
        var attackItems = attackManager.getAttackItems();
        TID TIDItemSlected = attackItems.getItemSelected().getAttackItemTID();
        if (TIDItemSlected != TID.TID_ATTACK_ITEM_SPELL)
            return false;

        if (!GridExtensions.validCell(cell.x, cell.y, Constants.BATTLE_MAP_GRID_SPACE.numCols, Constants.BATTLE_MAP_GRID_SPACE.numRows))
        {
            return false;
        }


        var itemSelected = attackItems.getItemSelected();
        bool canSpawnSpell = ActionConstraints.checkCanSpawnSpellConstraints(this, itemSelected, cell);

        if (!canSpawnSpell)
        {
            return false;
        }

        IList<DefenseBuilding> defBuildings = defenderTeam.getDefBuildings();

        if (defBuildings != null)
        {
            // Every anti-magic tower must accept the cell. The first one that rejects it shows a
            // red message and ends the attempt.
            for (int i = 0; i < defBuildings.Count; i++)
            {
                if (defBuildings[i].buildingModel.TID == TID.TID_BUILDING_ANTI_MAGIC_TOWER)
                {
                    AntiMagicDefenseBuilding AMB = (AntiMagicDefenseBuilding)defBuildings[i];
                    if (!AMB.canSpawnSpellAt(cell))
                    {
                       string textToShow= TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_ANTIMAGIC_TOWER_CANCEL_SPAWN_SPELL);
                        Singleton<BothGUIManager>.Instance.showMessage(textToShow, Color.red);
                        return false;
                    }
                }
            }
        }

        // As with units, the first spell cast starts the battle before the spell is created.
        if (itemSelected.canSpawn())
        {
            if (!BattleController.BATTLE_STARTED)
            {
                attackManager.getBattleController().startTheBattle();
            }
            // The spell model is looked up by the item's TID and level, then added at the target
            // cell.
            var spellModel = BaseModel<SpellModel>.getByTID(itemSelected.getTID(), itemSelected.getLevel());
            addSpell(spellModel, cell);

            attackManager.getAttackItems().spawnSelectedItem(cell);
        }

        return true;
    }
    #endregion
    public void addSpell(SpellModel model, Point cell)
    {
        Spell spell = null;
        // A move-to-area or attack-building spell cast on a building cell always becomes a level 1
        // attack-building spell aimed at that building. Example: move-to-area on an empty cell
        // keeps its own model; on a wall cell it turns into an attack on that wall.
        if (model.TID == TID.TID_SPELL_MOVE_TO_AREA || model.TID == TID.TID_SPELL_ATTACK_BUILDING)
        {
            Building buildingAtCell = getBuildingAtCell(cell);
            if (buildingAtCell != null)
            {
                model = BaseModel<SpellModel>.getByTID(TID.TID_SPELL_ATTACK_BUILDING, 1);
                spell = spellFactory.createSpell(model, cell, false, buildingAtCell);

            }
            else
            {
                spell = spellFactory.createSpell(model, cell);

            }
        }
        else
        {
            spell = spellFactory.createSpell(model, cell);
        }

        spells.Add(spell);

        // Every new spell goes into spells and is announced through
        // BattleMapGameEntity.onSpellSpawn.
        BattleMapGameEntity.onSpellSpawn(spell);
    }

    /// <summary>
    /// Runs the spell's own destroy logic, takes it out of the list and destroys its GameObject.
    /// </summary>
    public void removeSpell(Spell s)
    {
        s.destroy();
        spells.Remove(s);
        UnityEngine.Object.Destroy(s.gameObject);
    }

    /// <summary>
    /// Only builds the trap. It is not put into traps, so updateTraps and clearTraps never see it;
    /// addTrap does put it there.
    /// </summary>
    public Trap createTrap(TrapModel model, Point cell, Team team, int id, bool triggered = false)
    {
        Trap trap = trapFactory.createTrap(model, team, cell, id, triggered);

        return trap;
    }

    public Trap addTrap(TrapModel model, Point cell, Team team, int id, bool triggered = false)
    {
        Trap trap = createTrap(model, cell, team, id, triggered);

        traps.Add(trap);

        return trap;
    }

    #region  spells
    /// <summary>
    /// Adds up getBuildingIgnoredAmount over all active undetectable-building spells. It returns 0
    /// when there are none.
    /// </summary>
    public int getBuildingIgnoredAmount()
    {
        int amount = 0;
        for (int i = 0; i < spells.Count; i++)
        {
            if (spells[i].spellModel.TID == TID.TID_SPELL_UNDETECTABLE_BUILDING)
            {
                UndetectectableBuildingSpell usp = (UndetectectableBuildingSpell)spells[i];
                amount += usp.getBuildingIgnoredAmount();
            }
        }

        return amount;
    }



    /// <summary>
    /// Asks each active undetectable-building spell to make its buildings detectable at once.
    /// </summary>
    public void makeAllBuildingsDetectable()
    {
        for (int i = 0; i < spells.Count; i++)
        {
            if (spells[i].spellModel.TID == TID.TID_SPELL_UNDETECTABLE_BUILDING)
            {
                UndetectectableBuildingSpell usp = (UndetectectableBuildingSpell)spells[i];
                usp.enableInmediateAllBuildings();
            }
        }
    }
    #endregion
    /// <summary>
    /// Returns null for an empty or null name, or when effectManager has not been created yet;
    /// otherwise it returns the effect the manager starts.
    /// </summary>
    public Effect addEffectAndPlay(string effectName, float duration = 0, float posX = 0, float posY = 0, float debugDamageRad = 0, float angle = 0)
    {
        if (string.IsNullOrEmpty(effectName))
        {
            return null;
        }


        if (effectManager != null)
        {
            Effect ef = effectManager.addEffectAndPlay(effectName, duration, posX, posY, debugDamageRad, angle);
            return ef;
        }

        return null;
    }

    public EffectManager getEffectManager()
    {
        return effectManager;
    }

    /// <summary>
    /// Creates the unit, registers it with EntityManager and adds it to the team. In attack or
    /// replay scenes it also generates tactical point states, which needs TPSystem to have been
    /// created through initTPS or getTPS first.
    /// </summary>
    public Unit fillSquad(int unitID, UnitModel unitModel, Team team = null)
    {
        var unit = unitFactory.createUnit(unitModel, team, unitID);
        Singleton<EntityManager>.Instance.registerEntity(unit);
        team.addUnit(unit);
        if (Singleton<SceneManager>.Instance.isAttackOrReplay())
        {

            TPSystem.generateUnitPointStates(unit);
        }
        return unit;
    }


    /// <summary>
    /// Same as fillSquad, then places the unit at the given cell through spawn.
    /// </summary>
    public Unit createAndAddUnitToTeam(UnitModel unitModel, Point cell, Team team, int ID)
    {
        var unit = fillSquad(ID, unitModel, team);
        unit.spawn(cell);
        return unit;
    }

    /// <summary>
    /// Buildings created this way always join the defender team, and addEntity blocks their
    /// footprint on the map.
    /// </summary>
    public Building createAndAddBuilding(TID typeBuildingToAdd, int level, Point gridPosition, int id)
    {
        var building = createBuilding(typeBuildingToAdd, level, gridPosition, defenderTeam, id);
        addEntity(building);
        return building;
    }

    public Building createBuilding(TID TID, int lvl, Point cell, Team team, int id)
    {
        var buildingModel = BaseModel<BuildingModel>.getByTID(TID, lvl);
        var building = buildingFactory.createBuilding(this, buildingModel, team, cell, lvl, id);
        return building;
    }


    /// <summary>
    /// Blocks the map around the entity's center first. Then buildings go to the defender team and
    /// traps go to traps; other kinds go into neither list here.
    /// </summary>
    public void addEntity(BattleMapGameEntity entity)
    {
        map.blockFromCenter(entity);
        //  forget about replicated buildings. If this has to be made. Another method has to be used and invoked. 
        if (PathFinderExtensions.isAnyBuilding(entity.getCommonModel().getTID()))
        {
            defenderTeam.addBuilding((Building)entity);
        }
        else if (PathFinderExtensions.isAnyTrap(entity.getCommonModel().getTID()))
        {
            traps.Add((Trap)entity);
        }

        // An ID of -1 is replaced with the next AdminID value before registration.
        if (entity.getID() == -1)
        {
            entity.setID(AdminID.getNextValidID());
        }

        // An ID of -2 is kept as it is and the entity is never registered with EntityManager;
        // every other ID is registered.
        if (entity.getID() != -2 && entity.getID() != -1)
        {
            Singleton<EntityManager>.Instance.registerEntity(entity);
        }
    }
    /// <summary>
    /// Frees the entity's cells on the map and updates the building-class counter for its TID.
    /// </summary>
    public void unblockAndDecrementCount(BattleMapGameEntity entity)
    {
        map.unblockFromCenter(entity);
        buildingClassesCounter.checkAndRemove(entity.getCommonModel().getTID());
    }

    /// <summary>
    /// tryDelete starts as true, so an entity that is not a building, trap or environment entity is
    /// still unblocked. The three known kinds are unblocked only when their removal succeeded.
    /// </summary>
    public void removeEntity(BattleMapGameEntity entity)
    {
        bool tryDelete = true;
        // Buildings are removed only from the defender team here; traps and environment entities
        // are also removed from EntityManager.
        if (PathFinderExtensions.isAnyBuilding(entity.getCommonModel().getTID()))
        {
            tryDelete = defenderTeam.removeBuilding((Building)entity);
        }
        else if (PathFinderExtensions.isAnyTrap(entity.getCommonModel().getTID()))
        {
            tryDelete = tryToDeleteTrap(entity as Trap);
            Singleton<EntityManager>.Instance.removeEntity(entity);
        }

        else if (PathFinderExtensions.isAnyEnvironment(entity.getCommonModel().getTID()))
        {
            tryDelete = removeEnvEntityAndDestroy((EnvironmentEntity)entity);
            Singleton<EntityManager>.Instance.removeEntity(entity);
        }
        if (tryDelete)
        {
            unblockAndDecrementCount(entity);
        }

    }

    /// <summary>
    /// When no model has the exact name, it retries with the last character dropped: for example, a
    /// failed lookup of "ArrowX" is retried as "Arrow". The name must not be empty when the first
    /// lookup fails.
    /// </summary>
    public void addProjectile(string projectileName, BattleMapGameEntity shooter, int damage, int damageRadius, Vector2 target, bool showDamageFloatingNumberOnInpact, bool criticalHit)
    {
        ProjectileModel projModel = BaseModel<ProjectileModel>.findByProperty("Name", projectileName);
        if (projModel == null)
        {
            projModel = BaseModel<ProjectileModel>.findByProperty("Name", projectileName.Remove(projectileName.Length - 1));
        }

        Projectile projectile = projectileFactory.createProjectile(projModel, shooter, damage, damageRadius, target, showDamageFloatingNumberOnInpact, criticalHit);

        _projectiles.Add(projectile);
    }

    /// <summary>
    /// Same as the name-based overload, but the caller already has the model.
    /// </summary>
    public void addProjectile(ProjectileModel projModel, BattleMapGameEntity shooter, int damage, int damageRadius, Vector2 target, bool showDamageFloatingNumberOnInpact, bool criticalHit)
    {
        Projectile projectile = projectileFactory.createProjectile(projModel, shooter, damage, damageRadius, target, showDamageFloatingNumberOnInpact, criticalHit);

        _projectiles.Add(projectile);
    }

    /// <summary>
    /// The factory builds the element from the info; it is updated and pooled by
    /// updateDamageFloatingNumbers.
    /// </summary>
    public void addFloatingElement(FloatingElementInfo DFNI)
    {
        FloatingElement floatingElem = floatingElementFactory.createDamFloatNumber(DFNI);
        damageFloatNumbers.Add(floatingElem);
    }

    /// <summary>
    /// The dead character is tracked so the game trigger system can see it and clearDeadCharacters
    /// can free it.
    /// </summary>
    public DeadCharacter createAndAddDeadCharacter(UnitModel unitModel, Team team, Point cell, Orientation or)
    {
        DeadCharacter dc = deadCharFactory.create(unitModel, team, cell, or);
        deadCharacters.Add(dc);
        return dc;
    }

    /// <summary>
    /// Takes it off the list before handing it back to the factory.
    /// </summary>
    public void removeDeadCharacter(DeadCharacter dc)
    {
        deadCharacters.Remove(dc);
        deadCharFactory.free(dc);
    }

    /// <summary>
    /// Builds an item with caravan ID 0 and does not put it into any inventory.
    /// </summary>
    public Item createItem(int id, TID tid, int level = 1)
    {
        return itemFactory.createNewItem(id, 0, tid, level);
    }

    /// <summary>
    /// Builds the item and appends it to the main player's inventory; makeSort is passed through to
    /// that call.
    /// </summary>
    public Item createItemAndAddInventory(int id, int fromCaravanID, TID tid, int level = 1, bool makeSort = true)
    {
        Item item = itemFactory.createNewItem(id, fromCaravanID, tid, level);
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().addNewItemToList(item, makeSort);
        return item;
    }

    /// <summary>
    /// Builds the item and puts it into a given inventory slot of the main player.
    /// </summary>
    public Item createItemAtPosition(int id, int pos, TID tid, int level = 1, bool makeSort = true)
    {
        Item item = itemFactory.createNewItem(id, 0, tid, level);
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().setItemAtPos(pos, item);
        return item;
    }


    /// <summary>
    /// The cell and each entity's cell are converted to the hierarchical grid before comparing.
    /// Extents come from size / 4 - 1: a query width of 8 gives 1, and a width of 2 gives 0 after
    /// the clamp. Entity extents are not clamped.
    /// </summary>
    public bool isEnvEntityAtCell(Point cell, int collW, int collH)
    {
        Point cellMap = GridExtensions.gridSpaceToGridSpace(cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
        int x3 = Mathf.Max(0, collW / 4 - 1);
        int y3 = Mathf.Max(0, collH / 4 - 1);
        for (int i = 0; i < _environmentEntities.Count; i++)
        {
            Point envCpyCell = GridExtensions.gridSpaceToGridSpace(_environmentEntities[i].cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
            int x2 = _environmentEntities[i].envModel.Width / 4 - 1;
            int y2 = _environmentEntities[i].envModel.Height / 4 - 1;

            if (TileUtils.cellGroupInCellGroupEqual(cellMap.x, cellMap.y, x3, y3, envCpyCell.x, envCpyCell.y, x2, y2))
            {
                return true;
            }
        }
        return false;
    }

    public bool isBuildingAtCell(Point cell)
    {
        return getBuildingAtCell(cell) != null;
    }

    /// <summary>
    /// Returns the first defender building, in list order, whose footprint contains the cell. The
    /// footprint extent is Width - 1 and Height - 1 from the building cell, so a width of 3 covers
    /// the building cell plus 2 more.
    /// </summary>
    public Building getBuildingAtCell(Point cell)
    {

        IList<Building> buildings = defenderTeam.getBuildings();
        if (buildings == null)
            return null;

        for (int i = 0; i < buildings.Count; i++)
        {
            if (TileUtils.cellInCellGroupEqual(cell.x, cell.y, buildings[i].cell.x, buildings[i].cell.y, buildings[i].buildingModel.Width - 1, buildings[i].buildingModel.Height - 1))
            {
                return buildings[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The same test with an area of width by height cells, using extents width - 1 and height - 1
    /// on both sides.
    /// </summary>
    public bool isBuildingAtCells(Point cell, int width, int height)
    {
        IList<Building> buildings = defenderTeam.getBuildings();

        if (buildings == null)
            return false;


        for (int i = 0; i < buildings.Count; i++)
        {
            if (TileUtils.cellGroupInCellGroupEqual(cell.x, cell.y, width - 1, height - 1, buildings[i].cell.x, buildings[i].cell.y, buildings[i].buildingModel.Width - 1, buildings[i].buildingModel.Height - 1))
            {
                return true;
            }
        }

        return false;
    }

    public int calculateLevelXP()
    {
        IList<Building> buildings = defenderTeam.getBuildings();
        int result = 0;
        if (buildings != null)
        {


        }
        IList<Unit> units = defenderTeam.getUnits();
        if (units != null)
        {

        }
        return result;
    }

    public bool isUnitAtPos(Vector2 worldPos)
    {
        return getUnitAtPos(worldPos) != null;
    }

    /// <summary>
    /// Compares squared distances to avoid a square root. With a bounding radius of 1, a hit needs
    /// a squared distance below 1.1, roughly 1.049 units. Only defender units are searched.
    /// </summary>
    public Unit getUnitAtPos(Vector2 worldPos)
    {
        IList<Unit> units = defenderTeam.getUnits();
        if (units == null)
            return null;

        for (int i = 0; i < units.Count; i++)
        {
            if (Vector2Utils.distanceSq(units[i].getCenter(), worldPos) < units[i].getBoundingRadius() * units[i].getBoundingRadius() + 0.1f)
            {
                return units[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Looks for an exact cell match among defender units only.
    /// </summary>
    public bool isUnitAtCell(Point cell)
    {
        IList<Unit> units = defenderTeam.getUnits();
        if (units == null)
            return false;

        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].cell == cell)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every new environment entity ends up in _environmentEntities. What it does to the map
    /// depends on its model.
    /// </summary>
    public EnvironmentEntity addEnvEntity(EntityProcessor.EntityState entityState, EnvironmentModel envModel, Point cell, int intID)
    {
        TID TID = envModel.TID;
        EnvironmentEntity envEntity = envFactory.createEnvEntity(envModel, cell, this, intID, entityState);


        // An extra spawn-protection entity adds its hierarchical-grid cell to both the spawn
        // protection area and the map, and its GameObject is hidden.
        if (TID == TID.TID_ENV_EXTRA_PROTECTION_SPAWN_AREA)
        {
            Point cellMapGrid = GridExtensions.gridSpaceToGridSpace(cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
            spawnProtectionArea.addPermanentProtection(cellMapGrid);
            map.addExtraProtectionSpawnArea(cellMapGrid);
            envEntity.gameObject.SetActive(false);
        }
        else  if (!envModel.Passable && !envModel.DynamicBlocking)
        {
            map.blockFromCenter(envEntity, false);
        }

        _environmentEntities.Add(envEntity);

        return envEntity;
    }

    /// <summary>
    /// The factory applies the new state first, so the blocking below reads the entity's updated
    /// areas.
    /// </summary>
    public void changeEntityState(EntityProcessor.EntityState newState, EnvironmentEntity envEntity)
    {
        envFactory.changeEntityState(envEntity, newState);

        if (envEntity.envModel.DynamicBlocking)
        {
            blockForestEnvEntity(envEntity);
        }

    }

    /// <summary>
    /// First clears the whole footprint to TID_NONE, then tags it with the entity's TID. Each of
    /// the four area indices, 0 to 3 cast to EnvEntityArea, that still needs blocking is then
    /// marked TID_BLOCKED over the cells returned by getBlockArea.
    /// </summary>
    public void blockForestEnvEntity(EnvironmentEntity envEntity)
    {
        Point cell;
        cell = new Point();
        Point cellsCollWH;
        cellsCollWH = new Point();
        int maxTile = 4;

        map.blockOrUnblockEnvEntity(envEntity.cell, envEntity.cellsCollW, envEntity.cellsCollH, TID.TID_NONE, TID.TID_NONE, true);
        map.blockOrUnblockEnvEntity(envEntity.cell, envEntity.cellsCollW, envEntity.cellsCollH, envEntity.envModel.TID, envEntity.envModel.TID, false);
        for (int i = 0; i < maxTile; i++)
        {

            EnvironmentEntity.EnvEntityArea EEA = (EnvironmentEntity.EnvEntityArea)i;
            bool needToBlock = envEntity.needToBlockArea(EEA);
            if (needToBlock)
            {
                envEntity.getBlockArea(EEA, ref cell, ref cellsCollWH);
                map.blockOrUnblockEnvEntity(cell, cellsCollWH.x, cellsCollWH.y, envEntity.envModel.TID, TID.TID_BLOCKED, true);
            }
        }
    }




    /// <summary>
    /// Removes the first defender building whose footprint contains the cell. It unblocks the map
    /// and empties a DefenseArmy before taking it out of the team. It does not touch
    /// buildingClassesCounter or EntityManager.
    /// </summary>
    public bool tryToDeleteBuilding(Point cell)
    {

        IList<Building> buildings = defenderTeam.getBuildings();
        if (buildings == null)
            return false;

        for (int i = 0; i < buildings.Count; i++)
        {
            Point cpCell = GridExtensions.gridSpaceToGridSpace(buildings[i].cell, Constants.BATTLE_MAP_GRID_SPACE, Constants.BATTLE_MAP_HRCHY_GRID_SPACE);
            if (TileUtils.cellInCellGroupEqual(cell.x, cell.y, buildings[i].cell.x, buildings[i].cell.y, buildings[i].buildingModel.Width - 1, buildings[i].buildingModel.Height - 1))
            {
                map.unblockFromCenter(buildings[i]);
                if (buildings[i] is DefenseArmy)
                {
                    DefenseArmy DEFARMY = (DefenseArmy)buildings[i];
                    DEFARMY.clear();
                }
                defenderTeam.removeBuilding(buildings[i]);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks defender units from last to first and skips any more than 3 cells away on either axis.
    /// For example, a unit at (10,10) and a cell at (12,13) give d = (-2,-3), which is in range.
    /// The first in-range unit tied to a DefenseArmy is removed from its camp and from the team by
    /// index.
    /// </summary>
    public bool tryToDeleteUnit(Point cell)
    {
        IList<Unit> defUnits = defenderTeam.getUnits();
        int numDefUnits = defUnits.Count;


        while (numDefUnits-- > 0)
        {
            Point d = defUnits[numDefUnits].cell - cell;
            //Esto esta puesto a mano para solo trabajar con armyCamp
            if (Mathf.Abs(d.x) > 3 || Mathf.Abs(d.y) > 3)
                continue;

            Unit unit = defUnits[numDefUnits];
            Building building = unit.getBuildingAssociated();
            if (building is DefenseArmy)
            {
                DefenseArmy armyCamp = (DefenseArmy)building;
                armyCamp.removeUnit(unit);
                defenderTeam.removeUnitAtIndx(numDefUnits);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the footprint to TID_NONE and destroys the GameObject. It returns whether the entity
    /// was in the list.
    /// </summary>
    public bool tryToDeleteEnvEntity(EnvironmentEntity entity)
    {
        map.blockOrUnblockEnvEntity(entity.cell, entity.cellsCollW, entity.cellsCollH, TID.TID_NONE, TID.TID_NONE, true);
        Destroy(entity.gameObject);
        return _environmentEntities.Remove(entity);
    }
    /// <summary>
    /// Runs the trap's destroy logic and destroys its GameObject even if the trap was not in the
    /// list. The return value only reports whether the list held it.
    /// </summary>
    public bool tryToDeleteTrap(Trap entity)
    {
        entity.destroy();

        Destroy(entity.gameObject);
        return traps.Remove(entity);
    }
    /// <summary>
    /// The GameObject is destroyed only when the entity was found in the list. Unblocking is left
    /// to the caller, which removeEntity does afterwards through unblockAndDecrementCount.
    /// </summary>
    private bool removeEnvEntityAndDestroy(EnvironmentEntity entity)
    {
        bool isDeleted = false;
        isDeleted = getEnvEntities().Remove(entity);
        if (isDeleted)
            Destroy(entity.gameObject);
        return isDeleted;
    }
    /// <summary>
    /// Builds a unit at a cell without registering it or adding it to the team, and places its
    /// transform from the cell in battle-map grid space.
    /// </summary>
    public Unit createUnit(UnitModel unitModel, Team team, Point cell, int ID)
    {
        var unit = unitFactory.createUnit(unitModel, team, ID);
        unit.cell = cell;
        unit.updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);

        return unit;
    }

    /// <summary>
    /// Builds an entity in the Middle state without listing it or blocking the map; addEnvEntity
    /// does both.
    /// </summary>
    public EnvironmentEntity createEnvEntity(EnvironmentModel envModel, Point cell, int ID)
    {
        EnvironmentEntity envEntity = envFactory.createEnvEntity(envModel, cell, this, ID, EntityProcessor.EntityState.Middle);
        return envEntity;
    }

    /// <summary>
    /// The nav grid takes row first: the start row and column, then the target row and column, then
    /// height and width, with the avoided TID as an int.
    /// </summary>
    public bool canMoveToCell(Point targetCell, int cy, int cx, int height, int width, TID tidImAvoiding)
    {
        return map.navGrid.canMoveToTargetCell(cy, cx, targetCell.y, targetCell.x, height, width, (int)tidImAvoiding, false);
    }

    public PathManager getPathManager()
    {
        return pathManager;
    }

    /// <summary>
    /// A single potential collider is returned without any footprint test. With several, the first
    /// whose footprint contains the target cell wins, and each one checked is logged.
    /// </summary>
    public Unit findUnitsAtPos(Point targetCell, Unit owner)
    {
        Vector2 worldPos = GridExtensions.gridSpaceToWorldSpace(targetCell, Constants.BATTLE_MAP_GRID_SPACE);
        IList<Unit> unitsColliders = getUnitPotentialColliders(worldPos, owner);

        int numUnitsPotentialCollidersLeft = unitsColliders.Count;

        if (numUnitsPotentialCollidersLeft == 1)
        {
            return unitsColliders[0];
        }

        for (int i = 0; i < numUnitsPotentialCollidersLeft; i++)
        {

            int width = unitsColliders[i].cellsCollW;
            int height = unitsColliders[i].cellsCollH;
            Debug.Log("cx " + unitsColliders[i].cell.x + "  cy " + unitsColliders[i].cell.y + " widh " + width + "  height " + height);

            // Unlike the building checks, the width and height are passed here without subtracting
            // 1.
            if (TileUtils.cellInCellGroupEqual(targetCell.x, targetCell.y, unitsColliders[i].cell.x, unitsColliders[i].cell.y, width, height))
            {
                return unitsColliders[i];
            }
        }

        return null;
    }

    public IList<Unit> getUnitPotentialColliders(Vector2 worldPos, Unit owner)
    {
        return spatialGrid.getUnitColliders(worldPos, owner);
    }

    /// <summary>
    /// A linear scan of the defender buildings that returns null when no ID matches.
    /// </summary>
    public Building getBuidingByID(int id)
    {
        IList<Building> buildings = defenderTeam.getBuildings();
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].getID() == id)
            {
                return buildings[i];
            }
        }
        return null;
    }

    public IList<Building> getAllBuidings()
    {
        return defenderTeam.getBuildings();
    }

    /// <summary>
    /// Builds a new list on every call, with half the building count as the starting capacity.
    /// </summary>
    public List<Building> getAllBuidingsByType(TID tid)
    {
        IList<Building> buildings = defenderTeam.getBuildings();
        var result = new List<Building>(buildings.Count / 2);
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].buildingModel.TID == tid)
            {
                result.Add(buildings[i]);
            }
        }
        return result;
    }
    /// <summary>
    /// Each match is cast to T, so a building of that TID that is not a T throws
    /// InvalidCastException.
    /// </summary>
    public List<T> getAllBuidingsByType<T>(TID tid) where T : Building
    {
        IList<Building> buildings = defenderTeam.getBuildings();

        var result = new List<T>(buildings.Count / 2);
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].buildingModel.TID == tid)
            {
                result.Add((T)buildings[i]);
            }
        }
        return result;
    }
    /// <summary>
    /// With equal true it returns buildings of that TID; with equal false it returns every other
    /// building.
    /// </summary>
    public IList<Building> getAllBuidingsByType(TID tid, bool equal)
    {
        IList<Building> buildings = defenderTeam.getBuildings();

        IList<Building> result = new List<Building>(buildings.Count / 2);

        for (int i = 0; i < buildings.Count; i++)
        {
            if ((equal && buildings[i].buildingModel.TID == tid) || (!equal && buildings[i].buildingModel.TID != tid))
            {
                result.Add(buildings[i]);
            }
        }
        return result;
    }

    public UnitFactory getUnitFactory()
    {
        return unitFactory;
    }

    public ComplementFactory getComplementFactory()
    {
        return complementFactory;
    }

    public SpatialHashGrid getSpatialHashGrid()
    {
        return spatialGrid;
    }

    public int getNumBuildingsDefenders()
    {
        return defenderTeam.getNumBuildings();
    }

    public bool isOnlyOneBuildingRemaining()
    {
        return defenderTeam.getNumBuildings() == 1;
    }

    /// <summary>
    /// Only the army-camp group exists, so any other TID throws KeyNotFoundException.
    /// </summary>
    public BuildingGroup getBuildingGroup(TID TID)
    {
        return buildingGroups[TID];
    }

    public Building getBuildingCanHoldUnit(TID buildingGroupTID, int hs)
    {
        return buildingGroups[buildingGroupTID].getBuildingCanHoldHS(hs);
    }

    public Team getDefenderTeam()
    {
        return defenderTeam;
    }

    public Team getAttackerTeam()
    {
        return attackerTeam;
    }

    /// <summary>
    /// Creates the tactical position system on first use, so callers never get null back.
    /// </summary>
    public TacticalPositionSystem getTPS()
    {
        if (TPSystem == null)
        {
            initTPS();
        }
        return TPSystem;
    }

    /// <summary>
    /// Must run before battle Updates, because it sets sceneMode, which Update uses to branch. A
    /// BattleManager is created for attack, scout and replay scenes only.
    /// </summary>
    public void onGameOpen()
    {
		sceneMode = Singleton<SceneManager>.instance.getCurScene().getOpenMode();
        // Battle-map limits for path finding are used only in attack and replay.
        pathManager.setUseBattleMapLimits(Singleton<SceneManager>.instance.isAttackOrReplay());

        if (Singleton<SceneManager>.instance.isAttack() || Singleton<SceneManager>.instance.isScout() || Singleton<SceneManager>.instance.isReplay())
        {
            attackManager = new BattleManager(this);
        }
        defenderTeam.onGameOpen();
        attackerTeam.onGameOpen();
    }

    /// <summary>
    /// Resets the whole map for reuse. It disables Update, resets the spawn debug counter, closes
    /// both teams, and empties every list, factory, grid and manager. The attack manager is also
    /// closed and dropped.
    /// </summary>
    public void onGameClose()
    {
        enabled = false;
        unitsDebugCounter = 0;
        defenderTeam.onGameClose();
        attackerTeam.onGameClose();
        wallDestroyedSys.clear();
        clearProjectiles();
        clearOtherGameObjects();
        clearEnvEntities();
        clearSpells();
        effectManager.clearEffects();
        clearTraps();
        clearDeadCharacters();

        buildingClassesCounter.clear();
        //clean SpawnProtectionArea its for the recycle process 
        spawnProtectionArea.clear();

        buildingFactory.clear();

        if (attackManager != null)
        {
            attackManager.onGameClose();
            attackManager = null;
        }
        map.onGameClose();
        foreach (BuildingGroup buildingGroup in buildingGroups.Values)
        {

            buildingGroup.clear();
        }
        pathManager.clear();
        spatialGrid.clear();
        Singleton<EntityManager>.Instance.clear();
        unitFactory.clear();
        if (battleMapEditor != null)
        {
            battleMapEditor.clear();
        }
        // AdminID is cleared, so the IDs handed out by addEntity start again on the next game.
        AdminID.clear();


        // The batch updater is cleared last.
        battleBatchUpdate.clear();
    }

    /// <summary>
    /// Runs each spell's own destroy logic, destroys the spell's GameObject, then clears the list
    /// and the Spell class's shared state.
    /// </summary>
    public void clearSpells()
    {
        int i = spells.Count;
        while (i-- > 0)
        {
            spells[i].destroy();
            UnityEngine.Object.Destroy(spells[i].gameObject);
        }
        spells.Clear();
        Spell.clearShared();
    }

    /// <summary>
    /// Null entries are skipped, but the list is still cleared completely.
    /// </summary>
    public void clearTraps()
    {
        for (int i = 0; i < traps.Count; i++)
        {
            if (traps[i] != null)
            {
                traps[i].destroy();
                UnityEngine.Object.Destroy(traps[i].gameObject);
            }
        }
        traps.Clear();
    }

    /// <summary>
    /// Dead characters go back to their factory instead of being destroyed; null entries are
    /// skipped.
    /// </summary>
    public void clearDeadCharacters()
    {
        for (int i = 0; i < deadCharacters.Count; i++)
        {
            if (deadCharacters[i] != null)
            {
                deadCharFactory.free(deadCharacters[i]);
            }
        }
        deadCharacters.Clear();
    }

	/// <summary>
	/// Projectiles still alive at close are destroyed outright instead of being returned to
	/// projectileFactory.
	/// </summary>
	void clearProjectiles()
	{
		for (int i = 0; i < _projectiles.Count; i++)
		{
			_projectiles[i].destroy();
			UnityEngine.Object.Destroy(_projectiles[i].gameObject);
		}
		_projectiles.Clear();
	}

	void clearOtherGameObjects()
	{
		int i = others.Count;
		while (i-- > 0)
		{
			UnityEngine.Object.Destroy(others[i]);
		}
		others.Clear();
	}

    /// <summary>
    /// Environment GameObjects are returned to the pool keyed by their model name, unlike
    /// tryToDeleteEnvEntity, which destroys them.
    /// </summary>
    void clearEnvEntities()
    {
        for (int i = 0; i < _environmentEntities.Count; i++)
        {
            PoolSystem.free(_environmentEntities[i].envModel.Name, _environmentEntities[i].gameObject);
        }
        _environmentEntities.Clear();
    }

    public ProjectileFactory getProjectileFactory()
    {
        return projectileFactory;
    }

    public WallDestroyedSystem getWallDestroyedSys()
    {
        return wallDestroyedSys;
    }

    /// <summary>
    /// Rebuilds the protection grid from this map, then its sprite renderers, in that order.
    /// </summary>
    public void recreateSpawnProtectionArea()
    {
        spawnProtectionArea.recreateGrid(this);
        spawnProtectionArea.recreateSpriteRenderers();
    }

    public IList<EnvironmentEntity> getEnvEntities()
    {
        return _environmentEntities;
    }
    public IList<Trap> getAllTraps()
    {
        return traps;
    }
    public IList<DeadCharacter> getDeadCharacters()
    {
        return deadCharacters;
    }
    public BattleManager getAttackManager()
    {
        return attackManager;
    }

    /// <summary>
    /// The spawner does its work when it is constructed; the instance is not kept.
    /// </summary>
    public void generateEnvEntities(int num)
    {
        new EnvironmentSpawner(this, num);
    }

    public SpawnProtectionArea getSpawnProcArea()
    {
        return spawnProtectionArea;
    }

    public IList<Spell> getSpells()
    {
        return spells;
    }

    public IList<Projectile> getProjectiles()
    {
        return _projectiles;
    }


    #region ITMemoryStream implementation

    /// <summary>
    /// Stream layout: the count of attacker units that are not spawning, then their states; the
    /// same for defender units; then every defense building's state with no count; then the
    /// projectile count and the states of projectiles that have not impacted. AssertState reads in
    /// this order, so the two methods must change together.
    /// </summary>
    public void SaveState(TMemoryStream memStream)
    {

        //write the units of the attacker team and then, write the units of the defender
        IList<Unit> units = Singleton<BattleMap>.Instance.getAttackerTeam().getUnits();
        // The count is written before the entries, so units are counted in a first pass. For
        // example, 5 units with 2 still spawning write 3, then three unit states.
        int count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                count++;
            }
        }


        memStream.WriteInt(count);

        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                units[i].SaveState(memStream);
            }
        }

        units = Singleton<BattleMap>.Instance.getDefenderTeam().getUnits();
        count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                count++;
            }
        }

        memStream.WriteInt(count);
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                units[i].SaveState(memStream);
                count++;
            }
        }

        // No count is written for defense buildings, so the reader must already know how many
        // there are.
        IList<DefenseBuilding> defBuildings = Singleton<BattleMap>.Instance.getDefenderTeam().getDefBuildings();

        if (defBuildings != null)
        {
            for (int i = 0; i < defBuildings.Count; i++)
            {
                defBuildings[i].SaveState(memStream);
            }
        }
        IList<Projectile> projectile = Singleton<BattleMap>.Instance.getProjectiles();
        memStream.WriteInt(projectile.Count);
        for (int i = 0; i < projectile.Count; i++)
        {
            if (!projectile[i].bImpacted)
            {
                projectile[i].SaveState(memStream);
            }
        }
    }

    /// <summary>
    /// Battle state is only saved and asserted through this interface; restoring it is not
    /// supported.
    /// </summary>
    public void RestoreState(TMemoryStream memStream)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Checks the live state against the stream in the same order as SaveState. Each count goes
    /// through LogAssertValue with a label, and each unit, defense building and unimpacted
    /// projectile asserts its own state.
    /// </summary>
    public void AssertState(TMemoryStream memStream)
    {
        IList<Unit> units = Singleton<BattleMap>.Instance.getAttackerTeam().getUnits();
        int count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                count++;
            }
        }
        memStream.LogAssertValue(count, "MediaReplay::AttackUnits.Count", MediaReplay.sb);
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                units[i].AssertState(memStream);
                count++;
            }
        }

        units = Singleton<BattleMap>.Instance.getDefenderTeam().getUnits();
        count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                count++;
            }
        }

        memStream.LogAssertValue(count, "MediaReplay::DefUnits.Count", MediaReplay.sb);
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].isSpawning())
            {
                units[i].AssertState(memStream);
                count++;
            }
        }

        IList<DefenseBuilding> defBuildings = Singleton<BattleMap>.Instance.getDefenderTeam().getDefBuildings();

        if (defBuildings != null)
        {
            for (int i = 0; i < defBuildings.Count; i++)
            {
                defBuildings[i].AssertState(memStream);
            }
        }
        IList<Projectile> projectile = Singleton<BattleMap>.Instance.getProjectiles();
        memStream.LogAssertValue(projectile.Count, "MediaReplay::projectiles.Count", MediaReplay.sb);
        for (int i = 0; i < projectile.Count; i++)
        {
            if (!projectile[i].bImpacted)
            {
                projectile[i].AssertState(memStream);
            }
        }
    }

    #endregion
    /// <summary>
    /// Set only on cached village loads in updateBattleMapSprites, so it stays null until such a
    /// load has happened.
    /// </summary>
    public BigMapSectorRulesModel getSectorRuleModel()
    {
        return sectorRuleModel;
    }

    public BattleMapRefresh getBattleMapRefresh()
    {
        return battleMapRefresh;
    }
}
