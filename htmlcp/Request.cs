using System.Collections.Generic;

namespace htmlcp
{
    /// <summary>
    /// What a page reads of the request it answers; CodeRuntime.GetString fills it.
    /// </summary>
    public class Request
    {
        public string Method { get; set; }
        public Dictionary<string, string> QueryString { get; set; }
        public Dictionary<string, string> FormData { get; set; }
        public Dictionary<string, string> Cookies { get; set; }
        public string VirtualPath { get; set; }
        public object Tag { get; set; }
    }
}
