using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One item picture in an item list (an inventory slot, a reel element of the chest slot machine): its
/// icon and name. A click on a slot of the item dialog selects that slot.
/// </summary>
public class GUIItemItemNormal : MonoBehaviour
{
    private GUIItemDialog _dialog;
    private int _index;
    private ItemModel _model;
    private Image _image;
    private TextMeshProUGUI _name;

    /// <summary>
    /// The dialog is null for a picture that is not an inventory slot. A picture shown without it (the
    /// chest's prize) looks up its parts on its first update.
    /// </summary>
    public void init(GUIItemDialog dialog, int index)
    {
        _dialog = dialog;
        _index = index;
        _image = transform.Find("Image").GetComponent<Image>();
        _name = transform.Find("Name").GetComponent<TextMeshProUGUI>();
    }

    public void updateData(ItemModel model)
    {
        if (_name == null)
        {
            init(_dialog, _index);
        }
        _model = model;
        _name.text = model.getName();
        _image.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(model.TID.ToString().ToLower());
    }

    public void clickInItem()
    {
        if (_dialog != null)
        {
            _dialog.clickInItem(_index);
        }
    }

    public int getIndex()
    {
        return _index;
    }

    public ItemModel getModel()
    {
        return _model;
    }
}
