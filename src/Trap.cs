/*
 * A battle-map trap that waits for attacker units and then explodes. init places the trap and
 * registers it with EntityManager. In attack, replay or scout scenes it waits for the battle map
 * scene load to finish set-up. In attack, a finished trap gets a circular GameTrigger over
 * TriggerRadius and a transparent sprite; in scout it is disabled. The first trigger while alive
 * marks it triggered, shows and pulses the sprite, and sends itself Msg_CreateTrapBomb after
 * HitDelay. Handling that message stops the pulse, applies area effects through the reused
 * detection profile, and destroys the trap.
 */
using UnityEngine;
using Cocos2D;

public class Trap : BattleMapGameEntity
{
    public TrapModel trapModel;
    private GameTrigger gameTrigger;
    private GameTrigger.TriggerProfile profile;

    /// <summary>
    /// Shared by all traps: each trigger adds one and each explosion removes one. Example: three
    /// traps triggered before any explodes send their messages after HitDelay plus 0, 0.016 and
    /// 0.032 seconds.
    /// </summary>
    private static int trapActiveCount = 0;
    // The established time to apply the damage per trap, if there is more than one trap in the same point
    const float EXTRA_DELAY_SEC = 0.016f;

	public Trap()
    {
    }
    
    public virtual bool init(BattleMap world, TrapModel trapModel, Team team, Point cell, int id, bool triggered)
    {
        init(id, world);

	    this.trapModel = trapModel;

        setBounds(trapModel.Width, trapModel.Height, trapModel.Width, trapModel.Height);
        setCell(cell);
        updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);
        updateCenter();
        /*
             * half of width,
             * but we happen to need half of the distance to one side of a radius.
             * so 4 of them = just one becomes its radius.
             * 0.275 - is the exact numbers, 0.25 just looks more inside
             */
        boundingRadius = Mathf.Max(trapModel.Width, trapModel.Height) * 0.275f * 0.25f;

        // In the radius above, a trap 2 by 3 tiles gets 3 * 0.275 * 0.25 = 0.20625.
        state = triggered ? Status.trapTriggered : Status.alive;
	    Singleton<EntityManager>.Instance.registerEntity(this);
        var battleMapSceneNow = Singleton<SceneManager>.Instance.isAttackOrReplay();
        var scoutMapSceneNow = Singleton<SceneManager>.Instance.isScout();
        // Other scenes get no trigger and no deferred set-up.
        if (battleMapSceneNow || scoutMapSceneNow)
        {
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += HandleOnBattleMapSceneWasLoaded;
        }
        return true;
    }

    void HandleOnBattleMapSceneWasLoaded()
    {
        {
            // Unsubscribes at once, so the set-up runs once per init.
            Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= HandleOnBattleMapSceneWasLoaded;

            var battleMapSceneNow = Singleton<SceneManager>.Instance.isAttackOrReplay();
            var scoutMapSceneNow = Singleton<SceneManager>.Instance.isScout();
            if (battleMapSceneNow || scoutMapSceneNow)
            {
                // finished is false while the controller reports creating or upgrading. Such a
                // trap gets no trigger and no disabling, and stays fully visible.
                var finished = !(getController().isCreating() || getController().isUpgrading());
                if(battleMapSceneNow && finished)
                {
                    profile = createDetectionTriggerTrapProfile();
                    gameTrigger = battleMap.map.getTriggerFactory().createGameTrigger(profile);
                    battleMap.map.registerGameTrigger(gameTrigger);
                    gameTrigger.OnTrigger += onTriggerHandler;
                    gameTrigger.OnRemoveTrigger += onRemoveTriggerHandler;
                    setAlive();
                }else if(scoutMapSceneNow && finished)
                {   // just for zeroing (empty)...
                    setDisabled();
                }
                var sprite = Extensions.Search(transform, "Sprite").GetComponent<SpriteRenderer>();
                // A finished trap is drawn with alpha 0, an unfinished one with alpha 1.
                sprite.color = new Color(1, 1, 1, finished == true? 0:1);
            }else
            {
                setAlive();
            }
        }
    }

    protected virtual void onRemoveTriggerHandler()
    {
        if (gameTrigger != null)
        {
            gameTrigger.OnRemoveTrigger -= onRemoveTriggerHandler;
            gameTrigger.OnTrigger -= onTriggerHandler;
        }
    }

    public override void destroy()
    {
        // unregister the trigger from the system...
        if (gameTrigger!=null)
        {
            gameTrigger.setToBeRemovedFromGame();
        }

        Extensions.Search<BuildingGraphic>(myTransform, "Sprite").setDestroyedGraphic();
    }

    protected void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        // Only an alive trap reacts, so further hits while its bomb is pending are ignored.
        if (state == BattleMapGameEntity.Status.alive)
        {
            state = BattleMapGameEntity.Status.trapTriggered;
            gameTrigger.setToBeRemovedFromGame();

            // play the trigger animation - START
            var graphic = Extensions.
                Search(transform, "Sprite").GetComponent<SpriteRenderer>();

            graphic.color = new Color(1, 1, 1, 1);
            CCTintTo pulse = new CCTintTo(0.2f, 1, 0, 0);
            CCTintTo pulse2 = new CCTintTo(0.2f, 1, 1, 1);
            CCSequence pulses = new CCSequence(pulse, pulse2);

            // Tints red and back over 0.2 seconds each and repeats until createBomb removes all
            // actions from the sprite.
            CCRepeatForever pulseForever = new CCRepeatForever((CCActionInterval)pulses);
            Singleton<CCActionManager>.Instance.AddAction(pulseForever, graphic, false);
            // play the trigger animation - END


            // create the bomb
            Singleton<MessageDispatcher>.Instance.DispatchMsg(trapModel.HitDelay + (trapActiveCount*EXTRA_DELAY_SEC), 
                0, this.getID(), MessageType.Msg_CreateTrapBomb, 0, true, true);
            trapActiveCount++;

            // play trigger effect
            battleMap.addEffectAndPlay(trapModel.DamageEffect, 0, 0, 0, 0, 0);
        }
    }

    public override ICommonModel getCommonModel()
    {
        return trapModel;
    }

    public override bool handleMessage(Telegram msg)
    {
        MessageType messageType = (MessageType)msg.msg;
        switch (messageType)
        {
            case MessageType.Msg_CreateTrapBomb:
            {
                createBomb();
                return true;
            }    
        }
        return false;
    }

    public override Vector2 getCenter()
    {
        return center;
    }

    private void createBomb()
    {
        // remove the trigger animation
        Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(
            Extensions.Search(transform, "Sprite").GetComponent<SpriteRenderer>());
        

        // play explosion effect
        battleMap.addEffectAndPlay(trapModel.Effect, 0, 0, 0, 0, 0);

        playBoom();

        // remove the trap
        destroy();
    }

    public override void update(float dt)
    {
        base.update(dt);
        if (getController() != null)
        {
            getController().update(dt);
        }        
    }

    private void playBoom()
    {
        // Reuses the detection profile, which is set only where the detection trigger is created,
        // the only source of onTriggerHandler here. It turns into an instant area hit over
        // DamageRadius.
        profile.tileRange = trapModel.DamageRadius;
        profile.targetPerSec = 0;
        profile.durationActive = 0;
        profile.TID = TID.TID_TRIGGER_AOE;

        switch (trapModel.TID)
        {
            case TID.TID_TRAP_CHICKEN:
                new AOEMaxHousingSpace(this, profile, MessageType.Msg_TransformTo, trapModel, centerCell, trapModel.HousingSpace);
                break;
            case TID.TID_TRAP_FREEZE:
                // Freeze both deals damage and starts a rage profile built from Duration and the
                // ice speed values.
                RageSpell.RageProfile rageProf = new RageSpell.RageProfile(trapModel.Duration, 0, 0, trapModel.IceSpeedInc, trapModel.IceAttackSpeedInc);
                new AOE(this, profile, MessageType.Msg_TakeHitPoints, trapModel.Damage);
                new AOE(this, profile, MessageType.Msg_StartRage, rageProf);
                break;
            default:
                new AOE(this, profile, MessageType.Msg_TakeHitPoints, trapModel.Damage);
                break;
        }
        trapActiveCount--;
        battleMap.addEffectAndPlay("AOE Projectile", 0.2f, getCenter().x, getCenter().y, profile.tileRange, 0);
    }
    
    private GameTrigger.TriggerProfile createDetectionTriggerTrapProfile()
    {
        GameTrigger.TriggerProfile profile = new GameTrigger.TriggerProfile();
        profile.affectTeam = AffectToTeam.Attacker;
        profile.affectEntities = AffectToEntities.Unit;
        profile.shared = true;              
        profile.TID = trapModel.TID;
        profile.targetPerSec = 1;
        profile.startDelay = 0;
        profile.durationActive = float.MaxValue;
        profile.tileRange = trapModel.TriggerRadius;
        profile.entityLowerLeft = cell;
        profile.entityWidth = trapModel.Width;
        profile.entityHeight = trapModel.Height;
        profile.shape = GameTriggerRegion.Shape.Circular;
        return profile;   
    }
    
    public override ICommonEffectModel getCommonEffectModel()
    {
        return trapModel;
    }

	#region ILevelable implementation

	public override void entityLevelUp ()
	{
		// Replaces the model with the next level's, so later reads of trapModel use the new
		// values.
		trapModel = (TrapModel)trapModel.getBMNextLevel (trapModel.TID);
	}

	#endregion
}
