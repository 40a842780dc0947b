/*
 * Tests for the battle AI. Each one drives a real attack, frame by frame, against the server
 * fixture. A test enters the attack through the village and the world map, then puts down units,
 * sends telegrams, or adds spells and projectiles. It advances frames through Until, Wait, Run or
 * Hits and checks targets, hit points and states. Everything the game prints goes into a captured
 * log, and any "[Exception]" line in it fails the test. The game's static pools and batch schedule
 * are cleared on both construction and disposal, and Dispose ends the battle and lets the server's
 * output settle before the world is torn down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarnoVik;
using GarnoVik.Game;
using UnityEngine;
using Xunit;

/// <summary>
/// Units, defenses, projectiles, traps and status effects in an attack on the base the server sends, ticked by
/// BattleMap.Update. Units are put down as BattleMap.tryToSpawnUnit does (preSpawnUnitForBattle, spawnUnitInBattle,
/// which starts the battle). The base: town hall (68,72), gold mine (44,72), gold storage (44,96), archer tower
/// (44,48, reach 40), cannon (116,48, reach 36), the defense army (92,72) with 4 footmen, walls (60..76,28), a bomb (56,62),
/// a chicken trap (128,124) and a freeze trap (148,92).
/// </summary>
public class BattleAITests : GameWorld
{
    /// <summary>
    /// Collects what the game prints to the console. Until scans it after every run of frames, and
    /// it is never cleared, so one printed exception fails every later Until in the same test.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Kept so Dispose can give the console back its own writer.
    /// </summary>
    readonly TextWriter stdout = Console.Out;

    public BattleAITests(ServerFixture s) : base(s)
    {
        Console.SetOut(log);
        // Cleared at the start too, so nothing a previous world left in the statics leaks into
        // this test.
        ForgetStatics();
    }

    /// <summary>The battle ends (the server frees the camp); what it sent reaches the server before the next test looks.</summary>
    public override void Dispose()
    {
        Console.SetOut(stdout);
        // Null when the test never reached the attack scene; the null-conditionals then skip
        // ending the battle.
        var battle = UnityEngine.Object.FindObjectOfType<BattleMap>()?.getAttackManager();
        battle?.getBattleController().endTheBattle();
        // Waits until the server's output stops growing, so whatever endTheBattle sent has arrived
        // before the base world is disposed.
        Sent();
        base.Dispose();
        ForgetStatics();
    }

    /// <summary>What the server has printed, once what the game sent has reached it (its lines stay still).</summary>
    string Sent()
    {
        // n starts at -1 so the first pass never matches. Each pass records the printed length,
        // then sleeps 100 ms, and the loop stops once the length is unchanged across one sleep, or
        // after 30 passes (about 3 s). For lengths 5, 7, 7 it stops on the third check.
        for (int n = -1, i = 0; i < 30 && n != server.Lines().Length; i++) { n = server.Lines().Length; System.Threading.Thread.Sleep(100); }
        return server.Lines();
    }

    /// <summary>What a world leaves in the game's static pools and schedules (the game runs one world).</summary>
    static void ForgetStatics()
    {
        // Both persist across worlds; only one world runs at a time.
        PoolSystem.clear();
        Singleton<BattleBatchUpdate>.Instance.clear();
    }

    /// <summary>The village, the world map, the army sent to the camp pve1 and arrived (the server's FinishNowMove), and
    /// the node's Enter battle: the attack on the base the server sends.</summary>
    BattleMap EnterAttack()
    {
        StartVillage();
        SceneManager.Instance.loadBigMapScene();
        // The pve1 node only exists once the big map scene has finished loading.
        Assert.True(RunUntil(() => BigMap.Instance.getGraph().getNodeInfo("pve1") != null && !SceneManager.Instance.isLoadingScene()));
        var cell = BigMap.Instance.getGraph().getNodeInfo("pve1").cell;
        TouchController.Instance.getTouchOnBigMap().selectNodeAt(cell);
        // Choosing Attack sends the army, which creates the move read on the next line.
        Assert.True(PVEBigMapNodeSelected.getCurrent().choose(PVEBigMapNodeSelected.Option.Attack));
        var move = DataPersistent.Instance.getMainPlayer().getAttackSys().getMoveInfo();
        // Completes the move at once instead of waiting for travel time; the move then settles in
        // WaitAtDest.
        BigMap.Instance.getMoveController().finishNowMove(move.moveID);
        Assert.True(RunUntil(() => move.moveState == BigMapMoveInfo.MoveState.WaitAtDest));
        // The node is selected again so its menu offers EnterBattle now that the army waits there.
        TouchController.Instance.getTouchOnBigMap().selectNodeAt(cell);
        Assert.True(PVEBigMapNodeSelected.getCurrent().choose(PVEBigMapNodeSelected.Option.EnterBattle));
        Assert.True(RunUntil(() => SceneManager.Instance.isAttack() && !SceneManager.Instance.isLoadingScene()));
        // From here on the tests count game time in frames; the bomb test treats 0.5 s as 15
        // frames.
        PlayerLoop.RealTime = false;
        return BattleMap.Instance;
    }

    static Unit Spawn(TID tid, int x, int y)
    {
        // Registers a level 1 unit under a fresh ID, then places it by that ID. The first such
        // placement starts the battle.
        var unit = BattleMap.Instance.preSpawnUnitForBattle(BaseModel<UnitModel>.getByTID(tid, 1), AdminID.getNextValidID());
        return BattleMap.Instance.spawnUnitInBattle(unit.getID(), new Point(x, y));
    }

    static Unit SpawnDefender(TID tid, int x, int y)
    {
        var map = BattleMap.Instance;
        // Goes to the defender team and is placed with spawn directly, so the battle-starting path
        // is not used.
        var unit = map.preSpawnUnitForBattle(BaseModel<UnitModel>.getByTID(tid, 1), AdminID.getNextValidID(), map.getDefenderTeam());
        unit.spawn(new Point(x, y));
        return unit;
    }

    /// <summary>
    /// First throws when the base has no such building, and the cast throws when it is of another
    /// type.
    /// </summary>
    static T At<T>(TID tid) where T : Building => (T)BattleMap.Instance.getAllBuidings().First(b => b.buildingModel.TID == tid);

    /// <summary>A telegram, as spells, towers, traps and units send them.</summary>
    static void Send(BattleMapGameEntity to, MessageType msg, object info, int from = 0)
        => MessageDispatcher.Instance.DispatchMsg(0, from, to.getID(), msg, info, true);

    /// <summary>Frames until cond holds (or max); true when it holds. What ran printed no exception.</summary>
    bool Until(Func<bool> cond, int max = 3000)
    {
        bool ok = RunUntil(cond, max);
        // Only the first exception line is reported, but any one in the log fails the call.
        string error = log.ToString().Split('\n').FirstOrDefault(l => l.StartsWith("[Exception]"));
        if (error != null) throw new Xunit.Sdk.XunitException(error);
        return ok;
    }

    void Wait(Func<bool> cond, int max = 3000) => Assert.True(Until(cond, max));

    /// <summary>
    /// The condition never holds, so exactly frames frames run; printed exceptions still throw.
    /// </summary>
    void Run(int frames) => Until(() => false, frames);

    /// <summary>Runs frames and returns the hit points each unit lost, hit by hit.</summary>
    List<int>[] Hits(int frames, params Unit[] units)
    {
        var hits = units.Select(u => new List<int>()).ToArray();
        var hp = units.Select(u => u.getHealth()).ToArray();
        Until(() =>
        {
            for (int i = 0; i < units.Length; i++)
                if (units[i].getHealth() != hp[i]) { hits[i].Add(hp[i] - units[i].getHealth()); hp[i] = units[i].getHealth(); }
            return false;
        }, frames);
        return hits;
    }

    [Fact]
    public void AFootmanWalksToTheNearestBuildingAndDestroysIt()
    {
        EnterAttack();
        var storage = At<Building>(TID.TID_BUILDING_GOLD_STORAGE);
        var footman = Spawn(TID.TID_FOOTMAN, 30, 130);
        // Set by the first attacker put down through spawnUnitInBattle.
        Assert.True(BattleController.BATTLE_STARTED);
        Wait(() => footman.isAttacking());
        Assert.Same(storage, footman.getTargetSys().getTarget());
        // More than 10 cells (distSq > 100) from where it was put down, so it walked rather than
        // attacked from its spot.
        Assert.True(footman.getCell().distSq(new Point(30, 130)) > 100);
        Wait(() => !storage.isAlive());
        Assert.Equal(0, storage.hitPoints);
        Assert.True(footman.isAlive());
        // After the storage falls, another building must be chosen within 100 frames.
        Wait(() => footman.getTargetSys().getTarget() is Building b && b != storage, 100);
    }

    [Fact]
    public void TheCannonShootsAUnitInItsRangeUntilItDies()
    {
        var map = EnterAttack();
        var cannon = At<DefenseBuilding>(TID.TID_BUILDING_CANNON);
        var footman = Spawn(TID.TID_FOOTMAN, 116, 30);
        // At (116,30) the footman is 18 cells from the cannon, inside its reach of 36. The archer
        // tower at (44,48) is over 70 cells off, past its 40.
        Wait(() => cannon.getTargetSys().getTarget() == footman, 30);
        Wait(() => map.getProjectiles().Any(p => p.shooter == cannon));
        Assert.All(Hits(300, footman)[0], hit => Assert.Equal(8, hit)); // cannon balls only: the archer tower is out of reach
        Assert.False(footman.isAlive());
        Wait(() => cannon.getTargetSys().getTarget() == null, 30);
    }

    [Fact]
    public void AnArcherArrowFliesToItsTargetAndHitsIt()
    {
        var map = EnterAttack();
        var storage = At<Building>(TID.TID_BUILDING_GOLD_STORAGE);
        var archer = Spawn(TID.TID_ARCHER, 20, 110);
        Wait(() => map.getProjectiles().Any(p => p.shooter == archer));
        var arrow = map.getProjectiles().First(p => p.shooter == archer);
        Assert.Equal("Arrow", arrow.projModel.Name);
        Assert.Same(storage, arrow.entityTarget);
        // Distance from the arrow to its aim point, compared after one frame to show it closes in.
        float before = (arrow.targetPos - arrow.getPos()).magnitude;
        Run(1);
        Assert.True((arrow.targetPos - arrow.getPos()).magnitude < before);
        // 400 is the storage's full hit points; the arrow has not landed yet.
        Assert.Equal(400, storage.hitPoints); // still flying
        Wait(() => storage.hitPoints < 400, 60);
        Assert.Equal(400 - 7, storage.hitPoints);
    }

    [Fact]
    public void ATankSetsOffTheBombWhichBlastsAfterItsDelay()
    {
        EnterAttack();
        var bomb = BattleMap.Instance.getAllTraps().Single(t => t.trapModel.TID == TID.TID_TRAP_MINE);
        Assert.Equal(BattleMapGameEntity.Status.alive, bomb.state);
        var tank = Spawn(TID.TID_TANK, 58, 70);
        Wait(() => bomb.state == BattleMapGameEntity.Status.trapTriggered, 30);
        // The tank at (58,70) sits 8 cells from the bomb at (56,62). The 12 frames after the
        // trigger must hold no bomb blast, and the next 6 must, which puts the blast in frames 13
        // to 18.
        Assert.DoesNotContain(20, Hits(12, tank)[0]); // HitDelay 0.5 s: 15 frames (the archer tower hits for 11)
        Assert.Contains(20, Hits(6, tank)[0]);
        var chilled = Spawn(TID.TID_TANK, 150, 100);                      // the freeze trap: 10 and slower for 5 s
        Assert.Contains(10, Hits(30, chilled)[0]);
        // Within 3 decimal places.
        Assert.Equal(chilled.unitModel.Speed / 2, chilled.speed, 3);
    }

    [Fact]
    public void AKilledFootmanLeavesACorpseThatAReviveBringsBack()
    {
        var map = EnterAttack();
        string spawnUnit = "cmd SpawnUnit uid=" + DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerID() + " ";
        // Counts earlier SpawnUnit lines so that only those sent during this test are checked at
        // the end.
        int spawnsBefore = Sent().Split('\n').Count(l => l.Contains(spawnUnit));
        var footman = Spawn(TID.TID_FOOTMAN, 116, 30);
        // Placed at (116,30), inside the cannon's reach, so it dies there.
        Wait(() => footman.isDisabled());
        var corpse = map.getDeadCharacters().Single();
        Assert.Equal(TID.TID_GENERIC_CORPSE, corpse.getCommonModel().getTID());
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_RESURRECTION, 1), corpse.getCell()); // 50 % after 1 s
        // The resurrection turns the corpse into a new attacker footman on the same cell.
        Wait(() => !corpse.isAlive(), 5);
        var back = map.getAttackerTeam().getUnits().Last();
        Assert.Equal(TID.TID_FOOTMAN, back.unitModel.TID);
        Assert.Equal(corpse.getCell(), back.getCell());
        Wait(() => back.isReviving(), 5);
        Assert.DoesNotContain(corpse, map.getDeadCharacters());
        // At most 23, which is 45 − 22: about half of the footman's 45 hit points.
        Assert.True(back.getHealth() <= 45 - 22);
        Wait(() => back.isAlive(), 40);

        // A defense army footman killed in its camp: Revive raises it into the attackers, where it fights as an attacker
        // footman does, at the defenders (not at itself nor at its new side).
        Send(At<DefenseArmy>(TID.TID_BUILDING_DEFENSE_ARMY).getSquad()[0], MessageType.Msg_TakeHitPoints, int.MaxValue);
        Wait(() => map.getDeadCharacters().Any(c => c.getTeam() == map.getDefenderTeam()), 300);
        var guard = map.getDeadCharacters().First(c => c.getTeam() == map.getDefenderTeam());
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_RESURRECTION, 1), guard.getCell());
        Wait(() => !guard.isAlive(), 5);
        var raised = map.getAttackerTeam().getUnits().Last();
        Assert.Equal(guard.getCell(), raised.getCell());
        var targets = new List<BattleMapGameEntity>(); // of every attacker, the raised ones (again, as they die) among them
        // Samples every attacker's target on each of 300 frames, including units that die and are
        // raised again.
        Until(() =>
        {
            foreach (var u in map.getAttackerTeam().getUnits())
                if (!u.isDead() && !u.isDisabled() && u.getTargetSys().getTarget() != null) targets.Add(u.getTargetSys().getTarget());
            return false;
        }, 300);
        Assert.NotEmpty(targets);
        Assert.All(targets, t => Assert.Same(map.getDefenderTeam(), t.getTeam()));
        // Units made by the spell are not sent: the footman put down is the battle's only SpawnUnit.
        var spawns = Sent().Split('\n').Where(l => l.Contains(spawnUnit)).Skip(spawnsBefore);
        // On failure the message lists the extra SpawnUnit lines.
        Assert.True(spawns.Count() == 1, string.Join("\n", spawns));
    }

    // Job 1's rules.

    [Fact]
    public void AWallHidesAnEnemyUnitBehindItFromAnAttackerButNotOneInTheOpen()
    {
        EnterAttack();
        // The wall row at y 28 lies between the footman at (68,38) and the attacker at (68,20).
        // The pair at x 100 is past the walls' end at 76, with nothing between them.
        var behind = SpawnDefender(TID.TID_FOOTMAN, 68, 38);
        var open = SpawnDefender(TID.TID_FOOTMAN, 100, 38);
        var a = Spawn(TID.TID_FOOTMAN, 68, 20);
        var b = Spawn(TID.TID_FOOTMAN, 100, 20);
        Wait(() => b.getTargetSys().getTarget() == open, 60);
        // The hidden footman is still seen; it is only kept from being targeted.
        Assert.Contains(behind, a.getSensorMem().getUnitsInFieldOfView());
        Assert.NotSame(behind, a.getTargetSys().getTarget());
    }

    [Fact]
    public void ABomberBlowsUpAtTheWallAndItsBlastHitsTheWallsNotItsOwnSide()
    {
        EnterAttack();
        var walls = BattleMap.Instance.getAllBuidingsByType(TID.TID_BUILDING_WALL);
        var footman = Spawn(TID.TID_FOOTMAN, 64, 24);
        var bomber = Spawn(TID.TID_BOMBER, 66, 25);
        Wait(() => bomber.getTargetSys().getTarget() != null, 5);
        Assert.Equal(TID.TID_BUILDING_WALL, bomber.getTargetSys().getTarget().getCommonModel().getTID());
        var hits = Hits(120, footman, bomber);
        Assert.Contains(99999999, hits[1]); // its own charge
        // Five walls in all: four lost 12 and one is untouched.
        Assert.Equal(4, walls.Count(w => w.hitPoints == 300 - 12)); // within its DamageRadius (8 cells)
        Assert.Equal(1, walls.Count(w => w.hitPoints == 300));
        Assert.All(hits[0], hit => Assert.Equal(11, hit)); // arrows only
    }

    [Fact]
    public void DefenseArmyFootmenWaitInTheirCampGoAtAnAttackerInRangeAndWalkBack()
    {
        EnterAttack();
        var army = At<DefenseArmy>(TID.TID_BUILDING_DEFENSE_ARMY);
        var squad = army.getSquad();
        Assert.Equal(4, squad.Count);
        // (20,140) is far from the camp at (92,72), so this only starts the battle.
        Spawn(TID.TID_FOOTMAN, 20, 140); // out of its reach: the battle starts
        Run(60);
        // After 60 frames, each squad member is still in its camp and under the defense army's
        // control.
        Assert.All(squad, u => { Assert.True(u.isControlledByDefArmyState()); Assert.True(army.isAtBuilding(u)); });
        var attacker = Spawn(TID.TID_FOOTMAN, 100, 100);
        Wait(() => squad.All(u => u.getTargetSys().getTarget() == attacker), 30);
        Wait(() => !attacker.isAlive(), 1500);
        // Once the attacker is dead, they drop their target while at least one is still away from
        // the camp.
        Wait(() => squad.Any(u => !army.isAtBuilding(u)) && squad.All(u => u.getTargetSys().getTarget() == null), 60);
        Wait(() => squad.All(u => u.isAtBuilding()), 1500);
    }

    // Job 2's rules.

    [Fact]
    public void ADefenseLeavesAUnitOutOfReachAloneAndAFrozenOneHoldsFireForItsTime()
    {
        EnterAttack();
        var cannon = At<DefenseBuilding>(TID.TID_BUILDING_CANNON);
        // 48 − 4 = 44 cells, beyond the cannon's reach of 36, so it does not even see the tank.
        Spawn(TID.TID_TANK, 116, 4); // 44 cells off
        Run(30);
        Assert.Null(cannon.getTargetSys().getTarget());
        Assert.Empty(cannon.getSensorMem().getUnitsInFieldOfView());
        var tank = Spawn(TID.TID_TANK, 116, 30);
        // The tank's 300 hit points drop once the cannon's first ball lands.
        Wait(() => tank.getHealth() < 300, 90);
        Send(cannon, MessageType.Msg_Sleep, 2f); // the freeze spell's
        Assert.IsType<FreezeDefenseBuildingState>(cannon.FSM.getCurrentState());
        Run(10); // a ball already flying lands
        // A 2 s freeze is about 60 frames. The 10 frames plus these 50 fall inside it, and the
        // next 60 pass its end, so hits resume there.
        Assert.Empty(Hits(50, tank)[0]);
        Assert.NotEmpty(Hits(60, tank)[0]);
        Assert.IsType<AttackUnitDefenseBuildingState>(cannon.FSM.getCurrentState());

        var army = At<DefenseArmy>(TID.TID_BUILDING_DEFENSE_ARMY);
        var state = army.FSM.getCurrentState();
        Send(army, MessageType.Msg_Sleep, 2f);
        // The defense army ignores the freeze message: its state object is the same one.
        Assert.Same(state, army.FSM.getCurrentState());
    }

    // Job 3's rules: projectiles as WeaponProjectile fires them (BattleMap.addProjectile), from the cannon at its target.

    [Fact]
    public void ABallisticShellArcsOntoItsTargetAndItsBlastHitsTheAttackersAroundAndAWaveBallEachOneItPasses()
    {
        var map = EnterAttack();
        var cannon = At<DefenseBuilding>(TID.TID_BUILDING_CANNON);
        var target = Spawn(TID.TID_TANK, 116, 30);
        var near = Spawn(TID.TID_TANK, 112, 30);
        var far = Spawn(TID.TID_TANK, 100, 30);
        Wait(() => cannon.getTargetSys().getTarget() == target, 30);
        // The target and near are 4 cells apart and far is 16 off. Only near may take the 50 from
        // the blast.
        map.addProjectile(BaseModel<ProjectileModel>.FindByName("Mortar Shell"), cannon, 50, 6, target.getCenter(), false, false);
        var shell = map.getProjectiles().Last();
        Assert.IsType<BallisticProjectile>(shell);
        Vector2 from = shell.getPos(), to = shell.targetPos;
        float above = 0; // the most it flew above the straight line
        Wait(() => { above = Math.Max(above, shell.getPos().y - Vector2.Lerp(from, to, (shell.getPos().x - from.x) / (to.x - from.x)).y); return shell.isDead(); }, 120);
        Assert.True(above > 0.5f);
        // Two frames let the blast's damage apply after the shell is gone.
        Run(2);
        Assert.Equal(300 - 50, near.getHealth());
        Assert.Equal(300, far.getHealth());

        // (116,40) lies on the line from the cannon (116,48) to the target (116,30), so the wave
        // ball passes it.
        var between = Spawn(TID.TID_TANK, 116, 40);
        map.addProjectile(BaseModel<ProjectileModel>.FindByName("Wave Ball"), cannon, 30, 0, target.getCenter(), false, false);
        var ball = map.getProjectiles().Last();
        Assert.IsType<WaveBallProjectile>(ball);
        var hits = Hits(90, target, between, far);
        Assert.True(ball.isDead());
        // Exactly one 30-point hit each for the target and the unit in between; far, off the line,
        // takes none.
        Assert.Single(hits[0], 30);
        Assert.Single(hits[1], 30);
        Assert.Empty(hits[2]);
    }

    // Job 4's rules.

    [Fact]
    public void TheBombIgnoresDefendersAndGoesOffOnceForAllTheAttackersAround()
    {
        EnterAttack();
        var bomb = BattleMap.Instance.getAllTraps().Single(t => t.trapModel.TID == TID.TID_TRAP_MINE);
        // Placed next to the bomb at (56,62), a defender leaves it untouched for 30 frames.
        var defender = SpawnDefender(TID.TID_FOOTMAN, 58, 68);
        Run(30);
        Assert.Equal(BattleMapGameEntity.Status.alive, bomb.state);
        var hits = Hits(90, Spawn(TID.TID_TANK, 55, 70), Spawn(TID.TID_TANK, 61, 70), defender); // arrows 11, the footman 8, the bomb 20
        Assert.Equal(BattleMapGameEntity.Status.trapTriggered, bomb.state);
        Assert.Single(hits[0], 20);
        Assert.Single(hits[1], 20);
        Assert.DoesNotContain(20, hits[2]);
        // The bomb went off once; a new tank on the same spot takes no 20.
        Assert.DoesNotContain(20, Hits(60, Spawn(TID.TID_TANK, 58, 68))[0]);
    }

    // Job 5's rules.

    [Fact]
    public void SleepHoldsAUnitForItsTimeAndRageSpeedsItUpUntilItEnds()
    {
        EnterAttack();
        var footman = Spawn(TID.TID_FOOTMAN, 30, 130);
        Run(30);
        // One second is about 30 frames: the footman stays still for 25 of them and moves again
        // within the next 30.
        Send(footman, MessageType.Msg_Sleep, 1f); // the sleep spell's
        Assert.True(footman.isSleeping());
        Vector2 pos = footman.getPos();
        Run(25);
        Assert.Equal(pos, footman.getPos());
        Wait(() => footman.getPos() != pos, 30);
        Assert.True(footman.isAlive());

        Send(footman, MessageType.Msg_StartRage, new RageSpell.RageProfile(1f, 0, 30, 100, 50)); // speed +100%
        Assert.Equal(2 * footman.unitModel.Speed, footman.speed);
        pos = footman.getPos();
        Run(10);
        float raging = (footman.getPos() - pos).magnitude;
        Wait(() => footman.speed == footman.unitModel.Speed, 30);
        pos = footman.getPos();
        Run(10);
        // Back at normal speed, 10 frames cover 0.4 to 0.6 of the distance covered raging at
        // double speed, which is about half.
        Assert.InRange((footman.getPos() - pos).magnitude, raging * 0.4f, raging * 0.6f);
    }

    [Fact]
    public void MoveToAreaTakesTheTroopsItReachesToItsCentreThenOnAndOnABuildingSendsThemAtIt()
    {
        var map = EnterAttack();
        var barrack = At<Building>(TID.TID_BUILDING_BARRACK);
        var footmen = new[] { Spawn(TID.TID_FOOTMAN, 61, 112), Spawn(TID.TID_FOOTMAN, 60, 114) };
        Wait(() => footmen.All(f => f.isAttacking() && f.getTargetSys().getTarget() == barrack));
        var centre = new Point(62, 118);
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_MOVE_TO_AREA, 1), centre); // cast on the ground
        // distSq ≤ 25 means within 5 cells of the centre.
        Wait(() => footmen.All(f => f.getCell().distSq(centre) <= 25), 300); // its inner circle
        Wait(() => footmen.All(f => f.isAttacking() && f.getTargetSys().getTarget() == barrack), 300); // then on, as before
        var storage = At<Building>(TID.TID_BUILDING_GOLD_STORAGE);
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_MOVE_TO_AREA, 1), storage.cell); // cast on a building
        // Cast on a building, the move spell is made as an attack on that building.
        Assert.IsType<AttackBuildingSpell>(map.getSpells().Last());
        Wait(() => footmen.All(f => f.isAttacking() && f.getTargetSys().getTarget() == storage), 900);
    }

    [Fact]
    public void PoisonTakesAShareOfTheUnitsHitPointsEachTickAndAHealAddsThemBackUpToItsMaximum()
    {
        EnterAttack();
        var tank = Spawn(TID.TID_TANK, 20, 140);
        Send(tank, MessageType.Msg_GetPoison, new BuildingModel { Level = 1, Damage = 10, AttackSpeed = 2 }); // a poison tower's: 10 % a hit, 2 a second
        // 10 % of the tank's 300 hit points is 30 a hit, and at 2 hits a second the 32 frames hold
        // two.
        Assert.Equal(new[] { 30, 30 }, Hits(32, tank)[0]);
        Send(tank, MessageType.Msg_AddHitpoints, 20);
        // 300 − 60 + 20 = 260.
        Assert.Equal(260, tank.getHealth());
        Send(tank, MessageType.Msg_AddHitpoints, 500);
        // The heal stops at the 300 maximum.
        Assert.Equal(300, tank.getHealth());
        // The poison keeps ticking until the tank dies.
        Wait(() => tank.isDead(), 400);
    }

    [Fact]
    public void ATransformedUnitTurnsIntoAnotherForTheTrapsTimeAndBack()
    {
        var map = EnterAttack();
        var footman = Spawn(TID.TID_FOOTMAN, 134, 132);
        // Sent from -1; it takes 9 of the footman's 45 hit points, leaving 36.
        Send(footman, MessageType.Msg_TakeHitPoints, 9, -1);
        Point at = footman.getCell();
        // Keeps the footman's last cell before it is disabled, where the chicken must appear.
        Wait(() => { if (!footman.isDisabled()) at = footman.getCell(); return footman.isDisabled(); }, 30); // the chicken trap: a chicken for 5 s
        var chicken = map.getAttackerTeam().getUnits().Last();
        Assert.Equal(TID.TID_CHICKEN, chicken.unitModel.TID);
        Assert.Equal(at, chicken.getCell());
        // 36 / 45 is 0.8, and 0.8 of a chicken's 20 is 16.
        Assert.Equal(16, chicken.getHealth()); // 36 of 45 is 16 of 20
        Wait(() => chicken.isDisabled(), 160);
        var back = map.getAttackerTeam().getUnits().Last();
        Assert.Equal(TID.TID_FOOTMAN, back.unitModel.TID);
        Assert.Equal(36, back.getHealth());

        var squad = At<DefenseArmy>(TID.TID_BUILDING_DEFENSE_ARMY).getSquad().ToList(); // the transform spell: chickens for 10 s
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_UNIT_TRANSFORM, 1), squad[0].getCell());
        Wait(() => squad.All(u => u.isDisabled()), 60);
        Assert.Equal(4, map.getDefenderTeam().getUnits().Count(u => u.unitModel.TID == TID.TID_CHICKEN));
        // The spell lasts about 300 frames, after which all four come back as footmen.
        Wait(() => map.getDefenderTeam().getUnits().Count(u => u.unitModel.TID == TID.TID_FOOTMAN) == 4, 310);
        var pair = new[] { SpawnDefender(TID.TID_FOOTMAN, 20, 140), SpawnDefender(TID.TID_FOOTMAN, 28, 140) }; // as far from the spell's centre
        // Both defenders stand 4 cells from this centre, at (20,140) and (28,140).
        map.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_UNIT_TRANSFORM, 1), new Point(24, 140));
        Wait(() => pair.All(u => u.isDisabled()), 60);
    }

    [Fact]
    public void APossessedDefenderChangesSidesAndItsPossessorIsSpent()
    {
        var map = EnterAttack();
        var possessor = Spawn(TID.TID_FOOTMAN, 20, 140);
        var defender = SpawnDefender(TID.TID_FOOTMAN, 24, 140);
        // The possessor's ID is passed as the sender; the possession takes 1 s.
        Send(defender, MessageType.Msg_StartPosses, 1f, possessor.getID());
        Assert.True(defender.isGettingPossessed());
        Assert.True(possessor.isPossing());
        Wait(() => defender.isDisabled(), 40);
        // The possessor is used up when the defender turns.
        Assert.True(possessor.isDisabled());
        var turned = map.getAttackerTeam().getUnits().Last();
        Assert.Equal(TID.TID_FOOTMAN, turned.unitModel.TID);
        // The turned unit is an attacker footman standing on the defender's cell.
        Assert.Equal(defender.getCell(), turned.getCell());
    }
}
