/*
 * Caches the text component under the child named Text in Awake; setText writes to it only when it
 * was found.
 */
using UnityEngine;
using TMPro;

public class GUIStandardText : MonoBehaviour {

	public TextMeshProUGUI _text;

	void Awake(){
		_text = transform.Find ("Text").GetComponentInChildren<TextMeshProUGUI> ();
	}

	public void setText(string text){
		if(_text != null){
			_text.text = text;
		}
	}

}
