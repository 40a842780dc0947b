/// <summary>
/// Scout battle whose pre-battle and battle times come from global settings; it keeps the last
/// visited big-map node as the target.
/// </summary>
public class BattleScoutMode : BattleMode
{
	protected BigMapNodeInfo nodeInfo;
	
	public BattleScoutMode(BattleManager atkM) 
		: base(atkM,BaseModel<GlobalsModel>.FindByName("PRE_BATTLE_TIME_SECONDS",1).NumberValue,BaseModel<GlobalsModel>.FindByName("BATTLE_TIME_SECONDS",1).NumberValue) {
		nodeInfo = Singleton<BigMap>.Instance.getLastVisitedNodeInfo();
	}
	
	public BigMapNodeInfo getNodeInfo() { return nodeInfo; }
}
