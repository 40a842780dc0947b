using System;

using UnityEngine;
using GarnoVik.MemStream;


/// <summary>
/// Resource building that either collects over time (ResourcePerHour above zero) or stores, and
/// also serves as housing space through its collector.
/// </summary>
public class BuildingResource : Building, HousingSpaceHolder
{
	[SerializeField]
	private Collector _collector;					//for storing resources

	//resources
	private EResource _resource;					//type of resource
	/// <summary>
	/// Fraction of the collector's capacity at which a storage shows its signal; 0.01 means 1 unit
	/// in a capacity of 100.
	/// </summary>
	private float _pencentageToShowSignal = 0.01f;	//when collector has this value in collecting we show signal

	private bool _showingSignal;					//if we are showing signal
	private bool _maxStorageIsfull;					//know if storage items are full
	private bool isCollector;						//know if we must collect or not

	/// <summary>
	/// Raised by addToCollector and setCurrentAmount whenever the collector amount reaches or
	/// passes it, so it never falls below the stored amount after those calls.
	/// </summary>
	private int _lootCanBeStolen;					//Remaining destroyable resources (experimental)
	private int _lootyStolen;						//looty is Gold or stone stolen from buildings.
	private float _percentageOfLooty;				//how much percentage of resources can you steal from this building
	private float _lootyPerHitPoint;				//how much resources (experimental) can you lose for every hitpoint of damage it takes
	
	/// <summary>
	/// Fractional loot carried over between hits so that rounding down each hit does not lose
	/// resources over a whole attack.
	/// </summary>
	private float stolenPrecicionLost;
	
	public ResourceModel resourceModel;

	public delegate void CollectorFull(bool full);
	public event CollectorFull OnCollectorFull;

	public delegate void ShowSignal(bool show);
	public event ShowSignal OnShowSignal;

	public delegate void Collect(int amount);
	public event Collect OnCollect;

	public delegate void AddCapacity(int amount);
	public event AddCapacity OnAddCapacity;

	public event ShowSignal OnBoost;


	private bool _signalRemoved;
	
	private float _resourcePerSec;
	/// <summary>
	/// Fractional production carried between frames; only whole units are added to the collector.
	/// </summary>
	private float resourcePerSecAccum;
	private int _percentageBoost;
	
	/// <summary>
	/// Subscribes resetVars on every init; OnDestroy removes it unless the game is reloading or
	/// quitting.
	/// </summary>
	public override bool init(BattleMap world, BuildingModel bModel, Team team, Point cell, int level, int id)
	{
		bool ret = base.init(world, bModel, team, cell, level, id);
		
		// We need to reset variables every time we go in and out building interior.
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += resetVars;

		// A building with no hourly production is treated as a storage for the rest of its life.
		isCollector = bModel.ResourcePerHour > 0;
		setResourceType();

		if (Singleton<SceneManager>.Instance.isVillage())
		{
			//We listeners.
			if (Singleton<SceneManager>.Instance.isLoadingScene())
				Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += onBattleMapWasLoaded;
			else
				addListeners();

			// A pre-created building starts with zero capacity, so updateStorage later computes
			// its capacity difference from 0.
			if (!battleMapEntityController.isPreCreating())
			{
				//Filling maxC of collector.
				_collector = new Collector(getMaxModelStorage());
			}
			else
			{
				//Filling maxC of collector.
				_collector = new Collector(0);
			}

			//If we are doing cameras, we need to update max capacity of resources when a building is loaded.
			if(!isCollector && !battleMapEntityController.isCreating() && !battleMapEntityController.isPreCreating()
			   && Singleton<SceneManager>.Instance.isLoadingScene())
			{
				// Adds this storage's whole capacity to the player's maximum once while the scene
				// loads, because updateStorage returns early for buildings being created.
				Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, _collector.getMaxCapacity());
			}
		}
		else if(Singleton<SceneManager>.Instance.isAttackOrReplay() || Singleton<SceneManager>.Instance.isScout())
		{
			// Loot amounts depend on the collector contents, which are only known once the scene
			// has loaded.
			Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += handleOnBattleMapSceneWasLoadedAttackOrScout;
			calculatePercentageOfLooty();

			//Filling maxC of collector
			_collector = new Collector(getMaxModelStorage());
		}

		//Getting repository.
		if(Singleton<SceneManager>.Instance.isVillage())
		{
			checkResources();
		}

		// Army camps also register in their building group so housing can be distributed among
		// them; destroy undoes this.
		if (buildingModel.TID == TID.TID_BUILDING_ARMY_CAMP)
		{
			battleMap.getBuildingGroup(TID.TID_BUILDING_ARMY_CAMP).addBuilding(this);
		}


		return ret;
	}


	//Calculate how much resources (gold, food or stones) this attacker can steal at all.
	private void handleOnBattleMapSceneWasLoadedAttackOrScout()
	{
		// Loot per hit point depends on the stealable total, so this order is required.
		calculateLootyCanBeStolen();		
		calculateLootyPerHit();// So better do it for every building in advance.

		// One-shot handler: it unsubscribes itself after running once.
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= handleOnBattleMapSceneWasLoadedAttackOrScout;
	}
	//Storage or collector must count how much resources can be stolen
	private void calculateLootyCanBeStolen()
	{	
		// Rounds up, so a collector of 101 at 0.2 gives 21 stealable, not 20.2.
		_lootCanBeStolen = (int)Mathf.Ceil(this._percentageOfLooty * this._collector.getAmount());
	}
	// We need to reset variables every time we go in and out building interior.
	public void resetVars()
	{
		_signalRemoved = false;
		_showingSignal = false;
	}

	void addListeners()
	{
		if (Singleton<SceneManager>.Instance.isVillage())
		{
			//We need to know when the building is selected.
			battleMapEntityController.getListeners().addSelectedListener(setSelected);
			
			//Notify when building finish upgrading.
			battleMapEntityController.getListeners().addFinishUpgradeListener(updateStorage);
			
			//Notify when building finish loading and upgrading
			
			battleMapEntityController.getListeners().addFinishLoadListener(updateStorage);
			
			//Notify when storage is full or not.
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().addListener(_resource, changeInResource);
		}
	}
	
	void onBattleMapWasLoaded()
	{
		addListeners();
		
		//Cleaning var.
		_signalRemoved = false;

		//If we need to show signal to notify player (for instance Storage full)
		checkResources();
	}
	
	private void setResourceType()
	{
		string strResource = string.Empty;
		
		strResource = 	buildingModel.ProducesResource;

		// Upper-cases the model's resource name before parsing it into EResource.
		_resource = ParseUtils.parseEnum<EResource>(strResource.ToUpper(), string.Empty);
				
		//Looking for type of effect on collect.
		resourceModel = BaseModel<ResourceModel>.getByTID(ResourceManager.EResourceToTID(_resource));
	}


	//We need to see when collector is full
	public override void update(float dt)
	{
		base.update(dt);
		
		//ONLY UPDATES ON THIS SCENE BECAUSE ITS THIS SCENE WHO HAVE THE OBJECTS
		if(isCollector && Singleton<SceneManager>.Instance.isVillage())
		{
			// No production while building or upgrading; the accumulator keeps its value until
			// production resumes.
			if(getController().isCreating() || getController().isUpgrading())
			{
				return;
			}

			if(!getController().isUpgrading())
			{
				if(!_collector.isFull())
				{
					// Example: 3600 per hour gives 1 per second, so at 60 fps it takes about 60
					// frames to reach 1.
					resourcePerSecAccum += _resourcePerSec * dt;
					if(resourcePerSecAccum >= 1f)
					{
						// Subtracts exactly one unit and keeps the remainder; at most one unit is
						// added per frame, even after a long dt.
						resourcePerSecAccum --;

						this.addToCollector(1);
						
						//Si el edificio no esta seleccionado, chequear las señales.
						//Si esta seleccionado, no tiene que checkear porque al salir de la pantalla ya se checkeará todo
						if(!getController().isSelected())
						{
							// A selected building is rechecked when it is deselected, through
							// setSelected.
							checkSignal(_maxStorageIsfull);
						}
					}
				}
				else
				{
					checkSignal(_maxStorageIsfull);
				}
			}
		}
	}

	/// <summary>
	/// Runs after load and upgrade; applies only the difference between the new capacity and the
	/// old one to the player's total maximum, so repeated calls never add the capacity twice.
	/// </summary>
	public virtual void updateStorage(bool ok)
	{
		if(battleMapEntityController != null)
		{
			// Skipped while creating, because init already handled capacity then; running it here
			// would double the player's maximum.
			if(battleMapEntityController.isPreCreating() || battleMapEntityController.isCreating())//<< IMPORTANTE
			{
				return;
			}
		}

		int newMaxC = 0;

		//We are Collector
		if(isCollector)//We are a collector, we are collecting, we need to set up our rate.
		{
			newMaxC = buildingModel.ResourceMax;

			//Setting new rate value for collector by level of the building
			calculateResourcePerSecond();

			_collector.setMaxCapacity(newMaxC);

			// Adding zero still raises the stealable amount and fires OnAddCapacity for the new
			// capacity.
			addToCollector(0);
		}
		//We are STORAGE
		else if(_resource == EResource.FOOD)
		{
			newMaxC = buildingModel.MaxStoredFood;
			// Example: going from 100 to 200 adds 100 to the player's maximum; going from 200 to
			// 100 removes 100.
			int dif = newMaxC - _collector.getMaxCapacity();//dif = 0, 200-100=200, 100-200=-100

			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, dif);
		}
		else if(_resource == EResource.GOLD)
		{
			newMaxC = buildingModel.MaxStoredGold;
			int dif = newMaxC- _collector.getMaxCapacity();//dif = 0, 200-100=200, 100-200=-100

			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, dif);
		}
		else if(_resource == EResource.MANA)
		{
			newMaxC = buildingModel.MaxMana;
			int dif = newMaxC - _collector.getMaxCapacity();//dif = 0, 200-100=200, 100-200=-100

			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, dif);
		}
		else if(_resource == EResource.POBLATION)
		{
			newMaxC = buildingModel.HousingSpace;
			
			int dif = newMaxC - _collector.getMaxCapacity();//dif = 0, 200-100=200, 100-200=-100
			
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, dif);

		}
		else if(_resource == EResource.STONES)
		{
			newMaxC = buildingModel.MaxStoredStone;
			int dif = newMaxC - _collector.getMaxCapacity();//dif = 0, 200-100=200, 100-200=-100
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyMaxValue(_resource, dif);
		}
		
		//Updating storage for BOTH
		_collector.setMaxCapacity(newMaxC);//When finish upgrading keep the new max capacity of collector.

		
	}
	/// <summary>
	/// For mana the player's current value also changes unless checkMana is false, so mana in
	/// storage and the player total stay in step.
	/// </summary>
	public void addToCollector(int amount, bool checkMana=true)
	{
		_collector.add(amount);
		
		if(_lootCanBeStolen <= _collector.getAmount())
		{
			_lootCanBeStolen = _collector.getAmount();
		}
		
		//Notify changes in storage
		if(OnAddCapacity != null)
		{
			OnAddCapacity(this._collector.getAmount());
		}
		
		if(this._resource == EResource.MANA && checkMana)
		{
			Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(_resource, amount);
		}
	}


	/// <summary>
	/// A collector's capacity wins over the resource type; an unknown resource gives 0.
	/// </summary>
	public int getMaxModelStorage()
	{
		if(isCollector)
		{
			return buildingModel.ResourceMax;
		}
		else if(_resource == EResource.FOOD)
		{
			return buildingModel.MaxStoredFood;
		}
		else if(_resource == EResource.GOLD)
		{
			return buildingModel.MaxStoredGold;
		}
		else if(_resource == EResource.MANA)
		{
			return buildingModel.MaxMana;
		}
		else if(_resource == EResource.POBLATION)
		{
			return buildingModel.HousingSpace;
		}
		else if(_resource == EResource.STONES)
		{
			return buildingModel.MaxStoredStone;
		}
		return 0;
	}

	public override void destroy()
	{
		base.destroy();
		
		if (buildingModel.TID == TID.TID_BUILDING_ARMY_CAMP)
		{
			battleMap.getBuildingGroup(TID.TID_BUILDING_ARMY_CAMP).removeBuilding(this);
		}
	}
	
	//Return amount of resources have this collector.
	public Collector getCollector()
	{
		return _collector;
	}
	


	//========================
	//	LOOTY METHODS
	//========================

	public int getPosibleLooty()
	{
		float val = getCollector().getAmount();
		// Rounds down, unlike calculateLootyCanBeStolen, so the preview can be one unit lower than
		// the stealable amount.
		return Mathf.FloorToInt(_percentageOfLooty*val);
	}



	public int getLootyCanBeStolen()
	{
		return _lootCanBeStolen;
	}

	public EResource getResource()
	{
		return _resource;
	}

	public float getResourcePerSecond()
	{
		return _resourcePerSec;
	}

	public void calculateResourcePerSecond()
	{
		// Per-hour rate spread across seconds; a boost of 50 multiplies it by 1.5.
		_resourcePerSec = buildingModel.ResourcePerHour/3600f;
		if(_percentageBoost > 0)
		{
			_resourcePerSec = _resourcePerSec * (1 + _percentageBoost * 0.01f);
		}
	}

	public int getResourcePerHour()
	{
		return buildingModel.ResourcePerHour;
	}

	public void calculateLootyPerHit()
	{
		// Spreads the stealable loot evenly over full hit points; damage taken before this is
		// computed is not counted against it.
		_lootyPerHitPoint = ((float)this._lootCanBeStolen) / ((float)this.buildingModel.Hitpoints);
	}

	public void calculatePercentageOfLooty()
	{
		_percentageOfLooty = this.isCollector ? GlobalsModel.getLootPercentageCollector() : GlobalsModel.getLootPercentageStorage();
	}

	public int getLootyStolen()
	{
		return _lootyStolen;
	}

	/// <summary>
	/// Turns damage into stolen loot in proportion to the hit points lost, clamped to the hit
	/// points that remain.
	/// </summary>
	protected override void takeHitPoints(int val)
	{
		if(_lootCanBeStolen > 0)
		{
			
			// Sometime val (damage produced by bullets, or swing sword) is higher
			// than current hp (which means building is dead).
			if(val > hitPoints)
			{
				val = hitPoints;
			}
			
			//Updating amount of looty (hp per resource) stolen.
			float totalHpResources = this._lootyPerHitPoint * hitPoints;
			float remainHpResources = this._lootyPerHitPoint * (hitPoints - val);

			//All float.
			float actualStolen = totalHpResources - remainHpResources;
			
			//Only integer.
			int roundStolen = Mathf.FloorToInt(actualStolen);

			// Example: 2.4 per hit over three hits steals 2, 2 and 3, for 7 in total.
			stolenPrecicionLost += (actualStolen-roundStolen);//Accumulate losses in precision.
			
			//When reached 1 add to total stolen.
			while(stolenPrecicionLost >= 1.0f)
			{
				stolenPrecicionLost -= 1.0f;
				roundStolen ++;
			}
			
			this._lootyStolen += roundStolen;
			
			// Reported even when the rounded amount is 0.
			BattleMapGameEntity.onResourceStolen(this, roundStolen);
		}

		base.takeHitPoints(val);
	}

	//Check whether to show signal for this particular building
	//It receives a flag about whether general storage of player is full or not.
	public void checkSignal(bool generalIsFull)
	{
		// Once the player has dismissed the signal while the storage is full, no more updates
		// happen until changeInResource clears the flag.
		if(this._signalRemoved)//Solo un update por collector
		{
			return;
		}
		
		if(battleMapEntityController.isUpgrading())
		{
			return;
		}

		//Call delegates to show/hide icons in each building.
		//Anyway we must notify generalIsFull because this var is USED in collectResource.
		if(this.OnCollectorFull != null)
		{
			// Raised on every check, before the signal logic, because collectResource's behaviour
			// depends on the same full flag.
			this.OnCollectorFull(generalIsFull);
		}

		//Gold Mine and others
		if(generalIsFull)
		{
			if(!this._showingSignal)
			{
				this._showingSignal = true;
				
				//control of single building when it has a building signal
				if(this.OnShowSignal != null)
				{
					this.OnShowSignal(this._showingSignal);
				}
			}
		}
		else//Storage
		{
			// Guards against dividing by zero for a capacity-0 (pre-created) collector.
			if(_collector.getMaxCapacity() > 0 && ((float)_collector.getAmount()/(float)_collector.getMaxCapacity()) >= this._pencentageToShowSignal)
			{
				//SHOW
				if(!this._showingSignal)
				{
					
					if(this.OnShowSignal != null)
					{
						this.OnShowSignal(true);
					}
					this._showingSignal = true;
				}
			}
			else
			{
				//HIDE
				if(this._showingSignal)
				{
					if(this.OnShowSignal != null)
					{
						this.OnShowSignal(false);
					}
					this._showingSignal = false;
				}
			}
		}
		
	}
	
	//This one is the way that we know that a collecotr was selected
	//The return var is FALSE when dont have to select this object.
	//TRUE when select is neccesary.
	//NOTE: BOTH remove VARS CAN BE FALSE AND TRUE. BUT BOTH CANNOT BE TRUE AT THE SAME TIME, ALWAYS WILL BE ONE FALSE AND ONE TRUE
	public bool setSelected(bool selected)
	{
		if(isCollector)//FALSE when COLLECTOR SELECTED TO REMOVE ROTATE ANIM ELSE TRUE
		{
			if(selected)
			{
				if(this._showingSignal)
				{
					//Allow to remove more signals (BUILDINGS).
					this._showingSignal = false;
					
					//Than need to allow removing SIGNAL for storage
					if(this._maxStorageIsfull)
					{
						// Collecting will fail because storage is full, so the signal is
						// suppressed until storage frees up.
						this._signalRemoved = true;
					}

					if(!getController().isPreCreating())
					{
						//Notify controller to remove signal-icon in this building.
						if(this.OnShowSignal != null)
						{
							this.OnShowSignal(false);
						}
						
						//Collecting resources
						this.collectResource();
					}
					return false;
				}
			}
			else
			{
				//We are collecting but signal was removed because storage is FULL!
				if(this._signalRemoved)
				{
					return true;
				}
				
				//By default not show signal but we need to know show it or not again.
				checkSignal(this._maxStorageIsfull);
			}
		}
		else//Storage
		{
			//TRUE when SELECTED TO REMOVE ROTATE ANIM ELSE FALSE
			if(selected)
			{
				//La caja guarda cuando se seleccione el edificio y deje de verse la caja.
				if(this._showingSignal)
				{	
					//Notify controller to remove signal-icon in this building.
					if(this.OnShowSignal != null)
					{
						this.OnShowSignal(false);
					}
					this._showingSignal = false;
				}
			}
			else//Buidling is not selected any more.
			{
				//Si esta llena de mineral mostrar la caja encima del edificio cuando se haga deselect.
				if(_collector.isFull() && !this._showingSignal)
				{
					//Notify controller and all others resourceBuildings
					if(this.OnShowSignal != null)
					{
						this.OnShowSignal(true);
					}
					this._showingSignal = true;
				}
			}
		}
		
		return true;
	}
	
	public void collectResource()
	{
		//Do not allow to get more resources.
		if(this._maxStorageIsfull == false)
		{
			// Takes everything, then puts back whatever the player's storage did not accept.
			int takeAllAmount = _collector.takeAll();//We take everything and we will put what fit in the manager in the rest goes back to us.
			int remaining = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(_resource, takeAllAmount);

			// Example: 300 taken with room for 150 gives remaining 150 and 150 transferred.
			int transferredResources = takeAllAmount - remaining;

			//Sending message to RESOURCE TOP BAR. (the one that appears when village is loaded);
			if(this.OnCollect!= null)
			{
				this.OnCollect(transferredResources);
			}
			
			//To set again inside collector the amounts which cannot be up the rest.
			//If the collector has 300 and we only get 150 because only can add 150.
			//We need to leave 150 inside collector
			this.setCurrentAmount(remaining);

			//Send the collected resources to server
			GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.CollectResources, this, getID().ToString());


			//Play collect effect once.
			battleMap.addEffectAndPlay(resourceModel.CollectEffect, 0, 0, 0, 0);
		}
		else
		{
			//notify visual signal changes
			if(this.OnShowSignal != null)
			{
				this.OnShowSignal(false);
			}
			this._showingSignal = false;
			
			//Shows when storage is full!
			
			if(Singleton<GUIManager>.Instance != null)
			{
				string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_STORAGE_FULL);
				Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
			}
			
		}
	}
	
	public void setCurrentAmount(int amount)
	{
		this._collector.setAmount(amount);
		
		//If the collector has 300 and we only take 150 because only can add 150.
		//We need to leave 150 inside collector
		if(this._lootCanBeStolen <= this._collector.getAmount())
		{
			this._lootCanBeStolen = this._collector.getAmount();
		}
		
		if(this.OnAddCapacity!= null)
		{
			this.OnAddCapacity(amount);
		}
	}


	//Revisar los recursos y asignar el nuevo maximo
	//Revisa los recursos que se deben guardar en collector y storage (maximo de mineral)
	//Notifica cuando hay mas mineral que el maximo permitido.
	//Se llama cuando se crea edificio en cada uno.

	
	//Chequear si ha pasado algo con algun edificio con el maximo almacenaje
	//Chequea el mineral actual y el maximo, para saber si el maximo-mineral es mayor que 0
	public void checkResources()
	{
		int actualResource = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(this._resource);
		int maximoResource = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(this._resource);
		
		if(maximoResource > 0)
		{
			changeInResource(actualResource, maximoResource);
		}
	}
	
	//Cambiaron los recursos del usuario (maximo o actual), al cambiar el maximo hacer uso de esta funcion.
	//Notifia sobre el total en el PlayerInfo's resources Manager.
	//Cambiar el maximo (techo) en G.U.I y lso delegados que esten conectados.
	private void changeInResource(int actualResource, int maximoResource)
	{
		// A maximum of 0 never counts as full.
		bool leftResourceFull = actualResource >= maximoResource;
		leftResourceFull &= maximoResource>0;

		//Resetting variable when left is no longer full
		if(!leftResourceFull)
		{
			// Free storage again allows the signal suppressed in setSelected to return.
			this._signalRemoved = false;
		}
		_maxStorageIsfull = leftResourceFull;//Storing left resource as var
		
		//without refresh could overShow check signal.
		if(!battleMapEntityController.isUpgrading())
		{
			//Chequea si ese edificio debe mostrar la señal.
			//wait we have to check if building is selected because info can be showed.
			checkSignal(_maxStorageIsfull);
		}
	}

	//Know if this BuildingResource is Collector or Storage.
	public bool isBuildingCollector()
	{
		return this.isCollector;
	}

	//Can call Stop
	void OnDestroy()
	{
		//We are not in app and we destroy everything.
		if(GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
		{
			return;
		}

		// We need to reset variables every time we go in and out building interior.
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= resetVars;
		Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= onBattleMapWasLoaded;

		//NOTIFY GAME-OBJECT WHEN RESOURCE-MAX* HAS BEEN CHANGED!
		Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().removeListener(_resource, changeInResource);//NOTIFY WHEN SOME RESOURCES HAS CHANGED
	}

	public void boost(int boost)
	{
		// Boosts add up; a negative value removes a boost. The rate is recalculated from the
		// summed percentage.
		this._percentageBoost += boost;
		
		//Broadcasting message.
		if(OnBoost != null)
		{
			OnBoost(boost > 0);//Show or not boost effect.
		}
		
		//Actualizamos el valor por nivel, en caso de haber cambiado(por bonificacion), 
		calculateResourcePerSecond();
		
		// Only switching a boost on is sent to the server.
		if (boost > 0) {
			GarnoVik.Game.Client.sendCmd(GarnoVik.Game.CMD.BoostBuilding, this, getID().ToString());
		}
	}

	public bool canHoldHousingSpace(int hs)
	{
		UnityEngine.Debug.Log("ID: "+getID());
		// Housing space reuses the collector: its capacity is the building's HousingSpace.
		return getCollector().canAdd(hs);
	}
	
	public void addHousingSpace(int hs)
	{
		addToCollector(hs);
	}

	public int getHousingSpaceAvaliable()
	{
		return getCollector().getRemaining();
	}
}
