namespace GarnoVik.Game
{
    /// <summary>
    /// Downloads the world-map template: {"sectorSize","sectorsPerRow","n":[nodes]}.
    /// </summary>
    public class DownloadBigMapTmpl : ClientAction
    {
        public DownloadBigMapTmpl(HttpClient client, ActionComplete onComplete) : base(client, onComplete, "GET", "/bigmaptmpl")
        {
        }
    }
}
