/// <summary>
/// One level of one kind of world-map node (data/BigMapNodeModel.csv): players' bases, PVE camps,
/// quest givers, scenery. A generic node is swapped for the node named in a quest's ActionData while
/// that quest runs.
/// </summary>
public class BigMapNodeModel : BaseModel<BigMapNodeModel>
{
    public string Name;
    public TID TID;
    public string ExportNameBase;
    public string ExportName;
    public string DestroyedExportName;
    public bool ShowName;
    public bool ShowLevel;
    public bool UsePlayerName;
    public bool IsGenericNode;

    public static BigMapNodeModel findByNameAndLevel(string name, int level)
    {
        return FindByName(name, level);
    }

    public bool isPVP() { return TID.ToString().StartsWith("TID_BIG_MAP_NODE_PVP"); }
    public bool isPVE() { return TID.ToString().StartsWith("TID_BIG_MAP_NODE_PVE_"); }
    public bool isQuestGuy() { return TID.ToString().StartsWith("TID_BIG_MAP_NODE_QUEST_GUY_"); }
    public bool isEnv() { return TID.ToString().StartsWith("TID_BIG_MAP_NODE_ENV_"); }
}
