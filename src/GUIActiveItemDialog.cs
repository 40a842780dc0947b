/*
 * Lists the player's active items by category, shows a current/maximum active count for each
 * category, and lets the player destroy an item after confirming. Awake builds two dictionaries
 * keyed by category from fixed child paths and registers the dialog with _GUIManager. show fills
 * every category list from the inventory with pooled GUIActiveItemElement rows and refreshes the
 * counters; hide destroys those rows, so each show starts from empty lists. A destroy click stores
 * the item in _lastItem and opens a confirmation. Accepting it removes the item from the inventory
 * and its row from the matching list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GUIActiveItemDialog : GUIElement
{
    public Dictionary<EItemCategory, TMPro.TextMeshProUGUI> _activeAmounts;
    public Dictionary<EItemCategory, UIList> _listActiveElement;

    private Item _lastItem;
    private EItemCategory _lastCat;

    protected override void Awake()
	{
        base.Awake();
        
        _activeAmounts = new Dictionary<EItemCategory, TMPro.TextMeshProUGUI>();
        _listActiveElement = new Dictionary<EItemCategory, UIList>();

        initElements();

        _GUIManager.setActiveItemDialog(this);
    }

    public void initElements()
    {
        StringBuilder builder = new StringBuilder();
        // Walks every category from UNITS up to, but not including, SIZE, so the enum values must
        // be consecutive with SIZE last. For UNITS the first path is
        // "Dialog/Content/TopPanel/units/amount".
        for(EItemCategory cat = EItemCategory.UNITS;cat != EItemCategory.SIZE; cat++)
        {
            builder.Append("Dialog/Content/TopPanel/").Append(cat.ToString().ToLower()).Append("/amount");
            _activeAmounts[cat] = transform.Find(builder.ToString()).GetComponent<TMPro.TextMeshProUGUI>();

            // The builder must be cleared before each new path, or the second path would be
            // appended to the first.
            builder.Length = 0;
            builder.Append("Dialog/Content/BotPanel/").Append(cat.ToString().ToLower()).Append("/Category/Scroll/List");
            _listActiveElement[cat] = transform.Find(builder.ToString()).GetComponent<UIList>();

            builder.Length = 0;
        }
    }

    public void generateItemsList()
    {
        List<Item> itemList;
        foreach(KeyValuePair<EItemCategory, ItemCategory> elem in Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().getAllActiveItems())
        {
            itemList = elem.Value.getActiveItems();
            for(int i = 0;i < itemList.Count;i++)
            {
                generateItemElement(itemList[i], _listActiveElement[elem.Key].transform);
            }
            
            // After the rows are added, the list is laid out again and resized so the scroll area
            // matches its content.
            _listActiveElement[elem.Key].Reposition(false);
            _listActiveElement[elem.Key].resize(0,0);
        }
    }

    private GUIActiveItemElement generateItemElement(Item item, Transform parent)
    {
        // Rows are taken from a shared pool, and init does its child lookups only the first time
        // an element is used.
        GUIActiveItemElement element = PoolSystem.guiInventoryActiveItemPrefabPool.newObject().GetComponent<GUIActiveItemElement>();
        element.transform.SetParent(parent);
        element.transform.localScale = Vector3.one;

        element.init(this);

        element.updateData(item);

        return element;
    }

    public void updateItemList()
    {

    }

    public void clickInBack()
    {
        hide();
    }

    public void clickInDestroyItem(Item item)
    {
        _lastItem = item;

        GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
        info.oneButton = false;
        info.headerText = TID.TID_DELETE_ITEM_HEADER;
        info.mainText = TID.TID_DELETE_ITEM;
        // The item is destroyed only in acceptDestroy, after the player confirms. _lastItem stays
        // set until the next destroy click.
        info.acceptMethod = acceptDestroy;

        Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
    }

    public void addListeners()
    {
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().OnItemChange += onItemChange;
    }

    public void removeListeners()
    {
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().OnItemChange -= onItemChange;
    }

    private void acceptDestroy()
    {
        Debug.Log("acept to destory " + _lastItem.getName());
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().destroyItem(_lastItem);

        // The item's category string decides which list loses a row.
        EItemCategory cat = ItemInventory.EItemCategoryFromString(_lastItem.getModel().ItemCategory);
        refreshListCat(cat);
    }

    private void refreshListCat(EItemCategory itemCat)
    {
        _lastCat = itemCat;

        GUIActiveItemElement findComponent = null;
        // Stops at the first row whose item is the destroyed one.
        foreach(Transform child in _listActiveElement[itemCat].transform)
        {
            findComponent = child.GetComponent<GUIActiveItemElement>();
            if(findComponent.getItem() == _lastItem)
            {
                break;
            }
        }
        if(findComponent != null){
            // Unparenting first takes the row out of the list at once. Destroy only removes the
            // object at the end of the frame, so the Reposition below would otherwise still count
            // it.
            findComponent.transform.SetParent(null);
            Destroy(findComponent.gameObject);
        }

        _listActiveElement[_lastCat].Reposition(false);
        _listActiveElement[_lastCat].resize(0, 0);

        updateActiveCounters();
    }

    private void onItemChange(int index, Item item)
    {
        updateActiveCounters();
    }

    private void clearList()
    {
        for(EItemCategory cat = EItemCategory.UNITS;cat != EItemCategory.SIZE; cat++)
        {
            foreach(Transform child in _listActiveElement[cat].transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private void updateActiveCounters()
    {
        // The inventory totals are recomputed before they are read, so the counts include a
        // just-destroyed item. A category with 2 of 5 active items shows "2/5".
        Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().updateActiveValues();

        int cur = 0;
        int max = 0;
        for(EItemCategory cat = EItemCategory.UNITS;cat != EItemCategory.SIZE; cat++)
        {
            cur = Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().getCurActiveItem(cat);
            max = Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory().getMaxActiveItem(cat);

            _activeAmounts[cat].text = cur + "/" + max;
        }
    }

    public override void show(bool addToPopUpOpen = true)
    {
        // Rows and counters are filled before the base show makes the dialog visible.
        generateItemsList();
        updateActiveCounters();

        base.show(true);
    }

    public override void hide()
    {
        clearList();

        base.hide();
    }

    private void OnDisable()
    {
        // Disabling also tells _GUIManager that the dialog is hidden and drops the inventory
        // listener.
        _GUIManager.hideDialog();
        removeListeners();
    }

	private void OnDestroy()
	{
        if(GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting){
            return;
        }

        removeListeners();
    }

    public void clickInInfo(ItemModel itemModel)
    {
        // The info dialog gets the model of what the item spawns, not the item model itself.
        ICommonModel model = itemModel.getModelItemSpawn();

        _GUIManager.openDialog("GUIInfoDataDialog", model);
    }
}
