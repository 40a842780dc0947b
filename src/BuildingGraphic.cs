/*
 * Draws a building's or trap's main sprite and drives its selection animation, sorting layer and
 * order, and its sprite swaps on upgrade, repair and destruction. init wires it to the entity's
 * listener interface, and which listeners it adds depends on the scene mode. Selecting starts
 * three cocos actions through CCActionManager, split between the sprite renderer and its
 * transform. Deselecting removes those actions and resets colour, scale and the rest position that
 * init or setPosition last stored. OnDestroy undoes the selection and the listener registration
 * unless the game is reloading or quitting, and subclasses extend the virtual hooks to cover extra
 * sprites.
 */
using UnityEngine;
using Cocos2D;

public class BuildingGraphic : MonoBehaviour {
    /// <summary>
    /// Set in init; setGraphic also looks it up if it is still null, so setGraphic works before
    /// init.
    /// </summary>
    protected SpriteRenderer _spriteRender;
    protected BattleMapGameEntity _battleMapEntity;
    /// <summary>
    /// Set by startUpgrade and cleared by OnLoadBattleMap once a reloaded village shows the
    /// building neither upgrading nor being created.
    /// </summary>
    protected bool _showingConstructionPost = false;
    /// <summary>
    /// Last selection state applied; setSelected uses it to skip repeated calls, and OnDestroy uses
    /// it to decide whether animations need undoing.
    /// </summary>
    protected bool _oldSelected = false;
    /// <summary>
    /// Written only by setDefaultColor and by the first lazy lookup in setGraphic.
    /// </summary>
    protected Color _defaultColor = Color.white;
    /// <summary>
    /// Rest position that removeActionFrom restores after the up/down animation has moved the
    /// graphic.
    /// </summary>
    private Vector3 _originalLocalPos;	
    /// <summary>
    /// The subscription made here is removed in OnDestroy.
    /// </summary>
    void Awake () {
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += OnLoadBattleMap;
        Transform buildingObject = transform.Search("Sprite");
    }
	public virtual void init (BattleMapGameEntity mapGameEntity) {
        _spriteRender = GetComponent<SpriteRenderer>();        
        _battleMapEntity = mapGameEntity;
        
        // Traps count as buildings here, so they get the same upgrade, placement and can-build
        // listeners.
        bool isAbuilding = PathFinderExtensions.isAnyBuilding(mapGameEntity.getCommonModel().getTID()) || PathFinderExtensions.isAnyTrap(mapGameEntity.getCommonModel().getTID());
        
        if (Singleton<SceneManager>.Instance.isVillage() || Singleton<SceneManager>.Instance.isScout()) {
            // In village or scout every entity gets the selection listener, but only buildings and
            // traps get the others.
            mapGameEntity.getListenersInterface().addSelectedListener(setSelected, 1);

            if (isAbuilding) {              
                mapGameEntity.getListenersInterface().addFinishUpgradeListener(finishUpgrade);
                mapGameEntity.getListenersInterface().addBuildingLeftInARightPositionListener(checkLayer, 1);
                mapGameEntity.getListenersInterface().addCanBuildListener(canBuildHandler, 1);
                mapGameEntity.getListenersInterface().addStartUpgradeListener(startUpgrade);   

                // An entity that is already selected when the graphic is created gets its
                // animation at once rather than waiting for the next selection event.
                if (mapGameEntity.getController().isSelected()) {
                    setSelected(true);
                }
            }
        } else if (Singleton<SceneManager>.Instance.isAttackOrReplay() && isAbuilding) {                                     
            // In attack or replay only upgrade events are followed; selection and placement
            // listeners are not added.
            mapGameEntity.getListenersInterface().addStartUpgradeListener(startUpgrade);
            mapGameEntity.getListenersInterface().addFinishUpgradeListener(finishUpgrade);                      
        }
       
        _originalLocalPos = transform.localPosition;
    }

    public void setBattleMapEntity(BattleMapGameEntity entity) {
       _battleMapEntity = entity;
    }

    public void setDefaultColor(Color dfc) {
       _defaultColor = dfc;
    }

    private void startUpgrade() {
        _showingConstructionPost = true;
    }

    /// <summary>
    /// Invalid placement or dragging a building moves both the sprite and the ConstructingPosts
    /// child to the ItemsGUI layer; otherwise both go back to Items. It always returns true.
    /// </summary>
    private bool canBuildHandler(bool canBuild){

        if (!canBuild || Singleton<TouchController>.Instance.getState() == TouchController.TouchState.MOVING_BUILDING) {           
            setLayeringName("ItemsGUI");

            SwapLayerAndOrder.setLayerAndOrderRecursive(_battleMapEntity.transform.Search("ConstructingPosts"), "ItemsGUI");
        } else {
            setLayeringName("Items");

            SwapLayerAndOrder.setLayerAndOrderRecursive(_battleMapEntity.transform.Search("ConstructingPosts"), "Items");
        }
    
        return true;
    }	
    
    /// <summary>
    /// After a village reload, drops the construction-post flag for a building that is no longer
    /// upgrading or being created; outside the village it does nothing.
    /// </summary>
    public void OnLoadBattleMap() {
        if(Singleton<SceneManager>.Instance.isVillage()) {         
            if (!_showingConstructionPost) return;

            if (_battleMapEntity!=null && PathFinderExtensions.isAnyBuilding(_battleMapEntity.getCommonModel().getTID()) && _battleMapEntity.getController()!=null && !_battleMapEntity.getController().isUpgrading() && !_battleMapEntity.getController().isCreating()) {
                _showingConstructionPost = false;
            }
       }
   }

    public virtual bool setSelected(bool selected) {

        // For walls the same-state shortcut is skipped, so calling setSelected(true) twice
        // restarts the animations instead of returning early.
        if (_battleMapEntity.getCommonModel().getTID() != TID.TID_BUILDING_WALL) { // Walls always are selected because of the connectors
            if (_oldSelected == selected) { return true; }
        }       
        
        if (selected) {
            // Main object
            CCSequence seq = ActionAnimLibrary.selectUpDownAction();

            CCRepeatForever blackWhite = ActionAnimLibrary.selectLightDarkAction();

            CCSequence scaleUpDown = ActionAnimLibrary.selectScaleUpDownAction();

            // The up/down and scale actions run on the transform and the light/dark action on the
            // renderer; addActionTo splits them this way.
            addActionTo(_spriteRender, seq, scaleUpDown, blackWhite); 
        } else {
            removeActionFrom(_spriteRender);
        }

        _oldSelected = selected;
        
        return true;
    }
         
    protected void addActionTo(SpriteRenderer sp, CCAction upDownSeq, CCAction scaleUpDown, CCAction blackWhite) { 
        // Actions already running on either target are removed first, so a restarted selection
        // does not stack a second set of animations.
        if ( (Singleton<CCActionManager>.Instance.NumberOfRunningActionsInTarget(sp) > 0 ||  Singleton<CCActionManager>.Instance.NumberOfRunningActionsInTarget(sp.transform) > 0) )  {
           removeActionFrom(sp);                   
        }

        Transform temp = sp.transform;
        
        Singleton<CCActionManager>.Instance.AddAction(upDownSeq,temp, false);  
        Singleton<CCActionManager>.Instance.AddAction(scaleUpDown,temp, false);  
        Singleton<CCActionManager>.Instance.AddAction(blackWhite, sp, false);              
    }
         
    /// <summary>
    /// Besides removing actions from both targets, this resets colour to white and XY scale to
    /// defaultScale. Through the virtual setOriginalPos it also resets the whole graphic's rest
    /// position, not only the given sprite's.
    /// </summary>
    protected void removeActionFrom(SpriteRenderer sp, float defaultScale = 1) {
        Transform temp = sp.transform;
        
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(sp);
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(temp);
        
        sp.color = Color.white;
        temp.setLocalScaleXY(defaultScale);

        setOriginalPos(_originalLocalPos);  
    }

    protected virtual void setOriginalPos(Vector3 localPos) {
        transform.localPosition = localPos;   
    }

    public void checkLayer() {
        setLayeringName("Items");
    }

    /// <summary>
    /// On success the sprite is replaced by the frame named by the model's export name, found in
    /// the atlas given by its base export name; on failure the sprite is left as it is.
    /// </summary>
    public virtual void finishUpgrade(bool ok) {
        if (ok) {		
            BattleMapGameEntity entity = _battleMapEntity;
            SpriteInfo mainSpriteFileAtlas = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(entity.getCommonModel().getExportNameBase());			
            Sprite mainBuildingSprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(entity.getCommonModel().getExportName(), mainSpriteFileAtlas.fileName);
            setGraphic(mainBuildingSprite);
        }
    }	

    /// <summary>
    /// Uses the same atlas lookup as finishUpgrade but loads the model's half-destroyed image,
    /// which needs the common model to be a BuildingModel.
    /// </summary>
    public virtual void setRepairGraphic() {
        BattleMapGameEntity entity = _battleMapEntity;
        SpriteInfo mainSpriteFileAtlas = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(entity.getCommonModel().getExportNameBase());			
        Sprite half = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName((entity.getCommonModel() as BuildingModel).HalfDestroyedImg, mainSpriteFileAtlas.fileName);

        setGraphic(half);
    }

    public virtual void setLayeringName(string layer) {
        _spriteRender.sortingLayerName = layer;
    }

    /// <summary>
    /// A StorageImage child, if there is one, is put one step above the main sprite; for example,
    /// order 10 gives the child 11.
    /// </summary>
    public virtual void setSoringOrder(int order) {
        _spriteRender.sortingOrder = order;

        Transform storage = transform.Find("StorageImage");

        if (storage != null) {
            storage.GetComponent<SpriteRenderer>().sortingOrder = order + 1;
        }
    }
    
    /// <summary>
    /// The destroyed frame always comes from one fixed atlas, and the sprite moves to the
    /// BuildingGround layer.
    /// </summary>
    public virtual void setDestroyedGraphic() {
        Sprite spriteFrame = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(_battleMapEntity.getCommonModel().getExportNameDestroyed(), "FullAtlas/buildings_and_misc");                                               
        _spriteRender.sprite = spriteFrame;

        setLayeringName("BuildingGround");
    }

    /// <summary>
    /// The first lazy lookup also records the renderer's current colour as the default.
    /// </summary>
    public virtual void setGraphic(Sprite sprite) {
        if (_spriteRender == null) {
            _spriteRender = GetComponent<SpriteRenderer>();
            _defaultColor = _spriteRender.color;
        }

        _spriteRender.sprite = sprite;
    }

    /// <summary>
    /// Needs a non-null entity and controller. It removes the same listeners init can add, but
    /// without checking the scene mode.
    /// </summary>
    public void removeListeners() {
        if (( _battleMapEntity!=null && _battleMapEntity.getController()!=null) ) { 
            _battleMapEntity.getListenersInterface().removeSelectedListener(setSelected);
            if (PathFinderExtensions.isAnyBuilding(_battleMapEntity.getCommonModel().getTID()) || PathFinderExtensions.isAnyTrap(_battleMapEntity.getCommonModel().getTID())) {
                _battleMapEntity.getListenersInterface().removeFinishUpgradeListener(finishUpgrade);
                _battleMapEntity.getListenersInterface().removeBuildingLeftInARightPositionListener(checkLayer);
                _battleMapEntity.getListenersInterface().removeCanBuildListener(canBuildHandler);
                _battleMapEntity.getListenersInterface().removeStartUpgradeListener(startUpgrade);                    
            }
        }
    }

    protected virtual void OnDestroy() {
        // During a reload or quit, no animation or listener cleanup is done.
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
            return;
        }

        if (_oldSelected) {
            removeActionFrom(_spriteRender);
        }

        removeListeners();

        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= OnLoadBattleMap;
    }

    public BattleMapGameEntity getEntity() {
        return _battleMapEntity;
    }

    /// <summary>
    /// The rest position is stored as an offset from the entity's world position; for example,
    /// finalPos (3,5,0) with the entity at (1,1,0) stores (2,4,0).
    /// </summary>
    public virtual void setPosition(Vector3 finalPos) {
        _originalLocalPos = finalPos - _battleMapEntity.transform.position;
        _spriteRender.transform.position = finalPos;
    }
}
