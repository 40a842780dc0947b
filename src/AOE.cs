using UnityEngine;

/// <summary>
/// Sends one message to every entity the game trigger reports within its region. The trigger is
/// created from the profile and registered on the entity's map at construction.
/// </summary>
public class AOE
{
    int damage;
    private MessageType msg;
    private object extraInfo;

    public GameTrigger gameTrigger;

    public AOE(BattleMapGameEntity entity, GameTrigger.TriggerProfile profile, MessageType msg, object extraInfo)
    {
        this.msg = msg;
        this.extraInfo = extraInfo;

        gameTrigger = entity.battleMap.map.getTriggerFactory().createGameTrigger(profile);
        gameTrigger.OnTrigger += onTriggerHandler;
        entity.battleMap.map.registerGameTrigger(gameTrigger);
    }

    /// <summary>
    /// The message is dispatched to each entity the trigger reports, as it reports it.
    /// </summary>
    protected virtual void onTriggerHandler(BattleMapGameEntity entity)
    {
        Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0d, 0, entity.getID(), msg, extraInfo, true, true);
    }

    /// <summary>
    /// Damage from a dying unit is centred on its own footprint with its DamageRadius and hits the
    /// other team (the trigger's affectTeam is the team it acts on).
    /// </summary>
    public static void createDieAOE(Unit unit)
    {
        GameTrigger.TriggerProfile aoeMsgProfile = new GameTrigger.TriggerProfile();
        aoeMsgProfile.affectTeam = ((int)(unit.getTeamAction()) == (int)TeamAction.attacker) ? AffectToTeam.Defender : AffectToTeam.Attacker;
        aoeMsgProfile.affectEntities = AffectToEntities.UnitAndBuilding;
        aoeMsgProfile.shared = true;
        aoeMsgProfile.TID = TID.TID_TRIGGER_AOE;
        aoeMsgProfile.targetPerSec = 0f;
        aoeMsgProfile.startDelay = 0f;
        aoeMsgProfile.durationActive = 0f;
        aoeMsgProfile.tileRange = unit.unitModel.DamageRadius;
        aoeMsgProfile.entityLowerLeft = unit.cell;
        aoeMsgProfile.entityWidth = unit.unitModel.Width;
        aoeMsgProfile.entityHeight = unit.unitModel.Height;
        aoeMsgProfile.shape = GameTriggerRegion.Shape.Circular;

        // The instance is kept alive by the trigger registration and its event subscription, not
        // by this local.
        AOE aoe = new AOE(unit, aoeMsgProfile, MessageType.Msg_TakeHitPoints, unit.unitModel.Damage);

        // spawn an aoe effect animation and play it
        unit.battleMap.addEffectAndPlay("AOE Projectile", 0.2f, unit.getCenter().x, unit.getCenter().y, unit.unitModel.DamageRadius, 0f);
    }

    public static void createProjectileAOE(Projectile projectile, MessageType msg, object extraInfo)
    {
        GameTrigger.TriggerProfile aoeMsgProfile = new GameTrigger.TriggerProfile();
        if ((int)projectile.shooter.getTeamAction() != (int)TeamAction.attacker)
        {
            aoeMsgProfile.affectTeam = AffectToTeam.Attacker;
            // Defender projectiles affect the attacker's units (it has nothing else), while
            // attacker projectiles also hit the defender's buildings.
            aoeMsgProfile.affectEntities = AffectToEntities.Unit;
        }
        else
        {
            aoeMsgProfile.affectTeam = AffectToTeam.Defender;
            aoeMsgProfile.affectEntities = AffectToEntities.UnitAndBuilding;
        }
                
        
        aoeMsgProfile.shared = true;
        aoeMsgProfile.TID = TID.TID_TRIGGER_AOE;
        aoeMsgProfile.targetPerSec = 0f;
        aoeMsgProfile.startDelay = 0f;
        aoeMsgProfile.durationActive = 0f;
        aoeMsgProfile.entityLowerLeft = projectile.impactCell;
        // The impact area uses a fixed 2x2 footprint whatever the projectile size.
        aoeMsgProfile.entityWidth = 2;
        aoeMsgProfile.entityHeight = 2;
        aoeMsgProfile.tileRange = projectile.damageRadius;
        aoeMsgProfile.shape = GameTriggerRegion.Shape.Circular;

        AOE aoe = new AOE(projectile.shooter, aoeMsgProfile, msg, extraInfo);

        // spawn an aoe effect animation and play it
        Vector2 AOECenter = projectile.impactCell.gridSpaceToWorldSpace(Constants.BATTLE_MAP_GRID_SPACE);
        //center at middle of impact cell, add half the tilesize
        AOECenter += new Vector2(0.1375f, 0.0f);
        projectile.world.addEffectAndPlay("AOE Projectile", 0.2f, AOECenter.x, AOECenter.y, projectile.damageRadius, 0f);
    }
}
