/*
 * Mirrors the main player's item inventory into pooled slot objects, keeps one selected position,
 * and acts on that item. Every action rereads the inventory by position and then rebuilds the
 * slots, so the slots are only a view, and they go back to the pool on hide. Opening a chest runs
 * through the slot machine and keeps its ChestSlotMachine in _opening until openRouletteInfo ends
 * the spin.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The inventory dialog: a picture per slot of the main player's inventory (Dialog/Content/Inventory/
/// Scroll/List) and the selected item's name and description. The selected item can be used, thrown
/// away, or, for a chest, opened: the slot machine (Dialog/SlotMachine) spins to the prize, and then
/// the prize is shown (Dialog/ChestItemInfo).
/// </summary>
public class GUIItemDialog : GUIElement
{
    private UIList _list;
    private TextMeshProUGUI _selectedName;
    private TextMeshProUGUI _selectedDescription;
    private GUIChestSlotMachine _slotMachine;
    private GUIChestItemInfoPanel _chestItemInfo;
    private readonly List<GUIItemItemNormal> _slots = new List<GUIItemItemNormal>();
    /// <summary>
    /// -1 means nothing is selected; otherwise this is an inventory position, not a slot object.
    /// </summary>
    private int _selected = -1;
    private ChestSlotMachine _opening;

    protected override void Awake()
    {
        base.Awake();
        _list = transform.Find("Dialog/Content/Inventory/Scroll/List").GetComponent<UIList>();
        _selectedName = transform.Find("Dialog/Content/Selected/Name").GetComponent<TextMeshProUGUI>();
        _selectedDescription = transform.Find("Dialog/Content/Selected/Description").GetComponent<TextMeshProUGUI>();
        _slotMachine = transform.Find("Dialog/SlotMachine").GetComponent<GUIChestSlotMachine>();
        _slotMachine.init(this);
        _chestItemInfo = transform.Find("Dialog/ChestItemInfo").GetComponent<GUIChestItemInfoPanel>();
        // Registers with the GUIManager when the dialog wakes, not on show.
        _GUIManager.setItemDialog(this);
    }

    private ItemInventory inventory()
    {
        return Singleton<DataPersistent>.Instance.getMainPlayer().getItemInventory();
    }

    public override void show(bool addToPopUpOpen = true)
    {
        // The slots are built and the selection cleared before the base show runs.
        refresh();
        select(-1);
        base.show(addToPopUpOpen);
    }

    public override void hide()
    {
        // Slots go back to the pool on hide and are built again on the next show.
        clearList();
        base.hide();
    }

    /// <summary>Makes the slot pictures again from the inventory.</summary>
    public void refresh()
    {
        // Clearing first keeps refresh from stacking a second set of slots.
        clearList();
        List<Item> items = inventory().getAllItems();
        for (int i = 0; i < items.Count; i++)
        {
            GUIItemItemNormal slot = PoolSystem.guiInventoryItemPrefabPool.newObject().GetComponent<GUIItemItemNormal>();
            // SetParent keeps world position and scale by default, so the scale is reset to one on
            // the next line.
            slot.transform.SetParent(_list.transform);
            slot.transform.localScale = Vector3.one;
            slot.name = "Slot" + i;
            // The index ties the slot to inventory position i.
            slot.init(this, i);
            slot.updateData(items[i].getModel());
            _slots.Add(slot);
        }
        _list.Reposition();
        _list.resize(0, 0);
    }

    private void clearList()
    {
        foreach (GUIItemItemNormal slot in _slots)
        {
            PoolSystem.guiInventoryItemPrefabPool.free(slot.gameObject);
        }
        _slots.Clear();
    }

    public void clickInItem(int index)
    {
        select(index);
    }

    private void select(int index)
    {
        Item item = index < 0 ? null : inventory().getItemAtPos(index);
        // A null, empty or locked item clears the selection.
        _selected = item == null || item.isEmpty() || item.isLock() ? -1 : index;
        if (_selected < 0)
        {
            _selectedName.text = TextModel.findByNameAndReplaceLbs(TID.TID_ITEM_INVENTORY_NO_SELECT_ITEM_TEXT);
            _selectedDescription.text = string.Empty;
            return;
        }
        _selectedName.text = item.getName();
        _selectedDescription.text = item.getModel().getDescription();
    }

    public Item getSelectedItem()
    {
        // Reads the inventory again, so this returns whatever is at that position now, not the
        // item first selected.
        return _selected < 0 ? null : inventory().getItemAtPos(_selected);
    }

    /// <summary>Uses the selected item; a chest is opened instead.</summary>
    public void clickInUse()
    {
        Item item = getSelectedItem();
        if (item == null)
            return;
        if (item.isChest())
        {
            openChest(item);
            return;
        }
        if (!inventory().useItem(item))
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_ITEM_CANNOT_ITEM, Color.red);
            return;
        }
        refresh();
        select(-1);
    }

    public void clickInDestroy()
    {
        Item item = getSelectedItem();
        if (item == null)
            return;
        GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
        info.oneButton = false;
        info.headerText = TID.TID_DELETE_ITEM_HEADER;
        info.mainText = TID.TID_DELETE_ITEM;
        // The item is looked up again when the player accepts, not captured now.
        info.acceptMethod = acceptDestroy;
        Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
    }

    private void acceptDestroy()
    {
        Item item = getSelectedItem();
        if (item == null)
            return;
        inventory().destroyItem(item);
        refresh();
        select(-1);
    }

    private void openChest(Item chest)
    {
        // Shows the machine, keeps generateSlotMachine's result in _opening for openRouletteInfo,
        // makes the reel elements and then starts the spin.
        _slotMachine.show(false);
        _opening = _slotMachine.generateSlotMachine(chest, inventory());
        _slotMachine.generateRoulletteElements();
        _slotMachine.initRoullette();
    }

    /// <summary>The spin is over: the prize is shown, and the inventory shows it in the chest's slot.</summary>
    public void openRouletteInfo()
    {
        _slotMachine.hide();
        // With no chest being opened, only the list is rebuilt.
        if (_opening != null)
        {
            _chestItemInfo.show(false);
            _chestItemInfo.updateData(_opening.getPrize());
            _opening = null;
        }
        refresh();
        // Checks the old position again after the rebuild; if it is now empty or locked, the
        // selection clears.
        select(_selected);
    }

    public void clickInCloseChestItemInfo()
    {
        _chestItemInfo.hide();
    }
}
