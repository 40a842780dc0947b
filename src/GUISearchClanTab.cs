using System.Collections.Generic;
using GarnoVik.Game;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clan search tab: the text of its input goes to the server (SearchClan; empty: every clan), and the clans
/// it answers ({"c":[clans]}, as ClanInfo reads them, without members) fill the rows (GUIClanInfoElement) of its
/// scroll. A row's click opens that clan in the dialog's info tab.
/// </summary>
public class GUISearchClanTab : MonoBehaviour
{
    private GUIClanDialog _clanDialog;
    private InputField _searchInput;
    private UIInfiniteScroll _scroll;
    private LoadingImg _noData;
    private Countries _countries;
    private List<ClanInfo> _clans = new List<ClanInfo>();

    public void init(GUIClanDialog clanDialog)
    {
        _clanDialog = clanDialog;
        _searchInput = transform.Find("Top/SearchInput").GetComponent<InputField>();
        _scroll = transform.Find("Bot/Scroll").GetComponent<UIInfiniteScroll>();
        _noData = transform.Find("Bot/NoData").GetComponent<LoadingImg>();
        _countries = new Countries();
        foreach (Transform row in _scroll.content)
        {
            row.GetComponent<GUIClanInfoElement>().init();
        }
        _scroll.onUpdateElement.AddListener(updateClanElement);
    }

    public void show()
    {
        gameObject.SetActive(true);
        clickInSearch();
    }

    public void hide()
    {
        _noData.hide();
        gameObject.SetActive(false);
    }

    public void clickInSearch()
    {
        _clans = new List<ClanInfo>();
        _scroll.SetNumElements(0);
        _noData.show();
        Client.sendCmd(CMD.SearchClan, onSearchAnswer, _searchInput.text.Trim());
    }

    private void onSearchAnswer(ClientAction clientAction)
    {
        if (!clientAction.success())
        {
            return;
        }
        _noData.hide();
        _clans = new List<ClanInfo>();
        foreach (JSONNode clan in clientAction.getResponse()["c"].Children)
        {
            _clans.Add(new ClanInfo(clan));
        }
        _scroll.SetNumElements(_clans.Count);
        _scroll.moveTop();
    }

    /// <summary>Fills a row with the clan at pos, or hides it past the list.</summary>
    public void updateClanElement(GameObject row, int pos)
    {
        if (pos >= _clans.Count)
        {
            if (row.activeSelf)
            {
                row.SetActive(false);
            }
            return;
        }
        if (!row.activeSelf)
        {
            row.SetActive(true);
        }
        row.GetComponent<GUIClanInfoElement>().updateData(this, _clans[pos]);
    }

    public void clickInClanInfoElements(GUIClanInfoElement element)
    {
        _clanDialog.showClanInfo(element.getClanInfo().id, true);
    }

    public Countries getCountries()
    {
        return _countries;
    }
}
