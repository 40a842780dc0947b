using Cocos2D;
using UnityEngine;

/// <summary>
/// The small menu a clan member's row opens in the clan info tab: view in map, donate troops, promote, demote,
/// kick out. Which buttons show depends on the player's role in the clan against the member's (no role: not a
/// member of this clan). It fades in on show() and out on hide().
/// </summary>
public class GUIPlayerInfoMenu : MonoBehaviour
{
    public float _timeAnimation = 0.2f;

    private GUIClanInfoTab _clanInfoTab;
    private GUIClanUserInfo _userInfo;
    private CanvasGroup _canvas;

    private GameObject _viewInMapButton;
    private GameObject _donateButton;
    private GameObject _promoteButton;
    private GameObject _demoteButton;
    private GameObject _kickOutButton;

    private bool _hiding;

    public void init(GUIClanInfoTab clanInfoTab)
    {
        _clanInfoTab = clanInfoTab;
        _canvas = GetComponent<CanvasGroup>();
        _viewInMapButton = transform.Find("ViewInMap").gameObject;
        _donateButton = transform.Find("Donate").gameObject;
        _promoteButton = transform.Find("Promote").gameObject;
        _demoteButton = transform.Find("Demote").gameObject;
        _kickOutButton = transform.Find("KickOut").gameObject;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the buttons for this member: the player's own row offers only the map; a member of the player's
    /// clan can get troops; roles above the member's can kick, demote (not below the first role) and promote
    /// (an officer up to below its own role, the leader up to leader, which hands over the lead).
    /// </summary>
    public void updateData(ClanRoleModel myRole, GUIClanUserInfo userInfo)
    {
        _userInfo = userInfo;
        transform.position = userInfo.transform.position;

        ClanInfo.ClanMemberInfo member = userInfo.getUserInfo();
        bool isMe = member.id == Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
        bool sameClan = myRole != null && !isMe;
        bool above = sameClan && myRole.CanModifySettings && member.role < myRole.RoleID;

        _viewInMapButton.SetActive(true);
        _donateButton.SetActive(sameClan);
        _kickOutButton.SetActive(above);
        _demoteButton.SetActive(above && member.role > 0);
        _promoteButton.SetActive(above && (member.role + 1 < myRole.RoleID || myRole.RoleID == ClanInfo.LEADER_ROLE));
    }

    public void show()
    {
        CancelInvoke("hideDelayed");
        _hiding = false;
        gameObject.SetActive(true);
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_canvas);
        _canvas.alpha = 0f;
        Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeInCanvasGroup(_timeAnimation, 0f, 1f), _canvas);
    }

    public void hide()
    {
        if (!gameObject.activeSelf || _hiding)
        {
            return;
        }
        _hiding = true;
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_canvas);
        Singleton<CCActionManager>.Instance.AddAction(new CCActionFadeOutCanvasGroup(_timeAnimation, 1f, 0f), _canvas);
        Invoke("hideDelayed", _timeAnimation);
    }

    private void hideDelayed()
    {
        _hiding = false;
        gameObject.SetActive(false);
    }

    public bool isVisible()
    {
        return gameObject.activeSelf;
    }

    public bool isHidding()
    {
        return _hiding;
    }

    public void clickInViewInMap()
    {
        _clanInfoTab.clickInViewInMap(_userInfo);
    }

    public void clickInDonate()
    {
        _clanInfoTab.clickInDonate(_userInfo);
    }

    public void clickInPromote()
    {
        _clanInfoTab.clickInPromote(_userInfo);
    }

    public void clickInDemote()
    {
        _clanInfoTab.clickInDemote(_userInfo);
    }

    public void clickInKickOut()
    {
        _clanInfoTab.clickInKickOut(_userInfo);
    }
}
