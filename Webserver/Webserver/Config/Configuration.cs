/*
 * Holds the server settings as plain read/write properties, each backed by a private field with no
 * checks, so any value, including null, is stored as given. XmlSerializer, as used in
 * ConfigProvider, reads and writes the public properties by their names as spelled, such as
 * usings, Assemlies and defaultfile. Renaming one changes its XML element, and files written
 * earlier would then leave that property at its default.
 */
using System;
using System.Collections.Generic;

namespace Webserver.Webserver.Config
{
    public class Configuration
    {
        private String CompileLanguage1;
        private List<string> usings1;
        private List<String> Assemlies1;
        private String defaultfile1;
        private string ServerName1;
        private string ServerAdmin1;
        private string ServerMail1;
        private bool SiteEnabled1;
        private int Port1;
        private bool SpeedTest1;
        private string HtmlPath1;

        public String CompileLanguage
        {
            get { return CompileLanguage1; }
            set { CompileLanguage1 = value; }
        }

        public List<string> usings
        {
            get { return usings1; }
            set { usings1 = value; }
        }

        public List<String> Assemlies
        {
            get { return Assemlies1; }
            set { Assemlies1 = value; }
        }

        public String defaultfile
        {
            get { return defaultfile1; }
            set { defaultfile1 = value; }
        }

        public string ServerName
        {
            get { return ServerName1; }
            set { ServerName1 = value; }
        }

        public string ServerAdmin
        {
            get { return ServerAdmin1; }
            set { ServerAdmin1 = value; }
        }

        public string ServerMail
        {
            get { return ServerMail1; }
            set { ServerMail1 = value; }
        }

        public bool SiteEnabled
        {
            get { return SiteEnabled1; }
            set { SiteEnabled1 = value; }
        }

        /// <summary>
        /// No range check: a missing Port element leaves 0, and any int, even outside 0–65535, is
        /// accepted.
        /// </summary>
        public int Port
        {
            get { return Port1; }
            set { Port1 = value; }
        }

        public bool SpeedTest
        {
            get { return SpeedTest1; }
            set { SpeedTest1 = value; }
        }

        public string HtmlPath
        {
            get { return HtmlPath1; }
            set { HtmlPath1 = value; }
        }
    }
}
