/*
 * A chat position button that keeps its parent message and a coordinate text. A click passes the
 * text to the parent's clickInPosButton, which parses it as "x,y".
 */
using UnityEngine;
using TMPro;

public class GUIChatPositionButton : MonoBehaviour
{
	private GUIChatFullMessage _parent;

	private string _text;

	private RectTransform _rectTr;

	public void updateData(GUIChatFullMessage parent, string text)
	{
		_parent = parent;

		_text = text;

		transform.Find("Text").GetComponent<TextMeshProUGUI>().text = _text;

		if (_rectTr == null)
		{
			_rectTr = GetComponent<RectTransform>();
		}
	}

	public void clickInPos()
	{
		_parent.clickInPosButton(_text);
	}

	public void setWidth(float width)
	{
		// Cached lazily here too, so setWidth also works before updateData has run.
		if (_rectTr == null)
		{
			_rectTr = GetComponent<RectTransform>();
		}
		_rectTr.sizeDelta = new Vector2(width, _rectTr.sizeDelta.y);
	}
}
