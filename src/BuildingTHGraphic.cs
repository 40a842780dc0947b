/*
 * Extends the building graphic for a town hall with three honor decoration sprites: middle, back
 * and top. It finds them under the entity, lets the base set up the main sprite, records their
 * rest positions, and subscribes to the town hall's life changes. A life change refreshes the
 * honor decorations and switches between the full and repair sprites. Selection, layering, sorting
 * and position resets are extended to each decoration that is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using Cocos2D;

public class BuildingTHGraphic : BuildingGraphic {
    public SpriteRenderer _honorTHDecMiddleSprite;
    public SpriteRenderer _honorTHDecBackSprite;
    public SpriteRenderer _honorTHDecTopSprite;
    /// <summary>
    /// Rest positions in the order middle, back, top, read by index in setOriginalPos.
    /// </summary>
    List<Vector3> _decLocalsPos;

    /// <summary>
    /// Last life count handled; it starts at 0, so the first event with a nonzero count triggers a
    /// refresh.
    /// </summary>
    int _lastLifes;

	public override void init (BattleMapGameEntity entity) {
        // These are found before base.init because base.init may call setSelected(true), and the
        // override uses these sprites.
        _honorTHDecMiddleSprite = entity.transform.Search<SpriteRenderer>("HonorTHDecMiddleSprite");
        _honorTHDecBackSprite = entity.transform.Search<SpriteRenderer>("HonorTHDecBackSprite");
        _honorTHDecTopSprite = entity.transform.Search<SpriteRenderer>("HonorTHDecTopSprite");

        base.init(entity);

        _decLocalsPos = new List<Vector3>();        
        _decLocalsPos.Add(_honorTHDecMiddleSprite.transform.localPosition);
        _decLocalsPos.Add(_honorTHDecBackSprite.transform.localPosition);
        _decLocalsPos.Add(_honorTHDecTopSprite.transform.localPosition);

        setupHonor();

        (entity as TownHall).onChangeLifes += onChangeLifes;
    }

    /// <summary>
    /// Acts only when the life count differs from the last one seen; maxLifes is not read.
    /// </summary>
    private void onChangeLifes(int currentLifes, int maxLifes) {      
        if (_lastLifes != currentLifes) {     
            _lastLifes = currentLifes;
            
            setupHonor();

            checkLifeGraphic();
        }
    }

    /// <summary>
    /// At full lives finishUpgrade(true) reloads the normal sprite; otherwise the half-destroyed
    /// sprite is shown.
    /// </summary>
    private void checkLifeGraphic() {      
        if ((_battleMapEntity as TownHall).isFullLifes()) {
            finishUpgrade(true);
        } else {
            setRepairGraphic();
        }
    }

    /// <summary>
    /// Unlike walls, a repeated call with the same state returns at once.
    /// </summary>
    public override bool setSelected(bool selected) {
        if (_oldSelected == selected) { return true; }
        
        if (selected) {
            // Main object
            CCSequence seq = ActionAnimLibrary.selectUpDownAction();
            
            CCRepeatForever blackWhite = ActionAnimLibrary.selectLightDarkAction();
            
            CCSequence scaleUpDown = ActionAnimLibrary.selectScaleUpDownAction();

            // Triangle
            if (_honorTHDecMiddleSprite.enabled) {
                addActionTo(_honorTHDecMiddleSprite, seq, scaleUpDown, blackWhite); 
            }

            // Back flag
            if (_honorTHDecBackSprite.enabled) {
                // The back and top flags get copies of the actions rather than the instances
                // already given to the middle sprite, so each target runs its own.
                addActionTo(_honorTHDecBackSprite, seq.Copy(), scaleUpDown.Copy(), blackWhite.Copy()); 
            }

            // Front flag
            if (_honorTHDecTopSprite.enabled) {
                addActionTo(_honorTHDecTopSprite, seq.Copy(), scaleUpDown.Copy(), blackWhite.Copy());
            }
        } else {
            if (_honorTHDecMiddleSprite.enabled) {                 
                removeActionFrom(_honorTHDecMiddleSprite);
            }
            
            if (_honorTHDecBackSprite.enabled) {               
                removeActionFrom(_honorTHDecBackSprite);
            }
            
            if (_honorTHDecTopSprite.enabled) {                 
                removeActionFrom(_honorTHDecTopSprite);
            }
        }

        // The base then animates or resets the main sprite and records _oldSelected.
        return base.setSelected(selected);
    }

    /// <summary>
    /// Honor comes from the player who owns the current battle map; the decorations are set up only
    /// while the town hall is at full lives and are otherwise left unchanged.
    /// </summary>
    public void setupHonor() {        
        int availableHonor = Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getHonor();
        
        if ((_battleMapEntity as TownHall).isFullLifes()) {
            BuildingExtensions.setupHonor(availableHonor, _honorTHDecMiddleSprite, _honorTHDecBackSprite, _honorTHDecTopSprite);
        }
    }

    /// <summary>
    /// Puts the decorations back at the local positions captured in init, after the base resets the
    /// main graphic.
    /// </summary>
    protected override void setOriginalPos(Vector3 localPos) {
        base.setOriginalPos(localPos);
        _honorTHDecMiddleSprite.transform.localPosition = _decLocalsPos[0];
        _honorTHDecBackSprite.transform.localPosition = _decLocalsPos[1];
        _honorTHDecTopSprite.transform.localPosition = _decLocalsPos[2];
    }

    /// <summary>
    /// The back flag is placed one below the main sprite and the middle and top one above; for
    /// example, order 10 gives back 9 and middle and top 11.
    /// </summary>
    public override void setSoringOrder(int order) {
        base.setSoringOrder(order);

        if (_honorTHDecMiddleSprite.enabled) {
            _honorTHDecMiddleSprite.sortingOrder= order + 1;
        }

        if (_honorTHDecBackSprite.enabled) {
            _honorTHDecBackSprite.sortingOrder= order - 1;
        }
        
        if (_honorTHDecTopSprite.enabled) {
            _honorTHDecTopSprite.sortingOrder= order + 1 ;
        }
    }

    /// <summary>
    /// Disabled decorations keep their old layer.
    /// </summary>
    public override void setLayeringName(string layer) {       
        base.setLayeringName(layer);  
        
        if (_honorTHDecMiddleSprite.enabled) {
            _honorTHDecMiddleSprite.sortingLayerName = layer;
        }

        if (_honorTHDecBackSprite.enabled) {
            _honorTHDecBackSprite.sortingLayerName = layer;
        }

        if (_honorTHDecTopSprite.enabled) {
            _honorTHDecTopSprite.sortingLayerName = layer;
        }
    }

    public override void setDestroyedGraphic() {
        base.setDestroyedGraphic();
        // Once disabled, the decorations are skipped by later selection, sorting and layering
        // calls.
        _honorTHDecTopSprite.enabled = _honorTHDecBackSprite.enabled = _honorTHDecMiddleSprite.enabled = false;
    }

    /// <summary>
    /// Animations are removed only from decorations that are still enabled, and only if the hall
    /// was selected.
    /// </summary>
    protected override void OnDestroy() {
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
            return;
        }

        if (_oldSelected) {
            // Triangle
            if (_honorTHDecMiddleSprite.enabled) {                 
                removeActionFrom(_honorTHDecMiddleSprite);
            }
            // Back flag
            if (_honorTHDecBackSprite.enabled) {               
                removeActionFrom(_honorTHDecBackSprite);
            }
            // Front flag
            if (_honorTHDecTopSprite.enabled) {                 
                removeActionFrom(_honorTHDecTopSprite);
            }

            (_battleMapEntity as TownHall).onChangeLifes -= onChangeLifes;
        }

        base.OnDestroy();
    }

    public override void setPosition(Vector3 finalPos) {
        base.setPosition(finalPos);
        // The first child's local y is set to cancel the graphic's own local y, with x set to 0;
        // for example, a local y of 2 puts the child at (0,-2).
        transform.GetChild(0).setLocalPosition(0, -transform.localPosition.y);
    }
}
