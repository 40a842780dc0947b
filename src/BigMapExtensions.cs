using System;
using GarnoVik.Game;
using UnityEngine;

/// <summary>
/// World-map helpers: how long a journey takes, the cell a server answer names, and taking the view
/// to a cell (opening the world map first when another scene shows).
/// </summary>
public static class BigMapExtensions
{
    /// <summary>Seconds per cell of road, by kind of move.</summary>
    public const float SCOUT_SEC_PER_CELL = 2f;
    public const float ARMY_SEC_PER_CELL = 4f;
    public const float BASE_SEC_PER_CELL = 6f;
    public const float RESOURCE_SEC_PER_CELL = 3f;
    /// <summary>Seconds per cell added by each unit of housing space sent.</summary>
    public const float SEC_PER_CELL_PER_HOUSING = 0.02f;
    /// <summary>Each research level above 1 takes this share off, down to half the time at most.</summary>
    public const float RESEARCH_SPEED_UP = 0.1f;

    /// <summary>
    /// The seconds a move of that kind takes from one cell to the other: the road's length (in cells)
    /// times the kind's seconds per cell plus the housing space's, less the research speed-up. For
    /// example an army of housing space 50, level 1, 10 cells: 10 * (4 + 1) = 50 s.
    /// </summary>
    public static float getDuration(TID moveTID, int researchLevel, Point from, Point to, int housingSpace)
    {
        float perCell;
        switch (moveTID)
        {
            case TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT: perCell = SCOUT_SEC_PER_CELL; break;
            case TID.TID_BIG_MAP_MOVABLE_BASE: perCell = BASE_SEC_PER_CELL; break;
            case TID.TID_BIG_MAP_MOVABLE_RESOURCE: perCell = RESOURCE_SEC_PER_CELL; break;
            default: perCell = ARMY_SEC_PER_CELL; break;
        }
        perCell += Mathf.Max(0, housingSpace) * SEC_PER_CELL_PER_HOUSING;
        float speedUp = Mathf.Min(0.5f, Mathf.Max(0, researchLevel - 1) * RESEARCH_SPEED_UP);
        return BigMapNodeExtensions.distance(from, to, 1f) * perCell * (1 - speedUp);
    }

    /// <summary>
    /// The cell the server's answer names ({"m":{"x":..,"y":..}}, as IdToCell and Teleport answer) goes to
    /// cell; (-1, -1) when the request failed. True for a cell on the map.
    /// </summary>
    public static bool getCellFromRequest(ref Point cell, ClientAction action)
    {
        int x = -1, y = -1;
        SimpleJSON.JSONNode r = action != null && action.success() && action.getResponse() != null ? action.getResponse()["m"] : null;
        if (r != null && !string.IsNullOrEmpty(r["x"].Value) && !string.IsNullOrEmpty(r["y"].Value))
        {
            x = r["x"].AsInt;
            y = r["y"].AsInt;
        }
        if (cell == null)
            cell = new Point(x, y);
        else
            cell.set(x, y);
        return GridExtensions.validCell(x, y, Constants.BIG_MAP_GRID_SPACE);
    }

    /// <summary>
    /// Asks the server where the player id's base is, then opens the map there and calls onSuccess
    /// with the cell; a player the server cannot place gets a message instead.
    /// </summary>
    public static void idToCellThenMove(this string id, Action<Point> onSuccess)
    {
        Client.sendCmd(CMD.IdToCell, delegate (ClientAction action)
        {
            Point cell = new Point();
            if (!getCellFromRequest(ref cell, action))
            {
                Singleton<BothGUIManager>.Instance.showMessage(TextModel.findByNameAndReplaceLbs(TID.TID_VIEW_CELL_IN_BIG_MAP_FAIL), Color.red);
                return;
            }
            openBigMapAtCell(cell);
            if (onSuccess != null)
                onSuccess(cell);
        }, id);
    }

    /// <summary>Centres the view on cell (its sectors are asked for).</summary>
    public static void moveToCell(Point cell)
    {
        Singleton<BigMap>.Instance.getBigMapRefresh().goingToBigMapTargetCell(cell);
        Vector2 pos = GridExtensions.gridSpaceToWorldSpace(cell, Constants.BIG_MAP_GRID_SPACE);
        Camera cam = Camera.main;
        if (cam == null)
            return;
        TouchCameraInertiaTest inertia = cam.GetComponent<TouchCameraInertiaTest>();
        if (inertia != null)
            inertia.moveCameraToPosition(pos);
        else
            CSTransform.setPosition(cam.transform, pos);
    }

    /// <summary>Shows cell: at once on the world map, else once the world map has opened.</summary>
    public static void openBigMapAtCell(Point cell)
    {
        if (Singleton<SceneManager>.Instance.isBigMapScene())
        {
            moveToCell(cell);
            return;
        }
        Singleton<BigMap>.Instance.gotoCellWhenBigMapOpens(cell);
        Singleton<SceneManager>.Instance.loadBigMapScene();
    }
}
