/// <summary>A PvE node the player captured: its id, level, big-map cell and kind, when it was captured and when it last paid out (server seconds).</summary>
public class CaptureInfo
{
    public string PVEId;
    public int PVELvl;
    public Point PVEPos;
    public TID PVEType;
    public double timeCaptured;
    public double lastProcessTime;
}
