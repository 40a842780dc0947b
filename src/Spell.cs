/*
 * Base for battle-map spells. init gives the spell a fresh entity ID, registers it, places it on
 * the center cell and attaches an optional GameTrigger. The trigger's OnTrigger events reach the
 * subclass's onTriggerHandler, and its removal asks the battle map to remove the spell. A static
 * SharedSpells registry, common to all spells, keeps per-target spell lists by TID, so a newer
 * spell on the same target marks the older one's trigger for removal. destroy undoes the trigger
 * hooks and the registry entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarnoVik;

using BattleMapGameEntityList = C5.LinkedList<GarnoVik.BattleMapGameEntity>;
using BattleMapGameEntityArrayList = C5.ArrayList<GarnoVik.BattleMapGameEntity>;
using System;

public abstract class Spell : BattleMapGameEntity
{
    public SpellModel spellModel;

    protected GameTrigger gameTrigger;
    protected BattleMapGameEntity target;

    private Boolean hasTrigger = false;

    /// <summary>
    /// Static, so entries outlive each single battle; clearShared empties it for every spell type
    /// at once.
    /// </summary>
    protected static SharedSpells sharedSpells = new SharedSpells();

    private Effect effect;

    public virtual Boolean init(BattleMap world, SpellModel spellModel, Point centerCell, BattleMapGameEntity entityTarget, GameTrigger gameTrigger, Effect effect)
    {
        this.init(AdminID.getNextValidID(), world);

        EntityManager.Instance.registerEntity(this);

        this.target = entityTarget;
        this.spellModel = spellModel;
        this.centerCell = centerCell;
        this.center = GridUtility.gridSpaceToWorldSpace( centerCell, Constants.BATTLE_MAP_GRID_SPACE);
        this.cell = centerCell;
        this.state = BattleMapGameEntity.Status.alive;
        this.effect = effect;

        setTrigger(gameTrigger);

        // Replacement order: the older same-TID spell's trigger is marked for removal, its slot is
        // overwritten with this spell, then this spell is appended through applyEffectOnEntity,
        // which skips the TID search.
        if (target != null)
        {
            Spell sameSpell = sharedSpells.findSpellEqualAffectOnEntity(this, target.getID());
            if (sameSpell != null)
            {
                sameSpell.gameTrigger.setToBeRemovedFromGame();
                sharedSpells.overrideEffectFromEntity(this, target.getID());
            }

            sharedSpells.applyEffectOnEntity(this, target.getID());
        }

        return true;
    }

    public void setTrigger(GameTrigger gameTrigger)
    {
        // A null trigger leaves hasTrigger false, so destroy neither unhooks events nor touches
        // gameTrigger.
        if (gameTrigger != null)
        {
            battleMap.map.registerGameTrigger(gameTrigger);

            this.gameTrigger = gameTrigger;

            this.gameTrigger.OnTrigger += onTriggerHandler;
            this.gameTrigger.OnRemoveTrigger += removeTriggerHandler;
            hasTrigger = true;
        }
    }

    public override UnityEngine.Vector2 getCenter()
    {
        return center;
    }

    protected void removeTriggerHandler()
    {
        this.battleMap.removeSpell(this);
    }

    void OnDestroy()
    {
        // Skipped during a reload or quit; otherwise stops any actions on the "Range" child's
        // sprite controller.
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
            return;

        GenericSpriteRendererCtrl spriteRendererCtrlRange = myTransform.Search<GenericSpriteRendererCtrl>("Range");
        if (spriteRendererCtrlRange != null) { spriteRendererCtrlRange.removeAllActions(); }
    }

    protected virtual void onTriggerHandler(BattleMapGameEntity mapGameEntity) { }

    public virtual Boolean isValidSpellForEntity(BattleMapGameEntity entity)
    {
        return gameTrigger.isValidTriggerForEntity(entity);
    }

    public virtual void triggerAgain(Int32 entityID)
    {
        Debug.LogWarning("Override GameTrigger::TriggerAgain()");
    }

    public void isAct(Int32 entityID)
    {
        Debug.LogWarning("Override GameTrigger::isAct()");
    }
    
    public override void destroy()
    {
        base.destroy();

        // Handlers are unhooked before the trigger is marked for removal, so this spell gets no
        // further callbacks from it; a trigger already marked is left as is.
        if (hasTrigger)
        {
            gameTrigger.OnRemoveTrigger -= removeTriggerHandler;
            gameTrigger.OnTrigger -= onTriggerHandler;

            if (gameTrigger.isToBeRemoved() == false)
            {
                gameTrigger.setToBeRemovedFromGame();
            }
        }

        // Takes one entry with this spell's TID out of the target's shared list, the one found
        // first when scanning from the end.
        if (target != null)
        {
            sharedSpells.removeEffectFromEntity(this, target.getID());
        }
    }

    public void addBlinkBehavior()
    {
        GenericSpriteRendererCtrl spriteRendererCtrlRange = myTransform.Search<GenericSpriteRendererCtrl>("Range");

        customizationSys.addGenericSpriteRendererCtrl("range", spriteRendererCtrlRange);
        // Blinking starts 3 seconds after the active period ends: with StartDelay 1 and
        // DurationActive 5 it begins at 9, and it runs 3 times.
        Single startDelay = spellModel.StartDelay + spellModel.DurationActive + 3f;
        Int32 times = 3;
        setCustommizationBlinkBy("range", startDelay, 1, times, true, 0 , 1);
    }

    public void addTransparentBehavior(Single fadeTime)
    {
        GenericSpriteRendererCtrl spriteRendererCtrlRange = myTransform.Search<GenericSpriteRendererCtrl>("Range");
        // With no "Range" child there is nothing to fade; otherwise the controller is registered
        // under "range" and fadeTo is called with target 0 over fadeTime.
        if (spriteRendererCtrlRange == null) return;
        customizationSys.addGenericSpriteRendererCtrl("range", spriteRendererCtrlRange);
        spriteRendererCtrlRange.fadeTo(fadeTime, 0f);
    }

    public override Boolean handleMessage(Telegram msg)
    {
        switch (msg.msg)
        {
            case MessageType.Msg_YouKillMe:

                BattleMapGameEntity mg;
                // The sender is looked up by ID and cast without a check; when it is any building,
                // the attacker team is told that the building is gone.
                mg = (BattleMapGameEntity)EntityManager.Instance.getEntityFromID(msg.sender);

                if (mg.getCommonModel().getTID().isAnyBuilding())
                {
                    this.battleMap.getAttackerTeam().notifyTeamOfBuildingRemoval((Building)mg);
                }

                return true;
            // Removal goes through the battle map, the same path removeTriggerHandler uses.
            case MessageType.Msg_DestroyEntity:
                this.battleMap.removeSpell(this);
                return true;
            default:
                return false;
        }
    }

    public BattleMapGameEntity getTarget()
    {
        return this.target;
    }

    public static void clearShared()
    {
        sharedSpells.clear();
    }

    public override ICommonModel getCommonModel()
    {
        return spellModel;
    }
}
