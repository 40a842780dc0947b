/// <summary>
/// The kinds of floating element over the battle map, each from its own pool: a number or text, a
/// critical-hit number, an image.
/// </summary>
public enum FloatingElementType
{
    TEXT,
    CRITICAL_TEXT,
    IMAGE
}
