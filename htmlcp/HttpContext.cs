using Webserver.Webserver.Config;

namespace HTMLCP
{
    /// <summary>
    /// Keeps what a page may read besides its request; Variables live as long as the caller keeps
    /// the context.
    /// </summary>
    public class HttpContext
    {
        public HttpContext(htmlcp.Request request, HtmlcpServer server, Configuration config, AssemblyCache cache)
        {
            Request = request;
            Server = server;
            Config = config;
            Cache = cache;
        }

        public htmlcp.Request Request { get; set; }
        public HtmlcpServer Server { get; set; }
        public Configuration Config { get; set; }
        public AssemblyCache Cache { get; set; }
        public VariableCollection Variables { get; set; } = new VariableCollection();
    }
}
