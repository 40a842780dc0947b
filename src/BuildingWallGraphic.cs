/*
 * Extends the building graphic for walls with four connector sprites whose visibility is switched
 * from outside through the show methods. init finds the connectors, runs the base setup and
 * records their rest positions. Selecting animates each enabled connector and then the main
 * sprite; deselecting resets all four. A successful upgrade loads connector frames for the wall's
 * level, and sorting places left and top below the wall and right and bottom above it.
 */
using UnityEngine;
using System.Collections.Generic;
using Cocos2D;

public class BuildingWallGraphic : BuildingGraphic {
    private SpriteRenderer topWallConnector;
    private SpriteRenderer rightWallConnector;
    private SpriteRenderer bottomWallConnector; 
    private SpriteRenderer leftWallConnector;
    /// <summary>
    /// Rest positions indexed 0 top, 1 right, 2 bottom, 3 left, matching setOriginalPos.
    /// </summary>
    List<Vector3> _connectorLocalsPos;

	public override void init (BattleMapGameEntity entity) {        
        // The connectors are found on this graphic's own transform before base.init, because
        // base.init may call the setSelected override.
        topWallConnector  = transform.Search<SpriteRenderer>("TopWallConnectorSprite");
        rightWallConnector = transform.Search<SpriteRenderer>("RightWallConnectorSprite");
        bottomWallConnector = transform.Search<SpriteRenderer>("BottomWallConnectorSprite");
        leftWallConnector = transform.Search<SpriteRenderer>("LeftWallConnectorSprite");

        base.init(entity);

        _connectorLocalsPos = new List<Vector3>(4);        
        _connectorLocalsPos.Add(topWallConnector.transform.localPosition);
        _connectorLocalsPos.Add(rightWallConnector.transform.localPosition);
        _connectorLocalsPos.Add(bottomWallConnector.transform.localPosition);
        _connectorLocalsPos.Add(leftWallConnector.transform.localPosition);
    }
    
    /// <summary>
    /// There is no same-state shortcut here, and the base skips its shortcut for walls. So
    /// re-selecting after a connector was shown also animates that connector.
    /// </summary>
    public override bool setSelected(bool selected) {        
        if (selected) {
            // Main object
            CCSequence seq = ActionAnimLibrary.selectUpDownAction();
            
            CCRepeatForever blackWhite = ActionAnimLibrary.selectLightDarkAction();
            
            CCSequence scaleUpDown = ActionAnimLibrary.selectScaleUpDownAction();
            
            // Top connector
            if (topWallConnector.enabled) {
                addActionTo(topWallConnector, seq, scaleUpDown, blackWhite ); 
            }
            
            // Right connector
            if (rightWallConnector.enabled) {
                // Each connector after the first gets its own copies of the actions.
                addActionTo(rightWallConnector, seq.Copy(), scaleUpDown.Copy(), blackWhite.Copy());
            }
            
            // Bottom connector
            if (bottomWallConnector.enabled) {
                addActionTo(bottomWallConnector, seq.Copy(), scaleUpDown.Copy(), blackWhite.Copy());
            }
            
            // Left connector
            if (leftWallConnector.enabled) {
                addActionTo(leftWallConnector, seq.Copy(), scaleUpDown.Copy(), blackWhite.Copy());
            }
        } else {
            // All four are reset even if hidden, so a connector hidden while selected still loses
            // its animation and returns to rest.
            removeActionFrom(topWallConnector);
            removeActionFrom(rightWallConnector);
            removeActionFrom(bottomWallConnector);
            removeActionFrom(leftWallConnector);
        }
      
        return base.setSelected(selected);
    }
    
    public override void finishUpgrade(bool ok) {
        // The base swaps the main sprite first; the connectors follow only on success.
        base.finishUpgrade(ok);

        if (ok) {
            Building entity = (Building)_battleMapEntity;
            // Frame names are built from the level; for example, level 3 gives
            // defense_wall_ver_connector_lvl3 and defense_wall_hor_connector_lvl3. This needs the
            // entity to be a Building.
            string topName =  "defense_wall_ver_connector_lvl" + entity.buildingModel.Level;
            string horizontalName = "defense_wall_hor_connector_lvl"+ entity.buildingModel.Level;                    
            SpriteInfo spriteFileAtlas = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(entity.buildingModel.ExportNameBase);			
            Sprite horizontalSprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(horizontalName, spriteFileAtlas.fileName);
            Sprite verticalSprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(topName, spriteFileAtlas.fileName);

            // The horizontal frame goes to top and bottom, and the vertical frame to right and
            // left.
            topWallConnector.sprite = horizontalSprite;
            bottomWallConnector.sprite = horizontalSprite;

            rightWallConnector.sprite = verticalSprite;
            leftWallConnector.sprite = verticalSprite;
        }
    }

    protected override void setOriginalPos(Vector3 localPos) {
        base.setOriginalPos(localPos);
        topWallConnector.transform.localPosition = _connectorLocalsPos[0];
        rightWallConnector.transform.localPosition = _connectorLocalsPos[1];
        bottomWallConnector.transform.localPosition = _connectorLocalsPos[2];
        leftWallConnector.transform.localPosition = _connectorLocalsPos[3];
    }

    /// <summary>
    /// For example, order 10 gives left and top 9 and right and bottom 11.
    /// </summary>
    public override void setSoringOrder(int order) {
        base.setSoringOrder(order);
        
        leftWallConnector.sortingOrder = order - 1;
        bottomWallConnector.sortingOrder = order + 1;
        topWallConnector.sortingOrder = order - 1;
        rightWallConnector.sortingOrder = order + 1; 
    }
    
    public void showTopWallConnector(bool show) {
        topWallConnector.enabled = show;
    }
    
    public void showRightWallConnector(bool show) {
        rightWallConnector.enabled = show;
    }
    
    public void showBottomWallConnector(bool show) {
        bottomWallConnector.enabled = show;
    }
    
    public void showLeftWallConnector(bool show) {
        leftWallConnector.enabled = show;
    }
    
    /// <summary>
    /// Shows or hides all four connectors at once.
    /// </summary>
    public void showAllWallConnectors(bool show) {
        topWallConnector.enabled = show;
        rightWallConnector.enabled = show;
        bottomWallConnector.enabled = show;
        leftWallConnector.enabled = show;
    }
    
    public override void setDestroyedGraphic() {
        base.setDestroyedGraphic();

        // Hides every connector along with switching to the destroyed sprite.
        topWallConnector.enabled = rightWallConnector.enabled = bottomWallConnector.enabled = leftWallConnector.enabled = false;
    }

    protected override void OnDestroy() {
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
            return;
        }

        // All four connectors are reset when the wall was selected, whether they are shown or not.
        if (_oldSelected) {
            // Top connector
            removeActionFrom(topWallConnector);
            // Right connector
            removeActionFrom(rightWallConnector);
            // Bottom connector
            removeActionFrom(bottomWallConnector);
            // Left connector
            removeActionFrom(leftWallConnector);
        }

        base.OnDestroy();
    }
}
