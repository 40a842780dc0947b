/// <summary>
/// Debug drawing switches, reached through Singleton&lt;DebugConstants&gt;; all off unless a debug
/// session turns them on.
/// </summary>
public class DebugConstants
{
    public bool drawBuildingsAttackRange;
    public bool drawTriggers;
}
