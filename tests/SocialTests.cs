/*
 * Drives the chat, clan and troop-donation screens through host input lines and checks what
 * reaches the server log and what the screens show. A second account, OtherPlayer, signs up over
 * HTTP and chats over its own socket, so messages and clan members can come from someone other
 * than the main player. Most steps run a fixed number of frames after each input so that sliding
 * and fading panels settle before the next click. The helpers Row and Member turn a message or
 * member id into the scene path of its row. SocialRuleTests checks the filter, the map-cell links,
 * clan roles and the scroll list without any server.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using GarnoVik.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Chat, clans and troop donations, played from the host's input lines against the server stand-in.</summary>
public class SocialTests : GameWorld
{
    public SocialTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// Scene path prefixes for the full chat list, the clan info tab and its member menu, and the
    /// donation dialog; Menu is built on Info, so moving the info tab moves both.
    /// </summary>
    const string Full = "Chat/Content/ChatContentFull/Content/", Info = "ClanDialog/Dialog/Content/ClanInfoTab/", Menu = Info + "Bot/PlayerInfoMenu/";
    const string Donate = "DonateTroopDialog/Dialog/Content/", Accept = "click ConfirmationDialog/Dialog/Content/TwoButtons/ButtonAccept";
    const string Chat = "click Chat/Content/", Pick = "click " + Donate + "Top/Scroll/UIList/Unit ";

    /// <summary>
    /// The main player's id, used to match server log lines of the form "uid=&lt;id&gt;".
    /// </summary>
    static string Me => Client.getClientSingleton().getID();
    static ClanSys MyClan => DataPersistent.Instance.getMainPlayer().getClanSys();
    static GUIClanInfoTab InfoTab => GameObject.Find("ClanDialog").transform.Find("Dialog/Content/ClanInfoTab").GetComponent<GUIClanInfoTab>();
    /// <summary>
    /// Counts occurrences by how much the log shrinks when they are removed: two matches of a
    /// 10-character string remove 20 characters, giving 2.
    /// </summary>
    int Count(string what) => (server.Lines().Length - server.Lines().Replace(what, "").Length) / what.Length;
    /// <summary>
    /// Waits for the role change this player sent for a member of clan4; role is the numeric role
    /// as the server line shows it.
    /// </summary>
    void Role(string member, string role) => Wait("ChangeClanRole uid=" + Me + " args=[\"clan4\",\"" + member + "\",\"" + role + "\"]");
    void Wait(string serverLine) => Assert.True(RunUntil(() => server.Lines().Contains(serverLine)), "no " + serverLine);

    [Fact]
    public void ChatSendsEscapedTextReadsOthersFilteredAndActsOnAMessage()
    {
        Start();
        using var bea = new OtherPlayer("Bea");
        Do(Chat + "ChatBg/ReduceChat", Chat + "EnableArea", Chat + "SendButton");
        Do("type Chat/Content/InputField say \"hi\" \\o/", Chat + "SendButton");
        // The server log holds the JSON text, so the typed quotes and backslash appear escaped a
        // second time.
        Wait(@"""tx"":""say \""hi\"" \\o/""");
        // Only one ChatMessage went out, although SendButton was clicked twice: the first click
        // had an empty input.
        Assert.Equal(1, Count("io ChatMessage uid=" + Me + " "));                      // the empty one was not sent
        bea.Say("ChatMessage", "shut up, Bitch");
        bea.Say("ChatMessage", "meet me at 690,678", "clan2", "GRN");
        // A cell like 690,678 in a message is rendered as an underlined, coloured link; waiting on
        // it also means Bea's messages have arrived.
        Assert.True(RunUntil(() => Host("dump Chat/Content/ChatContentFull").Contains("meet me at <u><color=#00F4FFFF>690,678</color></u>")));
        string chat = Host("dump Chat/Content/ChatContentFull");
        Assert.Contains("Text: say \"hi\" \\o/", chat);
        // The whole bad word is replaced by one star per letter.
        Assert.Contains("Text: shut up, *****", chat);

        // Row paths are looked up by message because the list does not keep a fixed row order.
        string row = Row(m => m.text.StartsWith("meet me"));
        string bubble = Do("click " + row, "dump Chat/Content/GUIChatBubble");
        Assert.Contains("ViewClan", bubble);
        Assert.Contains("Text: Go to 690,678", bubble);
        Assert.DoesNotContain("Donate", bubble);                                  // not a clan mate
        Do(Chat + "GUIChatBubble/ViewClan");
        // getClanInfo is null until the clan answer arrives, hence the null-conditional check.
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.id == "clan2"));
        Assert.Contains("Green Keepers", Host("dump " + Info + "Top"));

        // Position1 is the bubble's go-to-cell option; it leaves the village for the world map,
        // which is only checked once loading is done.
        Do("click ClanDialog/Dialog/CloseButton", Chat + "EnableArea", "click " + row, Chat + "GUIChatBubble/Position1");
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
    }

    [Fact]
    public void TheChatSwitchesBetweenGlobalAndClanAndOpensOnTheLastTabAfterARestart()
    {
        Start();
        JoinClan("sky", "clan3");                                               // the join opens the clan tab
        string joined = DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerName() + " joined the clan";
        Assert.True(RunUntil(() => Host("dump Chat/Content/ChatContentSmall").Contains(joined)));
        Do(Chat + "ChatBg/GlobalChat");
        Assert.DoesNotContain(joined, Host("dump Chat/Content/ChatContentSmall"));
        // The chosen tab's graphic turns white; the other tab stays grey, as checked after the
        // restart.
        Assert.Equal(Color.white, Tab("GlobalChat"));
        Do(Chat + "ChatBg/ClanChat");
        Assert.Contains(joined, Host("dump Chat/Content/ChatContentSmall"));

        // PlayerLoop.Reset followed by Start is a fresh game start; only saved state carries the
        // last chat tab across.
        PlayerLoop.Reset();
        Start();
        Do(Chat + "ChatBg/ReduceChat");
        // The clan tab was the last one chosen, so the chat opens on it again.
        Assert.Equal(Color.white, Tab("ClanChat"));
        Assert.Equal(Color.grey, Tab("GlobalChat"));
        Assert.True(RunUntil(() => Host("dump Chat/Content/ChatContentSmall").Contains(joined)));
    }

    [Fact]
    public void ALeaderPromotesDemotesKicksHandsOverAndLeavesWithTheClanToldInItsChat()
    {
        Start();
        JoinClan("hawk", "clan4");                                              // nobody in it: the first to join leads it
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.members.Count == 1));
        using var bea = new OtherPlayer("Bea");
        using var cid = new OtherPlayer("Cid");
        // The other players join directly by command, not through the dialog.
        bea.Cmd("JoinClan", "clan4", bea.uid, "Bea", "30", "5", "2");
        cid.Cmd("JoinClan", "clan4", cid.uid, "Cid", "10", "1", "1");
        // Clicking the tab again reloads the clan, so the two new members show up.
        Do("click ClanDialog/Dialog/Tabs/MyClanTab");
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.members.Count == 3));

        Do("click " + Info + "Top/Data/DescAndButtons/LeaveButton");
        // The leader cannot leave while other members are still in the clan.
        Assert.Contains("Choose a new leader before you leave", Host("dump AlertMessages"));
        string menu = Do("click " + Member(bea.uid), "dump " + Menu.TrimEnd('/'));
        Assert.Contains("Promote", menu);
        Assert.Contains("KickOut", menu);
        Assert.DoesNotContain("Demote", menu);                                  // an initiate has no role below
        Do("click " + Menu + "Promote");
        Role(bea.uid, "1");
        // The clan chat announces the promotion, with the leader's name after "by".
        Wait("\"tx\":\"Bea was promoted to Member by ");
        Do("click " + Member(bea.uid), "click " + Menu + "Demote");
        Role(bea.uid, "0");
        // Kicking needs a confirmation; the server records it as a LeaveClan sent by this player
        // on Cid's behalf.
        Do("click " + Member(cid.uid), "click " + Menu + "KickOut", Accept);
        Wait("LeaveClan uid=" + Me + " args=[\"clan4\",\"" + cid.uid + "\"]");
        Wait("\"tx\":\"Cid was kicked out by ");
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.members.Count == 2));

        // Three promotions take Bea from role 0 to 3.
        for (int i = 0; i < 3; i++) Do("click " + Member(bea.uid), "click " + Menu + "Promote");
        Do("click " + Member(bea.uid), "click " + Menu + "Promote", Accept);   // an officer made leader: the lead goes over
        // Bea becomes role 4 and this player drops to 3, so the leave below no longer needs a new
        // leader.
        Role(bea.uid, "4");
        Role(Me, "3");
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.members.Find(m => m.id == Me)?.role == 3));
        Do("click " + Info + "Top/Data/DescAndButtons/LeaveButton", Accept);
        Wait("LeaveClan uid=" + Me + " args=[\"clan4\",\"" + Me + "\"]");
        Assert.True(RunUntil(() => !MyClan.hasClan()));
    }

    [Fact]
    public void TroopsGoFromTheArmyToAClanMateWhoAskedInTheChat()
    {
        Start();
        JoinClan("wolves", "clan1");
        using var bea = new OtherPlayer("Bea");
        bea.Cmd("JoinClan", "clan1", bea.uid, "Bea", "30", "5", "2");
        // The request carries its own counter text; the dialog below takes the 0/20 from the
        // receiver.
        bea.Say("ClanChatMessage", "I need troops! 0/20", "clan1", "WOLF");
        Do(Chat + "EnableArea");
        Assert.True(RunUntil(() => Host("dump Chat/Content/ChatContentFull").Contains("I need troops!")));
        Do("click " + Row(m => m.playerId == bea.uid), Chat + "GUIChatBubble/Donate");
        Assert.True(RunUntil(() => Host("dump " + Donate + "Bot").Contains("DonationCounter: 0/20")));
        // Three Footmen and one Archer are picked, then one Footman is removed, leaving 2 + 1 = 3
        // on the counter.
        Do(Pick + "Footman", Pick + "Footman", Pick + "Footman", Pick + "Archer",
            "click " + Donate + "Bot/Scroll/UIList/Unit Footman/Remove");
        Assert.Contains("DonationCounter: 3/20", Host("dump " + Donate + "Bot"));
        Do("click " + Donate + "Bot/DonationData/SendButton");
        Wait(@"\""did\"":\""" + bea.uid + @"\""");                             // a support move to Bea's village
        // The support move lists the two picked unit types with counts 2 and 1.
        Assert.Contains(@"\""su\"":[{\""t\"":\""90000\"",\""l\"":1,\""c\"":2},{\""t\"":\""90001\"",\""l\"":1,\""c\"":1}]", server.Lines());
        Wait("\"tx\":\"" + DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerName() + " sent troops to Bea: 2 x Footman (level 1), 1 x Archer (level 1)\"");
        var army = DataPersistent.Instance.getMainPlayer().getAttackSys().getUnitProfiles();
        // Both unit types started at 5: 5 − 2 = 3 Footmen and 5 − 1 = 4 Archers remain in the
        // army.
        Assert.Equal(3, army.getUnitPrototype(TID.TID_FOOTMAN, 1).count);
        Assert.Equal(4, army.getUnitPrototype(TID.TID_ARCHER, 1).count);
        Assert.Contains("Troops sent!", Host("dump AlertMessages"));
    }

    [Fact]
    public void ADonationTakesNoMoreThanTheArmyHoldsNorMoreThanTheReceiversFreeRoom()
    {
        Start();
        JoinClan("wolves", "clan1");
        Do("click " + Member("npc1"), "click " + Menu + "Donate");             // Bob's camp holds 12 of 20
        Assert.True(RunUntil(() => Host("dump " + Donate + "Bot").Contains("DonationCounter: 12/20")));
        // Six picks, but only five Footmen exist, so the counter goes from 12 to 17, not 18.
        for (int i = 0; i < 6; i++) Do(Pick + "Footman");
        Assert.Contains("DonationCounter: 17/20", Host("dump " + Donate + "Bot"));  // the army has 5
        // Only 3 places were left: the fourth Archer is refused, with an alert.
        for (int i = 0; i < 4; i++) Do(Pick + "Archer");
        Assert.Contains("DonationCounter: 20/20", Host("dump " + Donate + "Bot"));
        Assert.Contains("No more room for troops", Host("dump AlertMessages"));
        Do("click DonateTroopDialog/Dialog/CloseButton", "click " + Member("wolf2"), "click " + Menu + "Donate"); // Alice: no village
        // The dialog asks the server for the member's village cell first.
        Wait("IdToCell uid=" + Me + " args=[\"wolf2\"]");
        // Thirty frames give the answer time to arrive; the dialog must still show no donation
        // data after that.
        RunUntil(() => false, 30);
        Assert.DoesNotContain("DonationData", Host("dump " + Donate + "Bot"));
        Do("click DonateTroopDialog/Dialog/CloseButton", "click " + Member("npc1"), "click " + Menu + "ViewInMap");   // Bob's village on the map
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
    }

    // Host lines at a person's pace: the chat and the menus slide and fade for a few frames after each.
    static string Do(params string[] lines)
    {
        // Each line's printed output is kept so that a dump can be read from the same call; the 8
        // frames after each line let animations finish.
        var printed = new StringBuilder();
        foreach (var line in lines) { printed.Append(Host(line)); RunUntil(() => false, 8); }
        return printed.ToString();
    }

    // The village loaded and the chat joined (and hidden: it slides down for a few frames first).
    void Start()
    {
        // The chat join is awaited so that chat clicks do not arrive before the chat exists; the
        // 10 frames let it finish sliding away.
        StartVillage();
        Assert.True(VillageLoaded());
        Wait("io ChatJoin uid=" + Me + " ");
        RunUntil(() => false, 10);
    }

    // Joins the clan through the clan dialog: search, open the first clan found, join.
    void JoinClan(string search, string clanId)
    {
        // The clan dialog search is the only way in here, so search must match clanId on the first
        // result.
        Do("click ClanButton", "type ClanDialog/Dialog/Content/SearchClanTab/Top/SearchInput " + search, "click ClanDialog/Dialog/Content/SearchClanTab/Top/SearchButton");
        var first = GameObject.Find("ClanDialog/Dialog/Content/SearchClanTab/Bot/Scroll/Content/Clan0");
        // The first result slot exists before results arrive, so it is checked for being active
        // and for holding the expected clan.
        Assert.True(RunUntil(() => first.activeSelf && first.GetComponent<GUIClanInfoElement>().getClanInfo()?.id == clanId));
        Do("click ClanDialog/Dialog/Content/SearchClanTab/Bot/Scroll/Content/Clan0");
        Assert.True(RunUntil(() => InfoTab.getClanInfo()?.id == clanId));
        Do("click " + Info + "Top/Data/DescAndButtons/JoinButton");
        // Both the player's clan state and the member list must show the join before the test goes
        // on.
        Assert.True(RunUntil(() => MyClan.hasClan() && InfoTab.getClanInfo()?.members.Exists(m => m.id == Me) == true));
    }

    static string Row(Func<ChatMessageInfo, bool> which)
    {
        // Throws if no shown message matches.
        var row = GameObject.Find(Full.TrimEnd('/')).GetComponentsInChildren<GUIChatFullMessage>().First(m => which(m.getMessage()));
        return "Chat/Content/ChatContentFull/Content/" + row.name;
    }

    /// <summary>
    /// Throws if the id is not in the shown member list; the returned path is what the host's click
    /// line expects.
    /// </summary>
    static string Member(string id) => Info + "Bot/Scroll/Content/" + GameObject.Find(Info + "Bot/Scroll/Content")
        .GetComponentsInChildren<GUIClanUserInfo>().First(u => u.getUserInfo().id == id).name;

    /// <summary>
    /// The tab's colour is how its selected state is read: white when chosen, grey otherwise.
    /// </summary>
    static Color Tab(string tab) => GameObject.Find("Chat/Content/ChatBg/" + tab + "/Graphic").GetComponent<Image>().color;

    /// <summary>Another player of the server: signs up and sends commands over HTTP, and chats over its own socket.</summary>
    sealed class OtherPlayer : IDisposable
    {
        /// <summary>
        /// One HttpClient is shared by every OtherPlayer.
        /// </summary>
        static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
        /// <summary>
        /// The server address comes from the GAME_SERVER environment variable.
        /// </summary>
        static string Address => Environment.GetEnvironmentVariable("GAME_SERVER");
        public readonly string uid;
        readonly string token, session, name;
        ClientWebSocket socket;

        public OtherPlayer(string name)
        {
            this.name = name;
            // The first Post runs while uid is still null, so sign-up goes out without headers.
            var signUp = JsonNode.Parse(Post("/signup", "{\"name\":\"" + name + "\"}"));
            uid = (string)signUp["uid"];
            token = (string)signUp["token"];
            // Login is sent after uid and token are set, so it carries them; session is still null
            // here.
            session = (string)JsonNode.Parse(Post("/login", ""))["session"];
        }

        string Post(string path, string body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://" + Address + path) { Content = new StringContent(body) };
            if (uid != null) { request.Headers.Add("uid", uid); request.Headers.Add("token", token); }
            if (session != null) request.Headers.Add("session", session);
            // The call blocks until the answer body is read; any error status is returned as body
            // text, not thrown.
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The arguments go out as a JSON array of strings.
        /// </summary>
        public void Cmd(string cmd, params string[] args) =>
            Post("/cmd", new JsonObject { ["cmd"] = cmd, ["args"] = new JsonArray(args.Select(a => (JsonNode)a).ToArray()) }.ToJsonString());

        // A chat message as the game sends it (ChatMessageInfo's keys), on the global or the clan channel.
        public void Say(string channel, string text, string clanId = "", string clanTag = "")
        {
            // The socket is opened on the first message and then reused.
            if (socket == null)
            {
                socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri("ws://" + Address + "/socket.io/?EIO=4&transport=websocket"), default).Wait();
                // In the Socket.IO protocol, "40" opens the default namespace and "42" prefixes an
                // event, which is sent as an array of the event name and its payload.
                Send("40");
                // The socket authenticates with the same uid, token and session as the HTTP calls.
                Send("42" + new JsonArray("authenticate", new JsonObject { ["uid"] = uid, ["token"] = token, ["session"] = session }).ToJsonString());
            }
            Send("42" + new JsonArray(channel, new JsonObject
            {
                ["pi"] = uid, ["pn"] = name, ["l"] = "2", ["h"] = "5", ["cr"] = "30", ["ci"] = clanId, ["ct"] = clanTag, ["tx"] = text, ["ty"] = "TID_TYPE_CHAT_MSG_NORMAL"
            }).ToJsonString());
        }

        /// <summary>
        /// Each packet is sent as one complete text frame, and the call blocks until it has gone.
        /// </summary>
        void Send(string packet) => socket.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, default).Wait();

        /// <summary>
        /// Only a socket opened by Say is disposed.
        /// </summary>
        public void Dispose() => socket?.Dispose();
    }
}

/// <summary>The rules under the chat and the clans, without a server.</summary>
public class SocialRuleTests : TestWorld
{
    /// <summary>
    /// Bad words are matched as whole words in any case, so words that merely contain one stay
    /// unchanged, and empty text stays empty.
    /// </summary>
    [Theory]
    [InlineData("you Shit", "you ****")]
    [InlineData("fucking hell, BITCH!", "******* hell, *****!")]
    [InlineData("Dickens and cocktails", "Dickens and cocktails")]
    [InlineData("", "")]
    public void TheFilterStarsOutWholeBadWordsInAnyCase(string text, string shown) => Assert.Equal(shown, new TextFilter().replaceBadWordsIfNecesary(text));

    [Fact]
    public void CellsOnTheWorldMapInAMessageBecomeLinksAndTheOthersStayText()
    {
        var row = PlayerLoop.Placeholder("Msg").AddComponent<GUIChatFullMessage>();
        // The row is initialised with null before any data is given to it.
        row.init(null);
        // Pairs joined by a comma or an x become links, but 5000x20 stays plain text.
        row.updateData(Message("go 12,34 or 700x5, not 5000x20"), new TextFilter());
        Assert.Equal("go <u><color=#00F4FFFF>12,34</color></u> or <u><color=#00F4FFFF>700x5</color></u>, not 5000x20", Text(row));
        Assert.Equal(new[] { (12, 34), (700, 5) }, row.getAllPoints().Select(p => (p.x, p.y)));
        row.updateData(Message("no cell here, shit"), new TextFilter());
        Assert.Equal("no cell here, ****", Text(row));
        Assert.Empty(row.getAllPoints());
        // The C# string holds a backslash and t, which the JSON parse in Message turns into a tab
        // character; the filter runs first and still leaves the cell link intact.
        row.updateData(Message("shit, go 12\\t34"), new TextFilter());             // filtered, and a tab between the numbers
        Assert.Equal("****, go <u><color=#00F4FFFF>12\t34</color></u>", Text(row));
        Assert.Equal(new[] { (12, 34) }, row.getAllPoints().Select(p => (p.x, p.y)));
    }

    /// <summary>
    /// The text is pasted into the JSON unescaped, so it must already be valid JSON string content.
    /// </summary>
    static ChatMessageInfo Message(string text) => new ChatMessageInfo(SimpleJSON.JSONNode.Parse("{\"pi\":\"7\",\"pn\":\"Bea\",\"tx\":\"" + text + "\",\"ty\":\"TID_TYPE_CHAT_MSG_NORMAL\"}"));
    static string Text(GUIChatFullMessage row) => row.transform.Find("RightSize/Text").GetComponent<TMPro.TextMeshProUGUI>().text;

    [Fact]
    public void AClanHasOneLeaderAndKnownRolesOnly()
    {
        // Member 1 holds role 4 with 30 crowns and member 2 role 0 with 12; the clan JSON gives no
        // totals.
        var clan = new ClanInfo(SimpleJSON.JSONNode.Parse("{\"ci\":\"c\",\"m\":[{\"i\":\"1\",\"r\":\"4\",\"cr\":\"30\"},{\"i\":\"2\",\"r\":\"0\",\"cr\":\"12\"}]}"));
        // 30 + 12 = 42 crowns across 2 members.
        Assert.Equal((2, 42), (clan.numMembers, clan.crowns));              // counted from the members when not given
        Assert.True(clan.canPromote(3));
        // Role 4 is already held, and role 5 is beyond the known roles.
        Assert.False(clan.canPromote(4));
        Assert.False(clan.canPromote(5));
        clan.members[0].role = 3;
        // With no member at role 4 any more, promoting to 4 is allowed.
        Assert.True(clan.canPromote(4));
    }

    [Fact]
    public void AScrollListShowsTheElementsAtItsPositionInItsRows()
    {
        var scroll = new GameObject("Scroll").AddComponent<UIInfiniteScroll>();
        scroll.content = new GameObject("Content").AddComponent<RectTransform>();
        for (int i = 0; i < 3; i++) new GameObject("Row" + i).transform.SetParent(scroll.content);
        var shown = new int[3];
        // Each row's fourth name character is its digit, so shown[k] records the element index row
        // k last displayed.
        scroll.onUpdateElement.AddListener((row, element) => shown[row.name[3] - '0'] = element);
        // Ten elements fill three rows: moving to the bottom shows 7, 8 and 9, since 10 − 3 = 7.
        scroll.SetNumElements(10);
        scroll.moveTop();
        Assert.Equal(new[] { 0, 1, 2 }, shown);
        Assert.False(scroll.isInBotBorder());
        scroll.moveBot();
        Assert.Equal(new[] { 7, 8, 9 }, shown);
        Assert.True(scroll.isInBotBorder());
        scroll.SetNumElements(11);                                           // a new message: the list stays at its bottom
        Assert.Equal(new[] { 8, 9, 10 }, shown);
    }
}
