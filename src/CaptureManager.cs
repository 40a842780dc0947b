using System.Collections.Generic;

/// <summary>The PvE nodes the player holds, by node id (a later capture of the same node replaces the earlier).</summary>
public class CaptureManager
{
    private readonly Dictionary<string, CaptureInfo> captures = new Dictionary<string, CaptureInfo>();

    public void addCaptureInfo(CaptureInfo info)
    {
        captures[info.PVEId] = info;
    }
}
