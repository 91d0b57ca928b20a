using System.Collections.Generic;

namespace HTMLCP
{
    /// <summary>
    /// A string map in which a missing key reads as an empty string instead of throwing. That means
    /// "absent" and "set to empty" cannot be told apart.
    /// </summary>
    public class VariableCollection
    {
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
            // Setting a key either adds it or overwrites it, so a duplicate key never throws.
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
            }
        }


        Dictionary<string, string> innerlist = new Dictionary<string, string>();
    }
}
