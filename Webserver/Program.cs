using Webserver.Webserver.Config;

namespace Webserver
{
    public static class Program
    {
        /// <summary>
        /// Starts the web server with the settings in config.xml of the folder it is started in.
        /// </summary>
        public static void Main(string[] args)
        {
            new xlib.HttpServer(new ConfigProvider("config.xml").Load()).Run();
        }
    }
}
