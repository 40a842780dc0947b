/*
 * Runs the chest roulette strip. generateSlotMachine builds a ChestSlotMachine, which supplies the
 * items, the end index and the spin time. generateRoulletteElements fills the scrolling list from
 * a pool in timed batches. initRoullette, called before or after loading finishes, computes the
 * target offset and starts the spin 0.1 s later. Update then moves the list along the graphic's
 * curve each frame until the spin time is used up, and finishSlot snaps the list to the target and
 * opens the roulette info on the dialog; hide returns the pooled items.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GUIChestSlotMachine : GUIElement
{
    public TreasureChestGraphic _graphic;
    private AnimationCurve _curve;

    public ItemModel[] _items;
    public int _index;

    [Header("ElemtPerTick")]
    public int currentIndex = 99;

    private GUIItemDialog _itemDialog;

    private List<Transform> _roulletteElemnets;

    private UIList _roulletteList;
    private ChestSlotMachine _chestSlotMachine;

    private RectTransform _listTransform;

    private float _sizeOneElement;

    private bool _working;
    private float _timeTotal;
    private float _acum;
    private Vector3 _originalAnchored;
    private Vector3 _distanceToArrow;
    private int _debug;
    private Vector3 _preCalculation; 

    private bool _finishLoad;
    private float _lastPosition;

    private bool _generatingElements;
    private bool _startWhenFinish;

    private Vector3 _initialListPos;

    public void init(GUIItemDialog itemDialog)
    {
        _itemDialog = itemDialog;
        _roulletteList = transform.Find("Scroll/List").GetComponent<UIList>();
        _listTransform = _roulletteList.GetComponent<RectTransform>();     
        _debug = 0;
        _finishLoad = false;

        _curve = _graphic.curves;
        _roulletteElemnets = new List<Transform>();
    }

    public ChestSlotMachine generateSlotMachine(Item item, ItemInventory itemInventory)
    {
        _chestSlotMachine = new ChestSlotMachine(item.getID(), item.getChestTID(), item.getlevel(), item.getContainsItemModel(), itemInventory);
        return _chestSlotMachine;
    }

    public void generateRoulletteElements()
    {
        // The list's start position is captured on the first call, while its x is still zero, and
        // is restored on every later call, so each spin starts from the same place.
        if (_initialListPos.x == 0)
        {
            _initialListPos = _roulletteList.transform.position;
        }
        _roulletteList.transform.position = _initialListPos;
        _debug = 0;
        _index = 0;
        _items = _chestSlotMachine.getElements();

        _roulletteElemnets = new List<Transform>();

        _generatingElements = true;
        generateRoulletteElementsCoroutine();
    }
    /// <summary>
    /// Adds items from _index onward until a batch is used up, then schedules itself again 0.02 s
    /// later. With 250 items and a batch of 99 it runs three times, adding 99, 99 and then 52.
    /// </summary>
    public void generateRoulletteElementsCoroutine()
    {
        int cont = currentIndex;
        while (_index < _items.Length)
        {
            _roulletteElemnets.Add(generateSingleRoulletteItem(_items[_index]));
            cont--;
            if(cont<=0)
            {
                _index++;
                SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 0.02f, new InvokeTimeFinish(generateRoulletteElementsCoroutine), 1);
                return;
            }
            _index++;
        }

        _finishLoad = true;
        _roulletteList.Reposition(); //Do this one time
        _roulletteList.resize(0, 0);  //Resize 
        enabled = false;

        // Spacing of one slot, the item width plus the list spacing, used to turn the end index
        // into a distance; index 0 is read, so at least one item must exist.
        _sizeOneElement = _roulletteElemnets[0].GetComponent<RectTransform>().sizeDelta.x + _roulletteList._spaceBetween;

        _generatingElements = false;
        // Starts a spin that was requested while the elements were still loading.
        if(_startWhenFinish)
        {
            initRoullette();
        }
    }

    private Transform generateSingleRoulletteItem(ItemModel elemnt)
    {
        GUIItemItemNormal newItemView = PoolSystem.guiRouletteInventoryItemPrefabPool.newObject().GetComponent<GUIItemItemNormal>();
        newItemView.transform.SetParent(_listTransform.transform);
        newItemView.transform.localScale = Vector3.one;
        newItemView.init(null, _debug);
        newItemView.updateData(elemnt);
        newItemView.name = string.Empty + (_debug++);
        return newItemView.transform;
    }

    public void initRoullette()
    {
        // A request made during loading is deferred; the loader calls back here when it is done.
        if(_generatingElements)
        {
            _startWhenFinish = true;
            return;
        }
        enabled = true;
        _distanceToArrow = Vector3.right * (_listTransform.anchoredPosition.x - _listTransform.transform.localPosition.x);
        _timeTotal = _chestSlotMachine.getTime();
        // Target in slot units, shifted by the arrow's offset. End index 40, offset 150 and slot
        // size 100 give 38.5, so _preCalculation moves the list 3850 units left.
        _lastPosition = (float)_chestSlotMachine.getEndPos() - (_distanceToArrow.x / _sizeOneElement);
        _preCalculation = -1 * Vector3.right * _sizeOneElement * _lastPosition;
        _originalAnchored = _listTransform.anchoredPosition;
        // The y value is set to 0, so the spin moves the list only horizontally.
        _originalAnchored = new Vector3(_originalAnchored.x, 0, _originalAnchored.z);

        SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 1.0f/10.0f, new InvokeTimeFinish(startWork), 1);//delay of 0.1s
    }

    private void startWork()
    {
        _acum = 0;
        _working = true;
    }

    private void finishSlot()
    {
        _listTransform.anchoredPosition = _originalAnchored + _preCalculation;
        enabled = false;
        _working = false;
        Singleton<BattleMap>.Instance.getEffectManager().removeEffectByName("Roulette Spin");
        // The info view opens one second after the strip stops.
        SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), 1, new InvokeTimeFinish(_itemDialog.openRouletteInfo), 1);
    }

    private void Update()
    {
        if (!_working)
            return;

        _acum += (Time.deltaTime);
        // The curve maps the elapsed fraction of the spin time to a fraction of the full offset,
        // so it sets the easing; finishSlot then places the list exactly at the full offset.
        _listTransform.anchoredPosition = _originalAnchored + _preCalculation * _curve.Evaluate(_acum / _timeTotal);

        if (_acum >= _timeTotal)
        {
            finishSlot();
        }
    }

    public override void hide()
    {
        // Returns every generated item to the pool before hiding, so the next load starts from an
        // empty list.
        if(_roulletteElemnets != null)
        {
            for (int i = 0; i < _roulletteElemnets.Count; i++)
            {
                PoolSystem.guiRouletteInventoryItemPrefabPool.free(_roulletteElemnets[i].gameObject);
            }
            _roulletteElemnets.Clear();
        }
        base.hide();
    }

    public bool canOpen()
    {
        return _finishLoad;
    }

    public void resetSlot()
    {
        // Uses the position saved by initRoullette.
        _listTransform.anchoredPosition = _originalAnchored;
    }
}
