using UnityEngine;

/// <summary>
/// Lays its children out in a row (or a column with _vertical), _spaceBetween apart, by their
/// RectTransform sizes; resize fits its own size to them.
/// </summary>
public class UIList : MonoBehaviour
{
    public float _spaceBetween;
    public bool _vertical;

    /// <summary>Places the children one after the other from the list's start; with onlyActive, inactive children are skipped.</summary>
    public void Reposition(bool onlyActive = false)
    {
        float pos = 0f;
        foreach (Transform child in transform)
        {
            if (onlyActive && !child.gameObject.activeSelf)
                continue;
            Vector2 size = sizeOf(child);
            RectTransform rect = child as RectTransform;
            Vector2 at = _vertical ? new Vector2(0f, -(pos + size.y * 0.5f)) : new Vector2(pos + size.x * 0.5f, 0f);
            if (rect != null)
                rect.anchoredPosition = at;
            else
                child.localPosition = new Vector3(at.x, at.y, child.localPosition.z);
            pos += (_vertical ? size.y : size.x) + _spaceBetween;
        }
    }

    /// <summary>Sizes the list to hold its active children, plus extraWidth and extraHeight.</summary>
    public void resize(float extraWidth = 0f, float extraHeight = 0f)
    {
        float along = 0f, across = 0f;
        int n = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
                continue;
            Vector2 size = sizeOf(child);
            along += _vertical ? size.y : size.x;
            across = Mathf.Max(across, _vertical ? size.x : size.y);
            n++;
        }
        if (n > 1)
            along += _spaceBetween * (n - 1);
        RectTransform rect = transform as RectTransform;
        if (rect != null)
            rect.sizeDelta = _vertical ? new Vector2(across + extraWidth, along + extraHeight) : new Vector2(along + extraWidth, across + extraHeight);
    }

    private static Vector2 sizeOf(Transform t)
    {
        RectTransform rect = t as RectTransform;
        return rect != null ? rect.sizeDelta : Vector2.zero;
    }
}
