/*
 * Checks the shared data layer from a TestWorld. Model tables are looked up by TID with level, by
 * name and by property. Texts are found with their labels replaced. SaveSys keys survive a re-read
 * of the PlayerPrefs file. TID range codes are built and taken apart. Every test uses static
 * lookups only, so the data must be in place before it starts, and the SaveSys test expects its
 * key to be absent at first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : TestWorld
{
    [Fact]
    public void TablesAreReadFromTheirFilesAndFoundByTidNameAndProperty()
    {
        // Rows are found by TID plus level. The cannon has three rows, as the level count below
        // asserts, so level 2 is its middle one.
        BuildingModel cannon2 = BaseModel<BuildingModel>.getByTID(TID.TID_BUILDING_CANNON, 2);
        Assert.Equal(2, cannon2.Level);
        Assert.Equal(470, cannon2.Hitpoints);
        Assert.Equal(3, BaseModel<BuildingModel>.getLevelCount(TID.TID_BUILDING_CANNON));
        // Assert.Same, not Equal: the lookup by name must return the very instance that getByTID
        // returned for the same TID and level.
        Assert.Same(cannon2, BaseModel<BuildingModel>.FindByName("Cannon", 2));
        // The row whose BuildingClass column holds Resource is expected to be the gold mine.
        Assert.Equal(TID.TID_BUILDING_GOLD_MINE, BaseModel<BuildingModel>.findByProperty("BuildingClass", "Resource").TID);
        // A level past the last row gives null rather than an exception, so callers have to check
        // the result.
        Assert.Null(BaseModel<BuildingModel>.getByTID(TID.TID_BUILDING_CANNON, 9));
        // The globals table goes through the same generic lookup, with its value read from
        // NumberValue.
        Assert.Equal(3, BaseModel<GlobalsModel>.FindByName("MAX_TOWN_HALL_LIVES").NumberValue);
    }

    [Fact]
    public void TextsAreFoundByTidWithTheirLabelsReplaced()
    {
        // The <level> label inside the text is replaced by the pair's value, 4.
        Assert.Equal("Upgrade your Town Hall to level 4 first",
            TextModel.findByNameAndReplaceLbs(TID.TID_UPGRADE_TOWN_HALL_TO_LEVEL, new KeyValuePair<string, string>("<level>", "4")));
        // An unknown name comes back unchanged, so a missing text shows its key instead of
        // failing.
        Assert.Equal("NO_SUCH_TEXT", TextModel.findByNameAndReplaceLbs("NO_SUCH_TEXT"));
    }

    [Fact]
    public void SavedKeysAreReadBackAfterANewStart()
    {
        string key = SaveSys.Persistent.LOGIN_USER_ID.ToString();
        // The key must be absent at the start, or the read-back below would prove nothing.
        Assert.False(SaveSys.existKey(key, string.Empty));
        SaveSys.setString(key, "player-7", SaveSys.Mode.Local);
        PlayerPrefs.Directory = PlayerPrefs.Directory; // a new start reads the file again
        Assert.Equal("player-7", SaveSys.getString(key, string.Empty, SaveSys.Mode.Local));
        Assert.True(SaveSys.existKey(key, string.Empty));
    }

    [Fact]
    public void RangeCodesSayTheKindAndTheRange()
    {
        // The asserts show the building's kind in the hundreds and the range in the last digits. A
        // cannon (defense) with range 7 gives 407, a gold storage gives 307, a wall 507 and a
        // barrack 607.
        int defense = TIDExtensions.getRangeCodeOf(TID.TID_BUILDING_CANNON, 7);
        Assert.Equal(407, defense);
        Assert.Equal(307, TIDExtensions.getRangeCodeOf(TID.TID_BUILDING_GOLD_STORAGE, 7));
        Assert.Equal(507, TIDExtensions.getRangeCodeOf(TID.TID_BUILDING_WALL, 7));
        Assert.Equal(607, TIDExtensions.getRangeCodeOf(TID.TID_BUILDING_BARRACK, 7));
        Assert.True(TIDExtensions.isRangeCode(defense));
        // An ordinary range code is not an overlap code, while getOverlapRangeCode builds one that
        // is, so the two kinds stay distinguishable.
        Assert.False(defense.isOverlapRangeCode());
        Assert.True(TIDExtensions.getOverlapRangeCode(5).isOverlapRangeCode());
        // The range is recovered from the code: 407 gives back 7.
        Assert.Equal(7, defense.getRangeOfRangeCode());
        // An unknown building class falls back to ANY_BUILDING rather than failing.
        Assert.Equal(TID.ANY_BUILDING, TIDExtensions.buildingClassToTID("Unknown"));
        // On a group TID, isTid tests membership: the archer tower counts as a defense, and the
        // wall is left out of ANY_BUILDING_BUT_WALL.
        Assert.True(TID.ANY_DEFENSE.isTid(TID.TID_BUILDING_ARCHER_TOWER));
        Assert.False(TID.ANY_BUILDING_BUT_WALL.isTid(TID.TID_BUILDING_WALL));
    }
}

public class TelegramTests : TestWorld
{
    /// <summary>
    /// Minimal entity that records the message type of every telegram it handles, in arrival order.
    /// setID exists because the entity is registered and addressed by its id, 7 here.
    /// </summary>
    class Receiver : BaseGameEntity
    {
        public readonly List<MessageType> got = new List<MessageType>();
        public void setID(int i) { id = i; }
        /// <summary>
        /// Returning true reports the telegram as handled.
        /// </summary>
        public override bool handleMessage(Telegram msg) { got.Add(msg.msg); return true; }
    }

    [Fact]
    public void DelayedTelegramsArriveInDelayOrderAndADeletedOneNever()
    {
        var receiver = new GameObject("Receiver").AddComponent<Receiver>();
        receiver.setID(7);
        EntityManager.Instance.registerEntity(receiver);
        var dispatcher = Singleton<MessageDispatcher>.Instance;
        // The messages are sent from sender 0 to receiver 7 with delays of 0.5, 0.1 and 0.3
        // seconds, out of order, so delivery has to follow the delay and not the order of sending.
        dispatcher.DispatchMsg(0.5, 0, 7, MessageType.Msg_BuildingRemoved, null);
        dispatcher.DispatchMsg(0.1, 0, 7, MessageType.Msg_UnitArrivedAtArmyCamp, null);
        var deleted = dispatcher.DispatchMsg(0.3, 0, 7, MessageType.Msg_UnitRemoved, null);
        // The handle returned by DispatchMsg is used to drop the 0.3 s telegram before it is due.
        dispatcher.DeleteMsg(deleted);
        // Ten frames at the 1/30 s step (HostTests sees 5 frames reach 5/30 s) bring battle time
        // to about 0.33 s. That is past 0.1 s and past the deleted 0.3 s, but short of 0.5 s.
        BattleFrames(10);
        Assert.Equal(new[] { MessageType.Msg_UnitArrivedAtArmyCamp }, receiver.got);
        // Ten more frames, about 0.67 s, pass 0.5 s, so the removed-building telegram arrives. The
        // deleted one never does.
        BattleFrames(10);
        Assert.Equal(new[] { MessageType.Msg_UnitArrivedAtArmyCamp, MessageType.Msg_BuildingRemoved }, receiver.got);
        // Unregistered so later tests cannot reach this receiver.
        EntityManager.Instance.removeEntity(receiver);
    }

    // Frames of a battle map, which moves the battle time (the telegrams' clock) on by its step each frame.
    static void BattleFrames(int n)
    {
        // Battle time is moved on before the frame runs, so each frame already works with the new
        // time.
        for (int i = 0; i < n; i++) { GlobalTimePlanner.Instance.addBattleSec(Time.deltaTime); PlayerLoop.RunFrame(); }
    }
}
