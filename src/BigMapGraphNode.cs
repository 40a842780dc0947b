/*
 * Keeps one big-map node's view in step with its BigMapNodeInfo record. init places the node on
 * the grid, schedules a delayed self-addressed telegram for each end time still in the future
 * (unless model.isEnv()), loads its quest animations and subscribes it to the quest system.
 * handleMessage receives those telegrams when a shield, repair, fire, death, online or
 * under-attack period ends and raises the matching change event. updateNode compares a fresh
 * record with the stored one, re-arms changed timers, raises events for changed fields and then
 * copies the record in. Quest start, claim and cancel events set the badge-target flag and, for
 * generic nodes, swap the model; finalize cancels telegrams and drops those subscriptions.
 */
using System;
using UnityEngine;
using C5;
using GarnoVik.Loading;

public class BigMapGraphNode : GraphNodeEntity
{

	public delegate void NodeIntPropChanged(int prop);
	public delegate void NodeDoublePropChanged(double prop);
    public delegate void NodeBoolPropChanged(bool selected);

    public delegate void NodeColorChanged(Color color);
	public delegate void NodeStringPropChanged(string name);
	public delegate void NodeTileChanged(Point newTile);

	/// <summary>
	/// Listeners get each new value through these events. Most raisers check for null first, but
	/// triggerAllVisuals invokes them directly.
	/// </summary>
	public event NodeStringPropChanged OnNodeNameChanged;
	public event NodeIntPropChanged OnNodeLevelChanged;
	public event NodeIntPropChanged OnNodeCrownsChanged;
	public event NodeBoolPropChanged OnNodeSelectedChanged;
	public event NodeStringPropChanged OnNodeCapturedChanged;
	public event NodeBoolPropChanged OnNodeTargetedByTargetSys;
	public event NodeTileChanged OnNodeTileChanged;
	public event NodeDoublePropChanged OnNodeOnlineChanged;
	public event NodeDoublePropChanged OnShieldTimeChanged;
	public event NodeDoublePropChanged OnRepairTimeChanged;
	public event NodeDoublePropChanged OnDeadTimeChanged;
	public event NodeDoublePropChanged OnFireTimeChanged;
	public event NodeDoublePropChanged OnUnderAttackTimeChanged;
	public event NodeDoublePropChanged OnNodeTimeChanged;
	public event NodeInfoChanged OnClanInfoChanged;
	public event NodeIntPropChanged OnNodeStarsChanged;
	public event NodeIntPropChanged OnNodeLifeChanged;


	public delegate void NodeInfoChanged(BigMapNodeInfo nodeInfo);
	public delegate void NodeStateChanged(State state);
	public delegate void NodeRingChanged(bool show, Color color);
	public delegate void NodePropChanged();


    /// <summary>
    /// Only the touch radius is passed to base.init in init.
    /// </summary>
    public const float BIG_MAP_GRAP_NODE_BOUNDING_RAD = 0.6f;
	public const float BIG_MAP_GRAP_NODE_TOUCH_BOUNDING_RAD = 0.8f;

    public enum NodeState
    { Normal, NotDoingAQuest, DoingAQuest, ClaimAQuest, waitForNextQuestAvaliable };
    private NodeState state;

    protected BigMapNodeInfo bigMapNodeInfo;
	private bool selected;
    private bool questBadgeTarget;
	/// <summary>
	/// Order matters: loadAnimations plays index 0 as soon as it loads. Each entry is appended to
	/// the model's ExportName, so "tower" would look up "tower_not_doing_quest".
	/// </summary>
	private static readonly string[] nodeAnims = { "not_doing_quest", "doing_quest", "claim_quest", "wait_quest" };
	/// <summary>
	/// Set by loadAnimations when at least one quest animation exists. It decides whether finalize
	/// must release animSys.
	/// </summary>
	private bool isAnimation;
	private BuildingAnimatorSystem animSys;
	private Color nameColor;
	private Color levelColor;

	protected override void  Awake ()
	{
		base.Awake();	
		// The child named "Sprite" is the object the animator drives. loadAnimations assigns a
		// static sprite to the same child when no animation is found.
		var t = transform.Search<Transform> ("Sprite");
		animSys = new BuildingAnimatorSystem (t);
		animSys.setTransform (t);
	}


    /// <summary>
    /// handleMessage clears slots by literal index (Shield 0, Fire 1, Dead 2, UnderAttack 3, Online
    /// 4, Repair 7), so reordering these members breaks it. Len sizes the handle array to 8.
    /// </summary>
    private enum TeleGramIndx : byte
    {
        ShieldCt, FireCt, DeadCt, UnderAttack, OnlineCt, QuestAvaliable, TransformTo, RepairCt, Len
    };
    /// <summary>
    /// One pending dispatcher handle per timer kind, or null when none is pending. The array stays
    /// null for environment-model nodes.
    /// </summary>
    private IPriorityQueueHandle<Telegram>[] telegramHandler;

    public string getNodeID()
    {
        return bigMapNodeInfo.ID;
    }

    private BigMapNodeInfo other;
	/// <summary>
	/// qStartReg and qClaimAndCancelReg record which quest subscription set setState added last, so
	/// finalize and handleMessage can remove exactly that set.
	/// </summary>
	private bool qStartReg;
	private bool qClaimAndCancelReg;

    public bool init(BigMap world, BigMapNodeInfo bigMapNodeInfo, bool questBadgeTarget, BigMapNodeInfo other)
    {
		// The node gets a fresh id from AdminID. Its touch radius is the larger 0.8, not
		// BIG_MAP_GRAP_NODE_BOUNDING_RAD.
		base.init(world, BIG_MAP_GRAP_NODE_TOUCH_BOUNDING_RAD, AdminID.getNextValidID());
        this.bigMapNodeInfo = bigMapNodeInfo;
        this.cell = bigMapNodeInfo.cell;
        // The world position comes from the info's grid cell scaled by the big-map grid spacing.
        // The entity's cell and the info's cell start equal.
        var pos = GridExtensions.gridSpaceToWorldSpace(cell, Constants.BIG_MAP_GRID_SPACE);
        setPos(pos);
        this.questBadgeTarget = questBadgeTarget;
        Singleton<EntityManager>.Instance.registerEntity(this);
        this.other = other;
        setupCompleteTimes(other);
		loadAnimations ();
		QuestSys qs = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
		// State starts as NotDoingAQuest before setState wires the quest subscriptions that match
		// questBadgeTarget.
		this.state = NodeState.NotDoingAQuest;
        setState(qs);
		Singleton<TouchController>.Instance.getTouchOnBigMap().mayISelect(this);
        return true;
    }


    private void setupCompleteTimes(BigMapNodeInfo other)
    {
        // Environment nodes get no timers, and telegramHandler is left null for them.
        if (bigMapNodeInfo.model.isEnv())
            return;
        telegramHandler = new IPriorityQueueHandle<Telegram>[(byte)TeleGramIndx.Len];
        setupTimerFor(TeleGramIndx.RepairCt, bigMapNodeInfo.repairCompleteTime, MessageType.Msg_BMNodeRepairFinish);
        setupTimerFor(TeleGramIndx.ShieldCt, bigMapNodeInfo.shieldCompleteTime, MessageType.Msg_BMNodeShieldFinish);
        setupTimerFor(TeleGramIndx.FireCt, bigMapNodeInfo.fireCompleteTime, MessageType.Msg_BMNodeFireFinish);
        setupTimerFor(TeleGramIndx.DeadCt, bigMapNodeInfo.deadCompleteTime, MessageType.Msg_BMNodeDeadFinish);
        setupTimerFor(TeleGramIndx.OnlineCt, bigMapNodeInfo.online, MessageType.Msg_BMNodeOnlineFinish);
        setupTimerFor(TeleGramIndx.UnderAttack, bigMapNodeInfo.underAttack, MessageType.Msg_BMNodeUnderAttackFinish);
        // A destroyed PVE node carries the replacement record as extraInfo. When other's shield
        // time passes, handleMessage hands that record to transformTo.
        if (bigMapNodeInfo.model.TID == TID.TID_BIG_MAP_NODE_PVE_DESTROYED)
            setupTimerFor(TeleGramIndx.TransformTo, other.shieldCompleteTime, MessageType.Msg_TransformTo, other);

    }

    public void triggerName()
    {
        if (OnNodeNameChanged != null)
            OnNodeNameChanged(getBigMapNodeInfo().playerName);
    }

    public void triggerAllVisuals()
    {
        // Quest-giver nodes push only their selection state. Every other node pushes all its
        // display properties.
        if (bigMapNodeInfo.model.isQuestGuy())
        {
        }
        else
        {
            OnNodeNameChanged(bigMapNodeInfo.playerName);
            OnNodeLevelChanged(bigMapNodeInfo.model.Level);
            OnNodeCrownsChanged(bigMapNodeInfo.crowns);
            OnNodeOnlineChanged(bigMapNodeInfo.online);
            OnNodeCapturedChanged(bigMapNodeInfo.capturedId);
            OnNodeTargetedByTargetSys(isQuestBadgeTarget());
            OnNodeTileChanged(bigMapNodeInfo.cell);
            OnShieldTimeChanged(bigMapNodeInfo.shieldCompleteTime);
            OnRepairTimeChanged(bigMapNodeInfo.repairCompleteTime);
            OnDeadTimeChanged(bigMapNodeInfo.deadCompleteTime);
            OnFireTimeChanged(bigMapNodeInfo.fireCompleteTime);
            OnUnderAttackTimeChanged(bigMapNodeInfo.underAttack);
            OnNodeLifeChanged(bigMapNodeInfo.lifes);
        }
        OnNodeSelectedChanged(selected);
    }

    public BigMapNodeInfo getBigMapNodeInfo()
    {
        return bigMapNodeInfo;
    }

    public void setBigMapNodeInfo(BigMapNodeInfo bigMapNodeInfo)
    {
        this.bigMapNodeInfo = bigMapNodeInfo;
    }

    public void setName(String name)
    {
        bigMapNodeInfo.playerName = name;
        if (OnNodeNameChanged != null)
            OnNodeNameChanged(name);
    }

    public void setLevel(int nodeLvl)
    {
        // The model is replaced by the one with the same TID at the new level. The event carries
        // the level as passed in.
        bigMapNodeInfo.model = BaseModel<BigMapNodeModel>.getByTID(bigMapNodeInfo.model.TID, nodeLvl);
        if (OnNodeLevelChanged != null)
            OnNodeLevelChanged(nodeLvl);
    }

    public void setSelected(bool sel)
    {
        // An unchanged value returns early, so the pick-up effect and PVEBigMapNodeSelected happen
        // only on a real change.
        if (selected == sel)
            return;
        selected = sel;
        // The effect plays only when selecting; deselecting still raises the event and constructs
        // PVEBigMapNodeSelected.
        if (selected)
            Singleton<BattleMap>.Instance.addEffectAndPlay
                (
                "Generic Pick Up", 0, 0, 0, 0, 0);
        if (OnNodeSelectedChanged != null)
            OnNodeSelectedChanged(selected);
        new PVEBigMapNodeSelected(this);
    }

    public void setCell(Point newCell)
    {
        // The entity cell and the info cell are both written so the two stay equal.
        cell = newCell;
        bigMapNodeInfo.cell = newCell;
        if (OnNodeTileChanged != null)
            OnNodeTileChanged(newCell);
    }

    public bool isSelected()
    {
        return selected;
    }

    public bool isQuestBadgeTarget()
    {
        return questBadgeTarget;
    }

    private void setNotDoingAQuest()
    {
        state = NodeState.NotDoingAQuest;
			animSys.setAnim ("not_doing_quest", 0);
    }

    private void setDoingAQuest()
    {
        state = NodeState.DoingAQuest;
		animSys.setAnim ("doing_quest", 0);
    }

    private void setClaimAQuest()
    {
        state = NodeState.ClaimAQuest;
		animSys.setAnim ("claim_quest", 0);
    }

    public bool isNormal()
    {
        return state == NodeState.Normal;
    }

    public bool isNotDoingAQuest()
    {
        return state == NodeState.NotDoingAQuest;
    }

    public bool isDoingAQuest()
    {
        return state == NodeState.DoingAQuest;
    }

    public bool isClaimAQuest()
    {
        return state == NodeState.ClaimAQuest;
    }
	
	private void onQuestStart(Quest quest)
	{
		QuestSys qs = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
		// This handler removes itself first; setState then adds either the claim and cancel pair
		// or the start handler back, depending on the recomputed flag.
		qs.OnQuestStart -= onQuestStart;
		questBadgeTarget = qs.isNodeATargetOfQuestSys(this.bigMapNodeInfo);
		setState(qs);
		if(bigMapNodeInfo.model.IsGenericNode)
		{
			var model = qs.getCurQuest().getQuestModel();
			// The swap happens only when the current quest's ActionData names this node's model.
			// The model is looked up at the quest's ActionDataFromLevel and applied to a copy of
			// the record.
			if(model.UsesGenericNode && model.ActionData.Equals(bigMapNodeInfo.model.Name))
			{
				var bmni = new BigMapNodeInfo(bigMapNodeInfo);
				bmni.model =  BigMapNodeModel.findByNameAndLevel(model.ActionData, model.ActionDataFromLevel);
				transformTo(bmni);
			}
		}
	}
	
	private void onQuestCancel(Quest quest)
	{
		// Cancel is handled exactly like a claim.
		onQuestClaimed(quest);
	}

	private void onQuestClaimed(Quest quest)
	{
		QuestSys qs = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
		// Both handlers are removed before setState so they are not held twice. With
		// questBadgeTarget now false, setState subscribes to quest start instead.
		qs.OnQuestClaimed -= onQuestClaimed;
		qs.OnQuestCancel -= onQuestCancel;
		questBadgeTarget = false;
		setState(qs);
		if(bigMapNodeInfo.model.IsGenericNode)
		{
			var bmni = new BigMapNodeInfo(bigMapNodeInfo);
			// A generic node reverts to level 1 of its own model name.
			bmni.model =  BigMapNodeModel.findByNameAndLevel(bigMapNodeInfo.model.Name, 1);
			transformTo(bmni);
		}
	}

    public void setState(QuestSys questSys)
    {
		// setState does not remove earlier handlers itself. Callers must unsubscribe whatever set
		// is live before calling, or the handler would be added twice.
		qStartReg = false;
		qClaimAndCancelReg = false;
        if (questBadgeTarget)
        {
			questSys.OnQuestClaimed += onQuestClaimed;
            questSys.OnQuestCancel += onQuestCancel;
			qClaimAndCancelReg = true;

        }
        else
        {
			qStartReg = true;
			questSys.OnQuestStart += onQuestStart;
        }
        if (OnNodeTargetedByTargetSys != null)
            OnNodeTargetedByTargetSys(questBadgeTarget);
    }

    void OnDestroy()
    {
        // During a reload or application quit, finalize is skipped.
        if(StartGameFlow.reLoading || GameApplication.quitting)
            return;
        finalize();
    }

    public void finalize()
    {
        if (telegramHandler != null && Singleton<MessageDispatcher>.Instance != null)
        {
            // Each delete runs in its own try, so one failing handle does not stop the rest. The
            // array is nulled afterwards, so a second finalize skips this loop.
            for (int i = 0; i < telegramHandler.Length; ++i)
                if (telegramHandler[i] != null)
                {
                    try
                    {
                        Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[i]);
                    }
                    catch (Exception)
                    { }
                }
            telegramHandler = null;
        }
        if (qStartReg || qClaimAndCancelReg)
        {
            // Removing a handler that is not subscribed does nothing in C#, so the flags alone are
            // enough to guard this.
            QuestSys qs = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
			if(qStartReg)
				qs.OnQuestStart -= onQuestStart;
			if(qClaimAndCancelReg)
			{
				qs.OnQuestCancel -= onQuestCancel;
				qs.OnQuestClaimed -= onQuestClaimed;
			}
        }
		if (isAnimation)
			animSys.finalize ();
    }


    // / <summary>
    // / Loads the animations.
    // / </summary>
    public bool loadAnimations()
    {
        // The animator must be bound to this entity before any clip is loaded.
        animSys.init(this);
        var spInfo = GarnoVikSpriteCache.Instance.spriteInfo(bigMapNodeInfo.model.ExportNameBase);
		string anim_name_base = bigMapNodeInfo.model.ExportName;
		bool ret = true;
		string anim;
		isAnimation = false;
		SpriteInfo.AnimationInfo ai;
		Transform t = transform.Find ("Sprite").transform;

		for(int i = 0; i < nodeAnims.Length;++i){
			anim = anim_name_base + "_" + nodeAnims[i];
			// Missing clips are skipped. isAnimation becomes true if any of the four exists.
			if (spInfo.animationsDic.TryGetValue(anim, out ai)){
				ret = loadAnimation(anim, nodeAnims[i], spInfo, false);
				// The first clip is played at frame 0 and stepped once so it shows right away.
				// Later frames come from scheduleUpdate.
				if(i==0 && ret){
                animSys.setAnim(nodeAnims[0],0);
					animSys.update(0);		
				}
				isAnimation = true;
            }
		}
			
		if (isAnimation) {
        animSys.scheduleUpdate();
		} else {
			// Without clips, a single sprite frame named ExportName is taken from the sprite
			// sheet's file.
			Sprite sp = GarnoVikSpriteCache.Instance.spriteFrameByName (anim_name_base, spInfo.fileName);
			SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
			sr.sprite = sp;
		}

		// loadAnimation always returns true, so this always returns true.
		return ret;

    }

	public bool loadAnimation(string buildingName_anim, string buildingAnim, SpriteInfo spInfo, bool looping)
    {
		// A delay of 0.033333335 seconds per frame gives 30 frames per second.
		float delay = 0.033333335f;
		short skip = (short)60;

		short loops = -1;

        try
        {
				if (animSys.loadAnimation(buildingName_anim, buildingAnim, spInfo, looping, delay, skip, loops))
            {
            }
        }
        catch (UnityException e)
        {
            // A UnityException is logged rather than rethrown, and the animator's own result is
            // ignored. The caller always sees true.
            Debug.LogError(e);
        }
		return true;
    }

	public override bool handleMessage(Telegram msg)
    {
        switch (msg.msg)
        {
            // When the shield ends, setState is run again to rebuild the quest subscriptions.
            // Whichever set setState added last (start, or claim and cancel) is removed first, since
            // setState adds it again and C# events would otherwise hold the handler twice.
            case MessageType.Msg_BMNodeShieldFinish:
                QuestSys qs = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
				if(qStartReg)
					qs.OnQuestStart -= onQuestStart;
				if(qClaimAndCancelReg)
				{
					qs.OnQuestClaimed -= onQuestClaimed;
					qs.OnQuestCancel -= onQuestCancel;
				}
                setState(qs);
                if (OnShieldTimeChanged != null)
                    OnShieldTimeChanged(bigMapNodeInfo.shieldCompleteTime);
                // A delivered telegram's slot is cleared so finalize and setupTimerFor do not try
                // to delete it again.
                telegramHandler[0] = null;
                break;
            case MessageType.Msg_BMNodeRepairFinish:
                QuestSys qs1 = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
                if(qStartReg)
					qs1.OnQuestStart -= onQuestStart;
				if(qClaimAndCancelReg)
				{
					qs1.OnQuestClaimed -= onQuestClaimed;
					qs1.OnQuestCancel -= onQuestCancel;
				}
                setState(qs1);
                if (OnRepairTimeChanged != null)
                    OnRepairTimeChanged(bigMapNodeInfo.repairCompleteTime);
				if (OnNodeLifeChanged != null)
					OnNodeLifeChanged(BaseModel<GlobalsModel>.FindByName ("MAX_TOWN_HALL_LIVES", 1).NumberValue);
                telegramHandler[7] = null;
                break;
            case MessageType.Msg_BMNodeFireFinish:
                if (OnFireTimeChanged != null)
                    OnFireTimeChanged(bigMapNodeInfo.fireCompleteTime);
                telegramHandler[1] = null;
                break;
            case MessageType.Msg_BMNodeDeadFinish:
                // When the dead period ends, the graph removes this node's representation or
                // destroys the node.
                Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(getNodeID());
                telegramHandler[2] = null;
                break;
            case MessageType.Msg_BMNodeOnlineFinish:
                if (OnNodeOnlineChanged != null)
                    OnNodeOnlineChanged(bigMapNodeInfo.online);
                telegramHandler[4] = null;
                break;
            case MessageType.Msg_BMNodeUnderAttackFinish:
                if (OnUnderAttackTimeChanged != null)
                    OnUnderAttackTimeChanged(bigMapNodeInfo.underAttack);
                telegramHandler[3] = null;
                break;
            case MessageType.Msg_TransformTo:
                telegramHandler[(byte)TeleGramIndx.TransformTo] = null;
                // extraInfo is the replacement record that setupCompleteTimes attached.
                BigMapNodeInfo other = (BigMapNodeInfo)msg.extraInfo;
                transformTo(other);
                break;
        }
        return true;
    }

    private void transformTo(BigMapNodeInfo other)
    {
        // The update goes through the graph, which finds the node by the replacement record's ID.
        Singleton<BigMap>.Instance.getGraph().updateNodeById(other.ID, other);
    }

    public void updateNode(BigMapNodeInfo newNodeInfo)
    {
        // A different model means a different look. The old representation is removed and a new
        // node is built from the record, and the early return skips all diffing.
        if (bigMapNodeInfo.model != newNodeInfo.model)
        {
            Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(bigMapNodeInfo.ID);
            Singleton<BigMap>.Instance.createAndAddBigMapNode(newNodeInfo);
            return;
        }
        // An ID change is pushed to the graph so later ID lookups find this node.
        if (bigMapNodeInfo.ID != newNodeInfo.ID)
            Singleton<BigMap>.Instance.getGraph().replaceNodeID(bigMapNodeInfo.ID, newNodeInfo.ID);
        // Each field is compared with the stored record before the copy-back at the end. Moving
        // the copy earlier would make every comparison equal and silence every event.
        if (!bigMapNodeInfo.playerName.Equals(newNodeInfo.playerName))
            if (OnNodeNameChanged != null)
                OnNodeNameChanged(newNodeInfo.playerName);
        if (bigMapNodeInfo.model.Level != newNodeInfo.model.Level)
            if (OnNodeLevelChanged != null)
                OnNodeLevelChanged(newNodeInfo.model.Level);

        if (bigMapNodeInfo.shieldCompleteTime != newNodeInfo.shieldCompleteTime)
        {
            var remainingShield = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(newNodeInfo.shieldCompleteTime);
            // A PVE node with a shield still running is rebuilt from scratch rather than updated
            // in place.
            if (bigMapNodeInfo.model.isPVE() && remainingShield > 0)
            {
                Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(bigMapNodeInfo.ID);
                Singleton<BigMap>.Instance.createAndAddBigMapNode(newNodeInfo);
                return;
            }
            // Re-arming cancels any pending shield telegram and schedules the new end time. If
            // that time has already passed, the slot is left null.
            setupTimerFor(TeleGramIndx.ShieldCt, newNodeInfo.shieldCompleteTime, MessageType.Msg_BMNodeShieldFinish);
            if (OnShieldTimeChanged != null)
                OnShieldTimeChanged(newNodeInfo.shieldCompleteTime);
        }
        if (bigMapNodeInfo.fireCompleteTime != newNodeInfo.fireCompleteTime)
        {
            setupTimerFor(TeleGramIndx.FireCt, newNodeInfo.fireCompleteTime, MessageType.Msg_BMNodeFireFinish);
            if (OnFireTimeChanged != null)
                OnFireTimeChanged(newNodeInfo.fireCompleteTime);
        }
        // Only the event is raised for a dead-time change; no dead timer is scheduled here.
        if (bigMapNodeInfo.deadCompleteTime != newNodeInfo.deadCompleteTime)
            if (OnDeadTimeChanged != null)
                OnDeadTimeChanged(newNodeInfo.deadCompleteTime);
        if (bigMapNodeInfo.online != newNodeInfo.online)
        {
            setupTimerFor(TeleGramIndx.OnlineCt, newNodeInfo.online, MessageType.Msg_BMNodeOnlineFinish);
            if (OnNodeOnlineChanged != null)
                OnNodeOnlineChanged(newNodeInfo.online);
        }
        if (bigMapNodeInfo.underAttack != newNodeInfo.underAttack)
        {
            setupTimerFor(TeleGramIndx.UnderAttack, newNodeInfo.underAttack, MessageType.Msg_BMNodeUnderAttackFinish);
            if (OnUnderAttackTimeChanged != null)
                OnUnderAttackTimeChanged(newNodeInfo.underAttack);
        }
        if (bigMapNodeInfo.crowns != newNodeInfo.crowns)
            if (OnNodeCrownsChanged != null)
                OnNodeCrownsChanged(newNodeInfo.crowns);
        if (bigMapNodeInfo.capturedId != newNodeInfo.capturedId)
            if (OnNodeCapturedChanged != null)
                OnNodeCapturedChanged(newNodeInfo.capturedId);
        // Any change among the six clan fields raises a single event with the whole new record.
        if (bigMapNodeInfo.clanId != newNodeInfo.clanId ||
            bigMapNodeInfo.clanTag != newNodeInfo.clanTag ||
            bigMapNodeInfo.clanHonor != newNodeInfo.clanHonor ||
            bigMapNodeInfo.clanBannerColor != newNodeInfo.clanBannerColor ||
            bigMapNodeInfo.clanIcon != newNodeInfo.clanIcon ||
            bigMapNodeInfo.clanIconColor != newNodeInfo.clanIconColor
            )
            if (OnClanInfoChanged != null)
                OnClanInfoChanged(newNodeInfo);

		if (bigMapNodeInfo.stars != newNodeInfo.stars)
			if (OnNodeStarsChanged != null)
				OnNodeStarsChanged(newNodeInfo.stars);

		if (bigMapNodeInfo.lifes != newNodeInfo.lifes)
			if (OnNodeLifeChanged != null)
				OnNodeLifeChanged(newNodeInfo.lifes);

		if (bigMapNodeInfo.repairCompleteTime != newNodeInfo.repairCompleteTime) {
			setupTimerFor (TeleGramIndx.RepairCt, newNodeInfo.repairCompleteTime, MessageType.Msg_BMNodeRepairFinish);
			if (OnRepairTimeChanged != null)
				OnRepairTimeChanged (newNodeInfo.repairCompleteTime);
		}

        // The copy-back runs only after every comparison. It updates the existing record object in
        // place, so holders of getBigMapNodeInfo see the new values.
        bigMapNodeInfo.ID = newNodeInfo.ID;
        bigMapNodeInfo.cell = newNodeInfo.cell;
        bigMapNodeInfo.playerName = newNodeInfo.playerName;
        bigMapNodeInfo.area = newNodeInfo.area;
        bigMapNodeInfo.shieldCompleteTime = newNodeInfo.shieldCompleteTime;
        bigMapNodeInfo.deadCompleteTime = newNodeInfo.deadCompleteTime;
        bigMapNodeInfo.fireCompleteTime = newNodeInfo.fireCompleteTime;
        bigMapNodeInfo.online = newNodeInfo.online;
        bigMapNodeInfo.underAttack = newNodeInfo.underAttack;
        bigMapNodeInfo.crowns = newNodeInfo.crowns;
        bigMapNodeInfo.model = newNodeInfo.model;
        bigMapNodeInfo.capturedId = newNodeInfo.capturedId;
        bigMapNodeInfo.capturedName = newNodeInfo.capturedName;
        bigMapNodeInfo.freeCt = newNodeInfo.freeCt;
        bigMapNodeInfo.clanId = newNodeInfo.clanId;
        bigMapNodeInfo.clanTag = newNodeInfo.clanTag;
        bigMapNodeInfo.clanHonor = newNodeInfo.clanHonor;
        bigMapNodeInfo.clanBannerColor = newNodeInfo.clanBannerColor;
        bigMapNodeInfo.clanIcon = newNodeInfo.clanIcon;
        bigMapNodeInfo.clanIconColor = newNodeInfo.clanIconColor;
        bigMapNodeInfo.lifes = newNodeInfo.lifes;
        bigMapNodeInfo.stars = newNodeInfo.stars;
        bigMapNodeInfo.repairCompleteTime = newNodeInfo.repairCompleteTime;
    }

    /// <summary>
    /// Needs the array built by setupCompleteTimes. For example, ct 30 seconds ahead gives
    /// remaining 30, so a msgType telegram from this entity to itself is due in 30 seconds and the
    /// handle is stored. A past ct returns false and leaves the slot null.
    /// </summary>
    private bool setupTimerFor(TeleGramIndx indx, double ct, MessageType msgType, object extraInfo = null)
    {
        int idx = (byte)indx;
        Telegram waiting = null;
        if (telegramHandler[idx] != null)
        {
            // A timer that ended while its node was out of the registry (a battle's load clears it) has no message left.
            if (Singleton<MessageDispatcher>.Instance.FindMsg(telegramHandler[idx], ref waiting))
                Singleton<MessageDispatcher>.Instance.DeleteMsg(telegramHandler[idx]);
            // The slot is cleared even when no message was found, so a stale handle never remains.
            telegramHandler[idx] = null;
        }
        var remaining = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(ct);
        if (remaining > 0)
        {
            telegramHandler[idx] = Singleton<MessageDispatcher>.Instance.DispatchMsg(remaining, getID(), getID(), msgType, extraInfo);
            return true;
        }
        return false;
    }

    private void onTimeChanged(double remaining)
    {
        if (OnNodeTimeChanged != null)
            OnNodeTimeChanged(remaining);
    }

}
