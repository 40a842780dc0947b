
/// <summary>
/// Limited-lifetime trigger that takes its region and timing from LimitedLifeTimeTrigger;
/// setAffectedByABTrigger dispatches a Msg_AffectedByABTrigger message to the given entity ID,
/// passing this trigger along.
/// </summary>
public class AttackBuildingTrigger : LimitedLifeTimeTrigger {

	public AttackBuildingTrigger() : base() {
	}
	
	public override void tryTrigger(BattleMapGameEntity entity) {
	}

  private void setAffectedByABTrigger(int entityID) {
    Singleton<MessageDispatcher>.Instance.DispatchMsg(0d, 0, entityID, MessageType.Msg_AffectedByABTrigger, this, true, true);
  }

  public Building getTarget() {
    return null;
  }

  public override void triggerAgain(int entityID) { }

  public override bool isValidTriggerForEntity(BattleMapGameEntity entity) {
    return base.isValidTriggerForEntity(entity);
  }
}
