/// <summary>
/// Sides of a building (or wall) that a unit may stand on to reach it; a set of them is their sum.
/// all_sides: any side.
/// </summary>
[System.Flags]
public enum Side
{
    no_side = 0,
    top = 1,
    bottom = 2,
    right = 4,
    left = 8,
    all_sides = top | bottom | right | left
}
