/*
 * Shows a confirmation dialog configured by a GUIConfirmationDialogInfo. open stores the info,
 * fills the header and body through TextModel with the info's key/value parameters, and chooses
 * either one button or an accept/decline pair. In one-button mode a repeating timer refreshes the
 * header, body and button amount through the info's delegates until hide cancels it. The click
 * handlers run the optional callbacks and hide the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
public class GUIConfirmationDialog : GUIElement {

	public delegate void AcceptButton();
	public delegate void CancelButton();
	public delegate int UpdateButtonAmount();

	private GameObject _oneButton;
	private GameObject _twoButton;
	private string _textFirst;
	private string _textSecond;
	private TextMeshProUGUI _headerText;
	private TextMeshProUGUI _text;
	private TextMeshProUGUI _textButtonAmount;
	private TextMeshProUGUI _textButton;
	private GameObject _gemSymbol;
	private bool _updateAlsoText;
	private TextMeshProUGUI _rateUsText;
	private GameObject _rateUsImage;
	private GameObject _bg;
	/// <summary>
	/// Info from the last open call. The update methods overwrite entries in its parameter lists in
	/// place.
	/// </summary>
	private GUIConfirmationDialogInfo _data;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		Transform Canvas = transform;

		// Registers this instance with BothGUIManager during Awake, before any open call.
		Singleton<BothGUIManager>.Instance.setConfirmationDialog(this);

		_oneButton = Canvas.Find("Dialog/Content/OneButton").gameObject;
		_twoButton = Canvas.Find("Dialog/Content/TwoButtons").gameObject;
		_headerText = Canvas.Find("Dialog/Header/Text/Text").GetComponent<TextMeshProUGUI>();
		_text = Canvas.Find("Dialog/Content/Text/Text").GetComponent<TextMeshProUGUI>();
		_textButtonAmount = Canvas.Find("Dialog/Content/OneButton/Button/AmountText").GetComponent<TextMeshProUGUI>();
		_textButton = Canvas.Find("Dialog/Content/OneButton/Button/Text").GetComponent<TextMeshProUGUI>();
		_gemSymbol = Canvas.Find("Dialog/Content/OneButton/Button/Gems").gameObject;
		_rateUsImage = Canvas.Find("Dialog/Content/RateUsImage").gameObject;
		_rateUsText = Canvas.Find("Dialog/Content/Text/RateUsText").GetComponent<TextMeshProUGUI>();
		_bg = Canvas.Find("Background").gameObject;
	}

	/// <summary>
	/// Open the specified data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void open(GUIConfirmationDialogInfo data) {
		_data = data;

		// Header and body are filled before the buttons are chosen, so with updateHeader or
		// updateText set, the delegates are already called once here.
		updateHeaderText();

		updateText();

		_rateUsImage.SetActive(data.isRateUs);
		_bg.SetActive(data.bgEnable);
		// With bgEnable true and bgClickable false, the background stays visible but ignores
		// clicks.
		_bg.GetComponent<UnityEngine.UI.Button>().interactable = data.bgClickable;

		if (data.oneButton) {
			_twoButton.SetActive(false);
			_oneButton.SetActive(true);

			// An accept label TID turns the single button into a text button. TID_NONE shows the
			// gem symbol and an amount that updateTexts fills from buttonAmountMethod.
			if(_data.buttonAcceptText != TID.TID_NONE)
			{
				_gemSymbol.SetActive(false);
				_textButtonAmount.gameObject.SetActive(false);
				_textButton.gameObject.SetActive(true);
				_textButton.text = TextModel.findByNameAndReplaceLbs(_data.buttonAcceptText); 
			}
			else
			{
				_gemSymbol.SetActive(true);
				_textButtonAmount.gameObject.SetActive(true);
				_textButton.gameObject.SetActive(false);
			}

			// Calls updateTexts at once and then every two seconds until hide runs CancelInvoke.
			// The two-button branch starts no timer.
			InvokeRepeating("updateTexts", 0, 2.0f);
		} else {
			_oneButton.SetActive(false);
			_twoButton.SetActive(true);
			TextMeshProUGUI text;
			text = transform.Find("Dialog/Content/TwoButtons/ButtonAccept/Text").GetComponent<TextMeshProUGUI>();
			// TID_NONE falls back to the generic accept and cancel labels.
			TID acceptText = _data.buttonAcceptText == TID.TID_NONE ? TID.TID_GUI_BASE_CONFIRMATION_ACCEPT : _data.buttonAcceptText;
			text.text = TextModel.findByNameAndReplaceLbs(acceptText);

			text = transform.Find("Dialog/Content/TwoButtons/ButtonDecline/Text").GetComponent<TextMeshProUGUI>();
			TID cancelText = _data.buttonCancelText == TID.TID_NONE ? TID.TID_GUI_BASE_CONFIRMATION_CANCEL : _data.buttonCancelText;
			text.text = TextModel.findByNameAndReplaceLbs(cancelText);
		}

		show();
	}

	public override void hide() {
		CancelInvoke();
		base.hide();
	}

	/// <summary>
	/// Updates the header text.
	/// </summary>
	private void updateHeaderText() {
		if(_data.updateHeader) {
			string key;
			// Only entries keyed "<number>" or "<current>" are rewritten, each with a fresh
			// methodUpdateHeader value. For example, a delegate returning 7 turns ("<number>",
			// "3") into ("<number>", "7").
			for(int i = _data.headerParameters.Count - 1; i >= 0; i--) {
				key = _data.headerParameters[i].Key;
				if(key.CompareTo("<number>") == 0 || key.CompareTo("<current>") == 0) {
						_data.headerParameters[i] = new KeyValuePair<string, string>(key, _data.methodUpdateHeader().ToString());
				}
			}
		}

		string headerText;
		headerText = TextModel.findByNameAndReplaceLbs(_data.headerText, _data.headerParameters.ToArray());
		_headerText.text = headerText;
	}

	/// <summary>
	/// Updates the text.
	/// </summary>
	private void updateText() {
		if(_data.updateText) {
			string key;
			for(int i = _data.mainTextParameters.Count - 1; i >= 0; i--) {
				key = _data.mainTextParameters[i].Key;
				// Only "<numberToUpdate>" entries take the methodUpdateText value. The rewritten
				// list feeds the lookup below.
				if(key.CompareTo("<numberToUpdate>") == 0) {
					_data.mainTextParameters[i] = new KeyValuePair<string, string>(key, _data.methodUpdateText().ToString());
				}
			}
		}

		string mainText;

		mainText = TextModel.findByNameAndReplaceLbs(_data.mainText, _data.mainTextParameters.ToArray());

		// Rate-us dialogs put the body in a separate text object, so exactly one of the two text
		// objects is active.
		if(_data.isRateUs) {
			_rateUsText.text = mainText;
			_rateUsText.gameObject.SetActive(true);
			_text.gameObject.SetActive(false);
		}
		else {
			_rateUsText.gameObject.SetActive(false);
			_text.gameObject.SetActive(true);
			_text.text = mainText;
		}

	}

	private void updateButtonText() {
		string result;
		// A one-button dialog without an accept label needs buttonAmountMethod set, because
		// updateTexts calls this on every tick in that case.
		result = _data.buttonAmountMethod().ToString();
		_textButtonAmount.text = result;
	}

	private void updateTexts() {
		if(_data != null) {
			if(_data.updateHeader) {
				updateHeaderText();
			}
			if(_data.updateText) {
				updateText();
			}
		}
		if(_data.buttonAcceptText == TID.TID_NONE) {
			updateButtonText();
		}
	}

	public void clickInAccept() {
		// Accept hides before its callback runs, while reject runs its callback before hiding.
		hide();
		if(_data.acceptMethod != null) {
			_data.acceptMethod();
		}
	}

	public void clickInReject() {
		if(_data.cancelMethod != null) {
			_data.cancelMethod();
		}
		hide();
	}

	/// <summary>
	/// Notifies GUIManager whenever this object is disabled, if the singleton exists.
	/// </summary>
	private void OnDisable() {
		if(Singleton<GUIManager>.Instance != null) {
			Singleton<GUIManager>.Instance.hideDialog();
		}
	}
}

/// <summary>
/// Settings read by open. The constructor defaults to one button, a visible and clickable
/// background, no callbacks and TID_NONE labels; updateHeader and updateText start false.
/// </summary>
public class GUIConfirmationDialogInfo {
	public bool oneButton;
	public TID headerText;
	public List<KeyValuePair<string, string>> headerParameters;
	/// <summary>
	/// When true, methodUpdateHeader must be set.
	/// </summary>
	public bool updateHeader;
	public GUIConfirmationDialog.UpdateButtonAmount methodUpdateHeader;
	public TID mainText;
	public List<KeyValuePair<string, string>> mainTextParameters;
	/// <summary>
	/// When true, methodUpdateText must be set.
	/// </summary>
	public bool updateText;
	public GUIConfirmationDialog.UpdateButtonAmount methodUpdateText;
	//accept method. null for not execute. default: null;
	public GUIConfirmationDialog.AcceptButton acceptMethod;
	//cancel method. null for not execute. Default: null;
	public GUIConfirmationDialog.CancelButton cancelMethod;
	//function which update button amount. null if button does not show price
	public GUIConfirmationDialog.UpdateButtonAmount buttonAmountMethod;
	//acceptText for twoButtons. Default: TID_GUI_BASE_CONFIRMATION_ACCEPT
	public TID buttonAcceptText;
	//cancelText for twoButtons. Default: TID_GUI_BASE_CONFIRMATION_CANCEL
	public TID buttonCancelText;
	//shows rateUs images and hide text
	public bool isRateUs;
	public bool bgEnable;
	public bool bgClickable;
	public GUIConfirmationDialogInfo() {
		oneButton = true;
		headerParameters = new List<KeyValuePair<string, string>>();
		mainTextParameters = new List<KeyValuePair<string, string>>();
		acceptMethod = null;
		cancelMethod = null;
		buttonAmountMethod = null;
		buttonAcceptText = TID.TID_NONE;
		buttonCancelText = TID.TID_NONE;
		bgEnable = true;
		bgClickable = true;
		isRateUs = false;
	}
}
