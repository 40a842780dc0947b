/*
 * Builds the environment objects of the battle map: forests, trees, stones, resource rocks, water
 * and spawn-protection areas. Each object is taken from a pool keyed by model name, or made from
 * one of three loaded prefabs. The constructor loads the prefabs and registers a pool for every
 * environment row, with `creating` set during that step. createEnvEntity parents and initialises
 * the entity and its controller, sets its state, then sends it down the forest (four area sprites)
 * or single-sprite path. It also strips the GUI of interactive models outside villages and adds
 * ground when the model asks for it. changeEntityState and updateForestSprite redo the sprite work
 * on an existing entity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EnvironmentFactory
{
	/// <summary>
	/// Container transform handed to every pool and used as the parent of every object this factory
	/// hands out.
	/// </summary>
	private Transform envPool;

	private GameObject envGUIPrefabRef;
	private GameObject envWaterRefPreb;
	private GameObject envTreeRefPreb;
	private GameObject envForestRefPreb;
	/// <summary>
	/// True only while fillThePool runs. It makes createEnvEntity instantiate prefabs instead of
	/// drawing from pools, and makes attachEnvGUI use deferred Destroy and skip HUD registration.
	/// </summary>
	private bool creating;

	/// <summary>
	/// The prefabs must be loaded before fillThePool, because any entity built during filling
	/// instantiates them.
	/// </summary>
	public EnvironmentFactory(Transform container)
	{
		envPool = container;

        envTreeRefPreb = Resources.Load<GameObject>("items/environment/environment/TreePrefab");
        envWaterRefPreb = Resources.Load<GameObject>("items/environment/environment/WaterPrefab");
        envForestRefPreb = Resources.Load<GameObject>("items/environment/environment/ForestPrefab");
        
		fillThePool();
	}

    private void fillThePool()
    {
        IList<EnvironmentModel> envInfoCollection = EnvironmentModel.getAllExcelRows();
        creating = true;
        for (int i = 0; i < envInfoCollection.Count; i++)
        {
            // Registers a pool under the model's Name, the same key that createEnvEntity checks
            // and that PoolSystem.free uses.
            PoolSystem.initPrefabPool(envInfoCollection[i].Name, null, envPool, 0, 30);
            for (int j = 0; j < 0; j++)
            {
                EnvironmentEntity envEntity = createEnvEntity(envInfoCollection[i], new Point(0, 0), 
                    Singleton<BattleMap>.Instance, 0, EntityProcessor.EntityState.Middle);
                PoolSystem.free(envInfoCollection[i].Name, envEntity.gameObject);
            }
        }
        creating = false;
    }

    public EnvironmentEntity createEnvEntity(EnvironmentModel model, Point cell, BattleMap world, int ID, EntityProcessor.EntityState eState)
    {
        GameObject structGameObj = null;
        // The pool is used only outside filling and only when it has a free object for this name;
        // otherwise a fresh copy of the prefab for the TID group is made.
        if (creating || !PoolSystem.hasAvaliableObjects(model.Name))
        {
            // The three forest TIDs use the forest prefab, whose Trees child holds the per-area
            // sprites. Trees, stones and resource rocks share the tree prefab. Water and the
            // extra-protection spawn area share the water prefab.
            switch (model.TID)
            {
                case TID.TID_ENV_FOREST_1:
                case TID.TID_ENV_FOREST_2:
                case TID.TID_ENV_FOREST_3:
                    structGameObj = GameObject.Instantiate(envForestRefPreb);
                    break;
                case TID.TID_ENV_TREE_BIG:
                case TID.TID_ENV_TREE_SMALL_1:
                case TID.TID_ENV_TREE_SMALL_2:
                case TID.TID_ENV_STONE_BIG_1:
                case TID.TID_ENV_STONE_BIG_2:
                case TID.TID_ENV_STONE_SMALL_1:
                case TID.TID_ENV_GOLD_ROCK:
                case TID.TID_ENV_FOOD_ROCK:
                case TID.TID_ENV_GOLDFOOD_ROCK:
                    structGameObj = GameObject.Instantiate(envTreeRefPreb);
        			break;
                case TID.TID_ENV_WATER:
                case TID.TID_ENV_EXTRA_PROTECTION_SPAWN_AREA:
                    structGameObj = GameObject.Instantiate(envWaterRefPreb);
                    break;
            }
        }
        else
            structGameObj = PoolSystem.newObject(model.Name);

        // Pooled and fresh objects both end up under envPool and named after the model, which
        // keeps the object name equal to its pool key.
        structGameObj.transform.SetParent(envPool);
		structGameObj.name = model.Name;

        EnvironmentEntity envEntity = structGameObj.GetComponent<EnvironmentEntity>();
        // init must run before setEntityState and setSprite, since both read values that init
        // gives the entity, such as envModel and cell.
        envEntity.init(world, model, null, cell, ID);
        if (envEntity.getController() != null)
            envEntity.getController().init();
        
        // The state is set before setSprite because dynamic-sprite models build their frame name
        // from the state.
        envEntity.setEntityState(eState);
        bool isVillage = Singleton<SceneManager>.Instance.isVillage();

        setSprite(structGameObj, envEntity, cell);
        // Interactive models keep their EntityGUI child only in a village scene; anywhere else it
        // is removed at once.
        if (model.Interactuable)
        {
            if (!isVillage)
                destroyEnvGUI(structGameObj);
        }

		// Ground is added after the sprite setup, and only for models flagged HasGround.
		if (model.HasGround)
			createGround(envEntity);
        return envEntity;
    }

    /// <summary>
    /// Sets the new state and then reruns the full sprite setup at the entity's current cell. For a
    /// dynamic-sprite model with ExportName "rock" moving to state Middle, the frame becomes
    /// "rock_middle".
    /// </summary>
    public void changeEntityState(EnvironmentEntity envEntity, EntityProcessor.EntityState newState)
    {
        envEntity.setEntityState(newState);
        setSprite(envEntity.gameObject, envEntity, envEntity.cell);
    }

    /// <summary>
    /// Forest TIDs 1 to 3 go to the four-area sprite path; every other TID uses the single "Sprite"
    /// child.
    /// </summary>
    private void setSprite(GameObject obsStructureGObj, EnvironmentEntity envEntity, Point cell)
    {
        EnvironmentModel envModel = envEntity.envModel;
        if (envModel.TID == TID.TID_ENV_FOREST_1 || envModel.TID == TID.TID_ENV_FOREST_2 || envModel.TID == TID.TID_ENV_FOREST_3)
            setForestSprite(obsStructureGObj, envEntity, cell);
        else
            setOtherSprite(obsStructureGObj, envEntity, cell);
    }

    /// <summary>
    /// Chooses the volcano or normal export name from the sector rule of the battle-map player's
    /// map cell. It loads one frame from the atlas of ExportNameBase and applies that frame to each
    /// area child of Trees.
    /// </summary>
    private void setForestSprite(GameObject obsStructureGObj, EnvironmentEntity envEntity, Point cell)
    {
        EnvironmentModel envModel = envEntity.envModel;
        BigMapSectorRulesModel sectorRules = BigMapSectorRulesModel.getSectorRuleModel(Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell());
        bool isVolcano = sectorRules.IsVolcano;
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(envModel.ExportNameBase);
        Sprite frame = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(isVolcano ? envModel.VolcanoExportName : envModel.ExportName, spriteInfo.fileName);
        
        Point cellOut = new Point();
        Point sizeOut = new Point();
        
        int nSprites = 4;
        Transform treesTransform = envEntity.transform.Search("Trees");
        // The post-decrement visits area indices 3, 2, 1, 0 in that order. Each index maps to the
        // child named after the enum value plus "Sprite", and areas with no such child are
        // skipped.
        while(nSprites-- > 0)
        {
            EnvironmentEntity.EnvEntityArea type = (EnvironmentEntity.EnvEntityArea)nSprites;
            bool blocked = envEntity.needToBlockArea(type);
            string spriteName = type.ToString() + "Sprite";
            Transform spriteTransform = treesTransform.FindChild(spriteName);
            if(spriteTransform != null)
            {
                SpriteRenderer spriteRenderer = spriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
                // The assignment turns the renderer on exactly when the area must block, and the
                // branch then tests that same value. Only blocked areas get the model colour and a
                // sorting order taken from their block-area cell; unblocked areas stay hidden.
                if(spriteRenderer.enabled = blocked)
                {
                    envEntity.getBlockArea(type, ref cellOut, ref sizeOut);
                    spriteRenderer.color = new Color(envModel.Red, envModel.Green, envModel.Blue, envModel.Alpha);
                    spriteRenderer.sortingOrder = TileUtils.calculateLayerSortingOrder(cellOut, 160);
                }
                // Every area child that is found gets the frame and an initialised
                // BuildingGraphic, whether or not it is visible.
                spriteRenderer.sprite = frame;
                attachAndInitBuildingGraphic(envEntity, spriteTransform.gameObject);
            }
        }
    }

    /// <summary>
    /// Collects the renderers of the area children in index order 3 to 0 and skips missing
    /// children, so the list can hold fewer than four entries.
    /// </summary>
    private IList<SpriteRenderer> getSpriteRenderers(EnvironmentEntity envEntity)
    {
        int nSprites = 4;
        Transform treesTransform = envEntity.transform.Search("Trees");
        IList<SpriteRenderer> result = new List<SpriteRenderer>(nSprites);
        while(nSprites-- > 0)
        {
            EnvironmentEntity.EnvEntityArea type = (EnvironmentEntity.EnvEntityArea)nSprites;
            string spriteName = type.ToString() + "Sprite";
            Transform spriteTransform = treesTransform.FindChild(spriteName);
            if(spriteTransform != null)
                result.Add(spriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer);
        }

        return result;
    }

    /// <summary>
    /// Swaps only the frame (volcano or normal) on the forest area children. It leaves enabled
    /// state, colour and sorting order as they were, and does nothing for non-forest entities.
    /// </summary>
    public void updateForestSprite(EnvironmentEntity envEntity)
    {
        EnvironmentModel envModel = envEntity.envModel;
        if (envModel.TID == TID.TID_ENV_FOREST_1 || envModel.TID == TID.TID_ENV_FOREST_2 || envModel.TID == TID.TID_ENV_FOREST_3)
        {
            BigMapSectorRulesModel sectorRules = BigMapSectorRulesModel.getSectorRuleModel(Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getMapCell());
            bool isVolcano = sectorRules.IsVolcano;
            SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(envModel.ExportNameBase);
            Sprite frame = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(isVolcano ? envModel.VolcanoExportName : envModel.ExportName, spriteInfo.fileName);
            
            int nSprites = 4;
            Transform treesTransform = envEntity.transform.Search("Trees");
            while(nSprites-- > 0)
            {
                EnvironmentEntity.EnvEntityArea type = (EnvironmentEntity.EnvEntityArea)nSprites;
                bool blocked = envEntity.needToBlockArea(type);
                string spriteName = type.ToString() + "Sprite";
                Transform spriteTransform = treesTransform.FindChild(spriteName);
                if(spriteTransform != null)
                {
                    SpriteRenderer spriteRenderer = spriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
                    spriteRenderer.sprite = frame;
                }
            }
        }
    }

    /// <summary>
    /// Places the "Sprite" child at the entity centre, lowered by a quarter of the sprite's height.
    /// For example, a sprite 2 units tall sits 0.5 below the centre. The sprite must already be
    /// assigned, because its bounds are read here.
    /// </summary>
    private void setSpritePosition(EnvironmentEntity envEntity)
    {
        SpriteRenderer spRenderer = envEntity.transform.Search<SpriteRenderer>("Sprite");
        Point bsize = new Point(envEntity.envModel.EnvWidth, envEntity.envModel.EnvHeight);

        int offsetX = envEntity.width / 2 - bsize.x / 2;
        int offsetY = envEntity.height / 2 - bsize.y / 2;
        Point offset = new Point(offsetX, offsetY);

        Point _cell = envEntity.cell + offset;
        _cell += new Point(envEntity.envModel.EnvWidth - 1, 0);

        float buildingHeight = spRenderer.sprite.bounds.size.y;
        
        CSTransform.setPosition(spRenderer.transform, envEntity.getCenter() - new Vector2(0, buildingHeight) / 4);
    }

    /// <summary>
    /// Handles every non-forest model through the single "Sprite" child, which is first made
    /// visible along with all its children.
    /// </summary>
    private void setOtherSprite(GameObject obsStructureGObj, EnvironmentEntity envEntity, Point cell)
    {
        EnvironmentModel envModel = envEntity.envModel;
        Transform spriteTransf = obsStructureGObj.transform.FindChild("Sprite");
        SwapVisibilityHelper.setVisibleRecursive(spriteTransf, true);

        string spriteName = null;
        // Dynamic sprites append the lowercased entity state to ExportName, joined by an
        // underscore; static ones use ExportName alone.
        if (envEntity.envModel.DynamicSprite) 
        {
            string state = envEntity.entityState.ToString().ToLower();
            spriteName = envModel.ExportName + "_" + state;
        }
        else
            spriteName = envModel.ExportName;
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(envModel.ExportNameBase);
        Sprite envFrame = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(spriteName, spriteInfo.fileName);

        SpriteRenderer envSprite = spriteTransf.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        envSprite.sprite = envFrame;
        envSprite.color = new Color(envModel.Red, envModel.Green, envModel.Blue, envModel.Alpha);
        // The sorting order comes from the placement cell, so the renderer's depth tracks the
        // entity's position on the grid.
        envSprite.sortingOrder = TileUtils.calculateLayerSortingOrder(cell, 160);

        // Water and protection areas are placed at the grid-to-world position of the cell, shifted
        // 0.4125 along x, on the BuildingGround layer. Everything else is centred by
        // setSpritePosition on the Items layer, after the sprite has been assigned.
        if(envEntity.envModel.TID == TID.TID_ENV_WATER || envEntity.envModel.TID == TID.TID_ENV_EXTRA_PROTECTION_SPAWN_AREA)
        {
            Vector2 spritePosition = GridExtensions.gridSpaceToWorldSpace(cell, Constants.BATTLE_MAP_GRID_SPACE) + new Vector2(0.4125f, 0.0f);
            CSTransform.setPosition(spriteTransf, spritePosition);
            envSprite.sortingLayerName = "BuildingGround";
        }
        else
        {
            setSpritePosition(envEntity);
            envSprite.sortingLayerName = "Items";
        }

        // Only interactive models get a BuildingGraphic initialised on their sprite.
        if(envModel.Interactuable)
            attachAndInitBuildingGraphic(envEntity, spriteTransf.gameObject);
    }

    /// <summary>
    /// Leaves the object with an empty Trees child, either by clearing the children of an existing
    /// one or by creating a new one.
    /// </summary>
    private void resetTrees(GameObject gameObj)
    {
        Transform treesTransf = gameObj.transform.Search("Trees");
        if (treesTransf != null)
            treesTransf.DestroyAllChildren(true);
        else
        {
            treesTransf = new GameObject("Trees").transform;
            treesTransf.SetParent(gameObj.transform);
        }
    }

    /// <summary>
    /// DestroyImmediate removes the GUI before createEnvEntity goes on, so later searches in the
    /// same frame no longer find it.
    /// </summary>
    private void destroyEnvGUI(GameObject gameObj)
    {
        Transform envGUI = gameObj.transform.Search("EntityGUI");
        if(envGUI != null)
            GameObject.DestroyImmediate(envGUI.gameObject);
    }

    /// <summary>
    /// Attaches the village entity GUI when there is none, then removes its two complement
    /// children. During pool filling it uses deferred Destroy; otherwise it destroys them
    /// immediately. Each complement child must exist, since its gameObject is read without a check.
    /// </summary>
    private void attachEnvGUI(GameObject gameObj, EnvironmentEntity envEntity)
    {
        Transform envGUI = gameObj.transform.Search("EntityGUI");
        if(envGUI == null)
        {
            ComplementFactory.attachVillageEntityGUI(gameObj, envEntity, false);
            
            string[] complementsName = {"CanUpgradeSignal", "ConstructingPosts"};
            if (creating)
            {
                foreach(string complement in complementsName)
                    GameObject.Destroy(gameObj.transform.Search(complement).gameObject);
            }
            else
            {
                foreach(string complement in complementsName)
                    GameObject.DestroyImmediate(gameObj.transform.Search(complement).gameObject);
            }
        }
        // HUD listeners are wired to the entity only outside pool filling.
        if (!creating)
        {
            // When the GUI was attached just above, the local variable is still null, so the child
            // is searched again.
            envGUI = envGUI != null ? envGUI : gameObj.transform.Search("EntityGUI");
            BHUD[] bhuds = envGUI.GetComponentsInChildren<BHUD>();
            foreach (BHUD bhud in bhuds) 
            {
                bhud.setBuildingAndRegisterListeners(envEntity);
            }
        }
    }

    private void destroyTrees(GameObject gameObj)
    {
        Transform treesTransf = gameObj.transform.Search("Trees");
        if(treesTransf != null)
            GameObject.DestroyImmediate(treesTransf.gameObject);
    }

	private void destroyGround(GameObject gameObj)
	{
		Transform terrain = gameObj.transform.Search("GroundSprite");
		if(terrain != null)
			GameObject.DestroyImmediate(terrain.gameObject);
	}
	
	/// <summary>
	/// Checks for the same child name that destroyGround removes.
	/// </summary>
	private bool hasGround(GameObject gameObj)
	{
		return gameObj.transform.Search("GroundSprite") != null;
	}

	private void createGround(EnvironmentEntity envEntity)
	{
		CellsFactory.createGround(envEntity, true);
	}

    /// <summary>
    /// Expects a BuildingGraphic on the object. Its default colour uses the model's RGB, with the
    /// alpha left out.
    /// </summary>
    private void attachAndInitBuildingGraphic(EnvironmentEntity envEntity, GameObject gameObj)
    {
        BuildingGraphic bGraphic = gameObj.GetComponent<BuildingGraphic>();
        bGraphic.init(envEntity);
        bGraphic.setDefaultColor(new Color(envEntity.envModel.Red, envEntity.envModel.Green, envEntity.envModel.Blue));
    }

    private void destroyBuildingGraphic(GameObject gameObj)
    {
        BuildingGraphic bGraphic = gameObj.GetComponent<BuildingGraphic>();
        if(bGraphic != null)
        {
            bGraphic.enabled = true;
            GameObject.DestroyImmediate(bGraphic);
        }
    }

    /// <summary>
    /// Walks area indices 0 to 3 and expects all four area children to exist under Trees, since
    /// each one is read without a null check.
    /// </summary>
    private void destroyForestBuildingGraphic(GameObject gameObj)
    {
        int nSprites = 4;
        Transform treesTransform = gameObj.transform.Search("Trees");
        for(int i = 0; i < nSprites; ++i)
        {
            EnvironmentEntity.EnvEntityArea type = (EnvironmentEntity.EnvEntityArea)i;
            string spriteName = type.ToString() + "Sprite";
            Transform spriteTransform = treesTransform.FindChild(spriteName);

            destroyBuildingGraphic(spriteTransform.gameObject);
        }
    }
}
