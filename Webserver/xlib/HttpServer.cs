/*
 * Serves one connection at a time on the configured port. For each connection it reads the header
 * lines and body and parses them into a StatisticElement. It records and saves the request in the
 * statistic, maps the path to a file under HtmlPath, and writes a status line, headers and
 * content. Page text for .hcp files comes from a CodeCache that a FileSystemWatcher updates on
 * change, rename and delete. The cache is locked because watcher events arrive on other threads.
 * One response, context and assembly cache serve every page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using htmlcp;
using Statistics;
using Webserver.Webserver.Config;

namespace Webserver.xlib
{
    /// <summary>
    /// Answers one request after the other on the configured port: .hcp pages through CodeRuntime,
    /// any other file under HtmlPath as it is. Every request is registered in the statistic.
    /// </summary>
    public class HttpServer
    {
        public const string StatisticFile = "Statistic.xml";
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private Configuration config;
        private CodeCache codeCache = new CodeCache();
        private CodeRuntime runtime = new CodeRuntime();
        private HTMLCP.AssemblyCache assemblyCache = new HTMLCP.AssemblyCache();
        private HTMLCP.Response response = new HTMLCP.Response();
        private HTMLCP.HttpContext context;
        private StatisticMain statistic = new StatisticMain();
        private FileSystemWatcher watcher;

        public HttpServer(Configuration config)
        {
            this.config = config;
            context = new HTMLCP.HttpContext(null, null, config, assemblyCache);
            // Loading the existing statistic file keeps the requests registered in earlier runs.
            statistic.Current = File.Exists(StatisticFile) ? StatisticSaver.LoadStatistic(StatisticFile) : new Statistic { Points = new List<StatisticPoint>() };
        }

        public void Run()
        {
            // Keeps the cached page text current, so an edited page shows without a restart.
            watcher = new FileSystemWatcher(config.HtmlPath) { IncludeSubdirectories = true };
            // The file may be gone by the time the event is handled, hence the check; Change
            // replaces the text, which a second PutCode would not.
            watcher.Changed += (s, e) => { lock (codeCache) if (File.Exists(e.FullPath)) codeCache.Change(e.FullPath, File.ReadAllText(e.FullPath)); };
            // Only cached pages are renamed; Rename takes the new path first and the old one
            // second.
            watcher.Renamed += (s, e) => { lock (codeCache) if (codeCache.GetCode(Path.GetFullPath(e.OldFullPath)) != null) codeCache.Rename(e.FullPath, e.OldFullPath); };
            watcher.Deleted += (s, e) => { lock (codeCache) codeCache.Delete(e.FullPath); };
            watcher.EnableRaisingEvents = true;

            TcpListener listener = new TcpListener(IPAddress.Any, config.Port);
            listener.Start();
            while (true)
            {
                // Disposing the client after each answer closes the connection, as the Connection:
                // close header announces.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        // An IOException, as when the client drops the connection, ends only this
                        // answer; the loop goes on with the next client.
                        Answer(client);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Answer(TcpClient client)
        {
            Stopwatch watch = Stopwatch.StartNew();
            NetworkStream stream = client.GetStream();
            // Latin-1 reads one char per byte, so Content-Length counts the body's chars.
            StreamReader reader = new StreamReader(stream, Latin1);
            StringBuilder text = new StringBuilder();
            int length = 0;
            string line;
            // Header lines are read until the empty line that ends them, or until the stream ends.
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                text.Append(line).Append("\r\n");
                if (line.StartsWith("Content-Length: "))
                    length = int.Parse(line.Substring(16));
            }
            char[] body = new char[length];
            int read = 0, n;
            // Reads until length chars have arrived or the stream ends; a short body keeps only
            // what arrived.
            while (read < length && (n = reader.Read(body, read, length - read)) > 0)
                read += n;
            // Rebuilds the request in the form ParseHeader takes: header lines, a blank line, then
            // the body.
            text.Append("\r\n").Append(body, 0, read);

            IPAddress address = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            StatisticElement request = StatisticElementCreator.ParseHeader(text.ToString(), address);
            // A connection closed without a request line is no request.
            if (request.Address == null)
                return;
            statistic.Register(text.ToString(), address);
            statistic.SaveStatistic(StatisticFile);

            string status = "200 OK", type = "text/html; charset=utf-8";
            byte[] content;
            // With the default config, a path of /sub/ becomes HtmlPath/sub, and since that is a
            // folder, HtmlPath/sub/index.hcp.
            string file = Path.Combine(config.HtmlPath, request.Address.TrimStart('/'));
            if (Directory.Exists(file))
                file = Path.Combine(file, config.defaultfile);
            // A disabled site answers 503 before the file is even looked up.
            if (!config.SiteEnabled)
                content = ErrorPage(status = "503 Service Unavailable");
            else if (!File.Exists(file))
                content = ErrorPage(status = "404 Not Found");
            else if (file.EndsWith(".hcp"))
            {
                string code;
                lock (codeCache)
                {
                    // Keys are full paths; a file's text is read and cached only on its first
                    // request.
                    if ((code = codeCache.GetCode(Path.GetFullPath(file))) == null)
                        codeCache.PutCode(file, code = File.ReadAllText(file));
                }
                try
                {
                    // Query and form pairs split at '&', cookies at ';'.
                    content = Encoding.UTF8.GetBytes(runtime.GetString(code, request.Method, Split(request.QueryString, '&'), Split(request.FormData, '&'), Split(request.Cookies, ';'), config, response, context, assemblyCache, request.Address));
                }
                catch (Exception)
                {
                    // The failed page's output must not lead the next page's.
                    response.Code = "";
                    content = ErrorPage(status = "500 Internal Server Error");
                }
            }
            else
            {
                content = File.ReadAllBytes(file);
                type = MimeMapping.GetMimeMapping(file);
            }

            // Content-Length counts the content bytes, which are UTF-8 for pages and error pages.
            byte[] head = Latin1.GetBytes("HTTP/1.1 " + status + "\r\nServer: " + config.ServerName + "\r\nContent-Type: " + type + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            if (config.SpeedTest)
                Console.WriteLine(request.Address + " " + watch.ElapsedMilliseconds + " ms");
        }

        private byte[] ErrorPage(string status)
        {
            // Error pages name the server and link its administrator's mail address from the
            // config.
            return Encoding.UTF8.GetBytes("<html><body><h1>" + status + "</h1><hr/><address>" + config.ServerName + ", " + config.ServerAdmin + " &lt;<a href=\"mailto:" + config.ServerMail + "\">" + config.ServerMail + "</a>&gt;</address></body></html>");
        }

        /// <summary>
        /// "a=1&amp;b=2" (or "a=1; b=2" with ';') into a dictionary; a name without '=' gets "".
        /// </summary>
        private static Dictionary<string, string> Split(string text, char separator)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (text != null)
            {
                // Empty pieces, as from a trailing separator, are skipped; a repeated name keeps
                // its last value.
                foreach (string pair in text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    // Only the name is trimmed, which drops the space after ';' in c=7; d=8 so
                    // that the second name is d.
                    values[parts[0].Trim()] = parts.Length > 1 ? parts[1] : "";
                }
            }
            return values;
        }
    }
}
