using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop ("GUIShop"): the category buttons ("TreasureCategory", "ResourceCategory",
/// "ArmyCategory", "DefenseCategory", "ShieldCategory") and the page that lists one category
/// (a GUIShopDialog, "ShopDialog"). A tutorial can allow only some buildings (canBuildAll(false)
/// and modifyBuildingCanBuild). The shop button's badge counts the buildings and traps the town hall
/// still allows. Registers itself with the GUIManager.
/// </summary>
public class GUIShop : GUIElement
{
    public static readonly string[] CATEGORIES = { "Treasure", "Resource", "Army", "Defense", "Shield" };

    private GUIShopDialog _dialog;
    private bool _canBuildAll = true;
    private readonly HashSet<TID> _allowed = new HashSet<TID>();

    protected override void Awake()
    {
        base.Awake();
        _dialog = transform.Search<GUIShopDialog>("ShopDialog");
        foreach (string category in CATEGORIES)
        {
            transform.Search<Button>(category + "Category").onClick.AddListener(() => clickInShopButton(category, true));
        }
        _GUIManager.setGUIShop(this);
    }

    /// <summary>Opens the shop on its category buttons.</summary>
    public override void show(bool addToPopUpOpen = true)
    {
        base.show(addToPopUpOpen);
        if (_dialog.isVisible())
            _dialog.hide();
    }

    public override void hide()
    {
        if (_dialog.isVisible())
            _dialog.hide();
        base.hide();
        _GUIManager.hideShop();
    }

    /// <summary>Opens the shop on category's page.</summary>
    public void clickInShopButton(string category, bool fromButton)
    {
        if (!isVisible())
            base.show(true);
        _dialog.open(this, category);
    }

    /// <summary>false: only the buildings allowed through modifyBuildingCanBuild can be bought; true: all again.</summary>
    public void canBuildAll(bool canBuild)
    {
        _canBuildAll = canBuild;
        if (canBuild)
            _allowed.Clear();
        refreshPage();
    }

    public void modifyBuildingCanBuild(bool canBuild, TID tid)
    {
        if (canBuild)
            _allowed.Add(tid);
        else
            _allowed.Remove(tid);
        refreshPage();
    }

    /// <summary>Whether the tutorial lets tid be bought.</summary>
    public bool isAllowed(TID tid)
    {
        return _canBuildAll || _allowed.Contains(tid);
    }

    /// <summary>Counts what the town hall still allows to build and shows it on the shop button.</summary>
    public void updateNumberBuildingNotBuilt()
    {
        int notBuilt = 0;
        foreach (ICommonModel model in GUIShopDialog.getBuildableModels())
        {
            int max = Singleton<Requirements>.Instance.getMaxAmountOfBuildingByTownHallLevel(model, Singleton<BuildingManager>.Instance.getMainBaseLevel());
            notBuilt += Mathf.Max(0, max - Singleton<BuildingManager>.Instance.getAmountBuilt(model.getTID()));
        }
        GUIShopButton button = FindObjectOfType<GUIShopButton>();
        if (button != null)
            button.updateData(notBuilt);
        refreshPage();
    }

    private void refreshPage()
    {
        if (_dialog != null && _dialog.isVisible())
            _dialog.refresh();
    }
}
