using UnityEngine;
using TMPro;
/// <summary>
/// Short notice that sends the player to the gem shop. It registers with the GUI manager on Awake.
/// </summary>
public class GUIGemsDialog : GUIElement {

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		_GUIManager.setGemDialog(this);
	}


	public override void hide() {
		base.hide();
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable() {
		// Any deactivation tells the manager that the dialog closed.
		_GUIManager.hideDialog();
	}
	
	/// <summary>
	/// Clicks the in accept.
	/// </summary>
	public void clickInAccept() {
		// Opens the shop on its "Treasure" section before closing this notice.
		_GUIManager.showShop("Treasure");
		hide();
	}
}
