/*
 * Counts down to an absolute completion time held by the global time planner and fires a callback
 * once when it passes. The constructor and setCompleteTimeSec read the remaining seconds from the
 * planner. update refreshes them each frame, calls updateFinish once they reach zero or less, and
 * then sets _finished so the callback fires only once. getPertentageCompletedInversed turns
 * remaining and total seconds into a progress fraction.
 */
using UnityEngine;
using System;

public class BarHelper{

	protected double remainingSec;
	protected double totalSec;
	protected bool _finished;
	
	protected bool _creating;
	private Action onFinish;
	private double completeTimeSec;
	private GlobalTimePlanner globalTimeP;
	
	public BarHelper(Action onFinish, double completeTimeSec, int totalS){
		globalTimeP = SingletonEntity<GlobalTimePlanner>.Instance;
		this.onFinish = onFinish;
		this.completeTimeSec = completeTimeSec;
		totalSec = totalS;
		remainingSec = globalTimeP.remainingTimeSec(completeTimeSec);
	}



	public float getPertentageCompletedInversed(){
		// Progress is one minus the fraction left. For example, with totalSec 60 and remainingSec
		// 15 it returns 0.75.
		return (float)(1d - (remainingSec / totalSec)); 
	}
	
	public void update(float dt){
		// Once finished, remainingSec is no longer refreshed from the planner and updateFinish
		// cannot run again.
		if(_finished){
			return;
		}
		remainingSec = globalTimeP.remainingTimeSec(completeTimeSec);
		
		if(remainingSec <= 0){
			updateFinish();
			_finished = true;
		}
	}
	

	protected virtual void updateFinish(){
		if(onFinish != null){
			onFinish();
		}
	}

	public virtual void finishNow(){
		remainingSec = 0;
	}

	public bool isFinished(){
		return _finished;
	}

	public float getRemainingTime(){
		return (float)remainingSec;
	}
	
	public double getCompletedTimeSec(){
		return completeTimeSec;
	}
	
	public bool getCreating(){
		return _creating;  
	}

	public void setCreating(bool creating){
		_creating = creating;
	}

	public void setCompleteTimeSec(double completeTimeSec){
		// remainingSec is computed from the argument rather than the field, so it reflects the new
		// completion time before the field is overwritten.
		remainingSec = globalTimeP.remainingTimeSec(completeTimeSec);
		this.completeTimeSec = completeTimeSec;
	}
	
	public void setTotalSec(double totalS){
		totalSec = totalS;
	}
}
