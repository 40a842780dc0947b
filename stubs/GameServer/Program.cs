// Stand-in for the game's server (not part of the game's code): a plain console program, state in memory, loaded from world.json.
//
// Address: GAME_SERVER "host:port" (default 127.0.0.1:18001); it listens on 127.0.0.1 and that port.
// HTTP, JSON bodies. The game sends the headers uid and token (after sign-up) and session (after login).
//   POST /signup                          -> 200 {"uid":"1","token":"..."}: a new player with world.json's starting village,
//                                            placed on the world map (optional body {"name":".."}), and the camp of its
//                                            tutorial battle ("tutorial<uid>", 70030) on the first free cell of x, y + 2, y + 4, ...
//   POST /login       uid, token          -> 200 {"session":"..","s":<server time, s>}; 404 unknown uid/token
//   GET  /version                         -> 200 {"v":"1.0.0"}
//   GET  /status                          -> 200 {"status":"online","s":<server time, s>}
//   GET  /ping                            -> 200 {} (internet check, latency)
//   GET  /state       uid, token, session -> 200 the player's game state, as GameStateVP400.loadPlayerGameState reads it
//                                            ({"meta":{"vp","s","sd"},"pi":..,"bm":{"t","e","b","du"},"ri","se","au",...})
//   GET  /bigmaptmpl                      -> 200 the world map: {"sectorSize":..,"sectorsPerRow":..,"n":[nodes]}
//   POST /cmd         uid, token, session -> 200 {} for every command; ChangeName, AddResource, BuyResources, MoveBuilding
//                     {"cmd":"UpgradeBuilding","args":["12",..]}   and SetSpell also change the server's copy of the state
//   POST /notify {"t":270001,"ct":<s>}    -> 200 {}; every authenticated socket gets 42["Notification",<the body>]: the server's
//                                            notice (for tests and curl), 270001 shutting down at "ct" (server time, s), 270002 shut down
//   GET  /enemy?i=<node id>  uid, token.. -> 200 the base of the world-map node attacked or scouted, as
//                                            loadEnemyPlayerGameState reads it: that player's state, or (a camp, a player
//                                            without an account) world.json's starting village with the node's id, name,
//                                            level, crowns and cell; 404 no such node
//   GET  /replay?i=<replay id>            -> 200 the long replay log kept for that id ({"meta",..,"dgs":..,"bi":..}); 404 none
//   EndBattle [result] keeps the result's replay ("ry": {"sry" short log, "lry" long log}): the long log under an id of its
//     own ("r2", "r3", ..., written into the short logs as their "i"; the long log keeps its own "i"), the short log in the
//     "ry" of the attacker (state 1, not seen) and of a defender with an account (state 0, alert); the attacker gets the
//     loot "r.l" {"g","f","s"} and the mana left "ma", both the crowns "acr"/"dcr"; the attacker's troops "au" lose those
//     put on the field ("u"; its army move home already carries the rest); the defender's node is no longer under attack
//     ("ua" 0).
//   world.json "replays": the long logs kept from the start ("dgs" left out: the starting village); the starting village's
//     "ry" holds their short logs: a new player has none, and they become its own (defender "di"/"dn", the battle ended 10
//     minutes before) at its first login after its village has loaded in full (UpdateAreaQuests), as attacks while it was away.
//   wrong uid/token/session: 403; other paths: 404.
// socket.io v4 over websocket at /socket.io/?EIO=4&transport=websocket (engine.io 4 text frames, default namespace):
//   server: 0{"sid":..,"upgrades":[],"pingInterval":25000,"pingTimeout":20000,"maxPayload":1000000}; pings "2", the client answers "3"
//   client 40 -> server 40{"sid":..} and 42["authenticate",{}]
//   client 42["authenticate",{"uid":..,"token":..,"session":..}] -> 42["authenticated",{}] (wrong ones: 42["unauthorized",{}] and 41)
//   client 42["GetBigMapCellState",{"i":<sector index>}] -> 42["GetBigMapCellState",{"i":<sector index>,"n":[nodes of that sector]}]
//     (sector index = (y / sectorSize) * sectorsPerRow + x / sectorSize, cells as in the nodes' "m")
//   client 42["NodeUpdate",{"i":pid,"m":{"x":..,"y":..},"n":{fields}}] -> the node at "m" takes the fields, then every
//     authenticated socket gets 42["NodeUpdate",{"n":<whole node>}]
// Clans (world.json "clans", see clanCmd) answer these commands: RequestClanInfo [clan id] -> {"c":clan with members};
//   SearchClan [text] -> {"c":[clans whose name or tag holds it]}; JoinClan [clan id, player id, name, crowns, honor,
//   level]; LeaveClan [clan id, player id] (leaving, or a kick); ChangeClanRole [clan id, member id, role];
//   IdToCell [player id] -> {"m":{"x","y"}} of its village (-1: none); RequestSupportDetails [player id] -> {"occupied","total"}
//   (world.json "supports" by player id, else 0 of 20).
// World-map moves (the game's move JSON: "i" id, "t" kind, "pid" player, "oid"/"did" origin/destination node, "ox","oy","dx","dy"
//   cells, "ct" arrival time, "u"/"su" troops ...), commands [args] -> answer, then the socket event every authenticated socket gets:
//   CreateMove [move] -> {"i":new id}, 42["CreateMove",move with that id]. A village move (t 70017) onto or next to another node
//     (or onto another village move's cell) is refused at once: 42["CancelMove",{"i":id}]. It sets the player's "mbcdct" to now
//     + world.json "moveBaseCooldownSec"; when it is due (2 s after "ct") the village goes there: 42["NodeRemoved",{"n":{"x","y"}}]
//     of the old cell and 42["NodeUpdate",{"n":node}]
//   RecallMove [move, reason], BoostMove [move] -> {}, the player's move of that "i" is replaced: 42["RecallMove"|"BoostMove",move]
//   CancelMove [id] (the move goes), FinishNowMove [id] ("ct" becomes now) -> {}, 42["CancelMove"|"FinishNowMove",{"i":id}]
//   FinishNowMoveBaseColdDownTime -> {}, "mbcdct" 0
//   Teleport -> {"m":{"x","y"}}: the village goes to the first free cell from world.json "teleportCell" on (x + 2 each step),
//     with the same two node events (a village move of the player not settled yet is settled first)
//   client 42["AllMoves"] (and, unasked, right after "authenticated") -> 42["AllMoves",{"m":[moves]}]: those not arrived yet, and
//     the armies and scouts waiting where they went (until recalled or canceled)
// Chat: client 42["ChatJoin",{}] -> 42["ChatHistory",{"m":[messages]}] and 42["ClanChatHistory",{"m":[its clan's messages]}];
//   client 42["ChatMessage",{message}] -> every authenticated socket gets 42["ChatMessage",{message + "t":<time, s>}];
//   client 42["ClanChatMessage",{message}] -> the sockets of the members of the message's clan "ci" and the sender get it.
// Each request, command and socket event is printed on one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static Json;

var setting = Environment.GetEnvironmentVariable("GAME_SERVER");
if (string.IsNullOrEmpty(setting)) setting = "127.0.0.1:18001";
int port = int.Parse(setting.Substring(setting.LastIndexOf(':') + 1));

var world = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.json"))).AsObject();
var bigMap = world["bigMap"].AsObject();
var nodes = bigMap["n"].AsArray();
var players = new Dictionary<string, Player>();
var sockets = new List<Peer>();
var gate = new object();
int lastUid = 0;
var clans = world["clans"]?.AsArray() ?? new JsonArray();
var chat = new List<JsonNode>();
var clanChat = new Dictionary<string, List<JsonNode>>();
var supports = (world["supports"]?.AsObject() ?? new JsonObject()).ToDictionary(kv => kv.Key, kv => kv.Value.DeepClone().AsObject());
var moves = new List<JsonObject>();
int lastMoveId = 1000000;
const int MOVE_BASE = 70017;
var inv = System.Globalization.CultureInfo.InvariantCulture;
foreach (var c in clans) foreach (var m in c["m"].AsArray()) setPlayerClan((string)m["i"], c.AsObject());
var replays = new Dictionary<string, JsonNode>();
foreach (var r in world["replays"]?.AsObject() ?? new JsonObject())
{
    var log = r.Value.DeepClone();
    log["dgs"] = world["village"].DeepClone();
    replays[r.Key] = log;
}

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.UseWebSockets();
app.Run(async ctx =>
{
    var req = ctx.Request;
    string uid = req.Headers["uid"], token = req.Headers["token"], session = req.Headers["session"];
    if (req.Path == "/socket.io/" || req.Path == "/socket.io")
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        Console.WriteLine("io connect " + req.QueryString);
        await runSocket(await ctx.WebSockets.AcceptWebSocketAsync());
        return;
    }
    string body = await new StreamReader(req.Body).ReadToEndAsync();
    if (req.Path != "/cmd") Console.WriteLine($"req {req.Method} {req.Path}{(uid != null ? " uid=" + uid : "")} {body}".TrimEnd());
    int status = 200;
    JsonNode answer;
    var pushes = new List<(string, JsonNode)>();
    lock (gate)
    {
        Player p = find(uid, token, session);
        switch (req.Method + " " + req.Path)
        {
            case "POST /signup":
                var name = body.Length > 0 ? (string)JsonNode.Parse(body)?["name"] : null;
                p = signUp(name);
                answer = new JsonObject { ["uid"] = p.uid, ["token"] = p.token };
                break;
            case "POST /login":
                if (uid != null && players.TryGetValue(uid, out p) && p.token == token)
                {
                    p.session = Guid.NewGuid().ToString("N");
                    if (p.villageShown && !p.defended) defended(p);
                    answer = new JsonObject { ["session"] = p.session, ["s"] = now() };
                }
                else { status = 404; answer = new JsonObject(); }
                break;
            case "GET /version": answer = new JsonObject { ["v"] = (string)world["version"] }; break;
            case "GET /status": answer = new JsonObject { ["status"] = "online", ["s"] = now() }; break;
            case "GET /ping": answer = new JsonObject(); break;
            case "GET /bigmaptmpl": answer = bigMap.DeepClone(); break;
            case "GET /state":
                if (p == null) { status = 403; answer = new JsonObject(); break; }
                answer = p.state.DeepClone();
                answer["meta"] = new JsonObject { ["vp"] = "4.00", ["s"] = now(), ["sd"] = "0" };
                break;
            case "POST /cmd":
                var cmd = JsonNode.Parse(body);
                string printed = text(cmd["args"] ?? new JsonArray()); // a long one (EndBattle's replay) cut short
                Console.WriteLine($"cmd {cmd["cmd"]} uid={uid} args={(printed.Length > 400 ? printed.Substring(0, 400) + $"... ({printed.Length} chars)" : printed)}");
                if (p == null) { status = 403; answer = new JsonObject(); break; }
                string[] cmdArgs = cmd["args"]?.AsArray().Select(a => (string)a).ToArray() ?? new string[0];
                answer = clanCmd((string)cmd["cmd"], cmdArgs, ref status) ?? moveCmd(p, (string)cmd["cmd"], cmdArgs, pushes);
                if (answer != null) break;
                runCmd(p, (string)cmd["cmd"], cmdArgs);
                answer = new JsonObject();
                break;
            case "POST /notify": pushes.Add(("Notification", JsonNode.Parse(body))); answer = new JsonObject(); break;
            case "GET /enemy":
            case "GET /replay":
                JsonNode kept = p == null ? null : req.Path == "/enemy" ? enemyBase(req.Query["i"]) : replays.GetValueOrDefault((string)req.Query["i"] ?? "")?.DeepClone();
                status = p == null ? 403 : kept == null ? 404 : 200;
                answer = kept ?? new JsonObject();
                if (kept != null) answer["meta"] = new JsonObject { ["vp"] = "4.00", ["s"] = now(), ["sd"] = "0" };
                break;
            default: status = 404; answer = new JsonObject(); break;
        }
    }
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    await ctx.Response.WriteAsync(text(answer));
    await push(pushes);
});
app.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        await Task.Delay(1000);
        var due = new List<(string, JsonNode)>();
        lock (gate) settleMoves(due);
        await push(due);
    }
});
Console.WriteLine($"GameServer listening on http://127.0.0.1:{port}");
app.WaitForShutdown();

double now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

Player find(string uid, string token, string session) =>
    uid != null && players.TryGetValue(uid, out var p) && p.token == token && p.session != null && p.session == session ? p : null;

// A new player: a copy of the starting village, and a node of its own on the world map next to the starting cell.
Player signUp(string name)
{
    var p = new Player { uid = (++lastUid).ToString(), token = Guid.NewGuid().ToString("N"), state = world["village"].DeepClone().AsObject() };
    var pi = p.state["pi"];
    pi["pid"] = p.uid;
    pi["pn"] = name ?? (string)pi["pn"] + p.uid;
    int x = num(pi["m"]["x"]), y = num(pi["m"]["y"]);
    while (nodeAt(x, y) != null) x += 2;
    pi["m"] = new JsonObject { ["x"] = x.ToString(), ["y"] = y.ToString() };
    p.state["ry"] = new JsonArray(); // a new player has not been attacked yet (see defended)
    nodes.Add(newNode(p.uid, "70000", x, y, (string)pi["pn"], (string)pi["cr"], (string)pi["h"]));
    // The tutorial's camp (70030) for the player's first battle, on the first free cell from two cells off the village.
    int cy = y + 2;
    while (nodeAt(x, cy) != null) cy += 2;
    nodes.Add(newNode("tutorial" + p.uid, "70030", x, cy, "", "0", "0"));
    players[p.uid] = p;
    return p;
}

JsonObject newNode(string id, string t, int x, int y, string name, string crowns, string honor) => new JsonObject
{
    ["_id"] = id, ["t"] = t, ["l"] = "1", ["m"] = new JsonObject { ["x"] = x.ToString(), ["y"] = y.ToString() },
    ["n"] = name, ["o"] = "0", ["sct"] = "0", ["fct"] = "0", ["dct"] = "0", ["cr"] = crowns, ["h"] = honor,
    ["ua"] = "0", ["c"] = new JsonObject { ["i"] = "", ["n"] = "", ["fct"] = "0" }
};

// The starting defences (world.json's starting village "ry") come while the player is away, once it has a village to
// defend (its village has loaded in full: not while its tutorial's first battle runs): they are its own at the next
// login, ended 10 minutes before.
void defended(Player p)
{
    p.defended = true;
    foreach (var starting in world["village"]["ry"].AsArray())
    {
        var log = starting.DeepClone();
        log["di"] = p.uid;
        log["dn"] = (string)p.state["pi"]["pn"];
        var ts = log["bi"]["ts"];
        double t = now() - 600;
        ts["st"] = (t - dbl(ts["ct"]) + dbl(ts["st"])).ToString(inv);
        ts["ct"] = t.ToString(inv);
        p.state["ry"].AsArray().Add(log);
    }
}

// The base of the node attacked or scouted (null: no such node), see GET /enemy.
JsonNode enemyBase(string id)
{
    var node = nodes.FirstOrDefault(n => (string)n["_id"] == id);
    if (node == null) return null;
    if (players.TryGetValue(id, out var owner)) return owner.state.DeepClone();
    var state = world["village"].DeepClone();
    state["ry"] = new JsonArray();
    var pi = state["pi"];
    pi["pid"] = id;
    foreach (var (k, from) in new[] { ("pn", "n"), ("l", "l"), ("cr", "cr") }) pi[k] = (string)node[from];
    pi["m"] = node["m"].DeepClone();
    return state;
}

JsonNode nodeAt(int x, int y) => nodes.FirstOrDefault(n => num(n["m"]["x"]) == x && num(n["m"]["y"]) == y);

int sectorOf(JsonNode n)
{
    int size = num(bigMap["sectorSize"]);
    return num(n["m"]["y"]) / size * num(bigMap["sectorsPerRow"]) + num(n["m"]["x"]) / size;
}

// Commands change the server's copy only where that is plain bookkeeping; all others are just acknowledged.
void runCmd(Player p, string cmd, string[] a)
{
    var pi = p.state["pi"];
    switch (cmd)
    {
        case "UpdateAreaQuests": p.villageShown = true; break; // sent once the player's village has loaded in full
        case "ChangeName":
            pi["pn"] = a[0];
            var own = nodes.FirstOrDefault(n => (string)n["_id"] == p.uid);
            if (own != null) own["n"] = a[0];
            break;
        case "AddResource": // gold, food, gems, stones
            string[] keys = { "g", "f", "ge", "s" };
            for (int i = 0; i < a.Length && i < keys.Length; i++) pi[keys[i]] = (num(pi[keys[i]]) + int.Parse(a[i])).ToString();
            break;
        case "BuyResources": // resource TID, amount
            string key = a[0] switch { "60000" => "ge", "60001" => "g", "60002" => "ma", "60003" => "f", "60006" => "s", _ => null };
            if (key != null) pi[key] = (num(pi[key]) + int.Parse(a[1])).ToString();
            break;
        case "MoveBuilding": // [{"i":id,"x":x,"y":y},...]
            foreach (var m in JsonNode.Parse(a[0]).AsArray())
            {
                var moved = p.state["bm"]["b"].AsArray().FirstOrDefault(b => num(b["i"]) == num(m["i"]));
                if (moved != null) { moved["x"] = num(m["x"]).ToString(); moved["y"] = num(m["y"]).ToString(); }
            }
            break;
        case "EndBattle":
            var result = JsonNode.Parse(a[0]);
            var replayId = "r" + (replays.Count + 1); // a replay of its own: the long log's "i" is the same for like bases
            replays[replayId] = result["ry"]["lry"].DeepClone();
            foreach (var (pid, seen) in new[] { ((string)result["ai"], "1"), ((string)result["di"], "0") })
            {
                if (!players.TryGetValue(pid ?? "", out var who)) continue;
                var sry = result["ry"]["sry"].DeepClone();
                sry["s"] = seen;
                sry["i"] = replayId;
                who.state["ry"].AsArray().Add(sry);
                who.state["pi"]["cr"] = (string)result[pid == p.uid ? "acr" : "dcr"];
            }
            foreach (var k in new[] { "g", "f", "s" }) pi[k] = (num(pi[k]) + num(result["r"]["l"][k])).ToString();
            var defender = nodes.FirstOrDefault(n => (string)n["_id"] == (string)result["di"]);
            if (defender != null) defender["ua"] = "0"; // no longer under attack
            // The troops put on the field ("u": "s" of each) are no longer the player's ("au"; the army move home, as its
            // RecallMove gave it, carries the rest); a used support army does not come back.
            foreach (var dead in result["u"].AsArray())
                foreach (var u in p.state["au"].AsArray().Where(u => num(u["t"]) == num(dead["t"])))
                    u["c"] = Math.Max(0, num(u["c"]) - num(dead["s"])).ToString();
            var army = moves.FirstOrDefault(m => (string)m["pid"] == p.uid && num(m["t"]) == 70014);
            if (army != null && result["su"].AsArray().Count > 0) army["su"] = new JsonArray();
            pi["ma"] = num(result["ma"]).ToString();
            break;
        case "SetSpell": p.state["se"] = new JsonArray(a.Where(t => t != "0").Select(t => (JsonNode)t).ToArray()); break;
    }
}

// The move commands' answers (null: not a move command); pushes gets the socket events they cause.
JsonNode moveCmd(Player p, string cmd, string[] a, List<(string, JsonNode)> pushes)
{
    switch (cmd)
    {
        case "CreateMove":
        {
            var m = JsonNode.Parse(a[0]).AsObject();
            m["i"] = (++lastMoveId).ToString();
            m["pid"] = p.uid;
            moves.Add(m);
            pushes.Add(("CreateMove", m.DeepClone()));
            if (num(m["t"]) == MOVE_BASE)
            {
                p.state["mbcdct"] = ((int)now() + num(world["moveBaseCooldownSec"])).ToString();
                int dx = num(m["dx"]), dy = num(m["dy"]);
                if (!freeCell(dx, dy, p.uid) || moves.Any(o => o != m && num(o["t"]) == MOVE_BASE && num(o["dx"]) == dx && num(o["dy"]) == dy))
                {
                    moves.Remove(m);
                    pushes.Add(("CancelMove", new JsonObject { ["i"] = (string)m["i"] }));
                }
            }
            return new JsonObject { ["i"] = (string)m["i"] };
        }
        case "RecallMove":
        case "BoostMove":
        {
            var m = JsonNode.Parse(a[0]).AsObject();
            int i = moves.FindIndex(o => num(o["i"]) == num(m["i"]) && (string)o["pid"] == p.uid);
            if (i == -1) return new JsonObject();
            m["pid"] = p.uid;
            moves[i] = m;
            pushes.Add((cmd, m.DeepClone()));
            return new JsonObject();
        }
        case "CancelMove":
        case "FinishNowMove":
        {
            int i = moves.FindIndex(o => num(o["i"]) == num(a[0]) && (string)o["pid"] == p.uid);
            if (i == -1) return new JsonObject();
            if (cmd == "CancelMove") moves.RemoveAt(i);
            else moves[i]["ct"] = now().ToString(inv);
            pushes.Add((cmd, new JsonObject { ["i"] = a[0] }));
            return new JsonObject();
        }
        case "FinishNowMoveBaseColdDownTime":
            p.state["mbcdct"] = "0";
            return new JsonObject();
        case "Teleport":
        {
            // A village move that has arrived but is not settled yet goes first.
            foreach (var due in moves.Where(o => (string)o["pid"] == p.uid && num(o["t"]) == MOVE_BASE).ToList())
            {
                moveVillage(p.uid, num(due["dx"]), num(due["dy"]), pushes);
                moves.Remove(due);
            }
            int x = num(world["teleportCell"]["x"]), y = num(world["teleportCell"]["y"]);
            while (!freeCell(x, y, p.uid)) x += 2;
            moveVillage(p.uid, x, y, pushes);
            return new JsonObject { ["m"] = new JsonObject { ["x"] = x.ToString(), ["y"] = y.ToString() } };
        }
    }
    return null;
}

// No node but the player's own on the cell or next to it.
bool freeCell(int x, int y, string pid) =>
    !nodes.Any(n => (string)n["_id"] != pid && Math.Abs(num(n["m"]["x"]) - x) <= 1 && Math.Abs(num(n["m"]["y"]) - y) <= 1);

double dbl(JsonNode n) => n == null ? 0 : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? double.Parse((string)n, inv) : (double)n;

// The player's village (its node and "pi" "m") goes to the cell.
void moveVillage(string pid, int x, int y, List<(string, JsonNode)> pushes)
{
    var node = nodes.FirstOrDefault(n => (string)n["_id"] == pid);
    var cell = new JsonObject { ["x"] = x.ToString(), ["y"] = y.ToString() };
    if (players.TryGetValue(pid, out var owner)) owner.state["pi"]["m"] = cell.DeepClone();
    if (node == null) return;
    pushes.Add(("NodeRemoved", new JsonObject { ["n"] = node["m"].DeepClone() }));
    node["m"] = cell;
    pushes.Add(("NodeUpdate", new JsonObject { ["n"] = node.DeepClone() }));
}

// Village moves that are due move their village; moves that have arrived and do not wait there are dropped.
void settleMoves(List<(string, JsonNode)> pushes)
{
    double t = now();
    foreach (var m in moves.ToArray())
    {
        if (dbl(m["ct"]) > t) continue;
        if (num(m["t"]) == MOVE_BASE)
        {
            if (dbl(m["ct"]) + 2 > t) continue;
            moveVillage((string)m["pid"], num(m["dx"]), num(m["dy"]), pushes);
            moves.Remove(m);
        }
        else if (!waits(m)) moves.Remove(m);
    }
}

// An army or a scout that went to another node waits there.
bool waits(JsonNode m) => (num(m["t"]) == 70013 || num(m["t"]) == 70014) && (string)m["did"] != (string)m["pid"];

JsonObject allMoves()
{
    double t = now();
    return new JsonObject { ["m"] = new JsonArray(moves.Where(m => dbl(m["ct"]) > t || waits(m)).Select(m => m.DeepClone()).ToArray()) };
}

// Sends each event to every authenticated socket.
async Task push(List<(string, JsonNode)> events)
{
    if (events.Count == 0) return;
    Peer[] all;
    lock (gate) all = sockets.ToArray();
    foreach (var (name, data) in events)
        foreach (var s in all) await s.emit(name, data.DeepClone());
}

// Clans: world.json "clans": [{"ci" id,"cn" name,"ct" tag,"cd" description,"cco" country,"crc" crowns needed,"ch" honor,
// "cbc","cic","cicc" flag,"m":[{"i" player id,"n" name,"r" role (4 leader),"cr" crowns,"h" honor,"l" level}]}].
JsonObject clanById(string id) => clans.FirstOrDefault(c => (string)c["ci"] == id)?.AsObject();
JsonObject clanOf(string pid) => clans.FirstOrDefault(c => c["m"].AsArray().Any(m => (string)m["i"] == pid))?.AsObject();

// A clan as the answers carry it: with its number of members "cnm" and crowns "ccr", its members only when asked.
JsonObject clanAnswer(JsonObject c, bool withMembers)
{
    var a = c.DeepClone().AsObject();
    a["cnm"] = c["m"].AsArray().Count.ToString();
    a["ccr"] = c["m"].AsArray().Sum(m => num(m["cr"])).ToString();
    if (!withMembers) a.Remove("m");
    return a;
}

// The player's clan (null: none) in its game state ("clan", as GameStateVP400 reads it) and on its world map node ("clan").
void setPlayerClan(string pid, JsonObject c)
{
    var info = c == null ? null : new JsonObject { ["ci"] = (string)c["ci"], ["cn"] = (string)c["cn"], ["ct"] = (string)c["ct"],
        ["cbc"] = (string)c["cbc"], ["cic"] = (string)c["cic"], ["cicc"] = (string)c["cicc"], ["ch"] = (string)c["ch"] };
    if (players.TryGetValue(pid, out var pl)) { if (info == null) pl.state.Remove("clan"); else pl.state["clan"] = info.DeepClone(); }
    var node = nodes.FirstOrDefault(n => (string)n["_id"] == pid)?.AsObject();
    if (node != null) { if (info == null) node.Remove("clan"); else node["clan"] = info.DeepClone(); }
}

// The clan commands' answers (null: not a clan command). A clan holds at most 50 members (the game's CLAN_MAX_MEMBERS).
JsonNode clanCmd(string cmd, string[] a, ref int status)
{
    string arg(int i) => i < a.Length ? a[i] : "";
    JsonObject clan = clanById(arg(0));
    JsonNode member = clan?["m"].AsArray().FirstOrDefault(m => (string)m["i"] == arg(1));
    switch (cmd)
    {
        case "RequestClanInfo":
            if (clan == null) { status = 404; return new JsonObject(); }
            return new JsonObject { ["c"] = clanAnswer(clan, true) };
        case "SearchClan":
            string q = arg(0).ToLowerInvariant();
            return new JsonObject { ["c"] = new JsonArray(clans.Where(c => ((string)c["cn"]).ToLowerInvariant().Contains(q) || ((string)c["ct"]).ToLowerInvariant().Contains(q))
                .Select(c => (JsonNode)clanAnswer(c.AsObject(), false)).OrderByDescending(c => num(c["ccr"])).Take(50).ToArray()) };
        case "JoinClan":
            if (clan == null) { status = 404; return new JsonObject(); }
            var members = clan["m"].AsArray();
            if (clanOf(arg(1)) != null || members.Count >= 50 || num(arg(3)) < num(clan["crc"])) { status = 409; return new JsonObject(); }
            members.Add(new JsonObject { ["i"] = arg(1), ["n"] = arg(2), ["r"] = members.Count == 0 ? "4" : "0", ["cr"] = arg(3), ["h"] = arg(4), ["l"] = arg(5) });
            setPlayerClan(arg(1), clan);
            return new JsonObject();
        case "LeaveClan":
            if (member == null) { status = 404; return new JsonObject(); }
            clan["m"].AsArray().Remove(member);
            setPlayerClan(arg(1), null);
            return new JsonObject();
        case "ChangeClanRole":
            if (member == null) { status = 404; return new JsonObject(); }
            member["r"] = arg(2);
            return new JsonObject();
        case "IdToCell":
            var village = nodes.FirstOrDefault(n => (string)n["_id"] == arg(0));
            return new JsonObject { ["m"] = village != null ? village["m"].DeepClone() : new JsonObject { ["x"] = "-1", ["y"] = "-1" } };
        case "RequestSupportDetails": // room for troops sent by clan mates: 20 housing space each player
            if (!supports.TryGetValue(arg(0), out var support)) supports[arg(0)] = support = new JsonObject { ["occupied"] = 0, ["total"] = 20 };
            return support.DeepClone();
    }
    return null;
}

// Chat: the last 100 messages of the global channel and of each clan's.
async Task chatEvent(Peer peer, string name, JsonNode data)
{
    if (name == "ChatJoin")
    {
        JsonArray global, own;
        lock (gate)
        {
            global = new JsonArray(chat.Select(m => m.DeepClone()).ToArray());
            var c = clanOf(peer.uid);
            own = new JsonArray(c != null && clanChat.TryGetValue((string)c["ci"], out var l) ? l.Select(m => m.DeepClone()).ToArray() : new JsonNode[0]);
        }
        await peer.emit("ChatHistory", new JsonObject { ["m"] = global });
        await peer.emit("ClanChatHistory", new JsonObject { ["m"] = own });
        return;
    }
    if (data is not JsonObject) return;
    var msg = data.DeepClone().AsObject();
    msg["t"] = now();
    Peer[] to;
    lock (gate)
    {
        List<JsonNode> kept = chat;
        to = sockets.ToArray();
        if (name == "ClanChatMessage")
        {
            var c = clanById((string)msg["ci"]);
            if (c == null) return;
            if (!clanChat.TryGetValue((string)c["ci"], out kept)) clanChat[(string)c["ci"]] = kept = new List<JsonNode>();
            to = to.Where(s => s == peer || c["m"].AsArray().Any(m => (string)m["i"] == s.uid)).ToArray();
        }
        kept.Add(msg);
        if (kept.Count > 100) kept.RemoveAt(0);
    }
    foreach (var s in to) await s.emit(name, msg.DeepClone());
}

// One engine.io/socket.io connection: handshake, pings, events.
async Task runSocket(WebSocket ws)
{
    var peer = new Peer { ws = ws, sid = Guid.NewGuid().ToString("N") };
    await peer.send("0" + new JsonObject { ["sid"] = peer.sid, ["upgrades"] = new JsonArray(), ["pingInterval"] = 25000, ["pingTimeout"] = 20000, ["maxPayload"] = 1000000 }.ToJsonString());
    var pinger = Task.Run(async () =>
    {
        while (ws.State == WebSocketState.Open) { await Task.Delay(25000); await peer.send("2"); }
    });
    var buf = new byte[64 * 1024];
    var text = new StringBuilder();
    try
    {
        while (ws.State == WebSocketState.Open)
        {
            var r = await ws.ReceiveAsync(buf, CancellationToken.None);
            if (r.MessageType == WebSocketMessageType.Close) break;
            text.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
            if (!r.EndOfMessage) continue;
            string packet = text.ToString();
            text.Clear();
            if (packet == "2") await peer.send("3");
            else if (packet.StartsWith("40")) { await peer.send("40" + new JsonObject { ["sid"] = peer.sid }.ToJsonString()); await peer.emit("authenticate", new JsonObject()); }
            else if (packet.StartsWith("41")) break;
            else if (packet.StartsWith("42")) await onEvent(peer, JsonNode.Parse(packet.Substring(2).TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9')).AsArray());
        }
    }
    catch (WebSocketException) { }
    lock (gate) sockets.Remove(peer);
    Console.WriteLine($"io disconnect uid={peer.uid}");
}

async Task onEvent(Peer peer, JsonArray ev)
{
    string name = (string)ev[0];
    var data = ev.Count > 1 ? ev[1] : null;
    if (data is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("{")) data = JsonNode.Parse(s);
    Console.WriteLine($"io {name} uid={peer.uid} {(data == null ? "" : text(data))}".TrimEnd());
    if (name == "authenticate")
    {
        bool ok;
        lock (gate)
        {
            ok = find((string)data?["uid"], (string)data?["token"], (string)data?["session"]) != null;
            if (ok) { peer.uid = (string)data["uid"]; sockets.Add(peer); }
        }
        if (ok)
        {
            await peer.emit("authenticated", new JsonObject());
            JsonObject all;
            lock (gate) all = allMoves();
            await peer.emit("AllMoves", all);
        }
        else { await peer.emit("unauthorized", new JsonObject()); await peer.send("41"); }
        return;
    }
    if (peer.uid == null) return;
    switch (name)
    {
        case "ChatJoin":
        case "ChatMessage":
        case "ClanChatMessage":
            await chatEvent(peer, name, data);
            break;
        case "AllMoves":
            JsonObject current;
            lock (gate) current = allMoves();
            await peer.emit("AllMoves", current);
            break;
        case "GetBigMapCellState":
            int cell = num(data["i"]);
            JsonArray inCell;
            lock (gate) inCell = new JsonArray(nodes.Where(n => sectorOf(n) == cell).Select(n => n.DeepClone()).ToArray());
            await peer.emit("GetBigMapCellState", new JsonObject { ["i"] = cell, ["n"] = inCell });
            break;
        case "NodeUpdate":
            JsonNode node;
            Peer[] all;
            lock (gate)
            {
                node = nodeAt(num(data["m"]["x"]), num(data["m"]["y"]));
                if (node != null) foreach (var f in data["n"].AsObject().ToList()) node[f.Key] = f.Value?.DeepClone();
                node = node?.DeepClone();
                all = sockets.ToArray();
            }
            if (node != null) foreach (var other in all) await other.emit("NodeUpdate", new JsonObject { ["n"] = node.DeepClone() });
            break;
    }
}

static class Json
{
    // JSON text as written (quotes inside strings not turned into \u0022).
    public static string text(JsonNode n) => n.ToJsonString(new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    // Numbers in the game's JSON come as strings or as numbers.
    public static int num(JsonNode n) => n == null ? 0 : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? (int)double.Parse((string)n, System.Globalization.CultureInfo.InvariantCulture) : (int)(double)n;
}

class Player { public string uid, token, session; public JsonObject state; public bool villageShown, defended; }

class Peer
{
    public WebSocket ws;
    public string sid, uid;
    readonly SemaphoreSlim sending = new SemaphoreSlim(1);
    public async Task send(string packet)
    {
        await sending.WaitAsync();
        try { if (ws.State == WebSocketState.Open) await ws.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { }
        finally { sending.Release(); }
    }
    public Task emit(string name, JsonNode data) => send("42" + text(new JsonArray(name, data)));
}
