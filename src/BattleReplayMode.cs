/*
 * Plays back a recorded battle. The base is given 5 pre-battle seconds and a battle time of -1,
 * and once the battle map scene has loaded the real length is read from the replay log.
 */
using UnityEngine;

using Replay=GarnoVik.Replay;

public class BattleReplayMode :BattleMode
{
	private Replay.ReplaySys replaySys;
	
	private Replay.MediaReplay mediaReplay;
	
	public BattleReplayMode(BattleManager atkM) :  base(atkM,5,-1)
	{
		Singleton<JSONManager>.Instance.OnBuildingsWereLoaded += prepareForBattle;
		
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapSceneWasLoaded;
	}
	
	private void onBattleMapSceneWasLoaded() {
		replaySys = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys();
		mediaReplay = replaySys.getMediaReplay();
		
		Replay.ReplayLog replayLog = mediaReplay.getReplayLog();
		double battleStartTime = replayLog.getBattleStartTime();
		double battleCompleteTime = replayLog.getBattleCompleteTime();
		
		// Length is the logged battle duration rounded up, plus 3 seconds. For example, a start at
		// 10.2 and completion at 95.7 give ceil(85.5) + 3 = 89.
		int totalSec = Mathf.CeilToInt((float)(battleCompleteTime - battleStartTime)) + 3;
		battleCtrl.getBattleInfo().setTotalSec(totalSec);
		
		loadUnitInBattleCount();
	}

	public override void onGameClose()
	{
		// After the base restores move notifications, the two handlers subscribed in the
		// constructor are detached.
		base.onGameClose();
		
		Singleton<JSONManager>.Instance.OnBuildingsWereLoaded -= prepareForBattle;
		
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapSceneWasLoaded;
	}
}
