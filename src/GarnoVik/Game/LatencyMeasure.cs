using System.Collections.Generic;
using System.Diagnostics;

namespace GarnoVik.Game
{
    /// <summary>
    /// Measures the round trip to the game server with pings (CheckInternetConnection): one is sent when made and
    /// another on each query once the last has come back. The average is over the last SAMPLES answered pings.
    /// </summary>
    public class LatencyMeasure
    {
        private const int SAMPLES = 5;

        private HttpClient client;
        private Queue<long> samplesMS = new Queue<long>(SAMPLES);
        private bool pinging;

        public LatencyMeasure(HttpClient client)
        {
            this.client = client;
            ping();
        }

        private void ping()
        {
            pinging = true;
            var watch = Stopwatch.StartNew();
            new CheckInternetConnection(client, delegate (ClientAction action)
            {
                pinging = false;
                if (action.success())
                {
                    if (samplesMS.Count == SAMPLES)
                    {
                        samplesMS.Dequeue();
                    }
                    samplesMS.Enqueue(watch.ElapsedMilliseconds);
                }
            }).send();
        }

        /// <summary>The average round trip in ms, 0 before the first ping has come back.</summary>
        public int getLatencyAvgMS()
        {
            if (!pinging)
            {
                ping();
            }
            if (samplesMS.Count == 0)
            {
                return 0;
            }
            long sum = 0;
            foreach (long ms in samplesMS)
            {
                sum += ms;
            }
            return (int)(sum / samplesMS.Count);
        }
    }
}
