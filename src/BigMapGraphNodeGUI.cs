/*
 * Keeps a big-map node's overlays in step with its BigMapGraphNode: name, level, league, tile,
 * ring, quest badge, shield and fire, online or under-attack icon, honour decorations and clan
 * flag. init subscribes handlers to the node's change events once, with a reduced set for quest
 * nodes. It then calls every refresh handler with current node info, so the view matches state
 * before any event fires. Selection starts or stops animations on the main sprite and enabled
 * decorations, tracked through oldSel. setupHonor skips work while the honour band is unchanged,
 * tracked through lastHonorModel.
 */
using System.Collections.Generic;
using System.Text;
using Cocos2D;
using GarnoVik;
using TMPro;
using UnityEngine;

public class BigMapGraphNodeGUI : MonoBehaviour {
	/// <summary>
	/// Resting local Y of the three honour decoration sprites, restored when their selection
	/// animation is removed; the main sprite instead returns to startLocalPosY.
	/// </summary>
	const float HonorTHDecMiddleSpriteLocalY = 0.21f;
	const float HonorTHDecBackSpriteLocalY = 0.88f;
	const float HonorTHDecTopSpriteLocalY = 0.8f;
	const float HonorTHDecDefaultScale = 1;
	/// <summary>
	/// Source of every value and event this view uses; it must be assigned before init, which
	/// dereferences it immediately.
	/// </summary>
	public BigMapGraphNode node;
	/// <summary>
	/// Selection state last applied, so animations are started or stopped only on a real change;
	/// init resets it to false.
	/// </summary>
	bool oldSel;
	/// <summary>
	/// Guards subscription so calling init again refreshes the view without attaching the handlers
	/// a second time.
	/// </summary>
	bool registered;
	/// <summary>
	/// Local Y of spriteR before any selection animation moves it; deselection puts the sprite back
	/// here.
	/// </summary>
	float startLocalPosY;
	/// <summary>
	/// Honour band last applied by setupHonor, compared by reference to skip rebuilding the same
	/// band.
	/// </summary>
	HonorModel lastHonorModel;


	public SpriteRenderer spriteR;

	public SpriteRenderer levelSpriteR;

	public TextMeshPro levelText;

	public TextMeshPro nameText;

	public SpriteRenderer leagueSpriteR;

	public TextMeshPro tileText;

	public SpriteRenderer ringSprite;

	public SpriteRenderer questBadge;

	public Transform shieldT;

	public Transform fireT;

	public SpriteRenderer onlineUnderAttackSprite;

	public SpriteRenderer honorTHDecMiddleSprite;

	public SpriteRenderer honorTHDecBackSprite;

	public SpriteRenderer honorTHDecTopSprite;

	public TextMeshPro honorTitleText;

	public SpriteRenderer clanFlagBgSprite;

	public SpriteRenderer clanFlagBannerSprite;

	public SpriteRenderer clanFlagIconSprite;

	public TextMeshPro clanTagText;

	/// <summary>
	/// Star slots in order: slot i shows a full star when stars is at least i + 1.
	/// </summary>
	public SpriteRenderer[] starsSprites;

	/// <summary>
	/// Subscription happens once, but the refresh calls below run on every init.
	/// </summary>
	public void init() {
		lastHonorModel = null;
		oldSel = false;
		if (!registered) {
			// Quest nodes only react to selection and time changes; every other node listens to
			// the full set of events.
			if (node.getBigMapNodeInfo().model.isQuestGuy()) {
				node.OnNodeSelectedChanged += onSelectedChangedHandler;
				node.OnNodeTimeChanged += onTimeChanged;
			} else {
				node.OnNodeNameChanged += onNameChangedHandler;
				node.OnNodeTileChanged += onTileChangedHandler;
				node.OnNodeLevelChanged += onLevelChangedHandler;
				node.OnNodeSelectedChanged += onSelectedChangedHandler;
				node.OnNodeOnlineChanged += onNodeOnlineChanged;
				node.OnShieldTimeChanged += onShieldTimeChanged;
				node.OnDeadTimeChanged += onDeadTimeChanged;
				node.OnFireTimeChanged += onFireTimeChanged;
				node.OnUnderAttackTimeChanged += onUnderAttackTimeChanged;
				node.OnNodeCapturedChanged += onNodeCapturedChanged;
				node.OnNodeTargetedByTargetSys += onNodeTargetedByTargetSys;
				node.OnNodeCrownsChanged += onNodeCrownsChanged;
				node.OnClanInfoChanged += onClanInfoChanged;
				node.OnNodeLifeChanged += onNodeLifeChanged;
				node.OnRepairTimeChanged += onRepairTimeChanged;
			}
			// Captured before any selection animation can move the sprite, since removeActionFrom
			// restores this exact value.
			startLocalPosY = spriteR.transform.localPosition.y;
			registered = true;
		}

		// Feeds current values through the same handlers the events use, so a freshly initialised
		// view needs no event to be correct.
		BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
		onNameChangedHandler(nodeInfo.playerName);
		onLevelChangedHandler(nodeInfo.model.Level);
		onNodeOnlineChanged(nodeInfo.online);
		onNodeTargetedByTargetSys(node.isQuestBadgeTarget());
		onTileChangedHandler(nodeInfo.cell);
		onShieldTimeChanged(nodeInfo.shieldCompleteTime);
		onDeadTimeChanged(nodeInfo.deadCompleteTime);
		onFireTimeChanged(nodeInfo.fireCompleteTime);
		onUnderAttackTimeChanged(nodeInfo.underAttack);
		onRingChangedHandler();
		onNodeCrownsChanged(nodeInfo.crowns);
		// onNodeLifeChanged below resets lastHonorModel and reruns setupHonor for non-PVE,
		// non-flag, non-move-base nodes, so honour ends up applied with the life-based visibility.
		setupHonor(nodeInfo.lifes);
		onClanInfoChanged(node.getBigMapNodeInfo());
		onNodeLifeChanged(node.getBigMapNodeInfo().lifes);
		onRepairTimeChanged(nodeInfo.repairCompleteTime);
		onSelectedChangedHandler(node.isSelected()); //this should be last on the init() call to avoid flickering.
	}

	/// <summary>
	/// A captured node shows the captor's name in brackets instead of its own: capturedName "Foo"
	/// becomes "(Foo)". Visibility is settled in onColorNameChangedHandler and
	/// onSelectedChangedHandler.
	/// </summary>
	void onNameChangedHandler(string newName) {
		string str = newName;
		bool isCaptured = !string.IsNullOrEmpty(node.getBigMapNodeInfo().capturedId);
		if (isCaptured) {
			str = "(" + node.getBigMapNodeInfo().capturedName + ")";
		}
		bool visible = node.getBigMapNodeInfo().model.ShowName || isCaptured;
		Transform nameTextT = nameText.transform;
		nameText.text = str;
		//tweak to align the name and force a new position
		nameText.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = false;
		nameText.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = true;
		// Colour and visibility are recomputed after every text change.
		onColorNameChangedHandler();
	}

	/// <summary>
	/// The main player's name uses the main-player title colour and is visible. Other ShowName
	/// nodes that are PVE, quest or PVP use the guild colour when the clan is the player's,
	/// otherwise the name colour. Remaining ShowName nodes are white. Nodes without ShowName stay
	/// white and show only when captured.
	/// </summary>
	void onColorNameChangedHandler() {
		Color color = Color.white;
		BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
		Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
		bool isMainPlayer = nodeInfo.ID == p.getPlayerInfo().getPlayerID();
		bool isCaptured = !string.IsNullOrEmpty(node.getBigMapNodeInfo().capturedId);
		bool visible = isMainPlayer || !string.IsNullOrEmpty(nodeInfo.capturedId);
		if (isMainPlayer) {
			color = BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_MAIN_PLAYER_TITLE_COLOR.ToString()).getColor();
		} else if (nodeInfo.model.ShowName) {
			visible = nodeInfo.model.ShowName;
			if (nodeInfo.model.isPVE() || nodeInfo.model.isQuestGuy() || nodeInfo.model.isPVP()) {
				TID tid = p.getClanSys().belongsToMyClan(nodeInfo.clanId) ? TID.TID_PVE_PLAYER_GUILD_COLOR : TID.TID_PVE_PLAYER_NAME_COLOR;
				color = BaseModel<BigMapNodeLevelColorModel>.FindByName(tid.ToString()).getColor();
			} else {
				color = Color.white;
			}
		}
		Transform nameText_T = nameText.transform;
		// This recursive toggle and the renderer toggle in onSelectedChangedHandler both act on
		// the name, so what shows depends on both.
		SwapVisibilityHelper.setVisibleRecursive(nameText_T, visible);
		nameText.color = color;
	}

	void onLevelChangedHandler(int level) {
		//assume the model cannot be changed.
		bool visible = node.getBigMapNodeInfo().model.ShowLevel;
		Transform levelText_T = levelText.transform;
		// The text, its renderer and the level badge share one ShowLevel flag. When hidden, the
		// old text and colour are left in place.
		levelText.enabled = levelSpriteR.enabled = levelText.renderer.enabled = visible;
		if (visible) {
			levelText.text = level.ToString();
			// The colour depends on the player's level as well, so it is recomputed on each
			// change.
			onLevelColorChangedHandler();
		}
	}

	/// <summary>
	/// Move-base, flag and PVE nodes get a transparent, disabled league icon. Every other node
	/// looks up the league for its crown count and shows that league's sprite from the Big_Map
	/// atlas.
	/// </summary>
	void onNodeCrownsChanged(int crowns) {
		TID tid = node.getBigMapNodeInfo().model.TID;
		if (tid == TID.TID_BIG_MAP_NODE_MOVE_BASE || tid == TID.TID_BIG_MAP_NODE_FLAG || node.getBigMapNodeInfo().model.isPVE()) {
			leagueSpriteR.color = new Color(1, 1, 1, 0);
			leagueSpriteR.enabled = false;
		} else {
			LeaguesModel leaguesM = LeaguesModel.getByCrowns(crowns);
			leagueSpriteR.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(leaguesM.ExportName, "FullAtlas/Big_Map");
			leagueSpriteR.color = new Color(1, 1, 1, 1);
			leagueSpriteR.enabled = true;
		}
	}

	/// <summary>
	/// For other players the colour comes from node level minus player level. For example, node
	/// level 12 and player level 10 pass 2 to getLevelBadgeColor. The level is read from the model,
	/// and the colour stays white when ShowLevel is off.
	/// </summary>
	void onLevelColorChangedHandler() {
		Color color = Color.white;
		BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
		bool isMainPlayer = nodeInfo.ID == Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		if (isMainPlayer) {
			color = BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_MAIN_PLAYER_LEVEL_COLOR.ToString()).getColor();
		} else {
			int nodelvl = nodeInfo.model.Level;
			int playerlvl = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel();
			int result = nodelvl - playerlvl;
			if (nodeInfo.model.ShowLevel) {
				color = BigMapNodeLevelColorModel.getLevelBadgeColor(result);
			}
		}
		levelText.color = color;
	}

	/// <summary>
	/// The name shows when a non-quest node is selected, and always for PVP and captured nodes. The
	/// tile shows only on a selected non-quest node. The content size fitter follows the name's
	/// visibility.
	/// </summary>
	void onSelectedChangedHandler(bool selected) {
		bool isCaptured = !string.IsNullOrEmpty(node.getBigMapNodeInfo().capturedId);
		bool visible = selected && !node.getBigMapNodeInfo().model.isQuestGuy();
		visible = visible || node.getBigMapNodeInfo().model.isPVP() || isCaptured;
		bool showTile = selected && !node.getBigMapNodeInfo().model.isQuestGuy(); //tile not shown in quest nodes.

		tileText.renderer.enabled = tileText.enabled = showTile;
		nameText.renderer.enabled = nameText.enabled = visible;
		nameText.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = visible;
		// Runs before the early return, so the status icon refreshes even when the selection did
		// not change.
		setupOnlineOrUnderAttack(node.getBigMapNodeInfo().underAttack, node.getBigMapNodeInfo().online); //just in case is being dealt with
		// Everything below runs only on a change, so repeated notifications do not stack actions
		// on the same sprites.
		if (oldSel == selected) {
			return;
		}
		if (selected) {
			// The main sprite gets a bob, a scale pulse and a repeating light-dark tint; each
			// enabled decoration gets copies rather than the same action objects.
			CCSequence seq = ActionAnimLibrary.selectUpDownAction();
			CCRepeatForever seqBlackWhite = ActionAnimLibrary.selectLightDarkAction();
			CCSequence seqScale = ActionAnimLibrary.selectScaleUpDownAction();
			addActionTo(spriteR, seq, seqScale, seqBlackWhite);
			if (!node.getBigMapNodeInfo().model.isQuestGuy()) {
				if (honorTHDecMiddleSprite.enabled) {
					addActionTo(honorTHDecMiddleSprite, seq.Copy(), seqScale.Copy(), seqBlackWhite.Copy());
				}
				if (honorTHDecBackSprite.enabled) {
					addActionTo(honorTHDecBackSprite, seq.Copy(), seqScale.Copy(), seqBlackWhite.Copy());
				}
				if (honorTHDecTopSprite.enabled) {
					addActionTo(honorTHDecTopSprite, seq.Copy(), seqScale.Copy(), seqBlackWhite.Copy());
				}
			}
		} else if (oldSel) {
			removeActionFrom(spriteR, startLocalPosY);
			if (!node.getBigMapNodeInfo().model.isQuestGuy()) {
				if (honorTHDecMiddleSprite.enabled) {
					removeActionFrom(honorTHDecMiddleSprite, HonorTHDecMiddleSpriteLocalY);
				}
				if (honorTHDecBackSprite.enabled) {
					removeActionFrom(honorTHDecBackSprite, HonorTHDecBackSpriteLocalY);
				}
				if (honorTHDecTopSprite.enabled) {
					removeActionFrom(honorTHDecTopSprite, HonorTHDecTopSpriteLocalY);
				}
			}
		}
		oldSel = selected;
	}

	/// <summary>
	/// Movement and scale run on the Transform, but the tint runs on the SpriteRenderer, which is
	/// why removeActionFrom clears both targets.
	/// </summary>
	void addActionTo(SpriteRenderer sp, CCAction upDownSeq, CCAction scaleUpDown, CCAction blackWhite) {
		Transform trans = sp.transform;
		Singleton<CCActionManager>.Instance.AddAction(upDownSeq, trans, false);
		Singleton<CCActionManager>.Instance.AddAction(scaleUpDown, trans, false);
		Singleton<CCActionManager>.Instance.AddAction(blackWhite, sp, false);
	}

	/// <summary>
	/// After clearing actions on both targets, resets the tint to white, the XY scale to
	/// defaultScale, and the local Y; X is kept.
	/// </summary>
	void removeActionFrom(SpriteRenderer sp, float localPosy, float defaultScale = 1) {
		Transform trans = sp.transform;
		Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(sp);
		Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(trans);
		sp.color = Color.white;
		CSTransform.setLocalScaleXY(trans, defaultScale);
		Vector2 vp = CSTransform.getLocalPosition(trans);
		vp.y = localPosy;
		CSTransform.setLocalPosition(trans, vp);
	}

	/// <summary>
	/// The ring shows for the main player, a quest-badge target or a captured node. The main player
	/// has its own colour and the others share the PVE ring colour; a hidden ring keeps its old
	/// colour.
	/// </summary>
	void onRingChangedHandler() {
		BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
		bool isMainPlayer = nodeInfo.ID == Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
		bool isQuestNode = node.isQuestBadgeTarget();
		bool isCaptured = !string.IsNullOrEmpty(nodeInfo.capturedId);
		bool visible = isMainPlayer || isQuestNode || isCaptured;

		if (visible) {
			if (isMainPlayer) {
				ringSprite.color = BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_MAIN_PLAYER_RING_COLOR.ToString()).getColor();
			} else {
				ringSprite.color = BaseModel<BigMapNodeLevelColorModel>.FindByName(TID.TID_PVE_PLAYER_RING_COLOR.ToString()).getColor();
			}
		}
		ringSprite.enabled = visible;
	}

	/// <summary>
	/// Formats as "(x,y)", so tile 12,34 gives "(12,34)"; the capacity of 11 is only the starting
	/// size and longer text grows the builder.
	/// </summary>
	void onTileChangedHandler(Point newTile) {
		StringBuilder strB = new StringBuilder(11);
		strB.Append("(").Append(newTile.x.ToString()).Append(",").Append(newTile.y.ToString()).Append(")");
		tileText.text = strB.ToString();
	}

	void onNodeTargetedByTargetSys(bool visible) {
		// The ring's visibility depends on quest-target state, so it is refreshed too.
		onRingChangedHandler();
		Transform questBadget_T = questBadge.transform;
		SwapVisibilityHelper.setVisibleRecursive(questBadget_T, visible);
	}

	/// <summary>
	/// Under attack has priority over online, so an online change is shown together with the
	/// current under-attack time.
	/// </summary>
	void onNodeOnlineChanged(double prop) {
		setupOnlineOrUnderAttack(node.getBigMapNodeInfo().underAttack, prop);
	}

	void onShieldTimeChanged(double prop) {
		// Shield sorts at the cell's base order plus 7 and fire at plus 8, so fire draws above
		// shield on the same tile.
		propChanged(prop, shieldT, TileUtils.calculateLayerSortingOrder(node.getBigMapNodeInfo().cell, 1369) + 7);
	}

	/// <summary>
	/// Applies only to nodes that are not PVE, flag or move-base, and only for a positive repair
	/// time. If the remaining time is negative, the handler applies full lives, which swaps to the
	/// intact sprite and reruns honour.
	/// </summary>
	void onRepairTimeChanged(double prop) {
		if (!node.getBigMapNodeInfo().model.isPVE() && node.getBigMapNodeInfo().model.TID != TID.TID_BIG_MAP_NODE_FLAG && node.getBigMapNodeInfo().model.TID != TID.TID_BIG_MAP_NODE_MOVE_BASE) {
			if (prop > 0) {
				double result = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(prop);
				if (result < 0) {
					onNodeLifeChanged(BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue);
				}
			}
		}
	}

	void onDeadTimeChanged(double prop) {
	}

	void onFireTimeChanged(double prop) {
		propChanged(prop, fireT, TileUtils.calculateLayerSortingOrder(node.getBigMapNodeInfo().cell, 1369) + 8);
	}

	void onNodeCapturedChanged(string capturedId) {
		// A capture changes both the ring and the name text.
		onRingChangedHandler();
		onNameChangedHandler(node.getBigMapNodeInfo().playerName);
	}

	/// <summary>
	/// prop is a completion time. With time remaining, the transform and its children show and take
	/// the given sorting order; otherwise they are hidden and the order is left alone.
	/// </summary>
	void propChanged(double prop, Transform tempT, int sortingOrder) {
		double remaining = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(prop);
		if (remaining > 0) {
			tempT.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
		}
		SwapVisibilityHelper.setVisibleRecursive(tempT, remaining > 0);
	}

	void onUnderAttackTimeChanged(double prop) {
		setupOnlineOrUnderAttack(prop, node.getBigMapNodeInfo().online);
	}

	/// <summary>
	/// Quest nodes never touch the icon. An unfinished under-attack time wins over an unfinished
	/// online time, and the icon hides when both are complete.
	/// </summary>
	void setupOnlineOrUnderAttack(double underAttackCt, double onlineCt) {
		if (node.getBigMapNodeInfo().model.isQuestGuy()) {
			return;
		}
		if (!SingletonEntity<GlobalTimePlanner>.Instance.isComplete(underAttackCt)) {
			onlineUnderAttackSprite.enabled = true;
			onlineUnderAttackSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName("gui_node_underattack_icon", "FullAtlas/Big_Map");
		} else if (!SingletonEntity<GlobalTimePlanner>.Instance.isComplete(onlineCt)) {
			onlineUnderAttackSprite.enabled = true;
			onlineUnderAttackSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName("gui_node_online_icon", "FullAtlas/Big_Map");
		} else {
			onlineUnderAttackSprite.enabled = false;
		}
	}

	/// <summary>
	/// Quest-node countdown: finds the child text named NextAvaliableTime on each call and shows
	/// the remaining time without seconds.
	/// </summary>
	void onTimeChanged(double remaining) {
		transform.Search<TMPro.TextMeshProUGUI>("NextAvaliableTime").text = TimeUtils.getTimeString(remaining, showSeconds: false);
	}

	/// <summary>
	/// The honour band from honorPoints picks the level badge sprite for every node kind; the title
	/// and the decorations are used only on PVP nodes.
	/// </summary>
	void setupHonor(int curLife) {
		BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
		int honorPts = nodeInfo.honorPoints;
		HonorModel hM = HonorModel.getHonorModel(honorPts);
		// Only rebuilds when the honour band changes; init and life changes reset lastHonorModel to
		// null so those calls always apply.
		if (hM == lastHonorModel) {
			return;
		}
		lastHonorModel = hM;
		bool isPVP = nodeInfo.model.isPVP();
		levelSpriteR.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(hM.LevelBadgeExportName, "FullAtlas/Big_Map");
		if (isPVP) {
			int maxHP = BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
			// Honour decorations are hidden on a PVP base that has lost any life, that is when
			// curLife is below MAX_TOWN_HALL_LIVES.
			bool visible = !pvpIsDestroyed(curLife);
			// The title shows only when the band has title text, and it is coloured from the band.
			bool contains = !string.IsNullOrEmpty(hM.TitleText);
			if (contains) {
				honorTitleText.text = TextModel.findByNameAndReplaceLbs(hM.TitleText);
				honorTitleText.color = hM.getColor();
			}
			honorTitleText.enabled = honorTitleText.renderer.enabled = contains;
			// Each decoration shows only if the band names an export and the base has all its
			// lives; the back piece sorts at 4, below middle and top at 6.
			string fileName = "FullAtlas/Big_Map";
			contains = !string.IsNullOrEmpty(hM.THDecMiddleExportName) && visible;
			honorTHDecMiddleSprite.enabled = contains;
			if (contains) {
				honorTHDecMiddleSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(hM.THDecMiddleExportName, fileName);
				honorTHDecMiddleSprite.sortingOrder = 6;
			}
			contains = !string.IsNullOrEmpty(hM.THDecBackExportName) && visible;
			honorTHDecBackSprite.enabled = contains;
			if (contains) {
				honorTHDecBackSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(hM.THDecBackExportName, fileName);
				honorTHDecBackSprite.sortingOrder = 4;
			}
			contains = !string.IsNullOrEmpty(hM.THDecTopExportName) && visible;
			honorTHDecTopSprite.enabled = contains;
			if (contains) {
				honorTHDecTopSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(hM.THDecTopExportName, fileName);
				honorTHDecTopSprite.sortingOrder = 6;
			}
		} else {
			// Non-PVP nodes hide the three decorations and the title text.
			bool visible = false;
			honorTHDecTopSprite.enabled = visible;
			honorTHDecBackSprite.enabled = visible;
			honorTHDecMiddleSprite.enabled = visible;
			honorTitleText.enabled = visible;
		}
	}

	/// <summary>
	/// Any missing life counts: with a maximum of 3 lives, 2 lives returns true.
	/// </summary>
	bool pvpIsDestroyed(int lifes) {
		int maxHP = BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
		return lifes < maxHP;
	}

	/// <summary>
	/// Applies to the same node kinds as onRepairTimeChanged. It picks the destroyed or normal
	/// export, with the atlas file taken from ExportNameBase's sprite info. lastHonorModel is
	/// cleared so setupHonor reruns even within the same band, since decoration visibility depends
	/// on life.
	/// </summary>
	void onNodeLifeChanged(int curLife) {
		if (!node.getBigMapNodeInfo().model.isPVE() && node.getBigMapNodeInfo().model.TID != TID.TID_BIG_MAP_NODE_FLAG && node.getBigMapNodeInfo().model.TID != TID.TID_BIG_MAP_NODE_MOVE_BASE) {
			int maxHP = BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue;
			BigMapNodeInfo nodeInfo = node.getBigMapNodeInfo();
			SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo(nodeInfo.model.ExportNameBase);
			bool isDestroyed = curLife < maxHP;
			spriteR.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(isDestroyed ? nodeInfo.model.DestroyedExportName : nodeInfo.model.ExportName, spriteInfo.fileName);
			lastHonorModel = null;
			setupHonor(curLife);
		}
	}

	void onNodeStarsChanged(int stars) {
		// Stars show only on PVP nodes when stars differs from 255. For example, stars 2 over
		// three slots gives two full stars and one empty one.
		bool visible = stars != 255 && node.getBigMapNodeInfo().model.isPVP();

		Sprite[] starsSpriteAr = null;
		if (visible) {
			SpriteInfo spriteInfo = SpriteCache<GarnoVikSpriteCache>.Instance.spriteInfo("Big_Map");
			starsSpriteAr = new Sprite[2];
			starsSpriteAr[0] = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName("gui_full_star", spriteInfo.fileName);
			starsSpriteAr[1] = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName("gui_empty_star", spriteInfo.fileName);
		}
		for (int i = 0; i < starsSprites.Length; i++) {
			starsSprites[i].enabled = visible;
			if (visible) {
				bool isFull = stars >= i + 1;
				starsSprites[i].sprite = starsSpriteAr[isFull ? 0 : 1];
			}
		}
	}

	/// <summary>
	/// Skipped while reloading or quitting. Otherwise handlers are detached from the
	/// BigMapGraphNode on this same GameObject.
	/// </summary>
	void OnDestroy() {
		if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
			return;
		}
		BigMapGraphNode nodeO = GetComponent<BigMapGraphNode>();
		nodeO.OnNodeNameChanged -= onNameChangedHandler;
		nodeO.OnNodeLevelChanged -= onLevelChangedHandler;
		nodeO.OnNodeTileChanged -= onTileChangedHandler;
		nodeO.OnNodeSelectedChanged -= onSelectedChangedHandler;
		nodeO.OnNodeOnlineChanged -= onNodeOnlineChanged;
		nodeO.OnShieldTimeChanged -= onShieldTimeChanged;
		nodeO.OnRepairTimeChanged -= onRepairTimeChanged;
		nodeO.OnDeadTimeChanged -= onDeadTimeChanged;
		nodeO.OnFireTimeChanged -= onFireTimeChanged;
		nodeO.OnUnderAttackTimeChanged -= onUnderAttackTimeChanged;
		nodeO.OnNodeCapturedChanged -= onNodeCapturedChanged;
		nodeO.OnNodeTargetedByTargetSys -= onNodeTargetedByTargetSys;
		nodeO.OnNodeCrownsChanged -= onNodeCrownsChanged;

		// If destroyed while selected, the running actions on these sprites are removed and the
		// sprites are restored to their resting state.
		if (oldSel) {
			removeActionFrom(spriteR, startLocalPosY);
			oldSel = false;
			lastHonorModel = null;
			if (!nodeO.getBigMapNodeInfo().model.isQuestGuy()) {
				if (honorTHDecMiddleSprite.enabled) {
					removeActionFrom(honorTHDecMiddleSprite, HonorTHDecMiddleSpriteLocalY);
				}
				if (honorTHDecBackSprite.enabled) {
					removeActionFrom(honorTHDecBackSprite, HonorTHDecBackSpriteLocalY);
				}
				if (honorTHDecTopSprite.enabled) {
					removeActionFrom(honorTHDecTopSprite, HonorTHDecTopSpriteLocalY);
				}
			}
		}
	}

	/// <summary>
	/// Flag parts and tag show only when clanId is non-empty, and the background also needs a clan
	/// honour band. Banner and icon come from ClanFlagModel. The tag replaces "&lt;current&gt;" in
	/// TID_TAG_TEXT and is wrapped in a rich-text colour tag.
	/// </summary>
	public void onClanInfoChanged(BigMapNodeInfo info) {
		bool hasClan = !string.IsNullOrEmpty(info.clanId);
		clanTagText.enabled = clanTagText.renderer.enabled = clanFlagIconSprite.enabled = clanFlagBannerSprite.enabled = clanFlagBgSprite.enabled = hasClan;
		if (hasClan) {
			ClanHonorModel honorZ = ClanHonorModel.getHonorModel(info.clanHonor);
			bool hasHonor = honorZ != null;
			clanFlagBgSprite.enabled = hasHonor;
			if (hasHonor) {
				clanFlagBgSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBigMapSprite(honorZ.LevelBadgeExportName);
			}
			clanFlagBannerSprite.color = ClanFlagModel.getColor(info.clanBannerColor);
			clanFlagIconSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBigMapSprite(ClanFlagModel.getByIcon(info.clanIcon).ExportName);
			clanFlagIconSprite.color = ClanFlagModel.getColor(info.clanIconColor);
			KeyValuePair<string,string> toReplace = new KeyValuePair<string,string> ("<current>",info.clanTag);
			clanTagText.text = "<color=#B77AC9FF>" + TextModel.findByNameAndReplaceLbs(TID.TID_TAG_TEXT, toReplace) + "</color>";
		}
	}
}
