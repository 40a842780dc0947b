/*
 * Shows a new-item badge on the hero inventory button and opens the item dialog on click. The
 * badge is looked up each time the battle map scene loads, through a handler added in Start and
 * removed in OnDestroy unless the game is reloading or quitting.
 */
using UnityEngine;

public class GUIButtonHeroInventory : MonoBehaviour {
	private GameObject _notification;
	// Use this for initialization
	void Start () {
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += init;
	}
	
	private void init(){
		_notification = transform.Find("notificationNewItem").gameObject;
		_notification.gameObject.SetActive(false);
	}
	
	private void onNewItem(int amount) { 
		if (amount > 0){
			_notification.gameObject.SetActive(true);
		}else{
			_notification.gameObject.SetActive(false);
		}
	}
	
	public void onClick(){
		if (_notification.activeSelf){
			_notification.gameObject.SetActive(false);
		}
		Singleton<GUIManager>.Instance.showItemDialog();
	}
	
	private void OnDestroy () {
		if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) return;
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= init;
	}

}
