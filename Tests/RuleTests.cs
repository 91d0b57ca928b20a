/*
 * Checks, each in isolation, the pieces the server relies on: parsing a raw request into a
 * StatisticElement, saving and loading a statistic as XML, config defaults and persistence, the
 * page-text cache that follows file events, and turning Latin-1 characters into HTML entities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Helper;
using htmlcp;
using Statistics;
using Webserver;
using Webserver.Webserver.Config;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void ParseHeaderSplitsRequestLineAndHeaders()
        {
            // ParseHeader splits the request line into method, path and query, percent-decodes
            // path and query, and takes each header's value after its name.
            StatisticElement element = StatisticElementCreator.ParseHeader("GET /a%20b?x=1&y=%C3%BC HTTP/1.1\r\nUser-Agent: Test\r\nReferer: /r\r\nCookie: c=1\r\n\r\n", IPAddress.Loopback);
            Assert.Equal("GET", element.Method);
            Assert.Equal("/a b", element.Address);
            Assert.Equal("x=1&y=ü", element.QueryString);
            Assert.Equal("Test", element.Browser);
            Assert.Equal("/r", element.Referer);
            Assert.Equal("c=1", element.Cookies);
            // A request without a body gives no form data.
            Assert.Null(element.FormData);
        }

        [Fact]
        public void ParseHeaderTakesThePostBodyButNoHeaderAsFormData()
        {
            // Content-Length 7 is exactly the length of a=x%20y, which is decoded like the query;
            // a zero length gives null, not an empty string.
            Assert.Equal("a=x y", StatisticElementCreator.ParseHeader("POST /f HTTP/1.1\r\nContent-Length: 7\r\n\r\na=x%20y", null).FormData);
            Assert.Null(StatisticElementCreator.ParseHeader("POST /f HTTP/1.1\r\nContent-Length: 0\r\n\r\n", null).FormData);
        }

        [Fact]
        public void StatisticSurvivesSaveAndLoad()
        {
            Statistic statistic = new Statistic { Points = new List<StatisticPoint>() };
            statistic.Points.Add(new StatisticPoint { Date = new DateTime(2026, 1, 2), Elements = new List<StatisticElement>
            {
                new StatisticElement { IPAddress = IPAddress.Parse("10.1.2.3"), Address = "/a", Browser = "B", Cookies = "c=1", FormData = "f=2", Method = "POST", QueryString = "q=3", Referer = "/r" },
                new StatisticElement { Method = "GET" },
            } });
            string file = Path.GetTempFileName();
            StatisticSaver.SaveStatistic(statistic, file);

            StatisticPoint point = Assert.Single(StatisticSaver.LoadStatistic(file).Points);
            Assert.Equal(new DateTime(2026, 1, 2), point.Date);
            // The first element carries every field and the second only a method, to show how
            // missing values come back.
            StatisticElement full = point.Elements[0], empty = point.Elements[1];
            Assert.Equal(new[] { "10.1.2.3", "/a", "B", "c=1", "f=2", "POST", "q=3", "/r" },
                new[] { full.IPAddress.ToString(), full.Address, full.Browser, full.Cookies, full.FormData, full.Method, full.QueryString, full.Referer });
            Assert.Null(empty.IPAddress);
            // A missing address stays null after the round trip, while a missing browser comes
            // back as an empty string.
            Assert.Equal("", empty.Browser);
        }

        [Fact]
        public void ConfigProviderWritesDefaultsThenKeepsWhatIsSaved()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not xml");
            // Unreadable XML makes Load throw and leaves the file as it was, so a broken config is
            // not overwritten with defaults.
            Assert.Throws<InvalidOperationException>(() => new ConfigProvider(file).Load());
            Assert.Equal("not xml", File.ReadAllText(file));

            // Once the file is gone, Load falls back to the defaults checked below.
            File.Delete(file);
            ConfigProvider provider = new ConfigProvider(file);
            Configuration config = provider.Load();
            Assert.Equal("csharp", config.CompileLanguage);
            Assert.Equal(80, config.Port);
            Assert.Equal("index.hcp", config.defaultfile);

            config.Port = 8081;
            config.usings.Add("System.Text");
            provider.Save(config);
            Configuration loaded = provider.Load();
            Assert.Equal(8081, loaded.Port);
            Assert.Contains("System.Text", loaded.usings);
        }

        [Fact]
        public void CodeCacheFollowsChangeRenameAndDelete()
        {
            CodeCache cache = new CodeCache();
            cache.PutCode("a.hcp", "1");
            cache.PutCode("a.hcp", "ignored");
            // The second PutCode for the same file keeps the first text. Keys are full paths, so
            // the relative names here resolve against the current folder.
            Assert.Equal("1", cache.GetCode(Path.GetFullPath("a.hcp")));
            cache.Change("a.hcp", "2");
            Assert.Equal("2", cache.GetCode(Path.GetFullPath("a.hcp")));
            // Rename takes the new name first and the old one second, moving the text from a.hcp
            // to b.hcp.
            cache.Rename("b.hcp", "a.hcp");
            Assert.Null(cache.GetCode(Path.GetFullPath("a.hcp")));
            Assert.Equal("2", cache.GetCode(Path.GetFullPath("b.hcp")));
            cache.Delete("b.hcp");
            Assert.Null(cache.GetCode(Path.GetFullPath("b.hcp")));
        }

        [Fact]
        public void PurgeTurnsLatin1IntoEntitiesAndLeavesMarkup()
        {
            // Only the non-ASCII characters become named entities; the angle brackets stay.
            Assert.Equal("J&uuml;rgen &copy; <b>", new HTMLCharacterConverter().Purge("Jürgen © <b>"));
        }
    }
}
