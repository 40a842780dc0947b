/// <summary>
/// One animation of one unit (data/AnimationModel.csv), named "&lt;unit Name&gt;_&lt;walk|attack|die|idle&gt;":
/// its sprite name, whether it loops, and the frame on which an attack hits.
/// </summary>
public class AnimationModel : BaseModel<AnimationModel>
{
    public string Name;
    public string ExportName;
    public bool Looping;
    public int ActionFrame;
}
