/*
 * Fills one row of the clan search list from a ClanInfo and relays clicks on it to the owning
 * search tab. init caches the child widgets once and must run before updateData, which reads them.
 * updateData keeps the tab and clan, then draws the badge, flag, texts and counts. click passes
 * this row back, and the tab can then read the clan through getClanInfo.
 */
using System.Collections.Generic;
using GarnoVik.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIClanInfoElement : MonoBehaviour
{
	private bool _initialized;

	private TextMeshProUGUI _position;

	private Image _honorBg;

	private Image _iconBg;

	private Image _iconSymbol;

	private TextMeshProUGUI _clanNameAndTag;

	private TextMeshProUGUI _countryAndCrown;

	private TextMeshProUGUI _memberAmount;

	private TextMeshProUGUI _crownsAmount;

	private GUISearchClanTab _parent;

	private ClanInfo _clanInfo;

	public void init()
	{
		// The flag turns repeat calls into no-ops, so the widgets are searched for only once.
		if (!_initialized)
		{
			_honorBg = base.transform.Find("ClanFlag/HonorBg").GetComponent<Image>();
			_iconBg = base.transform.Find("ClanFlag/IconBg").GetComponent<Image>();
			_iconSymbol = base.transform.Find("ClanFlag/IconSymbol").GetComponent<Image>();
			_clanNameAndTag = base.transform.Find("ClanData/ClanNameAndTag").GetComponent<TextMeshProUGUI>();
			_countryAndCrown = base.transform.Find("ClanData/CountryAndCronws").GetComponent<TextMeshProUGUI>();
			_memberAmount = base.transform.Find("Members/MemberAmount").GetComponent<TextMeshProUGUI>();
			_crownsAmount = base.transform.Find("Crowns/CrownsAmount").GetComponent<TextMeshProUGUI>();
			_initialized = true;
		}
	}

	public void updateData(GUISearchClanTab guiJoinClanDialog, ClanInfo clanInfo)
	{
		_parent = guiJoinClanDialog;
		_clanInfo = clanInfo;
		ClanHonorModel honorModel = ClanHonorModel.getHonorModel(_clanInfo.honor);
		// Without an honor model for this honor value the badge is hidden, so a row that is
		// updated again keeps no earlier badge.
		if (honorModel != null)
		{
			_honorBg.gameObject.SetActive(true);
			_honorBg.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(honorModel.LevelBadgeExportName);
			_honorBg.SetNativeSize();
			// Images are drawn at twice their native size. The badge is then raised by OffsetY
			// times its world y-scale, divided by the parent's local y-scale.
			_honorBg.rectTransform.sizeDelta *= 2f;
			_honorBg.transform.localPosition = Vector3.up * honorModel.OffsetY * _honorBg.transform.lossyScale.y / _honorBg.transform.parent.localScale.y;
		}
		else
		{
			_honorBg.gameObject.SetActive(false);
		}
		_iconBg.color = ClanFlagModel.getColor(_clanInfo.iconBannerColor);
		_iconBg.SetNativeSize();
		_iconBg.rectTransform.sizeDelta *= 2f;
		_iconSymbol.sprite = ClanFlagModel.getIconUI(_clanInfo.iconSymbol);
		_iconSymbol.color = ClanFlagModel.getColor(_clanInfo.iconSymbolColor);
		_iconSymbol.SetNativeSize();
		_iconSymbol.rectTransform.sizeDelta *= 2f;
		// The clan tag fills the "<current>" placeholder of the localized tag text. That text is
		// coloured and followed by a space and the clan name.
		KeyValuePair<string, string> arg = new KeyValuePair<string, string>("<current>", _clanInfo.tag);
		string text = "<color=#B77AC9FF>";
		text += TextModel.findByNameAndReplaceLbs(TID.TID_TAG_TEXT, arg);
		text += "</color>";
		text = text + " " + _clanInfo.name;
		_clanNameAndTag.text = text;
		// The country name is read from the parent tab's countries, indexed by the clan's country
		// value.
		text = _parent.getCountries().getCountries()[_clanInfo.country];
		text = text + " - " + _clanInfo.reqCrowns;
		text = text + " " + TextModel.findByNameAndReplaceLbs(TID.TID_WORD_CROWNS_NEEDED);
		_countryAndCrown.text = text;
		int maxMembers = BaseModel<GlobalsModel>.FindByName("CLAN_MAX_MEMBERS").NumberValue;
		// For example, 12 members and a CLAN_MAX_MEMBERS of 50 show "12/50".
		_memberAmount.text = _clanInfo.numMembers + "/" + maxMembers;
		_crownsAmount.text = _clanInfo.crowns.ToString();
	}

	public void click()
	{
		_parent.clickInClanInfoElements(this);
	}

	public ClanInfo getClanInfo()
	{
		return _clanInfo;
	}
}
