using UnityEngine;

/// <summary>
/// The clan dialog, with two tabs: a clan's info (GUIClanInfoTab: the player's own clan, or the one asked for
/// with setClanIdToRequest) and the clan search (GUISearchClanTab, what a player without a clan sees first).
/// While one of its commands waits for the server (isRequesting) no other is sent.
/// </summary>
public class GUIClanDialog : GUIDialog
{
    private GUIClanInfoTab _clanInfoTab;
    private GUISearchClanTab _searchClanTab;

    private string _clanIdToRequest = string.Empty;
    private bool _requesting;

    protected override void Awake()
    {
        base.Awake();
        _clanInfoTab = transform.Find("Dialog/Content/ClanInfoTab").GetComponent<GUIClanInfoTab>();
        _searchClanTab = transform.Find("Dialog/Content/SearchClanTab").GetComponent<GUISearchClanTab>();
        _clanInfoTab.init(this);
        _searchClanTab.init(this);
        _clanInfoTab.gameObject.SetActive(false);
        _searchClanTab.gameObject.SetActive(false);
    }

    /// <summary>Shows the clan asked for, else the player's clan, else the search.</summary>
    public override void updateData()
    {
        string clanId = _clanIdToRequest;
        _clanIdToRequest = string.Empty;
        ClanSys clanSys = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys();
        if (string.IsNullOrEmpty(clanId) && clanSys.hasClan())
        {
            clanId = clanSys.getClanInfo().id;
        }
        if (string.IsNullOrEmpty(clanId))
        {
            clickInSearchTab();
        }
        else
        {
            showClanInfo(clanId, false);
        }
    }

    /// <summary>Opens the info tab on a clan; from the search, the search stays under it for the back button.</summary>
    public void showClanInfo(string clanId, bool fromSearch)
    {
        if (!fromSearch)
        {
            _searchClanTab.hide();
        }
        _clanInfoTab.gameObject.SetActive(true);
        _clanInfoTab.setShowBackButton(fromSearch);
        _clanInfoTab.setClanIdRequesting(clanId);
        _clanInfoTab.updateData();
    }

    public void clickInSearchTab()
    {
        _clanInfoTab.hide();
        _searchClanTab.show();
    }

    public void clickInMyClanTab()
    {
        if (Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan())
        {
            showClanInfo(Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().getClanInfo().id, false);
        }
        else
        {
            clickInSearchTab();
        }
    }

    /// <summary>The clan's settings are edited in the clan creation dialog.</summary>
    public void clickInClanSettings()
    {
        Singleton<GUIManager>.Instance.openDialog(GUIManager.Dialogs.CreateClanDialog);
    }

    public void setClanIdToRequest(string clanId)
    {
        _clanIdToRequest = clanId;
    }

    public bool isRequesting()
    {
        return _requesting;
    }

    public void setRequesting(bool requesting)
    {
        _requesting = requesting;
    }

    public override void hide()
    {
        _clanInfoTab.hide();
        _searchClanTab.hide();
        base.hide();
    }
}
