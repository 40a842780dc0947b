using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The shop's page of one category, listing its offers under "Scroll/List" (a UIList), each taken
/// from the GUIManager's shop pools:
/// "Army", "Defense", "Resource": the buildings (and, for defense, the traps) of that class, one
/// element each, named after the model;
/// "Treasure": the gem packs (BillingShopModel) and gold, food and stones for gems (a tenth, half
/// or all of what the storages can take);
/// "Shield": the shield offers of 1, 2 and 7 days whose gem price is set in _shieldPrices.
/// </summary>
public class GUIShopDialog : GUIElement
{
    private static readonly TID[] SHIELDS = { TID.TID_SHOP_SHIELD_1D, TID.TID_SHOP_SHIELD_2D, TID.TID_SHOP_SHIELD_7D };
    private static readonly int[] SHIELD_DAYS = { 1, 2, 7 };
    private static readonly EResource[] RESOURCES = { EResource.GOLD, EResource.FOOD, EResource.STONES };
    private static readonly int[] RESOURCE_PERCENTS = { 10, 50, 100 };

    /// <summary>Gems for the 1, 2 and 7 day shields; an offer without a price is not listed.</summary>
    public int[] _shieldPrices;

    private UIList _list;
    private TextMeshProUGUI _title;
    private GUIShop _shop;
    private string _category = string.Empty;
    private readonly List<KeyValuePair<PrefabPool, GameObject>> _elements = new List<KeyValuePair<PrefabPool, GameObject>>();

    protected override void Awake()
    {
        base.Awake();
        _list = transform.Find("Scroll/List").GetComponent<UIList>();
        _title = transform.Find("Header/Text").GetComponent<TextMeshProUGUI>();
    }

    public string getCurrentCategory()
    {
        return _category;
    }

    public void open(GUIShop shop, string category)
    {
        _shop = shop;
        _category = category;
        show(false);
        refresh();
    }

    public override void hide()
    {
        clear();
        base.hide();
    }

    /// <summary>Lists the current category's offers again (prices, counts and locks change).</summary>
    public void refresh()
    {
        clear();
        _title.text = _category;
        switch (_category)
        {
            case "Treasure":
                foreach (BillingShopModel pack in BaseModel<BillingShopModel>.getAllExcelRows())
                    add<GUIShopBillingElement>(PoolSystem.guiGUIShopBillingPrefabPool, pack.Name).updateData(pack);
                ResourceManager resources = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
                foreach (EResource res in RESOURCES)
                {
                    if (resources.getMaxValue(res) <= 0)
                        continue;
                    foreach (int percent in RESOURCE_PERCENTS)
                        add<GUIShopResourceElement>(PoolSystem.guiGUIShopResourcePrefabPool, res + " " + percent).updateData(this, res, percent);
                }
                break;
            case "Shield":
                for (int i = 0; i < SHIELDS.Length; i++)
                    if (_shieldPrices != null && i < _shieldPrices.Length && _shieldPrices[i] > 0)
                        add<GUIShopShieldElement>(PoolSystem.guiGUIShopShieldPrefabPool, SHIELDS[i].ToString()).updateData(SHIELDS[i], SHIELD_DAYS[i] * 24, _shieldPrices[i]);
                break;
            default:
                foreach (ICommonModel model in getBuildableModels())
                    if (categoryOf(model) == _category)
                        add<GUIShopBuildingElement>(PoolSystem.guiGUIShopBuildingPrefabPool, model.getName()).updateData(model, _shop);
                break;
        }
        _list.Reposition(true);
        _list.resize(0f, 0f);
    }

    private T add<T>(PrefabPool pool, string name) where T : Component
    {
        GameObject element = pool.newObject();
        element.name = name;
        element.SetActive(true);
        element.transform.SetParent(_list.transform, false);
        _elements.Add(new KeyValuePair<PrefabPool, GameObject>(pool, element));
        return element.GetComponent<T>();
    }

    private void clear()
    {
        foreach (KeyValuePair<PrefabPool, GameObject> element in _elements)
            if (element.Value != null)
                element.Key.free(element.Value);
        _elements.Clear();
    }

    /// <summary>
    /// The first level of every building and trap the shop sells: not the town hall, not world-map
    /// (pve) or tutorial versions, not buildings that only come from items.
    /// </summary>
    public static List<ICommonModel> getBuildableModels()
    {
        List<ICommonModel> models = new List<ICommonModel>();
        foreach (BuildingModel building in BaseModel<BuildingModel>.getAllExcelRowsFirstLevel())
            if (sellable(building.TID))
                models.Add(building);
        foreach (TrapModel trap in BaseModel<TrapModel>.getAllExcelRowsFirstLevel())
            if (sellable(trap.TID))
                models.Add(trap);
        return models;
    }

    private static bool sellable(TID tid)
    {
        string name = tid.ToString().ToLower();
        return tid != TID.TID_BUILDING_TOWN_HALL && !name.Contains("pve") && !name.EndsWith("_tut") && !ItemModel.isBuildingFromItem(tid);
    }

    /// <summary>"Defense" for defenses, walls and traps, "Resource" for resource buildings, "Army" for the rest.</summary>
    private static string categoryOf(ICommonModel model)
    {
        BuildingModel building = model as BuildingModel;
        if (building == null)
            return "Defense";
        switch (building.BuildingClass)
        {
            case "Defense":
            case "Wall":
                return "Defense";
            case "Resource":
                return "Resource";
            default:
                return "Army";
        }
    }
}
