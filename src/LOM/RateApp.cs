using UnityEngine;

namespace LOM
{
	/// <summary>
	/// The rate-the-game prompt: delaySec seconds after it is made, a two-button confirmation dialog
	/// (its rate-us look) asks the player to rate the game; accepting opens the game's store page.
	/// </summary>
	public class RateApp
	{
		public RateApp(int delaySec)
		{
			SingletonEntity<GlobalTimePlanner>.Instance.createAndRegisterTimePlanerNow(AdminID.getNextValidID(), delaySec, show, 1f);
		}

		private void show()
		{
			GUIConfirmationDialogInfo dialog = new GUIConfirmationDialogInfo();
			dialog.oneButton = false;
			dialog.isRateUs = true;
			dialog.headerText = TID.TID_RATE_US_DIALOG_HEADER;
			dialog.mainText = TID.TID_RATE_US_DIALOG;
			dialog.acceptMethod = openStorePage;
			Singleton<BothGUIManager>.Instance.showConfirmationDialog(dialog);
		}

		private void openStorePage()
		{
			Application.OpenURL("market://details?id=" + Application.identifier);
		}
	}
}
