/**
 * Un edificio que puede atacar a distancia produce danyo y que sus unidades combatientes
 * utilizaran ese danyo.
 */
using System;

using UnityEngine;
using Object = UnityEngine.Object;

using GarnoVik.MemStream;



/// <summary>
/// Defence building run by a state machine that detects and targets attackers only during an attack
/// or replay; otherwise it stays inactive.
/// </summary>
public class DefenseBuilding: Building, ITMemoryStream
{
	protected Regulator targetSelectionRegulator;
	protected Regulator visionUpdateRegulator;

	protected BuildingSensorMemory sensoryMem;
	protected BuildingTargetingSystem targSys;
	protected WeaponSystem weaponSys;

	protected DefenseBuildingStateMachine stateMachine;
	protected CombatRangeBehavior convatRangeBehavior;
	protected bool active = true;
	
	public override bool init(BattleMap world, BuildingModel buildingInfo, Team team, Point cell, int level, int id)
	{
		bool ret = base.init(world, buildingInfo, team, cell, level, id);
		//We  need to listerner when is starting an upragde in the building to desactivate it.
		
		if(Singleton<SceneManager>.Instance.isScout() || Singleton<SceneManager>.Instance.isAttackOrReplay() )
		{
			// Upgrading during an attack or scout permanently disables the defence.
			getListenersInterface().addStartUpgradeListener(startUpgrade);
			
		}
		initDefense();
		
		
		return ret;
	}
	void onEndBattleHandler()
	{
		stateMachine.setCurrentState(InactiveState.Instance);
	}

	void OnBuildingAttackFinishHandler()
	{
		//Going to IDLE mode after finished attackin.
		animSys.setAnim("attack_cool_down");
	}
	
	
	protected virtual void startUpgrade()
	{
		this.desactivate();
	}
	
	/// <summary>
	/// After this call every subsystem is null, so every member that uses them must check active
	/// first.
	/// </summary>
	protected void desactivate()
	{
		this.active = false;
		
		sensoryMem.finalize();
		targSys.finalize();

		if(battleMap.getAttackManager() != null)
		{
			battleMap.getAttackManager().getBattleController().OnEndBattle -= onEndBattleHandler;
		}
		team.removeDefenseBuilding(this);
		
		
		
		this.targetSelectionRegulator = null;
		this.visionUpdateRegulator = null;
		this.sensoryMem = null;
		this.targSys = null;
		this.weaponSys = null;
		this.stateMachine = null;
		this.convatRangeBehavior = null;
	}
	
	
	public virtual void initDefense()
	{
		// Temporal, estos datos de los editicios se harán desde fuera.
		int attackRange = buildingModel.AttackRange;
		int minAttackRange = buildingModel.MinAttackRange;
		float attackSpeed = buildingModel.AttackSpeed;
		int damage = buildingModel.Damage;

		//Combat range
		this.convatRangeBehavior = new ArcherCombatRange(battleMap, string.Empty, attackRange, attackRange, minAttackRange);

		this.sensoryMem = new BuildingSensorMemory(this, this.convatRangeBehavior);
		this.targSys = new BuildingTargetingSystem(this);
		this.targetSelectionRegulator = new Regulator(0f, true);
		
		this.visionUpdateRegulator = new Regulator(0f, true);
		
		// Reload time is the inverse of attack speed; a speed of 2 gives 0.5 seconds between
		// shots.
		WeaponProjectile weaponPro = new WeaponProjectile(this, BaseModel<ProjectileModel>.FindByName(buildingModel.Projectile), damage, 1f / attackSpeed, false);

		this.weaponSys = new WeaponSystem(this, 0, 1, 0, weaponPro);
		
		this.stateMachine = new DefenseBuildingStateMachine(this);
		if (Singleton<SceneManager>.Instance.isAttackOrReplay())
		{
			if (buildingModel.DamageOnDestroy)
			{
				// Buildings that deal damage on destruction stay inactive until destroying damage
				// wakes them through handleMessage.
				this.stateMachine.setCurrentState(InactiveState.Instance);	
			}
			else
			{
				this.stateMachine.setCurrentState(DetectUnitsDefenseBuildingState.Instance);
			}

			// finalize and desactivate remove this subscription.
			battleMap.getAttackManager().getBattleController().OnEndBattle += onEndBattleHandler;		
		}
		else
		{
			this.stateMachine.setCurrentState(InactiveState.Instance);
		}
	}

	
	public override void update(float dt){
		if (this.active)
		{
			this.stateMachine.update(dt);
		}
		base.update(dt);
	}
	
	public  int getAttackRange()
	{
		
		return this.buildingModel.AttackRange;
	}
	
	public override TargetingSystem getTargetSys()
	{
		return this.targSys;
	}
	
	public override WeaponSystem getWeaponSys()
	{
		return this.weaponSys;
	}

	public override SensorMemory getSensorMem()
	{
		return this.sensoryMem;
	}
	
	public void detectUnits()
	{
		if (this.visionUpdateRegulator.isReady())
		{
			this.sensoryMem.updateVision();
		}
	}
	
	public void targetUnits()
	{
		if (this.targetSelectionRegulator.isReady())
		{
			this.targSys.update();
		}
	}
	
	public override void resetRegulators()
	{
		base.resetRegulators();
		if(this.active)
		{
			this.targetSelectionRegulator.reset();
			this.visionUpdateRegulator.reset();
		}
	}


	public void attackUnit()
	{
		//Single killer Archer:
		//No repeating, if Archer is not ready to shoot arrow again we are sakipiing shoot.
		//However we need to take aim.
		weaponSys.takeAimAndShoot();
	}
	
	
	
	public  DefenseBuildingStateMachine FSM
	{
		get {return this.stateMachine;}
	}






	/**
     * Dibuja los distintos sistemas.
     */
	public override void render()
	{
		base.render();
		
		// The attack range indicator is always hidden while rendering.
		getController().getAttackRangeRef().show(false);
		
		if (this.weaponSys != null)
		{
			this.weaponSys.render();
		}
	}

	


	public override bool handleMessage(Telegram msg)
	{
		if(!this.active)
		{
			return base.handleMessage(msg);
		}
		
		// pasar al FSM
		bool bConsumed = this.FSM.handleMessage(msg);

		// manejar mensajes de la unidad
		if (!bConsumed)
		{
			switch (msg.msg)
			{
				case MessageType.Msg_TakeHitPoints:
				{
					//We need to know if building is going to dead in damage to set its FSM accordingly.
					bool isAlive = this.hitPoints > 0;

					base.handleMessage(msg);
					if(isAlive && this.isDisabled() && this.buildingModel.DamageOnDestroy)
					{
						//Since FSM manejar the update and it is called at the end of the frame after checking other things we need to
						//to set manually the frame to true in order to be sure isn't removed in the same frame.
						
						this.stateMachine.setCurrentState(DetectUnitsDefenseBuildingState.Instance);
						// Stepping the machine now lets it detect and fire in the same frame,
						// before the disabled building is removed; a second step runs the attack
						// if detection chose it.
						this.stateMachine.update(0);

						if(this.stateMachine.getCurrentState() == AttackUnitDefenseBuildingState.Instance)
						{
							this.stateMachine.update(0);
						}
					}
				}
					break;
					
				case MessageType.Msg_YouKillMe:
				{
					this.targSys.clearTarget();
					this.visionUpdateRegulator.setReady();
					this.targetSelectionRegulator.setReady();
				}
					// The target died, so it is cleared and both regulators are forced ready for
					// an immediate search.
					return true;
					
				case MessageType.Msg_UnitRemoved:
				{
					//Cuando una unidad ya no esta viva, es eliminada, pero el mensaje le llega con el id del objetivo.
					//Por lo tanto se comprueba si la unidad eliminada es el objetivo que se esta atacando
					//y se limpia el objetivo asignado.
					
					BattleMapGameEntity removed = (BattleMapGameEntity)msg.extraInfo;
					if(removed == this.targSys.getTarget())
					{
						this.targSys.clearTarget();
						this.visionUpdateRegulator.setReady();
						this.targetSelectionRegulator.setReady();
					}
				}
					return true;
				case MessageType.Msg_Sleep:
					// Army defences ignore freezing.
					if(this.buildingModel.TID != TID.TID_BUILDING_DEFENSE_ARMY &&
					   this.buildingModel.TID != TID.TID_BUILDING_PVE_DEFENSE_ARMY)
					{
						this.stateMachine.changeState(new FreezeDefenseBuildingState((float)msg.extraInfo));
					}
					return true;
				case MessageType.Msg_IveBeenTransformed:
				{
					BattleMapGameEntity newTarget = (BattleMapGameEntity)msg.extraInfo;
					BattleMapGameEntity curTarget = this.targSys.getTarget();
					int sender = msg.sender;
					
					// The target is swapped only if the transformed unit is the current target,
					// matched by sender ID.
					if(curTarget != null && curTarget.getID() == sender)
					{
						this.targSys.setTarget(newTarget);
					}
				}
					return true;
					
				default:
					return base.handleMessage(msg);
			}
			
			//Let the parent message handle the rest.
			return false;
		}
		return false;
	}


	public override void finalize()
	{
		base.finalize();
		
		// After desactivate these systems are already finalized and null.
		if(this.active)//CUIDADO, si el edificio ya esta destruido y no es activo
		{
			sensoryMem.finalize();
			targSys.finalize();
			if(battleMap.getAttackManager() != null)
			{
				if(battleMap.getAttackManager().getBattleController() != null)
				{
					battleMap.getAttackManager().getBattleController().OnEndBattle-= onEndBattleHandler;
				}
			}
		}
	}

	public override void destroy()
	{
		base.destroy();
		getListenersInterface().removeStartUpgradeListener(startUpgrade);
	}

	/// <summary>
	/// The replay state is only the model name and the current state's name; RestoreState reads
	/// nothing.
	/// </summary>
	public void SaveState(TMemoryStream memStream)
	{
		memStream.WriteString(buildingModel.Name);
		memStream.WriteString(this.stateMachine.getCurrentState().ToString());
	}

	public void RestoreState(TMemoryStream memStream)
	{

	}
	
	public void AssertState(TMemoryStream memStream)
	{
		memStream.LogAssertValue(buildingModel.Name, "DefenseBuilding::name", GarnoVik.Replay.MediaReplay.sb);
		memStream.LogAssertValue(stateMachine.getCurrentState().ToString(), "DefenseBuilding::state", GarnoVik.Replay.MediaReplay.sb);
	}
}
