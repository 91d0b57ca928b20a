/*
 * Runs page code straight through CodeRuntime.GetString, without a server, against a default
 * configuration with one context and one assembly cache per test instance. The tests check that
 * the request tag and query reach the page. They check that context variables carry over between
 * calls that share the context. They check that compile errors in C# and Visual Basic come back as
 * an HTML paragraph instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using htmlcp;
using HTMLCP;
using Webserver.Webserver.Config;
using Xunit;

namespace Tests
{
    public class CodeRuntimeTests
    {
        private readonly Configuration config;
        private readonly HttpContext context;
        private readonly AssemblyCache cache = new AssemblyCache();

        public CodeRuntimeTests()
        {
            // The compiler finds htmlcp.dll in the current folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // A random name in the temp folder names no file yet, so Load yields the default
            // settings, C# among them.
            config = new ConfigProvider(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).Load();
            context = new HttpContext(null, null, config, cache);
        }

        private string Run(string code, Dictionary<string, string> query = null, object tag = null)
        {
            return new CodeRuntime().GetString(code, "GET", query ?? new Dictionary<string, string>(), new Dictionary<string, string>(),
                new Dictionary<string, string>(), config, new Response(), context, cache, "/p.hcp", tag);
        }

        [Fact]
        public void PageReadsTagAndKeepsContextVariablesBetweenCalls()
        {
            // The first call finds no n, so += gives x and the page prints tx; the second call
            // appends to the kept x and prints txx.
            string code = "Context.Variables[\"n\"] += \"x\"; Response.Code = Request.Tag + Context.Variables[\"n\"];\n";
            Assert.Equal("tx", Run(code, tag: "t"));
            Assert.Equal("txx", Run(code, tag: "t"));
        }

        [Fact]
        public void CompileErrorComesBackAsParagraph()
        {
            string page = new CodeRuntime().GetString("int x = ;\n", "GET", null, null, null, config, new Response(), context, cache, "/p.hcp");
            Assert.StartsWith("<p>Fehler beim parsen des htmlcp Codes:", page);
            Assert.EndsWith("<br/></p>", page);
        }

        [Fact]
        public void VisualBasicPageRunsAndItsSyntaxErrorComesBackAsParagraph()
        {
            // Compiled by stubs/vbnc, which the test command puts on the PATH.
            config.CompileLanguage = "visualbasic";
            Assert.Equal("Hallo Anna", Run("Response.Code = \"Hallo \" & Request.QueryString(\"name\")", new Dictionary<string, string> { { "name", "Anna" } }));
            Assert.StartsWith("<p>Fehler beim parsen des htmlcp Codes:", Run("Response.Code = ("));
        }
    }
}
