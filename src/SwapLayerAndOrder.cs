using UnityEngine;

/// <summary>
/// Moves a whole sprite hierarchy to another sorting layer.
/// </summary>
public static class SwapLayerAndOrder
{
    /// <summary>Every SpriteRenderer under root (root included, inactive ones too) gets the layer; a null root does nothing.</summary>
    public static void setLayerAndOrderRecursive(Transform root, string layerName)
    {
        if (root == null)
            return;
        foreach (SpriteRenderer sr in root.gameObject.GetComponentsInChildren<SpriteRenderer>(true))
            sr.sortingLayerName = layerName;
    }
}
