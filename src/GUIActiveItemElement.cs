/*
 * Drives one row of the active-item list. It shows the item, its category cost and icon, and a
 * countdown for items that are not units. It also flips between the item view and a text
 * description with a two-stage scale animation. init may be called many times on a pooled object,
 * but only the first call looks up children. A flip runs firstAnimation, then secondAnimation,
 * then finishAnims, each scheduled _animTime seconds after the last through the global time
 * planner. _showingInfo only changes at the very end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cocos2D;

public class GUIActiveItemElement : MonoBehaviour
{
    private GUIActiveItemDialog _parent;
    private GUIItemItemNormal _normalObject;
    private Item _item;
    private TMPro.TextMeshProUGUI _categoryCost;
    private UnityEngine.UI.Image _imageCategory;
    private GameObject _timeObject;
    private TMPro.TextMeshProUGUI _remainingTime;
    private TimePlanner _timePlan;
    private bool _initialized;

    // additional gameobject to dissapear
    private Transform _itemTransform;
    private Transform _infoTransform;
    private TMPro.TextMeshProUGUI _infoText;

    public bool _showingInfo;
    public bool _doingAnim;
    public float _animTime = 0.3f;

    public void init(GUIActiveItemDialog dialog)
    {
        _parent = dialog;

        // The parent is replaced on every call, but the child lookups below happen only once,
        // since a pooled row can come back here more than once.
        if(_initialized)
        {
            return;
        }

        _normalObject = transform.Find("Item/ItemElementNormal").GetComponent<GUIItemItemNormal>();
        _normalObject.init((GUIItemDialog)null, 0);

        _itemTransform = transform.Find("Item");
        _infoTransform = transform.Find("ItemInfo");
        _infoText = _infoTransform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
        // Rows start on the item view, which matches _showingInfo being false.
        _infoTransform.gameObject.SetActive(false);

        _imageCategory = transform.Find("CategoryImage").GetComponent<UnityEngine.UI.Image>();
        _categoryCost = transform.Find("CategoryCost").GetComponent<TMPro.TextMeshProUGUI>();
        _timeObject = transform.Find("RemainingTime").gameObject;
        _remainingTime = transform.Find("RemainingTime/Remaining").GetComponent<TMPro.TextMeshProUGUI>();

        _initialized = true;
    }

    public void updateData(Item item)
    {
        TimePlanner timeModel = item.getBehavior().getTimePlanner();

        // The category string is upper-cased before it is compared with the enum name, so "units"
        // and "Units" both count as a unit. Only items that are not units show a remaining time.
        bool isUnit = item.getCategory().ToUpper().CompareTo(EItemCategory.UNITS.ToString()) == 0;
        if(!isUnit) // is not unit
        {
            _timeObject.SetActive(true);

            // The countdown reads the globally registered planner with the same id, not the
            // planner object held by the item's behavior.
            _timePlan = SingletonEntity<GlobalTimePlanner>.Instance.findTimePlanner(timeModel.id);
        }
        else // is unit
        {
            _timeObject.SetActive(false);
        }

        _item = item;
        _normalObject.updateData(item.getModel());
        string itemDescripText = TextModel.findByNameAndReplaceLbs(_item.getModel().ItemDescription, new KeyValuePair<string, string>[0]);
        _infoText.text = itemDescripText;
        _categoryCost.text = item.getBehavior().getCategoryCost().ToString();
        _imageCategory.sprite =  item.getCategorySprite();
    }

    public void clickInInfo()
    {
        _parent.clickInInfo(_item.getModel());
    }

    public void firstAnimation()
    {
        _doingAnim = true;

        // The visible side shrinks to zero width over _animTime. At this point _showingInfo still
        // holds the old state.
        if(!_showingInfo){
            Singleton<CCActionManager>.Instance.AddAction(new CCScaleTo(_animTime, 0, 1), _itemTransform, false);
        }
        else{
            Singleton<CCActionManager>.Instance.AddAction(new CCScaleTo(_animTime, 0, 1), _infoTransform, false);
        }

        // After _animTime (0.3 s by default), secondAnimation swaps the sides, so a whole flip
        // takes twice _animTime.
        SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animTime, new InvokeTimeFinish(new Battle(secondAnimation)), 1);
    }

    public void secondAnimation()
    {
        // The hidden side is shown at zero width and grown back to full width, so the row looks as
        // if it turns over.
        if(!_showingInfo){
            _itemTransform.gameObject.SetActive(false);
            _infoTransform.transform.localScale = new Vector3(0, 1, 1);
            _infoTransform.gameObject.SetActive(true);

            Singleton<CCActionManager>.Instance.AddAction(new CCScaleTo(_animTime, 1, 1), _infoTransform, false);
        }
        else{
            _infoTransform.gameObject.SetActive(false);
            _itemTransform.transform.localScale = new Vector3(0, 1, 1);
            _itemTransform.gameObject.SetActive(true);

            Singleton<CCActionManager>.Instance.AddAction(new CCScaleTo(_animTime, 1, 1), _itemTransform, false);
        }

        SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), _animTime, new InvokeTimeFinish(new Battle(finishAnims)), 1);
    }

    private void finishAnims()
    {
        _doingAnim = false;
        // _doingAnim is cleared and the state is flipped only now, after both halves have run.
        _showingInfo = !_showingInfo;
    }

	public void clickInRemoveItem()
    {
        _parent.clickInDestroyItem(_item);
    }

	private void OnEnable()
	{
        // Unity stops coroutines when an object is disabled, so the countdown restarts each time
        // the row is enabled. It needs _timePlan, which only items that are not units set.
        if(_timePlan != null)
        {
            StartCoroutine(updateCorutine());
        }
    }

    IEnumerator updateCorutine()
    {
        while(true)
		{
			// The text is refreshed once per second from the planner's remaining seconds for as
			// long as the row stays active.
			_remainingTime.text = TimeUtils.getTimeString(_timePlan.remainingTotalTimeSec, false, 2);

			yield return new WaitForSeconds(1.0f);
		}
    }

    public Item getItem()
    {
        return _item;
    }
}
