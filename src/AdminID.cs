/// <summary>
/// Hands out the ids of the game's entities and items. Ids that come from saved state are reported
/// with lastUsedID, so new ids are always above every id in use.
/// </summary>
public static class AdminID
{
    private static int lastID;

    public static int getNextValidID()
    {
        return ++lastID;
    }

    public static void lastUsedID(int id)
    {
        if (id > lastID)
            lastID = id;
    }

    public static void clear()
    {
        lastID = 0;
    }
}
