// Stand-in for the Unity socket.io plugin (SocketIOComponent, SocketIOEvent, its JSONObject), over the SocketIOClient NuGet package (socket.io v4, websocket only).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;

namespace SocketIO
{
    /// <summary>An event received on the socket: its name and first argument (JSON text and parsed node).</summary>
    public class SocketIOEvent
    {
        public string name;
        public string data;
        public JSONNode dataNode;
        public SocketIOEvent(string name, string data)
        {
            this.name = name;
            this.data = data;
            dataNode = string.IsNullOrEmpty(data) ? null : JSONNode.Parse(data);
        }
        public override string ToString() { return "SocketIOEvent " + name + " " + data; }
    }

    /// <summary>The plugin's JSON object type: here a SimpleJSON object, made from string pairs.</summary>
    public class JSONObject : JSONClass
    {
        public JSONObject() { }
        public JSONObject(Dictionary<string, string> fields) { foreach (var kv in fields) this[kv.Key] = kv.Value; }
    }

    /// <summary>
    /// A socket.io client as a component. Events arrive on the socket's threads and wait in a queue; Update hands
    /// them to the handlers on the main thread. "connect", "disconnect" and "error" come through the same queue.
    /// The server's host:port is the setting GAME_SERVER (default 127.0.0.1:18001), not the one in url.
    /// </summary>
    public class SocketIOComponent : MonoBehaviour
    {
        public string url = "ws://127.0.0.1:18001/socket.io/?EIO=4&transport=websocket";

        volatile SocketIOClient.SocketIO socket;
        int connected;
        Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        readonly Queue<SocketIOEvent> eventQueue = new Queue<SocketIOEvent>();

        public virtual void Awake()
        {
            handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
            lock (eventQueue) eventQueue.Clear();
        }

        /// <summary>Makes the client for url (path taken from url, host:port from GAME_SERVER).</summary>
        public void init()
        {
            abort();
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(server)) server = "127.0.0.1:18001";
            string path = new Uri(url).AbsolutePath.TrimEnd('/');
            var options = new SocketIOClient.SocketIOOptions
            {
                EIO = SocketIOClient.Common.EngineIO.V4,
                Transport = SocketIOClient.Common.TransportProtocol.WebSocket,
                AutoUpgrade = false,
                Path = path.Length > 0 ? path : "/socket.io",
                Reconnection = false,
                ConnectionTimeout = TimeSpan.FromSeconds(10),
            };
            var s = new SocketIOClient.SocketIO(new Uri("http://" + server), options, null);
            s.OnConnected += (o, e) => { if (socket != s) return; connected = 1; Enqueue(new SocketIOEvent("connect", null)); };
            s.OnDisconnected += (o, reason) => { if (socket == s && Interlocked.Exchange(ref connected, 0) == 1) Enqueue(new SocketIOEvent("disconnect", null)); };
            s.OnError += (o, err) => { if (socket == s) Enqueue(new SocketIOEvent("error", new JSONData(err).ToString())); };
            s.OnAny((name, ctx) =>
            {
                string data = null;
                try { data = ctx.GetValue<JsonNode>(0)?.ToJsonString(); } catch (Exception) { }
                if (socket == s) Enqueue(new SocketIOEvent(name, data));
                return Task.CompletedTask;
            });
            socket = s;
        }

        void Enqueue(SocketIOEvent e) { lock (eventQueue) eventQueue.Enqueue(e); }

        /// <summary>Connects in the background: three tries a second apart, then an "error" event.</summary>
        public void Connect()
        {
            var s = socket;
            if (s == null) return;
            Task.Run(async () =>
            {
                string error = null;
                for (int i = 0; i < 3 && socket == s; i++)
                {
                    if (i > 0) await Task.Delay(1000);
                    try { await s.ConnectAsync(); return; }
                    catch (Exception ex) { error = ex.GetBaseException().Message; }
                }
                if (socket == s) Enqueue(new SocketIOEvent("error", new JSONData(error).ToString()));
            });
        }

        public void Close()
        {
            var s = socket;
            if (s != null && s.Connected) s.DisconnectAsync().ContinueWith(t => { });
        }

        /// <summary>Drops the client at once: no more events, no reconnecting.</summary>
        public void abort()
        {
            var s = socket;
            socket = null;
            if (s != null) try { s.Dispose(); } catch (Exception) { }
        }

        public void Emit(string ev) { Send(ev, null); }
        public void Emit(string ev, JSONObject data) { Send(ev, data == null ? null : data.ToString()); }
        /// <summary>data is JSON text, sent as the event's argument (plain text that is not JSON goes as a string).</summary>
        public void Emit(string ev, string data) { Send(ev, data); }

        void Send(string ev, string json)
        {
            var s = socket;
            if (s == null || !s.Connected) return;
            if (json == null) { s.EmitAsync(ev).ContinueWith(t => { }); return; }
            JsonNode arg;
            try { arg = JsonNode.Parse(json); } catch (Exception) { arg = JsonValue.Create(json); }
            s.EmitAsync(ev, new object[] { arg }).ContinueWith(t => { });
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            if (!handlers.TryGetValue(ev, out var list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        public void Off(string ev, Action<SocketIOEvent> callback)
        {
            if (!handlers.TryGetValue(ev, out var list)) return;
            list.Remove(callback);
            if (list.Count == 0) handlers.Remove(ev);
        }

        /// <summary>True when exactly one handler is on for ev.</summary>
        public bool isAddedAndIsSingleOn(string ev) { return handlers.TryGetValue(ev, out var list) && list.Count == 1; }

        void Update()
        {
            while (true)
            {
                SocketIOEvent e;
                lock (eventQueue) { if (eventQueue.Count == 0) return; e = eventQueue.Dequeue(); }
                if (!handlers.TryGetValue(e.name, out var list)) continue;
                foreach (var h in list.ToArray())
                {
                    try { h(e); } catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        public virtual void OnDestroy() { abort(); }
    }
}
