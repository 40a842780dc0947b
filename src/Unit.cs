//----------------------------------------------
//              Unit
//----------------- --------------------------
using System;
using System.Collections.Generic;

using UnityEngine;
using C5;

using GarnoVik.Ai;
using GarnoVik.MemStream;
using GarnoVik.Replay;

using UnitAnim = AnimatorSystem.ActionFlags;


/// <summary>
/// Represents a Unit
/// </summary>
public class Unit : BattleMapGameEntity, ITMemoryStream
{
    /// <summary>
    /// Drives one battle-map troop from pooled setup to teardown. init wires up the unit's own
    /// subsystems: steering, path planning, sensory memory, targeting, weapons and animation. Each
    /// update ticks the attack cooldown, the state machine, the goal brain and the sensing gates,
    /// then fires when the attack animation has armed the weapon. Much of the interaction arrives
    /// as Telegrams through handleMessage, which lets the base entity, the brain and the state
    /// machine claim a message first, then handles combat, spell, poison, rage, transformation and
    /// possession itself. Delayed self-messages are kept as queue handles in telegramHandler so
    /// they can be cancelled or replaced, and transformation and possession retire this unit and
    /// spawn a replacement with a new ID.
    /// </summary>
    public const byte NUM_ORIENTATIONS = 8;

    /// <summary>
    /// Animation names loaded in this order by loadAnimations; index 0 ("walk") becomes the current
    /// clip once its east-facing version loads, and "death" is skipped there.
    /// </summary>
    public static String[] unitAnims = { "walk", "attack", "die", "idle", "death" };

    /// <summary>
    /// Entities are removed from this list on Msg_YouKillMe, Msg_UnitRemoved, Msg_BuildingRemoved
    /// and Msg_EntityLeftAttacking; init clears it so a pooled unit starts a new life empty.
    /// </summary>
    public IList<BattleMapGameEntity> unitAttackingMe;

	/// <summary>
	/// Facing used to pick animation clips; face() only ever sets N, E, S or W, while getDir also
	/// maps the diagonal values.
	/// </summary>
	public Utils.Orientation orientation;

	/// <summary>
	/// Movement speed, copied from the model in init, raised by startRage and put back by
	/// resetRage.
	/// </summary>
	public float speed;

    /// <summary>
    /// Seconds the attack stays on hold after a shot. calculateColdDownTime overwrites it in init
    /// and whenever rage starts or ends, so the initial 10 only holds until then.
    /// </summary>
    protected float COLD_DOWN_TIME = 10.0f;

	// Reference to its brain
    private GoalThink brain;

	private UnitSensorMemory sensoryMem;
    private PathPlanner pathPlanner;
	private UnitTargetingSystem targSys;

	protected WeaponSystem weaponSys;
    public UnitAnimatorSystem animSys;

	/// <summary>
	/// Regulators gate how often goal arbitration, target selection and vision may run, and
	/// setReady forces the next check to pass. The defense-army one is created lazily in
	/// associateWithHouseBuilding and stays null until then.
	/// </summary>
	private Regulator goalArbitrationRegulator; 
	private Regulator targetSelectionRegulator;
    private Regulator visionUpdateRegulator;
    private Regulator targetOfDefenseArmyRegulator; 
	
	private float testTime = 0.0f; 
	/// <summary>
	/// Seconds the die animation still has to play; takeHitPoints sets it on death and update
	/// counts it down until the unit becomes disabled.
	/// </summary>
	private float deadSec = 0.0f; 

	public SteeringBehavior2 steering;
	public UnitModel unitModel;
	private Building buildingAssociated;

	private RangeController attackRange;
	private RangeController aggroRange;
	public CombatRangeBehavior convatRangeBehavior;

    /// <summary>
    /// Set when a defense camp hands out a target. While it is true, update waits for that target
    /// to enter this unit's own field of view and then turns targeting back on.
    /// </summary>
    private bool usingDefenseArmyFieldOfView = false;

	public UnitStateMachine FSM { get { return stateMachine; } }

    private UnitStateMachine stateMachine;


	public bool isSelectedDebug = false;
	private HeroEquipment heroEquipment;

    /// <summary>
    /// Hit points given to init; restoreHealthToMaximum returns to this value, not to the model's
    /// Hitpoints.
    /// </summary>
    private int hitPointsTotal;

    public bool recycled = false; 
    private UnitSpellSystem spellSys;

	/// <summary>
	/// Frame of the attack clip whose event calls the weapon's shootNextFrame. loadAnimations fills
	/// it in, and calculateColdDownTime and takeHitPoints read it.
	/// </summary>
	private int actionFrame; 
	/// <summary>
	/// Remaining cooldown in seconds. While it is positive and the unit is attacking, update does
	/// nothing but count down, and attack() freezes the animation.
	/// </summary>
	private float attackColdDown; 

	/// <summary>
	/// Set by Msg_UnitArrivedAtArmyCamp and read through isAtBuilding; init resets it to false.
	/// </summary>
	private bool arrivedAtBuilding;

    /// <summary>
    /// Percentage cut from incoming damage in takeHitPoints; it is non-zero only while rage is
    /// active.
    /// </summary>
    private int damageReductionPC;
    /// <summary>
    /// Slot indices into telegramHandler, one per kind of pending delayed message; Len is the array
    /// length.
    /// </summary>
    enum TelegramIndx : byte { transform = 0, rage = 1, poison = 2, revive = 3, heal = 4, gettingPossesed = 5, Len = 6 }
    /// <summary>
    /// ID of the unit possessing this one, or -1 when there is none; the possession messages send
    /// their replies to it.
    /// </summary>
    private int entityPosessorId = -1;

    /// <summary>
    /// True between houseBuildingWillTakeControl and iTakeControl; exposed by
    /// imControlledByDefArmy.
    /// </summary>
    private bool imAtDefArmy = false;

    /// <summary>
    /// Marks units spawned by a transformation or by its reversal; init clears it.
    /// </summary>
    private bool createdFromSpell;

    /// <summary>
    /// Beam effect stretched between possessor and target during a possession; it is removed on
    /// Msg_StopPosses or when the target dies mid-possession.
    /// </summary>
    private Effect _debugEffectBeam;

    /// <summary>
    /// Handles of pending self-messages indexed by TelegramIndx, so a later message can cancel or
    /// replace an earlier one. init allocates the array only when the scene is an attack or a
    /// replay.
    /// </summary>
    private IPriorityQueueHandle<Telegram>[] telegramHandler;
	/** CONSTRUCTORS */
	public Unit(){
		// Capacity 8 only presizes the list; it grows past that if more entities attack.
		unitAttackingMe = new List<BattleMapGameEntity>(8);
	}

	/** INIT METHODS */
    protected override void Awake()
    {
		// Awake runs once per object, while init runs on every reuse from the pool, so the child
		// lookups, regulators and state machine built here carry over between lives.
		base.Awake();

		// Find TRANFORM
		Transform tspr = transform.Search<Transform>("Sprite");
		animSys = PoolSystem.unitAnimSysPool.newObject();
        animSys.setTransform(tspr);

        GenericSpriteRendererCtrl selection  = myTransform.Search<GenericSpriteRendererCtrl>("SelectionSprite");
        GenericSpriteRendererCtrl taunted = myTransform.Search<GenericSpriteRendererCtrl>("TauntedSprite");
        GenericSpriteRendererCtrl taunt = myTransform.Search<GenericSpriteRendererCtrl>("TauntSprite");
        GenericSpriteRendererCtrl sprite = myTransform.Search<GenericSpriteRendererCtrl>("Sprite");
        // Registers the child sprite controls under the keys setCustomization uses, e.g.
        // "selection" for Msg_SelectUnit and Msg_UnselectUnit.
        customizationSys.addGenericSpriteRendererCtrl("selection", selection);
        customizationSys.addGenericSpriteRendererCtrl("taunted", taunted);
        customizationSys.addGenericSpriteRendererCtrl("taunt", taunt);
        customizationSys.addGenericSpriteRendererCtrl("sprite", sprite);
        // These three regulators are built only here; init does not recreate them, and
        // resetRegulators resets them.
        goalArbitrationRegulator = new Regulator(0.0f);
        targetSelectionRegulator = new Regulator(4.0f);
        visionUpdateRegulator = new Regulator(4.0f);

		stateMachine = new UnitStateMachine(this);
	}

    /// <summary>
    /// Prepares a pooled object for a new battle life. It resets per-life fields, builds fresh
    /// subsystems bound to this unit and loads the animations, then leaves the unit in the spawn
    /// state until spawn() is called. It returns true on every shown path.
    /// </summary>
    public bool init(BattleMap world, Team team, UnitModel unitModel, CombatRangeBehavior convatRangeBehavior, IUnitSearchTerminationPolices unitSearchTerminationPolices, Weapon defaultWeapon, int hitPoints, int id)
    {
		init(id, world);

		unitAttackingMe.Clear();

		speed = unitModel.Speed;
        setBounds(unitModel.Width, unitModel.Height, unitModel.Width, unitModel.Height);

        this.convatRangeBehavior = convatRangeBehavior;
		this.unitModel = unitModel;
        this.team = team;
        this.hitPoints = hitPoints;

        this.hitPointsTotal = hitPoints;

        usingDefenseArmyFieldOfView = false;

		// Set initial state, unit will not start to do anything till necessary
		state = Status.spawn;
		deadSec = 0.0f; // a pooled unit may have died in an earlier battle

		// Set up other variables

		this.team = team;

		// Initialize module "systems"
		//----- Systems
		steering = new SteeringBehavior2(this);
        // Each subsystem is created anew for this life and bound to this unit, replacing any from
        // an earlier life.
        steering.init(this);
        steering.scheduleUpdate();

		pathPlanner   = new PathPlanner(this, unitSearchTerminationPolices);
        sensoryMem    = new UnitSensorMemory(this, convatRangeBehavior);

        // Without a combat range behavior, the sensory memory is created but not scheduled here.
        if (convatRangeBehavior != null)
        {
            sensoryMem.scheduleUpdate();
        }

		brain         = new GoalThink(this);

        targSys       = new UnitTargetingSystem(this);
        targSys.scheduleUpdate();

        weaponSys = new WeaponSystem(this, 0.0f, 1.0f, 0.0f, defaultWeapon);
		
        // The spell system is created lazily when a spell trigger message arrives.
        spellSys      = null; 

        // find transform: Pooled
        Transform tspr = transform.Search<Transform>("Sprite");
        animSys = PoolSystem.unitAnimSysPool.newObject();
        animSys.setTransform(tspr);
        animSys.init(this);
        animSys.scheduleUpdate();
		//-----

        // Initialize all animation, events & parti stuff here

        initTriggers(team.action == TeamAction.defender, false);

        // This must run before calculateColdDownTime below: loadAnimations sets actionFrame, which
        // the cooldown formula reads.
        initAnimationsAndEvents();
        setAnimAndOr("walk", Utils.Orientation.Or_E);
        // Starts in the normal FSM state; update runs this state machine each frame before the
        // status checks.
        stateMachine.setCurrentState(UnitNormalState.Instance);
   
        setBuildingAssociated(null);
        setArrivedAtBuilding(false);

        usingDefenseArmyFieldOfView = false;
        // Only in attack or replay scenes does the unit listen for battle end and get its telegram
        // slots.
        if(Singleton<SceneManager>.Instance.isAttackOrReplay())
        {
            if(battleMap.getAttackManager() != null)
            {
                battleMap.getAttackManager().getBattleController().OnEndBattle += onEndBattleHandler;
            }
            telegramHandler = new IPriorityQueueHandle<Telegram>[(int)TelegramIndx.Len];
        }

        // Cooldown comes from the model's base attack speed here; rage recomputes it later.
        calculateColdDownTime(unitModel.AttackSpeed);

        imAtDefArmy = false;
        createdFromSpell = false;

        // A fresh life has no possessor and no pending heal ticks.
        entityPosessorId = -1;
        healTimes = 0;

        return true;
	}

    /// <summary>
    /// On battle end, active units fall asleep in the idle pose, while units still spawning,
    /// disabled or dead keep their state. Movement, sensing and targeting stop for all of them, and
    /// pending rage and poison messages are cancelled.
    /// </summary>
    private void onEndBattleHandler()
    {
        if (state != Status.spawn && state != Status.disabled && state != Status.dead)
        {
            state = Status.sleep;
            setAnimAndOr("idle", orientation);
        }
        steering.moveToOff();
        sensoryMem.allowUpdate = targSys.allowUpdate = false;
        resetTelegrams();
    }


	public void setEquipment(HeroEquipment hEquipment){
		heroEquipment = hEquipment;
	}

    public HeroEquipment getHeroEquipment()
    {
        return heroEquipment;
    }


    public override void setHPBar()
    {
        base.setHPBar();
    }

    /**
		Initialize all animation & events
	*/
	private void initAnimationsAndEvents(){
		// Load animations
		loadAnimations();
	}

    /// <summary>
    /// Teardown: the unit leaves its house building's squad and the path manager, drops its goals,
    /// frees its grid cells, finalizes its subsystems and ends up disabled. Its object goes back to
    /// the pool, so a unit made later (of any team) from it is not taken for one of the squad.
    /// </summary>
    public override void finalize()
    {
        base.finalize();

        if (buildingAssociated is HouseBuilding)
        {
            ((HouseBuilding)buildingAssociated).removeUnit(this);
        }
        buildingAssociated = null;

        resetTelegrams();
        
        // Unregister all events in battleMap
        battleMap.getPathManager().unRegister(pathPlanner);

        hpBar.finalize();

        brain.removeAllSubgoals();

        clearCell();

        animSys.finalize();
        sensoryMem.finalize();
        targSys.finalize();
        steering.finalize();

        setDisabled();
    }

    /// <summary>
    /// Cancels only rage and poison; the transform, revive, heal and possession handles are left as
    /// they are. Does nothing when telegramHandler was never allocated.
    /// </summary>
    private void resetTelegrams()
    {
        if (telegramHandler != null)
        {
            // resetRage also restores speed, attack cooldown and damage reduction, not just the
            // handle.
            if (telegramHandler[(int)TelegramIndx.rage] != null)
            {
                resetRage();
            }
            if (telegramHandler[(int)TelegramIndx.poison] != null)
            {
                // Deleting the queued tick ends the poison, because each tick schedules the next
                // one in onPoison.
                Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.poison]);
                telegramHandler[(int)TelegramIndx.poison] = null;

                // Remove action
                animSys.finishAction(UnitAnim.Poison);
            }
        }
    }




    /// <summary>
    /// Per-frame step. While the cooldown runs and the unit is attacking, nothing else updates, not
    /// even the state machine. Otherwise the state machine runs, passive states only tick the death
    /// timer, and active states run the brain, set the sensing gates, arbitrate goals and fire when
    /// the animation event has armed the weapon.
    /// </summary>
    public override void update(float dt)
    {
        if (attackColdDown > 0)
        {
            attackColdDown -= dt;
            if (attackColdDown <= 0)
            {
                // Crossing zero restarts the attack animation from its start; the rest of this
                // frame's update then runs.
                coldDownReachedZero();
            }
            else
            {
                if (isAttacking())
                {
                    // Don't update state machine
                    return;
                }
            }
        }
        FSM.update(dt);


        // In these states the unit neither thinks nor senses, although the state machine above has
        // already run this frame.
        if (state == Status.sleep || state == Status.controlledByDefArmy || state == Status.dead || state == Status.spawn || state == Status.revive || state == Status.gettingPossesed || state == Status.posessing)
        {
            if (state == Status.dead)
            {
                // deadSec becomes positive only when takeHitPoints sets it to the die clip's
                // length. For a 1.2 s clip, the unit is disabled 1.2 s after death and, if the
                // model names a dead body, leaves one at its cell.
                if (deadSec > 0.0f)
                {
                    deadSec -= dt;
                    if (deadSec <= 0)
                    {
                        state = Status.disabled;

                        if (unitModel.DeadBody.Length > 0)
                        {
                            battleMap.createAndAddDeadCharacter(unitModel, team, cell, orientation);
                        }
                    }
                }
            }
            // Sensing and targeting are switched off on every frame spent here, so they stay off
            // for as long as the unit is in one of these states.
            sensoryMem.allowUpdate = targSys.allowUpdate = false;
            return; // no brain, no more sensing necessary
        }

        // Brain N systems activation
        bool canUpdateBrain = brain.isBrainActive();
        if (canUpdateBrain)
        {
            brain.process();
        }

        // Only updates Sensory Memory und Targ Sys if there are no regOverlaping interferences
        bool alreadyAttacking = isAttacking();
        // Vision updates when its regulator is ready, the memory is active, and the unit is either
        // not attacking or may keep looking while it attacks: the model has DetectsWhileAttack, or
        // the target is a building.
        sensoryMem.allowUpdate = (!alreadyAttacking || (alreadyAttacking && (unitModel.DetectsWhileAttack || targSys.isTargetingABuilding())))&& 
            sensoryMem.isActive() && visionUpdateRegulator.isReady();
        if (isJumping())
        {
            // Although sensoryMem can be updated, unit can't target because of Bug S-06-01
            targSys.allowUpdate = false;
        }
        else
        {
            // && binds tighter than ||. With the regulator ready, retargeting is allowed when not
            // attacking, when attacking under the same rule as vision, or when there is no target
            // yet and some enemy is in view. Example: a unit attacking another unit, without
            // DetectsWhileAttack and with a target, gets false.
            targSys.allowUpdate = targetSelectionRegulator.isReady() && (!alreadyAttacking || alreadyAttacking && (unitModel.DetectsWhileAttack || targSys.isTargetingABuilding()) ||
                (!targSys.isTargetPresent() && sensoryMem.getUnitsFieldOfViewCount() > 0)); // Newly seen enemy update
        }
        
        // Goal arbitration needs an active brain, a ready regulator and a state other than jump.
        if (canUpdateBrain && goalArbitrationRegulator.isReady() && state != Status.jump)
        {
            brain.arbitrate();
        }

        // Check FOV from defense Army to avoid going back to def army camp
        if (usingDefenseArmyFieldOfView && targetOfDefenseArmyRegulator.isReady() && 
            targSys.getTarget() != null && sensoryMem.isEntitytWithinFOV(targSys.getTarget()))
        {
            // Start targeting again
            targSys.setActive(true);
            // The flag is tested first in the condition above, so targetOfDefenseArmyRegulator is
            // only read after a camp order. Once the ordered target is in this unit's own view,
            // normal targeting resumes and the flag drops.
            usingDefenseArmyFieldOfView = false;
        }


        // When attacking and weapon can shoot -> Shoot
        if(alreadyAttacking && weaponSys.canShootNextFrameAndReset())
        {

            // canShootNextFrameAndReset consumes the flag set by the attack clip's action frame,
            // so each animation event yields one shot. The cooldown is set before firing, so
            // following frames skip everything but the countdown while the unit is attacking.
            weaponSys.selectWeapon();

            attackColdDown = COLD_DOWN_TIME;
            
            weaponSys.takeAimAndShoot();
        }
	}


    /// <summary>
    /// The cooldown is the part of a one-second cycle left after the shot frame, divided by attack
    /// speed. Example: if the east attack clip reaches actionFrame after 0.4 s and atkSpeed is 2,
    /// COLD_DOWN_TIME = (1 - 0.4) / 2 = 0.3 s.
    /// </summary>
    private void calculateColdDownTime(float atkSpeed)
    {
        float frameTime = animSys.getAnimDurationUntilFrame((short)actionFrame, "attack", Utils.Orientation.Or_E);
        COLD_DOWN_TIME = (1.0f - frameTime) / atkSpeed;
    }

    /**
    */
	public override bool handleMessage(Telegram msg)
    {
		// Dispatch order is base entity, then goal brain, then state machine, and the first to
		// return true consumes the message. Only messages none of them take reach the switch,
		// where unknown types return false.
		if(base.handleMessage(msg)){
			return true;
		}

        if (getBrain().handleMessage(msg))
        {
            return true;
        }

		if(stateMachine.handleMessage(msg)){
			return true;
		}
		
		switch(msg.msg){
			case MessageType.Msg_TakeHitPoints:
	        {
				onTakeHitPoints(msg.sender, (int)msg.extraInfo);

				return true;
			}
			case MessageType.Msg_YouKillMe:
            {
                // Received by the killer: msg.sender is the entity this unit has just killed, as
                // sent from onTakeHitPoints.
                BattleMapGameEntity senderEgameEntity = (BattleMapGameEntity)Singleton<EntityManager>.Instance.getEntityFromID(msg.sender);

                bool isABuilding = PathFinderExtensions.isAnyBuilding(senderEgameEntity.getCommonModel().getTID());
                Building ex = null;
                if (isABuilding)
                {
                    ex = (Building)senderEgameEntity;

                    team.notifyTeamOfBuildingRemoval(ex, this);
                    team.getOpponent().notifyTeamOfBuildingRemoval(ex, this);
                }

                if(isAttacking())
                {
                    // Remove from target's attackers
                    stopAttack();
                }

                // After the kill, a new target is sought in this order: one found at once under
                // the attack-building spell, then, for an attacker that destroyed a wall, the
                // building behind that wall. If neither is found, the regulators are readied so
                // the next update searches anew.
                bool targetFound = false;
                targSys.clearTarget();
                // Spell attack building
                if (!isABuilding && spellSys != null && spellSys.isSpellPressent() &&
                    spellSys.getCurSpell().spellModel.TID == TID.TID_SPELL_ATTACK_BUILDING)
                {
                    targSys.update();

                    targetFound = targSys.getTarget() != null;
                }

                if (isABuilding && !targetFound && ex.isWall && getTeamAction() == TeamAction.attack)
                {
                    battleMap.getWallDestroyedSys().addDestroyedWall((Wall)ex);
                    targetFound = tryToAttackEntityBeforeWall(ex);
                }
                if (!targetFound)
                {
                    setRegulatorsReady();
                }
                
                unitAttackingMe.Remove(senderEgameEntity);

			
                return true; 
            }
	        case MessageType.Msg_GunshotSound:
	        {
				return true;
			}
            case MessageType.Msg_UnitRemoved:
            case MessageType.Msg_BuildingRemoved:
            {

                // extraInfo holds the removed entity itself rather than an ID, and the same
                // cleanup runs for units and buildings.
                BattleMapGameEntity egameEntity = (BattleMapGameEntity)msg.extraInfo;

                // Dropping the removed entity from the unreachable list sends
                // Msg_UnReachableEntityListUpdated to this unit itself.
                bool isInReachableList = sensoryMem.checkRemoveFromUnreachables(egameEntity);
                if (isInReachableList)
                {
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, 0,
                                                           getID(), MessageType.Msg_UnReachableEntityListUpdated,
                                                           0, true, true);
                }

                BattleMapGameEntity targetBen = targSys.getTarget();

                bool sendedBuildingAsTarget = false;
                // Retargeting runs only when the removed entity was the current target. It follows
                // the same spell, wall, regulator order as Msg_YouKillMe, with the wall test done
                // by TID.
                if (egameEntity == targetBen)
                {
                    targSys.clearTarget();

                    if(isAttacking())
                    {
                        // Remove from target's attackers
                        stopAttack();
                    }

                    bool targetFound = false;
                    bool isABuilding = PathFinderExtensions.isAnyBuilding(egameEntity.getCommonModel().getTID());
                    
                    // Spell attack building
                    if (!isABuilding && spellSys != null && spellSys.isSpellPressent() && 
                        spellSys.getCurSpell().spellModel.TID == TID.TID_SPELL_ATTACK_BUILDING)
                    {
                        targSys.update();

                        targetFound = targSys.getTarget() != null;
                    }

                    if (isABuilding && !targetFound && getTeamAction() == TeamAction.attack)
                    {
                        sendedBuildingAsTarget = egameEntity.getCommonModel().getTID() == TID.TID_BUILDING_WALL;
                        if (sendedBuildingAsTarget)
                        {
                            targetFound = tryToAttackEntityBeforeWall((Building)egameEntity);
                        }
                    }
                    
                    if (!targetFound)
                    {
                        setRegulatorsReady();
                    }
                }

                unitAttackingMe.Remove(egameEntity);

                // A unit under camp control whose wall target vanished is set alive so it can act
                // again.
                if (sendedBuildingAsTarget && isControlledByDefArmyState())
                {
                    setAlive();
                }
				return true;
			}

            case MessageType.Msg_wallObstructingMyPath:
            {
                targSys.setTarget((BattleMapGameEntity)msg.extraInfo, true);
                return true;
            }

            case MessageType.Msg_WallDestroyedHasLowDensity:
            {
                // Only a wall target is dropped. If the unit was already hitting it, its tactical
                // point is also set back to ground before the target is cleared.
                if (targSys.isTargetPresent())
                {
                    BattleMapGameEntity targetBen = targSys.getTarget();
                    if (targetBen.getCommonModel().getTID() == TID.TID_BUILDING_WALL)
                    {
                        //The unit might attack while checking
                        if (isAttacking())
                        {
                            // this is my wall target
                            stopAttack();
                            battleMap.getTPS().setPointStateOfTarget(this, targetBen, (byte)TPS.Point_State.GROUND, null);
                        }

                        targSys.clearTarget();
                    }
                }

                return true;
            }
            case MessageType.Msg_EntityDetected:
            {
                BattleMapGameEntity newEntity = (BattleMapGameEntity)msg.extraInfo;
                BattleMapGameEntity curTarget = targSys.getTarget();

                // The targeting system decides whether the newly seen entity replaces the current
                // target. If it switched from a building to a unit, the team is told this unit
                // left the old target, which was captured before the call.
                UnitTargetingSystem.DetectionResults detectionRes = targSys.entityDetected(newEntity);
                if (detectionRes == UnitTargetingSystem.DetectionResults.CHANGED_ATTACKING_BUILDING_TO_GO_TO_UNIT)
                {
                    team.notifyTeamILeftAttackingEntity(curTarget, this);
                }

                return true;
            }

            case MessageType.Msg_EntityLeftAttacking:
            {
                BattleMapGameEntity egameEntity = (BattleMapGameEntity)msg.extraInfo;

                unitAttackingMe.Remove(egameEntity);

                bool isInReachableList = sensoryMem.checkRemoveFromUnreachables(egameEntity);
                if (isInReachableList)
                {
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, 0,
                                                           getID(), MessageType.Msg_UnReachableEntityListUpdated,
                                                           0, true, true);
                }

                return true;
            }
            case MessageType.Msg_AssociateWithAnyArmyCamp:
            {
                // Picks an army camp with room for this unit's HousingSpace and stores whatever
                // comes back.
                Building camp = battleMap.getBuildingCanHoldUnit(TID.TID_BUILDING_ARMY_CAMP, unitModel.HousingSpace);
                setBuildingAssociated(camp);

                return true;
            }
            case MessageType.Msg_HouseBuildingMoved:
            {
                if (isControlledByDefArmyState())
                {
                    iTakeControl();
                }
                return true;
            }
            case MessageType.Msg_DefenseArmyGiveMeTargetToAttack:
            {
                BattleMapGameEntity entity = (BattleMapGameEntity)msg.extraInfo;

                // The camp's target is set first, then control is returned. A camp-held unit is
                // freed at once, while a sleeping unit will come back alive when its sleep ends.
                targSys.setTarget(entity, false);

                if (isControlledByDefArmyState())
                {
                    iTakeControl();
                }
                
                else if (isSleeping())
                {
                    UnitSleepState sleepingState = stateMachine.getCurrentState() as UnitSleepState;
                    if (sleepingState != null)
                    {
                        sleepingState.setNewPrevState(Status.alive);
                    }
                }

                // Everytime army camp gives orders, same bro
                usingDefenseArmyFieldOfView = true;

                return true;
            }
            case MessageType.Msg_SelectUnit:
            {
                setCustomization("selection", true);

                return true;
            }
            case MessageType.Msg_UnselectUnit:
            {
                setCustomization("selection", false);

                return true;
            }
            case MessageType.Msg_ActivateAbility:
            {
                return true;
            }
            case MessageType.Msg_Sleep:
            {
                // extraInfo is the sleep duration in seconds. Opponents are told so that any of
                // them targeting this unit clear their target, see Msg_IFallSleep below.
                FSM.changeState(new UnitSleepState((float)msg.extraInfo));
                team.getOpponent().notifyTeam(0.0f, ID, MessageType.Msg_IFallSleep, this);
                return true;
            }
            case MessageType.Msg_IFallSleep:
            {
                // Compared by reference against the sleeping unit sent as extraInfo.
                if((object)targSys.getTarget() == msg.extraInfo)
                {
                    targSys.clearTarget();
                }
                return true;
            }
            case MessageType.Msg_StartRage:
            {
                startRage((RageSpell.RageProfile)msg.extraInfo);
                return true;
            }
            case MessageType.Msg_EndRage:
            {
                // Ending rage is skipped for a disabled unit.
                if (state != Status.disabled)
                {
                    resetRage();
                }
                return true;
            }
            case MessageType.Msg_MakeBuildingDetectable:
            {
                BattleMapGameEntity bme = (BattleMapGameEntity)msg.extraInfo;

                buildingHasBeenDetectable(bme, true);
                return true;
            }

            case MessageType.Msg_MakeBuildingUndetectable:
            {
                BattleMapGameEntity bme = (BattleMapGameEntity)msg.extraInfo;

                buildingHasBeenDetectable(bme, false);
                return true;
            }
            case MessageType.Msg_AddHitpoints:
            {
                addHitPoints((int)msg.extraInfo);
                animSys.addAction(UnitAnim.Heal, 0.8f);
                return true;
            }

            case MessageType.Msg_AffectedByABTrigger:
            case MessageType.Msg_AffectedByMoveToAreaTrigger:
            {
                // The spell system is built on first need and then reused; each trigger message
                // adds its spell.
                if (spellSys == null)
                {
                    spellSys = new UnitSpellSystem(this);
                }

                spellSys.addSpell((Spell)msg.extraInfo);

                return true;
            }

            case MessageType.Msg_UnitArrivedAtArmyCamp:
            {
                setArrivedAtBuilding(true);
                return true;
            }

            case MessageType.Msg_IAttackYou:
            {
                if (!isDead() && !isDisabled())
                {
                    Unit senderUnit = (Unit)msg.extraInfo;

                    // Retaliation: if this unit already targets the attacker, is free and can
                    // attack it, it starts attacking and its goals are replaced by a single attack
                    // goal.
                    if (!isGettingPossessed() && !isAttacking() && targSys.getTarget() == senderUnit && targSys.isTargetAttackable())
                    {
                        attack();
                        brain.removeAllSubgoals();
                        brain.addGoalAttackTarget();
                    }
                }
                return true;
            }

            case MessageType.Msg_LevelUp:
            {
                IUnitTransform transfModel = (IUnitTransform)msg.extraInfo;

                // Level-up applies only when the new model has the same TID and a higher level.
                // Then one unit of the old level is removed from the main player's attack system,
                // and a new one is instantiated for the same associated building and spawned at
                // this cell. The building's ID is read, so this path expects one.
                UnitModel newUnitModelRef = UnitModel.FindByName(transfModel.getUnitName(), transfModel.getUnitLevel());

                if (unitModel.TID == newUnitModelRef.TID && unitModel.Level < transfModel.getUnitLevel())
                {
                    // Recreate new unit
                    Point myCell = cell;
                    Building bAssoc = getBuildingAssociated();

                    AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();

                    UnitProfiles unitForRemove = new UnitProfiles();
                    unitForRemove.addUnits(unitModel.TID, unitModel.Level, 1);
                    attackSys.removeAnyUnitsProf(unitForRemove);

                    int id = AdminID.getNextValidID();
                    attackSys.instantiateUnit(id, newUnitModelRef.TID, newUnitModelRef.Level, bAssoc.getID());

                    Unit newUnit = (Unit)Singleton<EntityManager>.Instance.getEntityFromID(id);
                    newUnit.spawn(myCell);
                }
                return true;
            }
            case MessageType.Msg_StartMagicHeal:
            {
                // A running heal is cancelled before starting a new one, but only if its telegram
                // is still queued.
                if (telegramHandler[(int)TelegramIndx.heal] != null)
                {
                    Telegram tel = new Telegram();

                    if (Singleton<MessageDispatcher>.Instance.FindMsg(telegramHandler[(int)TelegramIndx.heal], ref tel))
                    {
                        Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.heal]);
                    }
                }

                UnitModel healerModel = (UnitModel)msg.extraInfo;

                // Tick count is duration / interval, truncated: a 10 s heal every 2 s gives 5.
                // healAuto below heals once per tick, the first one at once.
                healTimes = (int)(healerModel.HealDuration / healerModel.HealTriggerPerSec); // times it ticks
                int weaponDamage = unitModel.Damage;
                // Damage rises by HealDamageDoneInc percent while healing, truncated: Damage 40
                // with 25 gives 40 + 10 = 50. healAuto restores the model damage after the last
                // tick.
                int newWeaponDmg = (int)(weaponDamage + weaponDamage * healerModel.HealDamageDoneInc / 100.0f);
                weaponSys.getDefaultWeapon().setDamage(newWeaponDmg);

                healAuto(healerModel);
                return true;
            }
            case MessageType.Msg_MagicHealAuto:
            {
                healAuto((UnitModel)msg.extraInfo);
                return true;
            }
            case MessageType.Msg_StartRevive:
            {
                if (!isReviving())
                {
                    // extraInfo is the revive delay. The unit stays inert with its health bar
                    // hidden until Msg_FinishRevive arrives from itself.
                    float delay = (float)msg.extraInfo;

                    setRevive();
                    sensoryMem.setActive(false);
                    targSys.setActive(false);
                    animSys.addAction(UnitAnim.Revive, 0.0f);
                    telegramHandler[(int)TelegramIndx.revive] =
                        Singleton<MessageDispatcher>.Instance.DispatchMsg(delay, 0, ID, MessageType.Msg_FinishRevive, 0, true, true);
                    // dispatch revive msg
                    setAnimAndOr("idle", orientation);
                    hpBar.hide();
                }
                return true;
            }
            case MessageType.Msg_FinishRevive:
            {
                // Acts only while still reviving, so a late or repeated finish message does
                // nothing.
                if (isReviving())
                {
                    setAlive();
                    telegramHandler[(int)TelegramIndx.revive] = null;
                    animSys.finishAction(UnitAnim.Revive);
                    hpBar.show();
                }
                return true;
            }
            case MessageType.Msg_TransformTo:
            {
                if (isDead() || isDisabled())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // A transformation breaks an ongoing possession, and the possessor is told it
                // failed.
                if (isGettingPossessed())
                {
                    Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, getID(), entityPosessorId, MessageType.Msg_YouFailPossessingMe, 0, true, true);
                }

                IUnitTransform transfModel = (IUnitTransform)msg.extraInfo;

                UnitModel newUnitModelRef = UnitModel.FindByName(transfModel.getUnitName(), transfModel.getUnitLevel());

                // Same TID means the unit is already in the target form. The pending revert
                // telegram is removed and sent again with the new duration, keeping its sender,
                // receiver, message and extraInfo, so the revert still restores the original
                // model.
                if (unitModel.TID == newUnitModelRef.TID)
                {
                    Telegram copyTel = Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.transform]);
                    telegramHandler[(int)TelegramIndx.transform] =
                                                        Singleton<MessageDispatcher>.Instance.DispatchMsg(transfModel.getTransfDuration(),
                                                        copyTel.sender,
                                                        copyTel.receiver,
                                                        copyTel.msg,
                                                        copyTel.extraInfo,
                                                        true,
                                                        true);
                    return true;
                }
                // Border case 1: Transforming again while reverting? -> 2 no se puede 

                clearCell();
                // From here this unit is retired: its cell is freed, it is marked disabled and
                // reported dead, and a unit with a fresh ID takes over its cell in the new form.
                state = Status.disabled; // use state pa saber que no debe servir nada

                BattleMapGameEntity.onUnitDied(this);

                // Spawn again same unit
                int id = AdminID.getNextValidID();
                Unit myNewShifterFormUnit = battleMap.preSpawnUnitForBattle(newUnitModelRef, id, getTeam());

                myNewShifterFormUnit.setCreatedFromSpell(true);
                myNewShifterFormUnit.spawn(cell);
                // Copied after spawn, because spawn switches sensing and targeting off for
                // attackers.
                myNewShifterFormUnit.getSensorMem().setActive(sensoryMem.isActive());
                myNewShifterFormUnit.getTargetSys().setActive(targSys.isActive());
                myNewShifterFormUnit.getTargetSys().setTarget(targSys.getTarget(), targSys.isTargetingABuilding());

                // Generate same hitpoints -> Scale it
                float life = (float)hitPoints / (float)unitModel.Hitpoints;
                // The health fraction carries over with a floor of 1: 30 of 100 HP moving to a 250
                // HP form gives 75, and 1 of 1000 moving to 100 gives 0.1, raised to 1. It is set
                // after spawn, which resets health to maximum.
                int scaledHP = (int)Math.Max(1.0f, myNewShifterFormUnit.unitModel.Hitpoints * life);
                myNewShifterFormUnit.setHitPoints(scaledHP);

                myNewShifterFormUnit.getAnimSys().setAnim(animSys.animName, orientation);


                // Create new IPriorityQueue for new entity: send him a msg to revert its state in 'transformation.Duration'
                IPriorityQueueHandle<Telegram> revertTelegram =
                                                        Singleton<MessageDispatcher>.Instance.DispatchMsg(transfModel.getTransfDuration(),
                                                        id,
                                                        id,
                                                        MessageType.Msg_ReverseTransform,
                                                        this.unitModel,
                                                        true,
                                                        true);

                // Opponents whose target was the old ID switch to the new unit through
                // Msg_IveBeenTransformed.
                getTeam().getOpponent().notifyTeam(0.0f, ID, MessageType.Msg_IveBeenTransformed, myNewShifterFormUnit);

                // The revert handle is stored in the new unit's transform slot, so a second
                // transformation of that unit can find and extend it.
                myNewShifterFormUnit.setTelegramHandler(revertTelegram, (int)TelegramIndx.transform);

                // Border case 2: When shifter is inside some fireBall or 'janky moment' while transforming....
                // Unregister path planner
                battleMap.getPathManager().unRegister(pathPlanner);

				return true; 
			}

            case MessageType.Msg_StartPosses:
            {
                if (isDead() || isDisabled())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // Runs on the unit being possessed, and msg.sender is the possessor. The reply is
                // Msg_YouFailPossessingMe unless a possession starts here, so a second possessor
                // is turned away.
                MessageType messageForPossesor = MessageType.Msg_YouFailPossessingMe;
                if (!isGettingPossessed())
                {
                    setGettingPossesed();

                    // This must be done for BOTH units -> Possessed and possessor
                    becomeStatic(true);
                    steering.moveToOff();

                    // extraInfo is how long the possession takes. When it elapses,
                    // Msg_YouGotPossed arrives from itself unless Msg_StopPosses cancels it first.
                    float possesionTime = (float)msg.extraInfo;
                    entityPosessorId = msg.sender;
                    messageForPossesor = MessageType.Msg_YouStartedPossessingMe;
                    telegramHandler[(int)TelegramIndx.gettingPossesed] =
                        Singleton<MessageDispatcher>.Instance.DispatchMsg(possesionTime, 0, ID, MessageType.Msg_YouGotPossed, 0, true, true);
                    animSys.addAction(UnitAnim.GettingPosses, 0.0f);
        
                    setAnimAndOr("idle", orientation);
                    // The beam sits halfway between the two centers, raised by 0.1, turned to the
                    // angle between the possessor's and this unit's positions, and stretched in x
                    // by 40 times their distance.
                    _debugEffectBeam = battleMap.addEffectAndPlay("ray", possesionTime);

                    Transform beamTransform = _debugEffectBeam.getEffectImage().transform;
                    BattleMapGameEntity ent = (BattleMapGameEntity)Singleton<EntityManager>.Instance.getEntityFromID(entityPosessorId);
                    float rot = Vector2Utils.angleDegree(ent.getPos(), getPos());
                    beamTransform.setPosition(ent.getCenter() + (getCenter() - ent.getCenter()) / 2.0f + new Vector2(0.0f, 0.1f));
                    Vector2 scale = getPos() - ent.getPos();
                    beamTransform.setScale(Utils.fastMagnitude(scale.x, scale.y) * 40.0f, 4.0f);
                    beamTransform.setRotationZ(rot);
                }
                // Tell possesor he is got it!
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, ID, msg.sender, messageForPossesor,
                    0, true, true);
                return true;
            }
	    
            case MessageType.Msg_YouFailPossessingMe:
            {
                if (isDead() || isDisabled())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // Runs on the failed possessor. It drops its target and goals, clears its cooldown
                // and readies its regulators so it picks again on the next update.
                targSys.clearTarget();
                setRegulatorsReady();
                brain.removeAllSubgoals();
                attackColdDown = 0.0f;

                if (isAttacking())
                {
                    stopAttack();
                }

                return true;
            }

            case MessageType.Msg_YouStartedPossessingMe:
            {
                if (isDead() || isDisabled() || isPossing())
                {
                    return true; // pues no se por algo no manda bien...
                }                

                // Runs on the possessor once the target accepted: it holds still on the grid and
                // enters the possessing state.
                becomeStatic(true);
                steering.moveToOff();

                setPossing();

                return true;
            }

            case MessageType.Msg_YouGotPossed:
            {
                if (isDead() || isDisabled() || !isGettingPossessed())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // ok retire old
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, ID, entityPosessorId, MessageType.Msg_YouPossesedMe,
                    0, true, true);

                animSys.finishAction(UnitAnim.GettingPosses);


                // The possessor is looked up before this unit is retired. A unit of the same model
                // is then made for the other side: for an attacking target, inside the possessor's
                // house building at the possessor's slot; otherwise pre-spawned for the opponent
                // team at this cell.
                Unit possesor = (Unit)Singleton<EntityManager>.Instance.getEntityFromID(entityPosessorId);
                // Spawn again same unit
                clearCell();
                state = Status.disabled; // use state pa saber que no debe servir nada

                BattleMapGameEntity.onUnitDied(this);
               
                int id = AdminID.getNextValidID();
                Unit newUnit = null;
                if (getTeamAction() == TeamAction.attack)
                {
                    HouseBuilding hb = (HouseBuilding)possesor.getBuildingAssociated();
                    newUnit = hb.createUnitAt(id, unitModel, cell, hb.getMyCell(possesor.getID()));
                }else
                {
                    newUnit = battleMap.preSpawnUnitForBattle(unitModel, id, team.getOpponent());
                    newUnit.spawn(cell);
                }
                newUnit.getAnimSys().addAction(UnitAnim.Possesed, 0.0f);
                return true;
            }
            case MessageType.Msg_YouPossesedMe:
            {
                if (isDead() || isDisabled() || !isPossing())
                {
                    return true; // pues no se por algo no manda bien...
                }
                
                // The possessor is consumed: its possession effect plays and it leaves the map as
                // disabled.
                battleMap.addEffectAndPlay(unitModel.PossessedEffect);

                clearCell();
                state = Status.disabled;

                return true;
            }
            case MessageType.Msg_StopPosses:
            {
                if (isDead() || isDisabled())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // Only a possession still in progress can be stopped. The pending Msg_YouGotPossed
                // is cancelled and the unit returns to normal.
                if (isGettingPossessed())
                {
                    // Cancel the late possession
                    Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.gettingPossesed]);
                    telegramHandler[(int)TelegramIndx.gettingPossesed] = null;
                    setAlive();
                    becomeStatic(false);
                    animSys.finishAction(UnitAnim.GettingPosses);

                    if (_debugEffectBeam != null)
                    {
                        battleMap.getEffectManager().removeEffect(_debugEffectBeam);
                    }
                }
                return true;
            }
            case MessageType.Msg_IveBeenTransformed:
            {
                // Sent by an opponent that has been replaced; if it was this unit's target, the
                // replacement in extraInfo becomes the target.
                int idWhoSendsMsg = msg.sender;
                BattleMapGameEntity target = targSys.getTarget();

                if (target != null && target.getID() == idWhoSendsMsg)
                {
                    targSys.setTarget((BattleMapGameEntity)msg.extraInfo, false);
                }

                return true;
            }
            case MessageType.Msg_ReverseTransform:
            {

                if (isDead() || isDisabled())
                {
                    return true; // pues no se por algo no manda bien...
                }

                // Reverting mirrors the transform: extraInfo is the original model, and the same
                // HP scaling applies, e.g. 75 of 250 going back to a 100 HP model gives 30.
                UnitModel oldUnitModelRef = (UnitModel)msg.extraInfo;

                clearCell();
                state = Status.disabled; // use state pa saber que no debe servir nada

                // Spawn again same unit
                int id = AdminID.getNextValidID();
                Unit oldUnit = battleMap.preSpawnUnitForBattle(oldUnitModelRef, id, getTeam());
                oldUnit.setCreatedFromSpell(true);
                oldUnit.spawn(cell);
                oldUnit.getSensorMem().setActive(sensoryMem.isActive());
                oldUnit.getTargetSys().setActive(targSys.isActive());
                oldUnit.getTargetSys().setTarget(targSys.getTarget(), targSys.isTargetingABuilding());

                // Generate same hitpoints -> Scale it
                float life = (float)hitPoints / (float)unitModel.Hitpoints;
                int scaledHP = (int)Math.Max(1.0f, oldUnit.unitModel.Hitpoints * life);
                oldUnit.setHitPoints(scaledHP);

                getTeam().getOpponent().notifyTeam(0.0f, ID, MessageType.Msg_IveBeenTransformed, oldUnit);

                // Border case 2: When shifter is inside some fireBall or 'janky moment' while transforming....
                // Unregister path planner
                battleMap.getPathManager().unRegister(pathPlanner);

                return true;
            }


            case MessageType.Msg_AffectedByPoison:
            {
                BuildingModel poisonTower = (BuildingModel)msg.extraInfo;
                onPoison(poisonTower, true);
                return true;
            }
            case MessageType.Msg_GetPoison:
            {
                // Poison is ignored for units already at zero hit points.
                bool isAlive = (hitPoints > 0);
                if (isAlive)
                {
                    BuildingModel poisonTower = (BuildingModel)msg.extraInfo;
                    // Only one poison runs at a time. A queued poison from a lower-level tower is
                    // replaced, while one of equal or higher level makes the new poison be
                    // ignored. If the old telegram is no longer queued, the new poison starts.
                    if (telegramHandler[(int)TelegramIndx.poison] != null)
                    {
                        Telegram tel = new Telegram();
                        // Search telegram for more pow-er-ful poison... and stop old posion telegram
                        if (Singleton<MessageDispatcher>.Instance.FindMsg(telegramHandler[(int)TelegramIndx.poison], ref tel))
                        {
                            BuildingModel runningPoisonTower = (BuildingModel)tel.extraInfo;
                            if (runningPoisonTower.Level < poisonTower.Level)
                            {
                                Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.poison]);
                                telegramHandler[(int)TelegramIndx.poison] = null;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }

                    // This first application schedules the ticks but deals no damage; damage comes
                    // with each Msg_AffectedByPoison.
                    onPoison(poisonTower, false);

                    // Add poison action
                    animSys.addAction(UnitAnim.Poison);

                    // Set POISON color in full alpha
                    hpBar.setColor(ColorExtensions.PoisonColor);
                }
                return true;
            }
            case MessageType.Msg_YouReviveMe:
            {
                return true;
            }

			default: return false;
		}
	}


    /// <summary>
    /// From Troop Camp at the start of the battle
    /// </summary>
    public void iTakeControl()
    {
        // Hands the unit back from camp control: targeting stays off, sensing is on only in attack
        // or replay scenes, and the unit becomes alive.
        targSys.setActive(false);
        sensoryMem.setActive(Singleton<SceneManager>.Instance.isAttackOrReplay());

        setAlive();
        imAtDefArmy = false;
    }

    /// <summary>
    /// This method allows def Unit to no target enemies on its way to camp
    ///      - >Solution = Only check enemies once you are at the camp (antes de llegar al centro), OkWorks!
    /// </summary>
    public void houseBuildingWillTakeControl()
    {
        // Under camp control the unit neither senses nor targets.
        setControlledByDefArmy();
        targSys.setActive(false);
        sensoryMem.setActive(false);

        imAtDefArmy = true;
    }

    public void associateWithHouseBuilding(HouseBuilding hb)
    {
        setBuildingAssociated(hb);

        // Then it is in battle
        if (hb.isAtBuilding(this))
        {
            // A unit already at its building is placed under camp control at once.
            houseBuildingWillTakeControl();
        }
        // Created once per unit object and kept across later associations.
        if (targetOfDefenseArmyRegulator == null)
        {
            targetOfDefenseArmyRegulator = new Regulator(1.0f);
        }
    }

    /** PRIVATE METHODS */

    private void healAuto(UnitModel unitModelRef)
    {
        // Post-decrement tests the count before lowering it. Starting from 5, ticks run at 5, 4,
        // 3, 2 and 1, and the sixth call, at 0, ends the heal. Each tick heals by the healer
        // model's Projectile2Damage and schedules the next one after HealTriggerPerSec seconds.
        if (healTimes-- > 0)
        {
            addHitPoints(unitModelRef.Projectile2Damage);
            animSys.addAction(UnitAnim.Heal, 0.8f);
            telegramHandler[(int)TelegramIndx.heal] = Singleton<MessageDispatcher>.Instance.DispatchMsg(unitModelRef.HealTriggerPerSec, 0, ID,
                MessageType.Msg_MagicHealAuto, unitModelRef, true, true);
        }
        else
        {
            // End of the heal: weapon damage returns to the model value that Msg_StartMagicHeal
            // raised.
            weaponSys.getDefaultWeapon().setDamage(unitModel.Damage);
            telegramHandler[(int)TelegramIndx.heal] = null;
        }
    }

    /// <summary>
    /// Applies damage from senderId, which is -1 for poison. A kill runs in order: leave path
    /// planning, report the death, tell the killer, tell all units, play the die clip, stop, free
    /// the cells, release the target's tactical point and drop the target. Damage to a unit already
    /// at zero is ignored.
    /// </summary>
    private void onTakeHitPoints(int senderId, int val)
    {
        bool isAlive = (hitPoints > 0);

        if (isAlive)
        {
            takeHitPoints(val);

            if (isDead())
            {
                battleMap.getPathManager().unRegister(pathPlanner);

                BattleMapGameEntity.onUnitDied(this);

                // Notify the unit that sent me hit points,
                //he killed an unit
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, getID(),
                                                                senderId, MessageType.Msg_YouKillMe,
                                                                0, true, true);

                // Notify that I am died!
                battleMap.notifyAllUnitsOfUnitRemoval(this);

                setAnimAndOr("die", orientation, 1);
                steering.moveToOff();

                // Free the cells
                clearCell();

                BattleMapGameEntity target = targSys.getTarget();

                // The target's tactical point is released only if the target is still active.
                if (target != null && !target.isDisabled() && !target.isDead())
                {
                    battleMap.getTPS().setPointStateOfTarget(this, target, (byte)TPS.Point_State.GROUND, null);

                }
                targSys.clearTarget();

                if(unitModel.AttackCount == 1)
                {
                    AOE.createDieAOE(this);
                }
            }
        }
    }

    private void onPoison(BuildingModel poisonBuildingM, bool takeDamage)
    {
        // takeDamage -> First time dmg, NO EXECUTE ADDHITPOINTS!!!!!!
        if (takeDamage)
        {
            // Each tick removes a percentage of the model's maximum hit points, truncated: 200 HP
            // with tower Damage 5 gives 10 per tick.
            int poisonDmg = (int)(unitModel.Hitpoints * poisonBuildingM.Damage / 100.0f);
            onTakeHitPoints(-1, poisonDmg);
        }

        if (!isDead())
        {
            // Ticks reschedule themselves every 1 / AttackSpeed seconds, e.g. 2 s for an
            // AttackSpeed of 0.5, until the unit dies or the telegram is deleted.
            telegramHandler[(int)TelegramIndx.poison] = Singleton<MessageDispatcher>.Instance.DispatchMsg(1.0f / poisonBuildingM.AttackSpeed, 0, ID,
            MessageType.Msg_AffectedByPoison, poisonBuildingM, true, true);
        }
        else
        {

            battleMap.addEffectAndPlay("Poison Death");
            telegramHandler[(int)TelegramIndx.poison] = null;
        }
    }
    /// <summary>
    /// Rage restarts rather than stacks: a pending end message is cancelled and a new one is set
    /// for rage.time. Speed and attack speed rise by their percentages from the model base, e.g.
    /// Speed 2 with 50 gives 3, and AttackSpeed 1 with 100 gives 2, which shortens the cooldown.
    /// </summary>
    private void startRage(RageSpell.RageProfile rage)
    {
        if (telegramHandler[(int)TelegramIndx.rage] != null)
        {
            Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[(int)TelegramIndx.rage]);
        }

        telegramHandler[(int)TelegramIndx.rage] =
        Singleton<MessageDispatcher>.Instance.DispatchMsg(rage.time, ID, ID, MessageType.Msg_EndRage,
                0, true, true);

        // Inc ws
        float atkSpeed = unitModel.AttackSpeed;
        float spd = unitModel.Speed;
        float newAtkSpd = atkSpeed + atkSpeed * rage.attackSpeed / 100.0f;
        float newSpd = spd + spd * rage.speed / 100.0f;
        int maxDmg = rage.damageRecivedReduced;

        speed = newSpd;
        animSys.setSpeed(1.0f);
        calculateColdDownTime(newAtkSpd);
        damageReductionPC = maxDmg;
        animSys.addAction(UnitAnim.Rage);
    }

    /// <summary>
    /// Puts rage effects back to the model values; called by Msg_EndRage and by resetTelegrams.
    /// </summary>
    public void resetRage()
    {
        telegramHandler[(int)TelegramIndx.rage] = null;
        speed = unitModel.Speed;
        animSys.setSpeed(1.0f);
        calculateColdDownTime(unitModel.AttackSpeed);
        damageReductionPC = 0;
        animSys.finishAction(UnitAnim.Rage);
    }

    public void setArrivedAtBuilding(bool arrived)
    {
        arrivedAtBuilding = arrived;
    }

    /// <summary>
    /// After a wall falls, sensory memory may know which building it covered. That building becomes
    /// the target if one was found and it is not disabled, and the wall memory is then cleared.
    /// </summary>
    private bool tryToAttackEntityBeforeWall(Building wallDestroyed)
    {
        Building beforeWallBen = null;
        bool found = sensoryMem.tryGetEntityBeforeWall(wallDestroyed, ref beforeWallBen);

        if ((found && beforeWallBen != null) && !beforeWallBen.isDisabled())
        {
            targSys.setTarget(beforeWallBen, true);
            sensoryMem.clearTargetedWallMemory();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Readying both lets the next update sense and retarget without waiting out the regulator
    /// intervals.
    /// </summary>
    public void setRegulatorsReady()
    {
        visionUpdateRegulator.setReady(); // set vision ready here: Faster target detection
        targetSelectionRegulator.setReady();
    }
    /// <summary>
    /// Keeps the unreachable list in step with building detectability. A building that becomes
    /// detectable and was marked unreachable makes a unit waiting on a building target drop it and
    /// arbitrate again. A building that becomes undetectable is always added to the unreachable
    /// list, after the current building target is dropped if it is that building or if memory holds
    /// a building behind it.
    /// </summary>
    private void buildingHasBeenDetectable(BattleMapGameEntity building, bool detectable)
    {
        if (detectable)
        {
            bool existedInList = sensoryMem.checkRemoveFromUnreachables(building);
            if (existedInList)
            {
                // Unit could not target because he detected it as unreachable
                if (!isAttacking() && targSys.isTargetPresent() && targSys.isTargetingABuilding())
                {
                    targSys.clearTarget();
                    goalArbitrationRegulator.setReady();
                }
            }
        }
        else
        {
            bool targIsPresentAndBuilding = targSys.isTargetPresent() && targSys.isTargetingABuilding();

            if (targIsPresentAndBuilding)
            {
                if (targSys.getTarget() == building)
                {
                    targSys.clearTarget();
                    goalArbitrationRegulator.setReady();
                    
                }else
                {
                    // Maybe wall blocked, wall destroyed
                    Building beforeWallBen = null;
                    bool found = sensoryMem.tryGetEntityBeforeWall((Building)targSys.getTarget(), ref beforeWallBen);

                    if (found)
                    {
                        sensoryMem.clearTargetedWallMemory();
                        targSys.clearTarget();
                        goalArbitrationRegulator.setReady();
                    }
                }
            }
            sensoryMem.setEntityUnReachable(building);
        }
    }

    public int getHealth()
    {
        return hitPoints;
    }

    protected override void addHitPoints(int val)
    {
        base.addHitPoints(val);
    }

	protected override void takeHitPoints(int val){
        // Damage reduction is a truncated percentage: 45 damage with 30 gives 45 - 13 = 32.
        val -= (int)((val * damageReductionPC) / 100.0f);

        base.takeHitPoints(val);

        if (hitPoints <= 0)
        {
            battleMap.addEffectAndPlay(unitModel.DieEffect);
            // A dying possessor tells its target to stop the possession; a dying target tells its
            // possessor it failed and removes the beam.
            if (isPossing() && targSys.isTargetPresent())
            {
                // stop
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, 0, targSys.getTarget().getID(), MessageType.Msg_StopPosses,
                0, true, true);
            }
            else if (isGettingPossessed())
            {
                Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, 0, entityPosessorId, MessageType.Msg_YouFailPossessingMe,
                0, true, true);

                if (_debugEffectBeam != null)
                {
                    battleMap.getEffectManager().removeEffect(_debugEffectBeam);
                }
            }

			// If death lands on the attack clip's action frame while a shot is armed, that shot
			// still fires.
			if(animSys.getCurFrameNumber() == actionFrame && weaponSys.canShootNextFrameAndReset()){
				weaponSys.takeAimAndShoot();
			}

            setDead();

			// Dead time equals the east die clip's length, which update counts down.
			deadSec = animSys.getAnimDurationSec("die", Utils.Orientation.Or_E);
        }
    }
    
    public override void restoreHealthToMaximum()
    {
        hitPoints = hitPointsTotal;
    }

    public bool isAtPosition(Vector2 pos)
    {
		// A squared distance below 0.01 means within 0.1 units.
		return (getPos() - pos).sqrMagnitude < 0.01f;
    }

	// GENERIC CALLS
	/* Shoots the current weapon at [pos] */
	public void fireWeapon(Vector2 pos){
		weaponSys.shootAt(pos);
	}

    public void changeWeapon(int type)
    {
        weaponSys.changeWeapon(type);
    }
	
    /** PUBLIC METHODS */
    /** 
        Revive the unit and place hime at cellPos 
    */
    public void spawn(Point cell)
    {
        // Places a unit prepared by init at the given cell and brings it to life with empty goals
        // and target, a corrected cell, its position at the cell center, full health and a
        // non-static footprint. Attackers start with sensing and targeting off.
        this.cell = cell;

        BattleMapGameEntity.onUnitPreSpawn(this);

        // Sets as alive
        setAlive();

        // Put all memory vars back to default
        brain.removeAllSubgoals();
        targSys.clearTarget();
        animSys.setAllowUpdate(true);

        // The cell is passed by ref and may be moved to one that fits the unit's footprint, so
        // setCell below uses the adjusted value.
        GridExtensions.fixCellGivenSizeAndPos(battleMap.map.navGrid, ref cell, cellsCollH, cellsCollW, TID.TID_ENV_FOREST_1);
        

        setCell(cell);

        // Set pos to Center of specified cell
        updatePosFromCell(Constants.BATTLE_MAP_GRID_SPACE);

        if (getTeamAction() == TeamAction.attack)
        {
            sensoryMem.setActive(false);
            targSys.setActive(false);
        }

        hpBar.reset(this);
        // Health resets to hitPointsTotal here, so callers that want other health set it after
        // spawn, as the transformation handlers do.
        restoreHealthToMaximum();
        animSys.updateSortingOrder();
        becomeStatic(false);

        BattleMapGameEntity.onUnitPostSpawn(this);
    }

    // GETTERS
	public PathPlanner getPathPlanner(){
		return pathPlanner;
    }

	public GoalThink getBrain(){
		return brain;
    }

	public override TargetingSystem getTargetSys(){
		return targSys;
    }

    public override WeaponSystem getWeaponSys()
    {
		return weaponSys;
    }

    public override SensorMemory getSensorMem()
    {
        return sensoryMem;
    }

	public SteeringBehavior2 getSteering(){
        return steering;
    }

	/// <summary>
	/// mode is passed through to the animator; attack and die use 1.
	/// </summary>
	public void setAnimAndOr(String newAnim, Utils.Orientation or, int mode = 0){
		if(orientation != or){
			orientation = or;
		}

        animSys.setAnim(newAnim, or, mode);
			
	}

    /// <summary>
    /// True before death, when deadSec is 0, as well as after the die clip has run out.
    /// </summary>
    public bool isEnoughtTimeDead()
    {
        return deadSec <= 0;
    }

    /// <summary>
    /// Returns one of two fixed x values depending on team action, keeping the current y.
    /// </summary>
    public Vector2 getTargetPosition()
    {
        if (team.action == TeamAction.attack)
        {
            return new Vector2(43.175f, getPos().y);
        }
        else
        {
            return new Vector2(0.82500005f, getPos().y);
        }
    }



    /// <summary>
    /// Starts an attack on the current target, which must be set. With sendMsg the target gets
    /// Msg_IAttackYou and may strike back. If a cooldown is pending, the clip renders its current
    /// frame and then freezes until coldDownReachedZero.
    /// </summary>
    public void attack(bool sendMsg = false)
    {
        // Reachable-unit memory is cleared and the unit is marked static on the grid while it
        // fights.
        sensoryMem.clearUnitsReachables();
        becomeStatic(true);

        face(getCenter(), targSys.getTarget().getCenter());

        setAnimAndOr("attack", orientation, 1);

        setAttacking();

        if (sendMsg)
        {
            Singleton<MessageDispatcher>.Instance.DispatchMsg(0.0f, getID(), 
                targSys.getTarget().getID(), MessageType.Msg_IAttackYou, this, true, true);
        }
        if (attackColdDown <= 0)
        {
            animSys.setAllowUpdate(true);
        }
        else           
        {
            animSys.update(0);
            animSys.setAllowUpdate(false);
        }
    }

    public void stopAttack()
    {
        animSys.setAnim("walk", 0);
        setAlive();
    }

    private void coldDownReachedZero()
    {
        if (isAttacking())
        {
            animSys.setAllowUpdate(true);
            // Resetting state time replays the attack clip from its first frame, so the next shot
            // comes when actionFrame is reached again.
            animSys.setStateTime(0.0f);
        }
    }

    // Is an obstacle
    public void becomeStatic(bool isStatic)
    {
        // Writes 2 to the unit's footprint cells when static and 3 otherwise; clearCell writes 0.
        GridExtensions.setValuesAtCells(battleMap.map.navGrid, cell.x, cell.y, cellsCollW, cellsCollH, isStatic ? 2 : 3);
    }

    public void clearCell()
    {
        // Units in the spawn state leave the grid untouched.
        if(state != Status.spawn){
            GridExtensions.setValuesAtCells(battleMap.map.navGrid, cell.x, cell.y, cellsCollW, cellsCollH, 0);
        }
    }

    /** Initialises unit's animations */
    public bool loadAnimations()
    {
        String exportName;
        bool success;

        // Loads every clip in unitAnims from the model's sprite sheet for five orientations: N,
        // NE, E, SE and S. Attack and die use one export name with a level suffix for all five,
        // while other clips use per-direction suffixes. A failing clip is logged and the rest
        // still load, and the method returns true regardless.
        String baseNameImage = unitModel.ExportNameBase;
        SpriteInfo spriteInfo = GarnoVikSpriteCache.Instance.spriteInfo(baseNameImage);

        for (int i = 0; i < unitAnims.Length; i++)
        {
            // Get model name according to animation needed
            try
            {
                // Clip data is looked up as "<unit name>_<anim>"; for a model named X, the attack
                // clip is "X_attack".
                AnimationModel ma = AnimationModel.findByProperty("Name", unitModel.Name + "_" + unitAnims[i], 1);
                string levelInfoStr = "_lvl" + unitModel.Level; // only attack,die & revive have levels

                if (unitAnims[i].Equals("attack") || unitAnims[i].Equals("die"))
                {
                    exportName = ma.ExportName + levelInfoStr;

                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_N, NUM_ORIENTATIONS);
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_NE, NUM_ORIENTATIONS);
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_E, NUM_ORIENTATIONS);
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_SE, NUM_ORIENTATIONS);
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_S, NUM_ORIENTATIONS);
                    // Position is [N, S, E, W]! Must already be backwards ordered

                    // Set weapon event
                    if (unitAnims[i].Equals("attack"))
                    {
                        // Each attack orientation fires shootNextFrame at the model's ActionFrame,
                        // and update then turns that into a shot.
                        Action attackEvent = getWeaponSys().shootNextFrame;
                        loadAnimationsEvents(unitAnims[i], Utils.Orientation.Or_N, ma.ActionFrame, attackEvent);
                        loadAnimationsEvents(unitAnims[i], Utils.Orientation.Or_NE, ma.ActionFrame, attackEvent);
                        loadAnimationsEvents(unitAnims[i], Utils.Orientation.Or_E, ma.ActionFrame, attackEvent);
                        loadAnimationsEvents(unitAnims[i], Utils.Orientation.Or_SE, ma.ActionFrame, attackEvent);
                        loadAnimationsEvents(unitAnims[i], Utils.Orientation.Or_S, ma.ActionFrame, attackEvent);
                        actionFrame = ma.ActionFrame;
                    }
                }
                else if (unitAnims[i] == "death")
                {
                    // No one uses this...
                    continue;
                }
                else
                {
                    // N and NE share the _n export, E uses _e, and SE and S share _s.
                    exportName = ma.ExportName + "_n" + levelInfoStr;
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_N, NUM_ORIENTATIONS);

                    exportName = ma.ExportName + "_n" + levelInfoStr;
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_NE, NUM_ORIENTATIONS);

                    exportName = ma.ExportName + "_e" + levelInfoStr;
                    success = animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_E, NUM_ORIENTATIONS);

                    exportName = ma.ExportName + "_s" + levelInfoStr;
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_SE, NUM_ORIENTATIONS);

                    exportName = ma.ExportName + "_s" + levelInfoStr;
                    animSys.loadAnimation(exportName, unitAnims[i], spriteInfo, ma.Looping, Utils.Orientation.Or_S, NUM_ORIENTATIONS);

                    // Position is [N, S, E, W]! Must already be backwards ordered

                    if (i == 0 && success)
                    {
                        // Once the east walk clip has loaded, it becomes the current animation and
                        // is rendered once.
                        animSys.setAnim(unitAnims[0], Utils.Orientation.Or_E);
                        animSys.update(0);
                    }
                }
            }
            catch (UnityException ue)
            {
                UnityEngine.Debug.LogError(ue);
            }
        }
        return true;
    }


    // More than one orientation by anim and action Frame
    private void loadAnimationsEvents(String animStr, IList<Utils.Orientation> orientations, int frame, Action action)
    {
        // Each orientation gets its own single-action list.
        for (int i = 0; i < orientations.Count; i++)
        {
            IList<Action> actions = new List<Action>();
            actions.Add(action);
            animSys.setActionFrames(animStr, orientations[i], frame, actions);
        }
    }

    // One orientation by anim and action Frame
    private void loadAnimationsEvents(String animStr, Utils.Orientation orientation , int frame, Action action)
    {
        IList<Action> actions = new List<Action>();
        actions.Add(action);
        animSys.setActionFrames(animStr, orientation, frame, actions);
    }

    public void setBuildingAssociated(Building building)
    {
        buildingAssociated = building;
    }

    public Building getBuildingAssociated()
    {
        return buildingAssociated;
    }

    public bool hasBuildingAssociated()
    {
        return buildingAssociated != null;
    }

    public IUnitHolder getUnitHolderAssociated()
    {
        // Explicit cast: throws if the associated building does not implement IUnitHolder, and
        // gives null when there is none.
        return (IUnitHolder)buildingAssociated;
    }

    public override Vector2 getCenter()
    {
        // Center is the position plus half the collision footprint in map distance, minus half a
        // fixed offset.
        return position + TileUtils.convertCellInUnitDist(cellsCollH, cellsCollW) / 2.0f -
            new Vector2(0.275f, 0.16375f) / 2.0f;
    }

    public override Point getCenterCell()
    {
        return cell;
    }

    public void setAttackRangeRef(RangeController attackRange)
    {
        this.attackRange = attackRange;
    }

    public void setAggroRangeRef(RangeController aggroRange)                         
    {
        this.aggroRange = aggroRange;
    }

    public RangeController getAttackRangeRef()
    {
        return attackRange;
    }

    public RangeController getAggroRangeRef()
    {
        return aggroRange;
    }


    // Depends on the components' names
    public static String getNameUnitByUnitTid(TID unitTid)
    {
        // Any TID not listed also maps to "thug".
        switch (unitTid)
        {
            case TID.TID_FOOTMAN:
                return "thug";
            case TID.TID_ARCHER:
                return "archer";
            case TID.TID_TANK:
                return "giant";
            default:
                return "thug";
        }
    }
    

    public void setTargetSystemRegulatorReady()
    {
        targetSelectionRegulator.setReady();
    }

    public UnitAnimatorSystem getAnimSys()
    {
        return animSys;
    }

    public UnitSpellSystem getSpellSys()
    {
        return spellSys;
    }

    public void setSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    public Vector2 getDir()
    {
        // NE, SE, NW and SW map to axis unit vectors, and N, S, W and E to half-length diagonals
        // such as E = (0.5, -0.5); any other value gives zero.
        switch (orientation)
        {
            case Utils.Orientation.Or_NE:
                return Vector2.up;
            case Utils.Orientation.Or_SE:
                return Vector2.right;
            case Utils.Orientation.Or_NW:
                return -Vector2.up;
            case Utils.Orientation.Or_SW:
                return -Vector2.right;
            case Utils.Orientation.Or_N:
                return new Vector2(0.5f, 0.5f);
            case Utils.Orientation.Or_S:
                return new Vector2(-0.5f, -0.5f);
            case Utils.Orientation.Or_W:
                return new Vector2(-0.5f, 0.5f);
            case Utils.Orientation.Or_E:
                return new Vector2(0.5f, -0.5f);

        }
        return Vector2.zero;
    }


    public void face(Vector2 startPos, Vector2 nextPos)
    {
        // Only sets N, E, S or W, and keeps the current orientation when the difference is zero;
        // the conditions of the two chains never overlap. Examples: (-1, 0.5) gives W, (0, -2)
        // gives S, (3, 3) gives E.
        Vector2 diff = nextPos - startPos;

        if (diff.x > 0 && diff.y < 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diff.x > 0 && diff.y == 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diff.x == 0 && diff.y < 0) 
            orientation = Utils.Orientation.Or_S;


        if (diff.x < 0 && diff.y > 0) 
            orientation = Utils.Orientation.Or_W;
        else if (diff.x > 0 && diff.y > 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diff.x < 0 && diff.y < 0) 
            orientation = Utils.Orientation.Or_W;
        else if (diff.x == 0 && diff.y > 0) 
            orientation = Utils.Orientation.Or_N;
        else if (diff.x < 0 && diff.y == 0) 
            orientation = Utils.Orientation.Or_W;
    }




    /// <summary>
    /// Same mapping as face, but returns E for a zero difference.
    /// </summary>
    public static Utils.Orientation getOrientation(Vector2 startPos, Vector2 nextPos)
    {
        Vector2 diff = nextPos - startPos;

        if (diff.x > 0 && diff.y < 0)
            return Utils.Orientation.Or_E;
        else if (diff.x > 0 && diff.y == 0)
            return Utils.Orientation.Or_E;
        else if (diff.x == 0 && diff.y < 0)
            return Utils.Orientation.Or_S;


        if (diff.x < 0 && diff.y > 0)
            return Utils.Orientation.Or_W;
        else if (diff.x > 0 && diff.y > 0)
           return  Utils.Orientation.Or_E;
        else if (diff.x < 0 && diff.y < 0)
            return Utils.Orientation.Or_W;
        else if (diff.x == 0 && diff.y > 0)
            return Utils.Orientation.Or_N;
        else if (diff.x < 0 && diff.y == 0)
            return Utils.Orientation.Or_W;

        return Utils.Orientation.Or_E;
    }

    /// <summary>
    /// Same mapping as face(Vector2, Vector2), taking the difference directly.
    /// </summary>
    public void face(float diffx, float diffy)
    {
        if (diffx > 0 && diffy < 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diffx > 0 && diffy == 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diffx == 0 && diffy < 0) 
            orientation = Utils.Orientation.Or_S;


        if (diffx < 0 && diffy > 0)
            orientation = Utils.Orientation.Or_W;
        else if (diffx > 0 && diffy > 0) 
            orientation = Utils.Orientation.Or_E;
        else if (diffx < 0 && diffy < 0) 
            orientation = Utils.Orientation.Or_W;
        else if (diffx == 0 && diffy > 0) 
            orientation = Utils.Orientation.Or_N;
        else if (diffx < 0 && diffy == 0) 
            orientation = Utils.Orientation.Or_W;
    }









    public static String orient2str(Utils.Orientation or)
    {
        return or.ToString();
    }

    public virtual void setOrientation(Utils.Orientation or)
    {
        orientation = or;
    }

    public bool isAtBuilding()
    {
        return arrivedAtBuilding;
    }

    public override ICommonModel getCommonModel()
    {
        return unitModel;
    }

    public override ICommonEffectModel getCommonEffectModel()
    {
        return unitModel;
    }

    public void setTelegramHandler(IPriorityQueueHandle<Telegram> th, byte indx)
    {
        // indx is a TelegramIndx value, and the array exists only after an init in an attack or
        // replay scene.
        telegramHandler[indx] = th;
    }


    /// <summary>
    /// targetOfDefenseArmyRegulator is reset only if associateWithHouseBuilding created it.
    /// </summary>
    public override void resetRegulators()
    {
        base.resetRegulators();
        goalArbitrationRegulator.reset();
        targetSelectionRegulator.reset();
        visionUpdateRegulator.reset();
        if(targetOfDefenseArmyRegulator != null)
        {
            targetOfDefenseArmyRegulator.reset();
        }
    }

    /************ SAVE STATE ***************/
    public void SaveState(TMemoryStream memStream)
    {
        // Field order here must match AssertState. Attackers write their ID first and defenders do
        // not, so the stream layout depends on team action.
        if (getTeamAction() == TeamAction.attack)
        {
            memStream.WriteInt(ID); // attackers can die!: copy over is ok
        }

        // State, position and hit points
        memStream.WriteString(state.ToString());
        memStream.WriteFloat(position.x);
        memStream.WriteFloat(position.y);
        memStream.WriteInt(hitPoints);

        memStream.WriteFloat(deadSec);

        steering.SaveState(memStream);
    }

    public void RestoreState(TMemoryStream memStream)
    {
        memStream.ReadFloat();
        memStream.ReadFloat();
    }

    /// <summary>
    /// Checks the values in the order SaveState wrote them, each under its own label, with the
    /// steering system's values last.
    /// </summary>
    public void AssertState(TMemoryStream memStream)
    {
        if (getTeamAction() == TeamAction.attack)
        {
            memStream.LogAssertValue(ID, "Unit::id", MediaReplay.sb);
        }
        memStream.LogAssertValue(state.ToString(), "Unit::state", MediaReplay.sb);
        memStream.LogAssertValue(position.x, "Unit::Postition.x", MediaReplay.sb);
        memStream.LogAssertValue(position.y, "Unit::Postition.y", MediaReplay.sb);
        memStream.LogAssertValue(hitPoints, "Unit::hitPoints", MediaReplay.sb);
        memStream.LogAssertValue(deadSec, "Unit::deadSec", MediaReplay.sb);
        steering.AssertState(memStream);
    }



    public bool imControlledByDefArmy()
    {
        return imAtDefArmy;
    }

    public void setCreatedFromSpell(bool createdFromSpell)
    {
        this.createdFromSpell = createdFromSpell;
    }

    public bool isCreatedFromSpell()
    {
        return createdFromSpell;
    }

}
