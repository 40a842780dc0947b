using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's sprites, loaded once from Resources and kept by path. Sheets live under
/// "FullAtlas/": a frame of a sheet is the sprite "&lt;sheet file&gt;/&lt;frame name&gt;". The sheets
/// carry no animation data here, so a sheet's animationsDic is empty.
/// </summary>
public class GarnoVikSpriteCache : SpriteCache<GarnoVikSpriteCache>
{
    private const string ATLAS_FOLDER = "FullAtlas/";

    private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    private readonly Dictionary<string, SpriteInfo> sheets = new Dictionary<string, SpriteInfo>();

    /// <summary>The sprite at a Resources path, e.g. "FullAtlas/battlemap_normal_grid1".</summary>
    public Sprite spriteByName(string path)
    {
        Sprite sprite;
        if (!sprites.TryGetValue(path, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(path);
            sprites[path] = sprite;
        }
        return sprite;
    }

    /// <summary>The frame frameName of the sheet in fileName.</summary>
    public Sprite spriteFrameByName(string frameName, string fileName)
    {
        return spriteByName(fileName + "/" + frameName);
    }

    /// <summary>The sheet of a name, e.g. "buildings_and_misc" or a model's export base name.</summary>
    public SpriteInfo spriteInfo(string sheetName)
    {
        SpriteInfo info;
        if (!sheets.TryGetValue(sheetName, out info))
        {
            info = new SpriteInfo(ATLAS_FOLDER + sheetName);
            sheets[sheetName] = info;
        }
        return info;
    }

    public Sprite getGUISprite(string frameName)
    {
        return spriteFrameByName(frameName, ATLAS_FOLDER + "gui_all");
    }

    public Sprite getBuildingSprite(string frameName)
    {
        return spriteFrameByName(frameName, ATLAS_FOLDER + "buildings_and_misc");
    }

    public Sprite getBigMapSprite(string frameName)
    {
        return spriteFrameByName(frameName, ATLAS_FOLDER + "Big_Map");
    }
}
