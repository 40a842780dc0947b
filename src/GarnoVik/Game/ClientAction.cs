using SimpleJSON;

namespace GarnoVik.Game
{
    /// <summary>
    /// One request to the game server. send() starts it; when the answer arrives (main thread) the status and the
    /// JSON answer are kept and OnActionComplete is raised, unless cancel() came first.
    /// </summary>
    public class ClientAction
    {
        public delegate void ActionComplete(ClientAction action);
        public event ActionComplete OnActionComplete;

        protected HttpClient client;
        private string method;
        private string path;
        private int status;
        private JSONNode response;
        private bool cancelled;

        public ClientAction(HttpClient client, ActionComplete onComplete, string method, string path)
        {
            this.client = client;
            this.method = method;
            this.path = path;
            if (onComplete != null)
            {
                OnActionComplete += onComplete;
            }
        }

        /// <summary>The request body (JSON text), or null for none.</summary>
        protected virtual string getBody()
        {
            return method == "POST" ? "{}" : null;
        }

        public void send()
        {
            cancelled = false;
            status = 0;
            response = null;
            client.request(this, method, path, getBody());
        }

        public void cancel()
        {
            cancelled = true;
        }

        /// <summary>Called by HttpClient with the HTTP status (0: no answer) and the body.</summary>
        public void complete(int status, string body)
        {
            if (cancelled)
            {
                return;
            }
            this.status = status;
            try
            {
                response = string.IsNullOrEmpty(body) ? null : JSONNode.Parse(body);
            }
            catch (System.Exception)
            {
                response = null;
            }
            if (OnActionComplete != null)
            {
                OnActionComplete(this);
            }
        }

        public JSONNode getResponse()
        {
            return response;
        }

        public int getStatus()
        {
            return status;
        }

        public bool success()
        {
            return status == 200;
        }

        public bool notFound()
        {
            return status == 404;
        }

        public bool notImplemented()
        {
            return status == 501;
        }

        public bool teapot()
        {
            return status == 418;
        }
    }
}
