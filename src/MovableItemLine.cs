/*
 * Draws and animates the path line of a movable item. init places, stretches, rotates and tints
 * the line from the move's origin and destination, and update scrolls its texture; init must run
 * first because it sets the material that update writes to.
 */
using UnityEngine;

public class MovableItemLine : MonoBehaviour
{
    const float MOVABLE_ITEM_LINE_SPEED = -1.2f;
    const float STEPS_X_UNITY_UNIT = 2f;
    Material mat;
    Vector2 tmp = new Vector2(0, 0);

    //Called by others
    public void init(MovableItem item)
    {
        BigMapMoveInfo moveInfo = item.getMoveInfo();
        // The line's length and its texture tiling both come from this distance.
        float dist = BigMapNodeExtensions.distance(moveInfo.origin, moveInfo.dest, 1f);
        Vector2 dir = BigMapNodeExtensions.dir(moveInfo.origin, moveInfo.dest);
        Vector2 posWorldOrigin = GridExtensions.gridSpaceToWorldSpace(moveInfo.origin, Constants.BIG_MAP_GRID_SPACE);
        Vector2 posWorldDest = GridExtensions.gridSpaceToWorldSpace(moveInfo.dest, Constants.BIG_MAP_GRID_SPACE);

        Transform transf = transform;
        CSTransform.setLocalScaleX(transf, dist);
        CSTransform.setRotationZ(transf, -dir);
        // The line is centred halfway between origin and destination, so scaling X by dist
        // stretches it evenly both ways.
        CSTransform.setPosition(transf, posWorldOrigin + (posWorldDest - posWorldOrigin) / 2);

        Renderer renderer = GetComponent<Renderer>();
        // In Unity, Renderer.material returns a material for this renderer only, so the tint and
        // offset do not affect other lines.
        mat = renderer.material;

        bool mainPlayer = (moveInfo.playerID == Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID());
        Color color = mainPlayer?
            BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_MAIN_PLAYER_RING_COLOR.ToString()).getColor()
            : BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_OTHER_PLAYER_RING_COLOR.ToString()).getColor();

        renderer.material.EnableKeyword("_EMISSION");
        renderer.material.color = color;
        renderer.sortingOrder = 2;
        renderer.sortingLayerName = "Items";
        // Tiling is dist times -2; for example, a distance of 5 gives -10, two repeats per unit
        // with a flipped direction.
        mat.mainTextureScale = new Vector2(dist * -STEPS_X_UNITY_UNIT, 1);


        transf.parent = item.myTransform.parent;
    }

    //Update texture offset
    public void update(float dt)
    {
        // The offset drops by 1.2 per second of dt, and tmp accumulates across calls.
        tmp.x += MOVABLE_ITEM_LINE_SPEED * dt;
        mat.mainTextureOffset = tmp;
    }


}
