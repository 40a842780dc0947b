using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's name dialog: the player types a name in "Dialog/Content/InputField" and presses
/// "Dialog/Content/AcceptButton". A name of 3 to 12 characters (TutorialDirector.checkCorrectNameAndContinue)
/// is written to the field's shown text, which the director sends (ChangeName), and the dialog
/// closes as accepted; any other name leaves the dialog open with the director's message. It starts
/// hidden; the set-name step shows it.
/// </summary>
public class TutorialSetNameDialog : MonoBehaviour
{
	InputField _inputField;
	Text _nameText;
	bool _shown;
	bool _accepted;

	void Awake()
	{
		_inputField = transform.Find("Dialog/Content/InputField").GetComponent<InputField>();
		_nameText = transform.Find("Dialog/Content/InputField/Text").GetComponent<Text>();
		Transform accept = transform.Find("Dialog/Content/AcceptButton");
		if (accept != null && accept.GetComponent<Button>() != null)
			accept.GetComponent<Button>().onClick.AddListener(clickInAccept);
		// Hidden unless this first wake comes from show.
		if(!_shown)
			gameObject.SetActive(false);
	}

	public void show(bool show)
	{
		_shown = show;
		if(show)
			_accepted = false;
		gameObject.SetActive(show);
	}

	public bool isVisible()
	{
		return gameObject.activeSelf;
	}

	/// <summary>True once a valid name has closed the dialog (until it is shown again).</summary>
	public bool isNameAccepted()
	{
		return _accepted;
	}

	public void clickInAccept()
	{
		string name = _inputField.text == null ? string.Empty : _inputField.text.Trim();
		if (!Singleton<TutorialDirector>.Instance.checkCorrectNameAndContinue(name))
			return;
		_nameText.text = name;
		show(false);
		_accepted = true;
	}
}
