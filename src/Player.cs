/*
 * Bundles one player's game subsystems behind a single object and keeps the player's JSON-backed
 * profile. The constructor stores every injected subsystem and creates a fresh Leagues. For the
 * main player only, it also creates a trigger system and a teleport that hold a reference back to
 * this Player. Getters hand out the stored instances, a few setters swap them later, and dispose
 * releases a subset of them. PlayerInfo reads and writes short keys of a JSON node and raises
 * events when level, shield time or map cell change; a level change also goes out as a client
 * command, to analytics, to achievements and to local saves.
 */
using System;
using GarnoVik.Replay;
using UnityEngine;

public class Player
{

  /// <summary>
  /// Shared with PlayerInfo, whose OnPlayerLevelChanged event uses this delegate type.
  /// </summary>
  public delegate void PlayerLevelUp(int level);

  /// <summary>
  /// Raised by levelUp with the new level, after setPlayerLevel has stored it and raised
  /// PlayerInfo's own level event; dispose clears all handlers.
  /// </summary>
  public event PlayerLevelUp OnPlayerLevelUp;
  
  /// <summary>
  /// Set once in the constructor; it decides whether triggerSys and teleport are created.
  /// </summary>
  private bool mainP;
  /// <summary>
  /// Can be replaced through setPlayerInfo; handlers attached to the previous PlayerInfo's events
  /// stay on that old object.
  /// </summary>
  private PlayerInfo playerInfo;	

  private ClanSys clanSys;
  private AttackSys attackSys;
  private ScoutSys scoutSys;
  private SupportSys supportSys;
  private ManaSys manaSys;
  private DailyQuestSys dailyQuestSys;

  private ChapterPerArea chPerArea;
  private ItemInventory itemInventory;
  private SpellEquipped spellEquipped;
  private ResearchInfo reserachInfo;
  private ResourceManager resourceManager;
  private MoveBaseSys moveBaseSys;
  private GarnoVik.Replay.ReplaySys replaySys;
  private CaravanManager caravanM;
  private CaptureManager captureManager;

  private Honor honor;

  private Leagues leagues;

  /// <summary>
  /// Null unless this is the main player, so getTriggerSys and getTeleport return null for other
  /// players.
  /// </summary>
  private GarnoVikTriggerSys triggerSys;
  private Teleport teleport;
  private AchievementSys achievementSys;

  public Player(bool isMainP, PlayerInfo playerInfo, AttackSys attackSys, ScoutSys scoutSys, SupportSys supportSys, MoveBaseSys moveBaseSys, ManaSys manaSys,  DailyQuestSys questSys, ChapterPerArea chPerArea, ItemInventory itemInventory, SpellEquipped spellEquipped, ResearchInfo reserachInfo, ResourceManager resourceManager, ReplaySys replaySys, CaravanManager caravanM, CaptureManager captureMan, Honor honor, ClanSys clanSys, AchievementSys achievementSys)
  {
    this.mainP = isMainP;
    this.playerInfo = playerInfo;	

    this.attackSys = attackSys;
    this.scoutSys = scoutSys;
    this.supportSys = supportSys;
    this.manaSys = manaSys;
    this.dailyQuestSys = questSys;

    this.chPerArea = chPerArea;
    this.itemInventory = itemInventory;
    this.spellEquipped = spellEquipped;
    this.reserachInfo = reserachInfo;
    this.resourceManager = resourceManager;
    this.moveBaseSys = moveBaseSys;
    this.replaySys = replaySys;
    this.caravanM = caravanM;
    this.captureManager = captureMan;

    this.honor = honor;

    // Created here rather than injected, so each Player starts with its own Leagues object.
    this.leagues = new Leagues();
    this.clanSys = clanSys;
    this.achievementSys = achievementSys;
    // Only the main player gets a trigger system and teleport; both receive this Player, whose
    // other fields are already assigned at this point.
    if (isMainP)
    {
      this.triggerSys = new GarnoVikTriggerSys(this);
      this.teleport = new Teleport(this);
    }
   

  }

  public bool isMainPlayer()
  {
    return mainP;
  }

  public GarnoVikTriggerSys getTriggerSys()
  {
    return triggerSys;
  }

  public ItemInventory getItemInventory()
  {
    return itemInventory;
  }

  public SpellEquipped getSpellEquipped()
  {
    return spellEquipped;
  }

  public ResearchInfo getReserachInfo()
  {
    return reserachInfo;
  }

  public ResourceManager getResourceM()
  {
    return resourceManager;
  }

  public CaravanManager getCaravanM()
  {
    return caravanM;
  }

  public CaptureManager getCaptureMan()
  {
    return captureManager;
  }
  
  public PlayerInfo getPlayerInfo()
  {
    return playerInfo;
  }
  
  public AttackSys getAttackSys()
  {
    return attackSys;
  }

  /// <summary>
  /// Picks the unit system by movable-unit TID, always from the main player held by DataPersistent
  /// rather than from this instance. Example: TID_BIG_MAP_MOVABLE_UNIT_SCOUT returns the main
  /// player's ScoutSys. Any other TID throws UnityException.
  /// </summary>
  public UnitsSys getUnitSys(TID moveTID)
  {

    UnitsSys sys = null;

    switch (moveTID)
    {
      case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
        sys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
        break;

      case TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT:
        sys = Singleton<DataPersistent>.Instance.getMainPlayer().getScoutSys();
        break;

      case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
        sys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
        break;

      case TID.TID_BIG_MAP_MOVABLE_BASE:
        sys = Singleton<DataPersistent>.Instance.getMainPlayer().getBigMapMoveBaseSys();
        break;

      default:
        throw new UnityException("UnitSys for move TID: " + moveTID + "not instantiated!");
    }

    return sys;
  }

  public ScoutSys getScoutSys()
  {
    return scoutSys;
  }

  public SupportSys getSupportSys()
  {
    return supportSys;
  }

  public MoveBaseSys getBigMapMoveBaseSys()
  {
    return moveBaseSys;
  }
  
  public ManaSys getAvaliableManaSys()
  {
    return manaSys;
  }
  
  public DailyQuestSys getDailyQuestSys()
  {
    return dailyQuestSys;
  }

  public ChapterPerArea getChapterPerArea()
  {
    return chPerArea;
  }

  public GarnoVik.Replay.ReplaySys getReplaySys()
  {
    return replaySys;
  }

  public Honor getHonor()
  {
    return honor;
  }

  public ClanSys getClanSys()
  {
    return clanSys;
  }

  public AchievementSys getAchievementSys()
  {
    return achievementSys;
  }

  /// <summary>
  /// Exact string comparison of the stored player ID with the given node ID.
  /// </summary>
  public bool isPlayerNode(string nodeIDOther)
  {
    return this.playerInfo.getPlayerID() == nodeIDOther;
  }

  /// <summary>
  /// Goes through PlayerInfo.setPlayerLevel, so the node update, analytics, achievements, save and
  /// OnPlayerLevelChanged all happen before OnPlayerLevelUp fires and the effect plays. Example: at
  /// level 4 this calls setPlayerLevel(5), and handlers then receive 5.
  /// </summary>
  public void levelUp()
  {
    this.playerInfo.setPlayerLevel(this.playerInfo.getPlayerLevel()+1);
    if (OnPlayerLevelUp != null)
      OnPlayerLevelUp(this.playerInfo.getPlayerLevel());

    Singleton<BattleMap>.Instance.addEffectAndPlay("EXP Level Up",0,0,0,0,0);
  }

  public void setPlayerInfo(PlayerInfo pInfo)
  {
    this.playerInfo = pInfo;
  }

  /// <summary>
  /// Swaps the stored AttackSys without disposing the old one, so dispose only reaches whatever is
  /// stored at that time; the setters below behave the same way.
  /// </summary>
  public void setAvaliableUnitsForAttackSys(AttackSys pInfo)
  {
    this.attackSys = pInfo;
  }

  public void setAvaliableUnitsForScoutSys(ScoutSys pInfo)
  {
    this.scoutSys = pInfo;
  }

  public void setAvaliableManaForAttackSys(ManaSys pInfo)
  {
    this.manaSys = pInfo;
  }

  public void setItemInventory(ItemInventory pInfo)
  {
    this.itemInventory = pInfo;
  }

  public void setSpellEquipped(SpellEquipped pInfo)
  {
    this.spellEquipped = pInfo;
  }

  public void setResearchInfo(ResearchInfo pInfo)
  {
    this.reserachInfo = pInfo;
  }

  public void setResourceManager(ResourceManager pInfo)
  {
    this.resourceManager = pInfo;
  }

  public Leagues getLeagues()
  {
    return this.leagues;
  }

  public Teleport getTeleport()
  {
    return teleport;
  }

  /// <summary>
  /// Each subsystem is null-checked because injected references may be null and non-main players
  /// have no trigger system. Only the inventory, daily quest, resource, attack, chapter-per-area,
  /// clan and trigger systems are disposed. The caravan manager gets onGameClose instead, and the
  /// remaining subsystems are left untouched.
  /// </summary>
  public void dispose()
  {
    // Dropping every handler means this Player no longer holds references to its subscribers.
    OnPlayerLevelUp = null;
    if (itemInventory != null)
    {
      itemInventory.dispose();
    }
    if (dailyQuestSys != null)
    {
      dailyQuestSys.dispose();
    }
    if (resourceManager != null)
    {
      resourceManager.dispose();
    }
    if (caravanM != null)
    {
      caravanM.onGameClose();
    }
    if (attackSys != null)
    {
      attackSys.dispose();
    }
    if (chPerArea != null)
    {
      chPerArea.dispose();
    }
    if (clanSys != null)
    {
      clanSys.dispose();
    }
    if (triggerSys != null)
    {
      triggerSys.dispose();
    }
  }

  /// <summary>
  /// Wraps a SimpleJSON node and maps short keys: pid player ID, pn name, xp, l level, t type, m.x
  /// and m.y map cell, h honor, sct shield time, ua under-attack time, cr crowns. Getters parse on
  /// every call. Writes change the node in place, so anyone holding the node from getData sees
  /// them.
  /// </summary>
  public class PlayerInfo
  {
    public delegate void TimeChanged(double cTime);
    public delegate void PlayerCellChanged(Point cell);

    /// <summary>
    /// Raised last in setPlayerLevel, after the node, client command, analytics and save have been
    /// handled.
    /// </summary>
    public event PlayerLevelUp OnPlayerLevelChanged;
    public event TimeChanged OnShieldTimeChanged;
    public event PlayerCellChanged OnPlayerCellChanged;

    private SimpleJSON.JSONNode data;

    public PlayerInfo(SimpleJSON.JSONNode data)
    {
      this.data = data;
    }
    public string getPlayerID()
    {
      return data["pid"].Value;
    }
    public string getPlayerName()
    {
      return data["pn"].Value;
    }
    public int getPlayerXP()
    {
      return data["xp"].AsInt;
    }
    public int getPlayerLevel()
    {
      return data["l"].AsInt;
    }
    public TID getType()
    {
      return (TID)data["t"].AsInt;
    }
    /// <summary>
    /// Returns a new Point on each call, so changing it does not update the node; use setMapCell
    /// for that.
    /// </summary>
    public Point getMapCell()
    {
      return new Point(data["m"]["x"].AsInt, data["m"]["y"].AsInt);
    }
    public int getHonor()
    {
      return data["h"].AsInt;
    }
    /// <summary>
    /// Coordinates are stored as strings and read back with AsInt. The event fires after both are
    /// written, so handlers that call getMapCell see the new cell.
    /// </summary>
    public void setMapCell(Point mapCell)
    {
      data["m"]["x"] = mapCell.x.ToString();
      data["m"]["y"] = mapCell.y.ToString();
      if (OnPlayerCellChanged != null)
      {
        OnPlayerCellChanged(mapCell);
      }
    }
    

    /// <summary>
    /// Converts the big-map cell to sector-grid coordinates, then flattens that to a single index
    /// in the sector grid.
    /// </summary>
    public int getMapCellID()
    {
      Point cell = getMapCell();
      Point sectorCell = GridExtensions.gridSpaceToGridSpace(cell, Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE);
      int gridIndex = GridExtensions.cellToIndx(sectorCell, Constants.BIG_MAP_SECTOR_GRID_SPACE);
      return gridIndex;
    }

    public double getShieldCT()
    {
      return data["sct"].AsDouble;
    }

    /// <summary>
    /// ua holds a time value; the player counts as under attack until GlobalTimePlanner reports
    /// that time as complete.
    /// </summary>
    public bool isUnderAttack()
    {
      return !SingletonEntity<GlobalTimePlanner>.Instance.isComplete(data["ua"].AsDouble);
    }

    public int getCrowns()
    {
      return data["cr"].AsInt;
    }

    /// <summary>
    /// Returns the live node, not a copy; edits made through it raise none of the change events.
    /// </summary>
    public SimpleJSON.JSONNode getData()
    {
      return data;
    }
    
    public void setPlayerID(int pid)
    {
      data["pid"].AsInt = pid;
    }
    public void setPlayerName(string pn)
    {
      data["pn"].Value = pn;
    }
    public void setPlayerXP(int pxp)
    {
      data["xp"].AsInt = pxp;
    }
    /// <summary>
    /// Stores the level, then tries to announce it with a NodeUpdate command, then reports every
    /// level gained since the last locally saved level, saves the new level and finally raises
    /// OnPlayerLevelChanged.
    /// </summary>
    public void setPlayerLevel(int level)
    {
      data["l"].AsInt = level;

      // Any failure while building or sending the command is swallowed, so the reporting, save and
      // event below still run.
      try
      {
        // Uses the main player's ID and cell even when this PlayerInfo belongs to another player.
        Point mainP = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell();
        SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}").AsObject;
        node["i"] = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
        node["m"]["x"] = mainP.x.ToString();
        node["m"]["y"] = mainP.y.ToString();
        node["n"]["l"] = level.ToString();
        GarnoVik.Game.Client.emitCmd(GarnoVik.Game.CMD.NodeUpdate, node.ToString());
      }
      catch (Exception)
      {

      }

      // Local record of the last level seen, defaulting to 1 when nothing is saved.
      int currL = int.Parse(SaveSys.getString("CURRENT_LEVEL", "1", SaveSys.Mode.Local));

      // Example: saved 3 and new level 6 runs i = 3, 4, 5 and reports levels 4, 5 and 6. When the
      // new level is not higher, nothing is reported, but the lower value is still saved below.
      if (currL < level)
      {
        for (int i = currL; i < level; i++)
        {
          CustomEventsSystem.sendEvent_player_reach_level(i + 1);
          // The analytics event goes out for every gained level; the Google achievement goes out
          // only when the SDK manager exists and sign-in succeeded.
          if (Singleton<GoogleSDKManager>.Instance != null && Singleton<GoogleSDKManager>.Instance.isSignInSuccessful())
          {
            Singleton<GoogleSDKManager>.Instance.getAchievementMan().reachLevel(i + 1);
          }
        }
      }
      // The level is read in Local mode but written in LocalGoogleCloud mode.
      SaveSys.setString("CURRENT_LEVEL", level.ToString(), SaveSys.Mode.LocalGoogleCloud);

      if (OnPlayerLevelChanged != null)
      {
        OnPlayerLevelChanged(level);
      }
    }
    public void setShieldCT(double sh)
    {
      data["sct"].AsDouble = sh;
      if(OnShieldTimeChanged != null)
      {
        OnShieldTimeChanged(sh);
      }
    }
    /// <summary>
    /// Stored as a string; getCrowns reads it back with AsInt.
    /// </summary>
    public void setCrowns(int crowns)
    {
      data["cr"] = crowns.ToString();
    }
    
    /// <summary>
    /// Stored as the enum's integer text, so getType can cast AsInt back to TID.
    /// </summary>
    public void setPlayerTID(TID tid)
    {
      data["t"] = tid.ToStringAsInt();
    }

    
  }
}
