/*
 * Runs the real HttpServer on a background thread and talks to it over TCP with hand-written
 * requests. ServerFixture is built once for the test class. It clears files left in the base
 * folder, picks a free port and writes pages into a fresh temp folder. It then saves a config
 * pointing at both and starts the server. Send retries until the server accepts connections, then
 * reads the whole answer, which ends when the server closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Statistics;
using Webserver.Webserver.Config;
using Webserver.xlib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the web server as Main does, from a config file written here, on a free port.
    /// </summary>
    public class ServerFixture
    {
        public readonly int Port;
        public readonly string HtmlPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ServerFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Removing these files makes the visit counter start at 1 and leaves the statistic
            // holding only this run's requests.
            foreach (string file in new[] { "config.xml", HttpServer.StatisticFile, "ServerVariables.xml" })
                File.Delete(file);
            // Port 0 lets the system pick a free port, which is released again so the server can
            // bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Directory.CreateDirectory(Path.Combine(HtmlPath, "sub"));
            // The sub folder is requested as /sub/, so the server must fall back to the default
            // file index.hcp.
            File.Copy(Path.Combine("Html", "index.hcp"), Path.Combine(HtmlPath, "sub", "index.hcp"));
            // Echoes the method, form field a, cookie c and virtual path, separated by colons.
            File.WriteAllText(Path.Combine(HtmlPath, "form.hcp"), "Response.Code = Request.Method + \":\" + Request.FormData[\"a\"] + \":\" + Request.Cookies[\"c\"] + \":\" + Request.VirtualPath;\n");
            File.WriteAllText(Path.Combine(HtmlPath, "plain.txt"), "as it is");
            File.WriteAllText(Path.Combine(HtmlPath, "fails.hcp"), "throw new Exception(\"broken\");\n");

            ConfigProvider provider = new ConfigProvider("config.xml");
            Configuration config = provider.Load();
            config.Port = Port;
            config.HtmlPath = HtmlPath;
            provider.Save(config);
            // A background thread does not keep the test process alive after the tests end.
            new Thread(() => new HttpServer(new ConfigProvider("config.xml").Load()).Run()) { IsBackground = true }.Start();
        }

        public string Send(string request)
        {
            // Up to 50 refused connects, 100 ms apart, cover the server thread's start. After that
            // the exception filter fails and the SocketException reaches the test.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("localhost", Port))
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] bytes = Encoding.ASCII.GetBytes(request);
                        stream.Write(bytes, 0, bytes.Length);
                        return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    }
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void AnswersPagesFilesAndErrorsAndRegistersEveryRequest()
        {
            // The name is percent-encoded UTF-8 and comes back in the page as an HTML entity.
            string page = server.Send("GET /sub/?name=J%C3%BCrgen HTTP/1.1\r\nUser-Agent: test\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 200 OK", page);
            Assert.Contains("Server: Htmlcp Http Server", page);
            Assert.Contains("<h1>Hallo J&uuml;rgen</h1>", page);
            Assert.Contains("Besuch Nummer 1<", page);
            // Server.Variables is read back from its file by the next request.
            Assert.Contains("Besuch Nummer 2<", server.Send("GET /sub/index.hcp HTTP/1.1\r\n\r\n"));

            // Content-Length 11 is the body's length. The body decodes to x y:1, and the cookie
            // header splits at the semicolon, so c is 7.
            string form = server.Send("POST /form.hcp HTTP/1.1\r\nCookie: c=7; d=8\r\nContent-Length: 11\r\n\r\na=x%20y%3A1");
            Assert.EndsWith("\r\n\r\nPOST:x y:1:7:/form.hcp", form);
            Assert.EndsWith("\r\n\r\nas it is", server.Send("GET /plain.txt HTTP/1.1\r\n\r\n"));

            string missing = server.Send("GET /missing.hcp HTTP/1.1\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 404 Not Found", missing);
            Assert.Contains("mailto:alex@sample.example", missing);
            Assert.StartsWith("HTTP/1.1 500", server.Send("GET /fails.hcp HTTP/1.1\r\n\r\n"));

            // The server saves the statistic after every request, so the file already holds all of
            // them, including the 404 and 500 answers.
            Statistic statistic = StatisticSaver.LoadStatistic(HttpServer.StatisticFile);
            List<string> addresses = statistic.Points.SelectMany(p => p.Elements).Select(e => e.Address).ToList();
            foreach (string address in new[] { "/sub/", "/sub/index.hcp", "/form.hcp", "/plain.txt", "/missing.hcp", "/fails.hcp" })
                Assert.Contains(address, addresses);
        }

        [Fact]
        public void ServesAnEditedPageWithoutRestart()
        {
            string file = Path.Combine(server.HtmlPath, "edit.hcp");
            File.WriteAllText(file, "Response.Code = \"old\";\n");
            Assert.EndsWith("old", server.Send("GET /edit.hcp HTTP/1.1\r\n\r\n"));
            File.WriteAllText(file, "Response.Code = \"new\";\n");
            string answer = null;
            // The watcher reports the edit on its own thread, so the first answers may still be
            // old; up to 50 tries, 100 ms apart, wait for the change.
            for (int tries = 0; tries < 50 && !(answer = server.Send("GET /edit.hcp HTTP/1.1\r\n\r\n")).EndsWith("new"); tries++)
                Thread.Sleep(100);
            Assert.EndsWith("new", answer);
        }
    }
}
