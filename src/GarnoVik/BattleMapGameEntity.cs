// Most of the game's files name BattleMapGameEntity without importing its namespace.
global using GarnoVik;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarnoVik
{
    /// <summary>
    /// Base of everything that stands on the battle map (buildings, units, traps, projectiles,
    /// spells, corpses, triggers, scenery): its team, cell and footprint, position and centre,
    /// hit points, state, work controller and show/hide/blink parts, and the static events the
    /// battle modes listen to (spawns, deaths, destroyed buildings, stolen resources).
    /// Footprint: cellsCollW x cellsCollH cells block the way, width x height cells are covered.
    /// </summary>
    public abstract class BattleMapGameEntity : BaseGameEntity
    {
        public enum Status
        {
            alive, attacking, dead, destroyed, disabled, spawn, sleep, jump, revive,
            posessing, gettingPossesed, controlledByDefArmy, trapTriggered
        }

        public static event Action<Unit> UnitPreSpawnEvent;
        public static event Action<Unit> UnitPostSpawnEvent;
        public static event Action<Unit> UnitDiedEvent;
        public static event Action<Spell> SpellSpawnEvent;
        public static event Action<Building> BuildingSpawnEvent;
        public static event Action<Building> BuildingTakeHitPointsEvent;
        public static event Action<Building> BuildingDestroyedEvent;
        public static event Action<BuildingResource, int> ResourceStolenEvent;
        public static event Action<Projectile> ProjectileSpawnEvent;
        public static event Action<Projectile> ProjectileDiedEvent;

        /// <summary>The buildings, traps and scenery pieces (what takes ground cells) between init and finalize/destroy.</summary>
        private static readonly List<BattleMapGameEntity> allEntities = new List<BattleMapGameEntity>();

        public BattleMap battleMap;
        public Team team;
        public Status state;
        public BattleMapEntityController battleMapEntityController;
        public readonly CustomizationSystem customizationSys = new CustomizationSystem();

        /// <summary>Lower-left cell of the footprint.</summary>
        public Point cell = new Point();
        public Point centerCell = new Point();
        public Vector2 center;
        public int width = 1;
        public int height = 1;
        public int cellsCollW = 1;
        public int cellsCollH = 1;
        public float boundingRadius;
        public int hitPoints;
        /// <summary>Heal ticks still to come; a unit being healed is not picked by other healers.</summary>
        public int healTimes;

        private HPBar _hpBar;
        /// <summary>Last time (battle seconds) each trigger, by id, or each shared trigger kind, by TID, touched this entity.</summary>
        private readonly Dictionary<int, double> triggerTimes = new Dictionary<int, double>();
        private readonly Dictionary<TID, double> sharedTriggerTimes = new Dictionary<TID, double>();

        public int ID { get { return id; } }

        /// <summary>Where the entity stands: the corner of its lower-left cell (its transform's x, y).</summary>
        public Vector2 position { get { return (myTransform != null ? myTransform : transform).position; } }

        /// <summary>The "HPBar" child (found on first use; factories add it after Awake).</summary>
        public HPBar hpBar
        {
            get { if (_hpBar == null) setHPBar(); return _hpBar; }
        }

        protected void init(int id, BattleMap world)
        {
            this.id = id;
            battleMap = world;
            if (myTransform == null)
                myTransform = transform;
            triggerTimes.Clear();
            sharedTriggerTimes.Clear();
            if ((this is Building || this is Trap || this is EnvironmentEntity) && !allEntities.Contains(this))
                allEntities.Add(this);
        }

        public static IList<BattleMapGameEntity> getAllEntities()
        {
            allEntities.RemoveAll(e => e == null); // destroyed with their scene (a subclass's own OnDestroy hides the one below)
            return allEntities;
        }

        public void setID(int id) { this.id = id; }
        public bool isMyID(int id) { return this.id == id; }

        public Team getTeam() { return team; }
        public TID getTeamAction() { return team.action; }

        public BattleMapEntityController getController() { return battleMapEntityController; }
        public void setController(BattleMapEntityController controller) { battleMapEntityController = controller; }
        public BuildingControllerListeners getListenersInterface() { return battleMapEntityController.getListeners(); }

        #region cells and position
        /// <summary>cellsCollW x cellsCollH cells block; width x height cells are covered.</summary>
        public void setBounds(int cellsCollW, int cellsCollH, int width, int height)
        {
            this.cellsCollW = cellsCollW;
            this.cellsCollH = cellsCollH;
            this.width = width;
            this.height = height;
        }

        public int getWidth() { return width; }
        public int getHeight() { return height; }
        public float getBoundingRadius() { return boundingRadius; }

        public Point getCell() { return cell; }
        public void setCell(Point cell) { this.cell = new Point(cell.x, cell.y); }
        public void setCell(int x, int y) { cell = new Point(x, y); }

        public Vector2 getPos() { return position; }

        public void updatePosFromCell(GridSpace space)
        {
            setPos(cell.gridSpaceToWorldSpace(space));
        }

        public void updateCellFromPos(GridSpace space)
        {
            cell = GridExtensions.worldSpaceToGridSpace(position, space);
        }

        /// <summary>Centre of the covered footprint, as a cell (rounded down) and as a world point.</summary>
        public void updateCenter()
        {
            centerCell = new Point(cell.x + width / 2, cell.y + height / 2);
            GridSpace space = Constants.BATTLE_MAP_GRID_SPACE;
            center = cell.gridSpaceToWorldSpace(space) + space.xStep * (width * 0.5f) + space.yStep * (height * 0.5f);
        }

        public virtual Vector2 getCenter() { return center; }
        public virtual Point getCenterCell() { return centerCell; }
        #endregion

        #region hit points
        protected virtual void takeHitPoints(int val)
        {
            hitPoints -= val;
        }

        /// <summary>Heals up to the model's hit points.</summary>
        protected virtual void addHitPoints(int val)
        {
            hitPoints += val;
            ICommonModel model = getCommonModel();
            if (model != null && hitPoints > model.getHitPoints())
                hitPoints = model.getHitPoints();
        }

        public void setHitPoints(int hitPoints) { this.hitPoints = hitPoints; }

        public virtual void restoreHealthToMaximum()
        {
            ICommonModel model = getCommonModel();
            if (model != null)
                hitPoints = model.getHitPoints();
        }

        public virtual void setHPBar()
        {
            _hpBar = (myTransform != null ? myTransform : transform).Search<HPBar>("HPBar");
        }
        #endregion

        #region state
        public bool isAlive()
        {
            return state != Status.dead && state != Status.disabled && state != Status.destroyed
                && state != Status.spawn && state != Status.trapTriggered;
        }
        public bool isDead() { return state == Status.dead; }
        public bool isDestroyed() { return state == Status.destroyed; }
        public bool isDisabled() { return state == Status.disabled; }
        public bool isSpawning() { return state == Status.spawn; }
        public bool isAttacking() { return state == Status.attacking; }
        public bool isSleeping() { return state == Status.sleep; }
        public bool isJumping() { return state == Status.jump; }
        public bool isReviving() { return state == Status.revive; }
        public bool isPossing() { return state == Status.posessing; }
        public bool isGettingPossessed() { return state == Status.gettingPossesed; }
        public bool isControlledByDefArmyState() { return state == Status.controlledByDefArmy; }
        public bool isHealing() { return healTimes > 0; }

        public void setAlive() { state = Status.alive; }
        public void setAttacking() { state = Status.attacking; }
        public void setDead() { state = Status.dead; }
        public void setDisabled() { state = Status.disabled; }
        public void setSleep() { state = Status.sleep; }
        public void setRevive() { state = Status.revive; }
        public void setPossing() { state = Status.posessing; }
        public void setGettingPossesed() { state = Status.gettingPossesed; }
        public void setControlledByDefArmy() { state = Status.controlledByDefArmy; }
        #endregion

        #region game triggers
        /// <summary>Forgets which triggers touched the entity (a new life on the map).</summary>
        public void initTriggers(bool isDefender, bool isBuilding)
        {
            triggerTimes.Clear();
            sharedTriggerTimes.Clear();
        }

        /// <summary>
        /// True when a trigger may act on this entity now: at most targetPerSec times a second (0: no
        /// limit). A shared trigger counts per kind (TID), so two of a kind don't act twice as often;
        /// others count per trigger. A true answer uses up the turn.
        /// </summary>
        public bool isReadyForGameTriggerUpdate(int triggerID, bool shared, TID TID, float targetPerSec)
        {
            if (targetPerSec <= 0f)
                return true;
            double now = SingletonEntity<GlobalTimePlanner>.Instance.battleNowSec();
            double last;
            bool known = shared ? sharedTriggerTimes.TryGetValue(TID, out last) : triggerTimes.TryGetValue(triggerID, out last);
            if (known && now - last < 1.0 / targetPerSec)
                return false;
            if (shared)
                sharedTriggerTimes[TID] = now;
            else
                triggerTimes[triggerID] = now;
            return true;
        }
        #endregion

        #region customization
        public void setCustomization(string name, bool visible)
        {
            customizationSys.setVisible(name, visible);
        }

        /// <summary>After delay seconds, blinks the part times times within duration seconds between maxAlpha and minAlpha.</summary>
        public void setCustommizationBlinkBy(string name, float delay, float duration, int times, bool hideAtEnd, float minAlpha, float maxAlpha)
        {
            customizationSys.blinkBy(name, delay, duration, times, hideAtEnd, minAlpha, maxAlpha);
        }

        /// <summary>The entity's named sprite parts (selection ring, range, target cross...).</summary>
        public class CustomizationSystem
        {
            private readonly Dictionary<string, GenericSpriteRendererCtrl> parts = new Dictionary<string, GenericSpriteRendererCtrl>();

            /// <summary>A missing part (null) is not kept.</summary>
            public void addGenericSpriteRendererCtrl(string name, GenericSpriteRendererCtrl ctrl)
            {
                if (ctrl != null)
                    parts[name] = ctrl;
            }

            public void setVisible(string name, bool visible)
            {
                GenericSpriteRendererCtrl ctrl;
                if (parts.TryGetValue(name, out ctrl) && ctrl != null)
                    ctrl.setVisible(visible);
            }

            public void blinkBy(string name, float delay, float duration, int times, bool hideAtEnd, float minAlpha, float maxAlpha)
            {
                GenericSpriteRendererCtrl ctrl;
                if (parts.TryGetValue(name, out ctrl) && ctrl != null)
                    ctrl.blinkBy(delay, duration, times, hideAtEnd, minAlpha, maxAlpha);
            }
        }
        #endregion

        #region life cycle hooks
        public virtual void update(float dt) { }

        /// <summary>Debug drawing: the bounding circle.</summary>
        public virtual void render()
        {
            DebugUtils.drawCircle(getCenter(), boundingRadius, Color.white, 3);
        }

        public virtual void onGUI() { }

        public virtual void entityLevelUp() { }

        /// <summary>Forgets the trigger turns (the regulators of the subclasses restart with them).</summary>
        public virtual void resetRegulators()
        {
            triggerTimes.Clear();
            sharedTriggerTimes.Clear();
        }

        /// <summary>The entity leaves the map: disabled and out of getAllEntities.</summary>
        public virtual void destroy()
        {
            setDisabled();
            allEntities.Remove(this);
        }

        /// <summary>The entity goes back to its pool: out of getAllEntities.</summary>
        public virtual void finalize()
        {
            allEntities.Remove(this);
        }

        protected virtual void OnDestroy()
        {
            allEntities.Remove(this);
        }
        #endregion

        #region systems (entities that fight override these)
        public virtual ICommonModel getCommonModel() { return null; }
        public virtual ICommonEffectModel getCommonEffectModel() { return null; }
        public virtual TargetingSystem getTargetSys() { return null; }
        public virtual WeaponSystem getWeaponSys() { return null; }
        public virtual SensorMemory getSensorMem() { return null; }
        #endregion

        #region events
        public static void onUnitPreSpawn(Unit unit) { UnitPreSpawnEvent?.Invoke(unit); }
        public static void onUnitPostSpawn(Unit unit) { UnitPostSpawnEvent?.Invoke(unit); }
        public static void onUnitDied(Unit unit) { UnitDiedEvent?.Invoke(unit); }
        public static void onSpellSpawn(Spell spell) { SpellSpawnEvent?.Invoke(spell); }
        public static void onBuildingSpawn(Building building) { BuildingSpawnEvent?.Invoke(building); }
        public static void onBuildingTakeHitPoints(Building building) { BuildingTakeHitPointsEvent?.Invoke(building); }
        public static void onBuildingDestroyed(Building building) { BuildingDestroyedEvent?.Invoke(building); }
        public static void onResourceStolen(BuildingResource building, int stolen) { ResourceStolenEvent?.Invoke(building, stolen); }
        public static void onProjectileSpawn(Projectile projectile) { ProjectileSpawnEvent?.Invoke(projectile); }
        public static void onProjectileDied(Projectile projectile) { ProjectileDiedEvent?.Invoke(projectile); }
        #endregion
    }
}
