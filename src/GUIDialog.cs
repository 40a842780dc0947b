using UnityEngine;
using TMPro;

/// <summary>
/// Base for registered dialogs. show() refreshes content through updateData after the base show.
/// </summary>
public class GUIDialog : GUIElement {

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
		base.Awake();
		_GUIManager.addGUIElement(this);
	}

	/// <summary>
	/// Show this dialog. Update data first
	/// </summary>
	/// <param name="addToPopUpOpen">If set to <c>true</c> add to pop up open.</param>
	public override void show(bool addToPopUpOpen = true) {
		// The base show runs first, so updateData sees an active dialog.
		base.show(addToPopUpOpen);
		updateData();
	}

	/// <summary>
	/// Override this method and put all update data thinks here
	/// </summary>
	public virtual void updateData() {
		
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	public void OnDisable() {
		// Whenever the object is disabled, the manager is told the dialog closed.
		if(_GUIManager != null) {
			_GUIManager.hideDialog();
		}
	}
}
