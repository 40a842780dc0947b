
/// <summary>
/// Limited-lifetime heal area whose init sets a circular region spellModel.Radius tiles around one
/// cell and starts the range sprite blinking.
/// </summary>
public class HealTrigger : LimitedLifeTimeTrigger {
	
	public HealTrigger() : base() {

	}
	
	public bool init(BattleMap world, SpellModel spellModel, Point centerCell) {
		this.addCircularTileRegion(centerCell, 1, 1, spellModel.Radius);
		addBlinkBehavior();
		return true;
	}

	public override void render() { }

	public override void tryTrigger(BattleMapGameEntity entity) {
		if (this.isTouchingGameTrigger(entity.cell, entity.cellsCollW, entity.cellsCollH)) {
		}
	}
}
