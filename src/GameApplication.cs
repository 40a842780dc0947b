/*
 * Handles quitting the app: Escape opens a two-button close dialog, accepting quits, cancelling
 * lets Escape open it again, and quitting during an attack or replay ends that battle first.
 */
using UnityEngine;

public class GameApplication : MonoBehaviour
{
	public static bool quitting;
	/// <summary>
	/// Stops Escape from opening more dialogs while one is open; only cancelCloseApp clears it.
	/// </summary>
	bool _confirmationOpen = false;

	private void OnApplicationQuit()
	{
		quitting = true;

		if (Singleton<SceneManager>.Instance != null
			&& Singleton<SceneManager>.Instance.isAttackOrReplay())
		{
			Singleton<BattleMap>.Instance.getAttackManager().getBattleController().endTheBattle();
		}
	}

	void Update()
	{
		if (!_confirmationOpen && Input.GetKeyDown(KeyCode.Escape))
		{
			openConfirmationCloseApp();
		}
	}

	void openConfirmationCloseApp()
	{
		_confirmationOpen = true;
		GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
		info.headerText = TID.TID_CONFIRMATION_CLOSE_HEADER;
		info.mainText = TID.TID_CONFIRMATION_CLOSE;
		info.oneButton = false;
		info.acceptMethod = closeApp;
		info.cancelMethod = cancelCloseApp;
		Singleton<BothGUIManager>.Instance.showConfirmationDialog(info);
	}

	void cancelCloseApp()
	{
		_confirmationOpen = false;
	}

	void closeApp()
	{
		Application.Quit();
	}
}
