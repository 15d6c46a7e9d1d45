namespace ZentaTec
{
    public static class SensorWebRoutes
    {
        public static string ResolveUrl(string ip, SensorWebPage page)
        {
            // The default arm only catches values outside the seven named members, such as a cast
            // integer, and yields index.html.
            string file = page switch
            {
                SensorWebPage.SensorInfo => "Info.html",
                SensorWebPage.Network => "Network.html",
                SensorWebPage.Configuration => "Configuration.html",
                SensorWebPage.Recordings => "Recordings.html",
                SensorWebPage.Actions => "Factory.html",
                SensorWebPage.Sensor => "LiveData.html",
                SensorWebPage.Logs => "Logs.html",
                _ => "index.html",
            };
            return $"http://{ip}/{file}";
        }
    }
    public enum SensorWebPage { SensorInfo, Network, Configuration, Recordings, Actions, Sensor, Logs }
}
