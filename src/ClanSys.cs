using System.Globalization;
using UnityEngine;

/// <summary>
/// A player's clan: the ClanInfo the game state or the clan dialog gives it (null: no clan), raised through
/// OnClanInfoChangeEvent on each change, and the main player's requests for troops: a request is a message in
/// the clan chat, allowed again REQUEST_TROOPS_WAIT_SEC later (the time is saved, so it outlives a restart).
/// </summary>
public class ClanSys
{
    public delegate void ClanInfoChange(ClanInfo clanInfo);
    public event ClanInfoChange OnClanInfoChangeEvent;

    private const string TIME_NEXT_REQUEST_KEY = "CLAN_TIME_NEXT_REQUEST";
    public const double REQUEST_TROOPS_WAIT_SEC = 600;

    private readonly bool _mainPlayer;
    private ClanInfo _clanInfo;
    private bool _leavingClan;
    private double _timeNextRequest;

    public ClanSys(bool mainPlayer)
    {
        _mainPlayer = mainPlayer;
        if (_mainPlayer)
        {
            double.TryParse(SaveSys.getString(TIME_NEXT_REQUEST_KEY, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out _timeNextRequest);
        }
    }

    public void setClanInfo(ClanInfo clanInfo)
    {
        _clanInfo = clanInfo;
        if (OnClanInfoChangeEvent != null)
        {
            OnClanInfoChangeEvent(_clanInfo);
        }
    }

    public ClanInfo getClanInfo()
    {
        return _clanInfo;
    }

    public bool hasClan()
    {
        return _clanInfo != null && !string.IsNullOrEmpty(_clanInfo.id);
    }

    public bool belongsToMyClan(string clanId)
    {
        return hasClan() && !string.IsNullOrEmpty(clanId) && clanId == _clanInfo.id;
    }

    /// <summary>True while a LeaveClan request of this player waits for its answer.</summary>
    public void setLeavingClan(bool leaving)
    {
        _leavingClan = leaving;
    }

    public bool isLeavingClan()
    {
        return _leavingClan;
    }

    /// <summary>Server time (s) from which the player may request troops again.</summary>
    public double getTimeNextRequest()
    {
        return _timeNextRequest;
    }

    /// <summary>
    /// Asks the clan for troops with a chat message (GUIChat.specialMsgRequestDonation). Refused, with a message,
    /// before the wait is over or while the support camp is full. Returns whether the request went out.
    /// </summary>
    public bool requestTroops()
    {
        if (!hasClan())
        {
            return false;
        }
        double now = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();
        if (now < _timeNextRequest)
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_REQUEST_SUPPORT_ERROR_WAIT_TIME, Color.red);
            return false;
        }
        SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
        if (supportSys.getHousingSpaceAllUnits() >= supportSys.getMaxHousingSpace())
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_REQUEST_SUPPORT_ERROR_FULL_CAMP, Color.red);
            return false;
        }
        Singleton<GUIManager>.Instance.getChat().specialMsgRequestDonation();
        _timeNextRequest = now + REQUEST_TROOPS_WAIT_SEC;
        SaveSys.setString(TIME_NEXT_REQUEST_KEY, _timeNextRequest.ToString("R", CultureInfo.InvariantCulture));
        return true;
    }

    public void dispose()
    {
        OnClanInfoChangeEvent = null;
    }
}
