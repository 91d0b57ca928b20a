/*
 * Keeps named string values in a dictionary that can be mirrored to an XML file. Setting FileName
 * to an existing file replaces all entries with the file's Variable elements. After that, each
 * indexer write saves the whole dictionary back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HTMLCP
{
    public class VariableCollection
    {
        /// <summary>
        /// A missing name reads as an empty string, so a stored "" and an absent name look the
        /// same.
        /// </summary>
        public string this[string str]
        {
            get
            {
                if (this.innerlist.ContainsKey(str))
                {
                    return this.innerlist[str];
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (this.innerlist.ContainsKey(str))
                {
                    this.innerlist[str] = value;
                }
                else
                {
                    this.innerlist.Add(str, value);
                }
                if (this.fileName != null)
                {
                    // Writes one Variable element per entry, with the key in its Name attribute,
                    // which is the shape the FileName setter reads back.
                    new XElement("Variables", this.innerlist.Select(v => new XElement("Variable", new XAttribute("Name", v.Key), v.Value))).Save(this.fileName);
                }
            }
        }

        /// <summary>
        /// Setting a file name loads the values kept in it; every later set writes them all back.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
                if (File.Exists(value))
                {
                    // If the file is missing, the current entries stay.
                    this.innerlist = XElement.Load(value).Elements("Variable").ToDictionary(v => (string)v.Attribute("Name"), v => v.Value);
                }
            }
        }

        string fileName;


        Dictionary<string, string> innerlist = new Dictionary<string, string>();
    }
}
