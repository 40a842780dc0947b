/*
 * Holds one movement on the big map between an origin and a destination node, with progress kept
 * as elapsed against total duration. Its queries compare the owner's playerID with the destination
 * node ID, so a destination equal to the owner counts as returning home.
 */
using System;
using System.Collections.Generic;

public class BigMapMoveInfo
{
	public enum MoveState
	{
		NotStarted,
		GoToDest,
		GoToOrigin,
		WaitAtDest,
		StandBy,
		ToBeDestroyed
	}

	public enum Action
	{
		SendInmediate,
		ReadyToSend,
		SendWhenBigMapLoads,
		WaitThenReturn,
		Destroy,
		Occupy,
		MoveWaitTimeFinished,
		MoveCancel,
		MoveRecall,
		MoveOnNodeDestroyed,
		MoveOnFinishScout
	}

	public string playerID;

	public string name;

	public int moveID;

	public TID moveTID;

	public int level;

	public string nodeOriginID;

	public string nodeDestinationID;

	public Point origin;

	public Point dest;

	public double completeTime;

	public BigMapMoveInfo.MoveState moveState;

	public BigMapMoveInfo.Action actionOnComplete;

	public BigMapMoveInfo.Action actionOnStart;

	public IList<double> boostsTimeStamps;

	public float durationMove;

	public float elapsedMove;

	public BigMapPositionGroup posGroup;

	public bool comingBack;

	public bool applyBoostNextFrame;

	public int boostTimes;

	public BigMapMoveInfo()
	{
	}

	public bool isMainPlayer()
	{
		return this.playerID.Equals(Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID());
	}

	public bool arrivedAtOwnerBase()
	{
		// Both conditions must hold: the destination is the owner's own node and progress has
		// reached the full duration.
		return this.nodeDestinationID.Equals(this.playerID) && this.elapsedMove >= this.durationMove;
	}

	public bool isMoving()
	{
		return this.elapsedMove < this.durationMove;
	}

	public bool toDest()
	{
		return !this.nodeDestinationID.Equals(this.playerID);
	}

	public float getNormalizedDone()
	{
		// For example, elapsed 5 of duration 20 gives 0.25; a zero duration gives NaN or infinity
		// rather than throwing.
		return this.elapsedMove / this.durationMove;
	}
}
