using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace GarnoVik.Game
{
    /// <summary>
    /// The HTTP side of the game's connection (base of GameClient): each ClientAction's request goes to
    /// http://GAME_SERVER/path (setting GAME_SERVER "host:port", default 127.0.0.1:18001) and is awaited in a
    /// coroutine, as a UnityWebRequest would be, so the answer reaches the action on the main thread in a later frame.
    /// </summary>
    public class HttpClient : MonoBehaviour
    {
        private const int TIME_OUT_SEC = 10;
        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(TIME_OUT_SEC) };

        public static string getServerUrl()
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            return "http://" + (string.IsNullOrEmpty(server) ? "127.0.0.1:18001" : server);
        }

        /// <summary>
        /// Sends method path (with body as JSON, if any) and the headers of the subclass's public "headers"
        /// field (GameClient keeps uid, token and session there); the answer goes to action.complete.
        /// </summary>
        public void request(ClientAction action, string method, string path, string body)
        {
            var msg = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), getServerUrl() + path);
            if (body != null)
            {
                msg.Content = new System.Net.Http.StringContent(body, Encoding.UTF8, "application/json");
            }
            var headers = GetType().GetField("headers")?.GetValue(this) as IDictionary<string, string>;
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value); // Content-Type belongs to the body: skipped here
                }
            }
            StartCoroutine(exchange(action, msg));
        }

        private IEnumerator exchange(ClientAction action, System.Net.Http.HttpRequestMessage msg)
        {
            Task<(int, string)> task = Task.Run(async () =>
            {
                try
                {
                    using (var res = await http.SendAsync(msg))
                    {
                        return ((int)res.StatusCode, await res.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("HTTP " + msg.Method + " " + msg.RequestUri + " failed: " + e.Message);
                    return (0, null); // no answer: as UnityWebRequest's responseCode 0
                }
            });
            while (!task.IsCompleted)
            {
                yield return null;
            }
            action.complete(task.Result.Item1, task.Result.Item2);
        }
    }
}
