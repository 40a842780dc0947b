using UnityEngine;

/// <summary>
/// Helpers for building graphics.
/// </summary>
public static class BuildingExtensions
{
    /// <summary>
    /// Shows the town hall decorations of the honour band that honor reaches (HonorModel): each
    /// renderer gets its band's sprite, or is hidden when the band has none for it.
    /// </summary>
    public static void setupHonor(int honor, SpriteRenderer middle, SpriteRenderer back, SpriteRenderer top)
    {
        HonorModel band = HonorModel.getHonorModel(honor);
        setDecoration(middle, band == null ? null : band.THDecMiddleExportName);
        setDecoration(back, band == null ? null : band.THDecBackExportName);
        setDecoration(top, band == null ? null : band.THDecTopExportName);
    }

    private static void setDecoration(SpriteRenderer renderer, string exportName)
    {
        if (renderer == null)
            return;
        bool show = !string.IsNullOrEmpty(exportName);
        if (show)
            renderer.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(exportName);
        renderer.enabled = show;
    }
}
