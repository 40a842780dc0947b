/// <summary>
/// The shared arrows drawn around the selected building to show that it can be dragged.
/// </summary>
public class MoveArrowParent : BHUD
{
}
