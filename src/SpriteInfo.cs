using System.Collections.Generic;

/// <summary>
/// A sprite sheet: the Resources path of its file (fileName, e.g. "FullAtlas/buildings_and_misc")
/// and the frame animations it holds, by name (e.g. "&lt;export name&gt;_idle").
/// </summary>
public class SpriteInfo
{
    /// <summary>A frame animation of the sheet.</summary>
    public class AnimationInfo
    {
    }

    public string fileName;
    public Dictionary<string, AnimationInfo> animationsDic = new Dictionary<string, AnimationInfo>();

    public SpriteInfo(string fileName)
    {
        this.fileName = fileName;
    }
}
