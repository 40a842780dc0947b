using UnityEngine;

/// <summary>
/// The circle that shows a range around an entity or spell (the "Range" object, a sprite one world
/// unit across). init sizes it to the range in battle-map cells around a footprint, drawn on the
/// diamond grid; a "MinRange" child shows the inner, unreachable circle when there is one.
/// </summary>
public class RangeController : MonoBehaviour
{
    public void init(int width, int height, int range, int minRange)
    {
        float footprint = (width + height) / 4f;
        setCircleScale(transform, range + footprint);
        Transform inner = transform.Search("MinRange");
        if (inner != null)
        {
            inner.gameObject.SetActive(minRange > 0);
            if (minRange > 0)
            {
                // The child is scaled inside the parent, so its scale is relative to it.
                float ratio = (minRange + footprint) / (range + footprint);
                inner.localScale = new Vector3(ratio, ratio, 1f);
            }
        }
    }

    public void show(bool visible)
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.enabled = visible;
        }
    }

    public void setColor(Color color)
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.color = color;
        }
    }

    public void setSorteringOrder(int order)
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sortingOrder = order;
        }
    }

    /// <summary>A circle of radius cells on the grid is an ellipse in the world: x and y steps of a cell times √2.</summary>
    private static void setCircleScale(Transform t, float radiusCells)
    {
        GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
        float sx = 2f * radiusCells * Mathf.Abs(space.xStep.x) * 1.41421356f;
        float sy = 2f * radiusCells * Mathf.Abs(space.xStep.y) * 1.41421356f;
        t.localScale = new Vector3(sx, sy, 1f);
    }
}
