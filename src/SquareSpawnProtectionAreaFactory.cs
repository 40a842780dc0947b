/*
 * Builds one static marker sprite for a protection cell: the hrchy_cell frame from the
 * buildings_and_misc sheet, parented under the given container, drawn at order 9 on the Items
 * layer. It is placed at cell (bigCx, bigCy) using the hierarchy grid spacing. The caller receives
 * the renderer and owns the new GameObject.
 */
using UnityEngine;

public class SquareSpawnProtectionAreaFactory
{

    public SquareSpawnProtectionAreaFactory()
    {
    }


    public SpriteRenderer createSquareProtection(Transform container, int bigCx, int bigCy)
    {
        Sprite sprite = getSprite();

        GameObject go = new GameObject();
        go.isStatic = true;
        Transform t = go.transform;

        SpriteRenderer sp = t.gameObject.AddComponent<SpriteRenderer>();
        sp.sprite = sprite;

        t.parent = container;

        sp.sortingOrder = 9;
        sp.sortingLayerName = "Items";
        CSTransform.setPosition(t, GridExtensions.gridSpaceToWorldSpace(bigCx, bigCy, Constants.BATTLE_MAP_HRCHY_GRID_SPACE));


        return sp;
    }

    private Sprite getSprite()
    {
        SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo("buildings_and_misc");
        Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName("hrchy_cell", spriteInfo.fileName);
        return sprite;
    }

}
