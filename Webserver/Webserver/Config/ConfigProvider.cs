using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Webserver.Webserver.Config
{
    /// <summary>
    /// Reads and writes one Configuration as XML at a fixed path given at construction.
    /// </summary>
    public class ConfigProvider
    {

        string filename;

        public ConfigProvider(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// A missing file is written with defaults, and those defaults are returned. Any other
        /// failure while reading, such as malformed XML or a DTD, escapes Load and leaves the file.
        /// </summary>
        public Configuration Load()
        {
            XmlSerializer ser = new XmlSerializer(typeof(Configuration));
            Configuration config;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Rejects documents containing a DTD and resolves no external resources, so
                    // entity expansion and outside references never happen while parsing.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(fs, settings))
                    {
                        // Elements missing from the file leave the matching properties at their
                        // type defaults: null lists and strings, false, and port 0.
                        config = ser.Deserialize(reader) as Configuration;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // If this write itself fails, the exception escapes Load.
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    config = new Configuration();
                    config.Assemlies = new List<string>();
                    config.Assemlies.Add("System.dll");
                    config.Assemlies.Add("System.Drawing.dll");
                    config.CompileLanguage = "csharp";
                    config.defaultfile = "index.hcp";
                    config.usings = new List<string>();
                    config.usings.Add("System");
                    config.usings.Add("System.Drawing");
                    config.usings.Add("System.IO");
                    config.ServerName = "Htmlcp Http Server";
                    config.ServerAdmin = "Alex Sample";
                    config.SiteEnabled = true;
                    config.ServerMail = "alex@sample.example";
                    config.Port = 80;
                    config.SpeedTest = false;
                    config.HtmlPath = "Html";

                    ser.Serialize(fs, config);
                }
            }
            return config;
        }

        /// <summary>
        /// Overwrites the whole file. Any exception, such as a locked file, escapes Save.
        /// </summary>
        public void Save(Configuration config)
        {
            XmlSerializer ser = new XmlSerializer(typeof(Configuration));

            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(fs, config);
            }
        }

    }
}
