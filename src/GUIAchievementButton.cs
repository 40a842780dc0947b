/*
 * Keeps a notification badge on a scene-activation button in step with how many finished
 * achievements the main player can claim. Awake caches the badge image and count text and listens
 * for player loads. When the main player loads, the handler attaches to that player's achievement
 * system events for finishing, claiming and load completion. Each of these leads to one refresh
 * that shows the badge with the count or hides it. Scene loads also trigger that refresh while the
 * button's object is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIAchievementButton : GUISceneActivation {

	private Image _notificationBadgeImage;
	private TextMeshProUGUI _notificationBadgeAmount;

	protected override void Awake(){
		base.Awake ();
		_notificationBadgeImage = transform.Find ("NotificationBadge").GetComponent<Image>();
		_notificationBadgeAmount = transform.Find ("NotificationText").GetComponent<TextMeshProUGUI>();

		DataPersistent.Instance.OnPlayerWasLoaded += onPlayerLoaded;
	}

	protected override void OnDestroy(){
		if (DataPersistent.Instance != null)
			DataPersistent.Instance.OnPlayerWasLoaded -= onPlayerLoaded;
		base.OnDestroy ();
	}

	void onPlayerLoaded(Player p, bool mainP){

		if(mainP){
			// Each handler is removed before it is added, so repeated main-player loads do not
			// stack duplicate subscriptions on the same event.
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onFinishAchievement -= onAchievementChange;
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onFinishAchievement += onAchievementChange;
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onClaimAchievement -= onAchievementChange;
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onClaimAchievement += onAchievementChange;
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onFinishLoad -= onAchievementFinishLoad;
			DataPersistent.Instance.getMainPlayer().getAchievementSys().onFinishLoad += onAchievementFinishLoad;
			
		}
	}

	void onAchievementFinishLoad() {
		onAchievementChange (null);
	}

	void onAchievementChange(AchievementInfo info){

		// The refresh is skipped while the achievement system is still loading. onFinishLoad then
		// runs it once with null.
		if(DataPersistent.Instance.getMainPlayer().getAchievementSys().isLoading()){
			return;
		}

		int achievementAmount = DataPersistent.Instance.getMainPlayer().getAchievementSys().getNumAchievementsToClaim();
		if (achievementAmount <= 0) {
			if(_notificationBadgeImage.gameObject.activeSelf){
				_notificationBadgeImage.gameObject.SetActive(false);
			}
			if(_notificationBadgeAmount.gameObject.activeSelf){
				_notificationBadgeAmount.gameObject.SetActive(false);
			}
		} else {
			if(!_notificationBadgeImage.gameObject.activeSelf){
				_notificationBadgeImage.gameObject.SetActive(true);
			}
			if(!_notificationBadgeAmount.gameObject.activeSelf){
				_notificationBadgeAmount.gameObject.SetActive(true);
			}
			_notificationBadgeAmount.text = "" + achievementAmount;

		}
	}

	public override void sceneLoaded(){
		base.sceneLoaded();

		if(gameObject.activeSelf){
			onAchievementChange(null);
		}
	}

	
}
