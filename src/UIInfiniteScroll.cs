using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A vertical list of any number of elements shown with a fixed pool of rows: the content's children. Row i
/// shows element first + i, where first follows the scroll position (verticalNormalizedPosition 1: the top,
/// first = 0; 0: the bottom, the last element in the last row). Whenever a row gets its element,
/// onUpdateElement(row, element index) runs: its owner fills the row, or hides it when the index is past its
/// list. Changing the number of elements keeps the position, so a list at its bottom stays there.
/// </summary>
public class UIInfiniteScroll : ScrollRect
{
    [System.Serializable]
    public class UpdateElementEvent : UnityEvent<GameObject, int> { }

    public UpdateElementEvent onUpdateElement = new UpdateElementEvent();

    private int _numElements;

    public void SetNumElements(int numElements)
    {
        _numElements = Mathf.Max(0, numElements);
        updateRows();
    }

    public void moveTop()
    {
        verticalNormalizedPosition = 1f;
    }

    public void moveBot()
    {
        verticalNormalizedPosition = 0f;
    }

    /// <summary>Whether the last element is in view.</summary>
    public bool isInBotBorder()
    {
        return getFirstElement() + numRows() >= _numElements;
    }

    protected override void SetNormalizedPosition(float value, int axis)
    {
        base.SetNormalizedPosition(value, axis);
        if (axis == 1)
        {
            updateRows();
        }
    }

    private int numRows()
    {
        return content == null ? 0 : content.childCount;
    }

    private int getFirstElement()
    {
        int maxFirst = Mathf.Max(0, _numElements - numRows());
        return Mathf.RoundToInt((1f - verticalNormalizedPosition) * maxFirst);
    }

    private void updateRows()
    {
        int first = getFirstElement();
        for (int i = 0; i < numRows(); i++)
        {
            onUpdateElement.Invoke(content.GetChild(i).gameObject, first + i);
        }
    }
}
