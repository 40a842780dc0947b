// Stand-in for the game's server (not part of the game's code): a plain console program, state in memory, loaded from world.json.
//
// Address: GAME_SERVER "host:port" (default 127.0.0.1:18001); it listens on 127.0.0.1 and that port.
// HTTP, JSON bodies. The game sends the headers uid and token (after sign-up) and session (after login).
//   POST /signup                          -> 200 {"uid":"1","token":"..."}: a new player with world.json's starting village,
//                                            placed on the world map (optional body {"name":".."})
//   POST /login       uid, token          -> 200 {"session":"..","s":<server time, s>}; 404 unknown uid/token
//   GET  /version                         -> 200 {"v":"1.0.0"}
//   GET  /status                          -> 200 {"status":"online","s":<server time, s>}
//   GET  /ping                            -> 200 {} (internet check, latency)
//   GET  /state       uid, token, session -> 200 the player's game state, as GameStateVP400.loadPlayerGameState reads it
//                                            ({"meta":{"vp","s","sd"},"pi":..,"bm":{"t","e","b","du"},"ri","se","au",...})
//   GET  /bigmaptmpl                      -> 200 the world map: {"sectorSize":..,"sectorsPerRow":..,"n":[nodes]}
//   POST /cmd         uid, token, session -> 200 {} for every command; ChangeName, AddResource, BuyResources, MoveBuilding
//                     {"cmd":"UpgradeBuilding","args":["12",..]}   and SetSpell also change the server's copy of the state
//   wrong uid/token/session: 403; other paths: 404.
// socket.io v4 over websocket at /socket.io/?EIO=4&transport=websocket (engine.io 4 text frames, default namespace):
//   server: 0{"sid":..,"upgrades":[],"pingInterval":25000,"pingTimeout":20000,"maxPayload":1000000}; pings "2", the client answers "3"
//   client 40 -> server 40{"sid":..} and 42["authenticate",{}]
//   client 42["authenticate",{"uid":..,"token":..,"session":..}] -> 42["authenticated",{}] (wrong ones: 42["unauthorized",{}] and 41)
//   client 42["GetBigMapCellState",{"i":<sector index>}] -> 42["GetBigMapCellState",{"i":<sector index>,"n":[nodes of that sector]}]
//     (sector index = (y / sectorSize) * sectorsPerRow + x / sectorSize, cells as in the nodes' "m")
//   client 42["NodeUpdate",{"i":pid,"m":{"x":..,"y":..},"n":{fields}}] -> the node at "m" takes the fields, then every
//     authenticated socket gets 42["NodeUpdate",{"n":<whole node>}]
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
                Console.WriteLine($"cmd {cmd["cmd"]} uid={uid} args={text(cmd["args"] ?? new JsonArray())}");
                if (p == null) { status = 403; answer = new JsonObject(); break; }
                runCmd(p, (string)cmd["cmd"], cmd["args"]?.AsArray().Select(a => (string)a).ToArray() ?? new string[0]);
                answer = new JsonObject();
                break;
            default: status = 404; answer = new JsonObject(); break;
        }
    }
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    await ctx.Response.WriteAsync(text(answer));
});
app.Start();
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
    nodes.Add(new JsonObject
    {
        ["_id"] = p.uid, ["t"] = "70000", ["l"] = "1", ["m"] = new JsonObject { ["x"] = x.ToString(), ["y"] = y.ToString() },
        ["n"] = (string)pi["pn"], ["o"] = "0", ["sct"] = "0", ["fct"] = "0", ["dct"] = "0", ["cr"] = (string)pi["cr"], ["h"] = (string)pi["h"],
        ["ua"] = "0", ["c"] = new JsonObject { ["i"] = "", ["n"] = "", ["fct"] = "0" }
    });
    players[p.uid] = p;
    return p;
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
        case "SetSpell": p.state["se"] = new JsonArray(a.Where(t => t != "0").Select(t => (JsonNode)t).ToArray()); break;
    }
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
        if (ok) await peer.emit("authenticated", new JsonObject());
        else { await peer.emit("unauthorized", new JsonObject()); await peer.send("41"); }
        return;
    }
    if (peer.uid == null) return;
    switch (name)
    {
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

class Player { public string uid, token, session; public JsonObject state; }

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
