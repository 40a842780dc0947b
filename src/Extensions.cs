using UnityEngine;

/// <summary>
/// The game's extension methods on Transform: setters that keep the parts they do not set (see
/// CSTransform), a search of the descendants by name, and clearing of the children.
/// </summary>
public static class Extensions
{
    public static void setPosition(this Transform t, Vector2 pos)
    {
        CSTransform.setPosition(t, pos);
    }

    public static void setLocalPosition(this Transform t, float x, float y)
    {
        CSTransform.setLocalPosition(t, new Vector2(x, y));
    }

    public static void setRotationZ(this Transform t, float angleDegrees)
    {
        CSTransform.setRotationZ(t, angleDegrees);
    }

    public static void setScale(this Transform t, float x, float y)
    {
        CSTransform.setScale(t, x, y);
    }

    public static void setScale(this Transform t, float x, float y, float z)
    {
        t.localScale = new Vector3(x, y, z);
    }

    public static void setLocalScaleXY(this Transform t, float scale)
    {
        CSTransform.setLocalScaleXY(t, scale);
    }

    public static void setVisibleRecursive(this Transform t, bool visible)
    {
        SwapVisibilityHelper.setVisibleRecursive(t, visible);
    }

    /// <summary>Destroys every child's GameObject, at once when immediate is set, else at the end of the frame.</summary>
    public static void DestroyAllChildren(this Transform t, bool immediate)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject child = t.GetChild(i).gameObject;
            if (immediate)
                Object.DestroyImmediate(child);
            else
                Object.Destroy(child);
        }
    }

    /// <summary>
    /// The first descendant named name, depth first, or null. When none is found the answer is
    /// Find(name), which is null too unless the object is a placeholder (then it makes the child).
    /// </summary>
    public static Transform Search(this Transform t, string name)
    {
        return searchChildren(t, name) ?? t.Find(name);
    }

    /// <summary>The component T of the descendant named name (see Search), or null.</summary>
    public static T Search<T>(this Transform t, string name)
    {
        Transform found = Search(t, name);
        return found != null ? found.GetComponent<T>() : default(T);
    }

    private static Transform searchChildren(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.name == name)
                return child;
            Transform found = searchChildren(child, name);
            if (found != null)
                return found;
        }
        return null;
    }
}
