/// <summary>A clan member's role by number (data/ClanRoleModel.csv): 4 is the leader.</summary>
public class ClanRoleModel : BaseModel<ClanRoleModel>
{
    public string Name;
    public int RoleID;
    public string ClanRoleName;
    public bool CanModifySettings;

    public static ClanRoleModel getRoleByID(int roleID)
    {
        return findByProperty("RoleID", roleID);
    }
}
