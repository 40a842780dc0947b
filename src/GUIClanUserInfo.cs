using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One member row of the clan info tab: place in the list, level, name, role and crowns; the player's own row is
/// tinted. A click opens the member menu through the tab.
/// </summary>
public class GUIClanUserInfo : MonoBehaviour
{
    private static readonly Color MY_ROW_COLOR = new Color(0.75f, 1f, 0.75f);

    private GUIClanInfoTab _clanInfoTab;
    private ClanInfo.ClanMemberInfo _userInfo;

    private Image _background;
    private TextMeshProUGUI _positionText;
    private TextMeshProUGUI _levelText;
    private TextMeshProUGUI _nameText;
    private TextMeshProUGUI _roleText;
    private TextMeshProUGUI _crownsText;

    public void init()
    {
        _background = GetComponent<Image>();
        _positionText = transform.Find("Position").GetComponent<TextMeshProUGUI>();
        _levelText = transform.Find("LevelBadge/LevelText").GetComponent<TextMeshProUGUI>();
        _nameText = transform.Find("Name").GetComponent<TextMeshProUGUI>();
        _roleText = transform.Find("Role").GetComponent<TextMeshProUGUI>();
        _crownsText = transform.Find("Crowns/CrownsAmount").GetComponent<TextMeshProUGUI>();
    }

    public void updateData(GUIClanInfoTab clanInfoTab, ClanInfo.ClanMemberInfo userInfo, int position, bool isMe)
    {
        _clanInfoTab = clanInfoTab;
        _userInfo = userInfo;
        _positionText.text = position.ToString();
        _levelText.text = userInfo.level.ToString();
        _nameText.text = userInfo.name;
        _crownsText.text = userInfo.crowns.ToString();
        _background.color = isMe ? MY_ROW_COLOR : Color.white;
        updateRole(userInfo.role);
    }

    /// <summary>Gives the member its new role (the tab's list holds the same member) and shows the role's name.</summary>
    public void updateRole(int role)
    {
        _userInfo.role = role;
        ClanRoleModel roleModel = ClanRoleModel.getRoleByID(role);
        _roleText.text = roleModel != null ? TextModel.findByNameAndReplaceLbs(roleModel.ClanRoleName) : string.Empty;
    }

    public void click()
    {
        _clanInfoTab.clickInClanUserInfo(this);
    }

    public ClanInfo.ClanMemberInfo getUserInfo()
    {
        return _userInfo;
    }
}
