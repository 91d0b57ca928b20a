/*
 * Records raw HTTP request headers, grouped by day, and stores them as XML and loads them back.
 * Register finds or creates the point for today's local date, then ParseHeader turns the header
 * text into an element holding the method, path, decoded query string, cookies, referer, user
 * agent and, for POST, the decoded body. Current needs a non-null Points list before Register is
 * called. StatisticSaver writes each point as a Date child followed by an Elements child.
 * LoadStatistic reads these back by child position, so the element order in SaveStatistic and the
 * indices in LoadStatistic must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Statistics
{
    public class StatisticPoint
    {
        public DateTime Date { get; set; }
        public List<StatisticElement> Elements { get; set; }
    }
    public class StatisticElement
    {
        public IPAddress IPAddress { get; set; }
        public String Browser { get; set; }
        public String Address { get; set; }
        public String Referer { get; set; }
        public String QueryString { get; set; }
        public String Method { get; set; }
        public String FormData { get; set; }
        public String Cookies { get; set; }
    }
    public static class StatisticElementCreator
    {
        public static StatisticElement ParseHeader(String Header, IPAddress IPAddress)
        {
            StatisticElement Return = new StatisticElement();
            Return.IPAddress = IPAddress;
            // Splitting on both CR and LF and dropping empty entries removes every blank line, so
            // the header/body boundary is lost here; the POST body is therefore found in the raw
            // Header instead.
            String[] Lines = Header.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // A request line such as "GET /a/b?x=1 HTTP/1.1" splits into method, target and
            // protocol; if a part is missing, Method or Address stays null.
            String[] Parts = Lines.Length > 0 ? Lines[0].Split(' ') : new String[0];
            Return.Method = Parts.Length > 0 ? Parts[0] : null;
            Return.Address = Parts.Length > 1 ? Parts[1] : null;
            if (Return.Address != null && Return.Address.Contains('?'))
            {
                // Splitting at the last '?' makes "/p?a=1?b=2" give Address "/p?a=1" and
                // QueryString "b=2". Decoding comes after the split, so an encoded %3F cannot move
                // the split point. Without a '?', Address is left undecoded.
                Return.QueryString = Return.Address.Substring(Return.Address.LastIndexOf('?') + 1);
                Return.Address = Return.Address.Substring(0, Return.Address.LastIndexOf('?'));
                Return.QueryString = System.Web.HttpUtility.UrlDecode(Return.QueryString);
                Return.Address = System.Web.HttpUtility.UrlDecode(Return.Address);
            }
            foreach (String Line in Lines)
            {
                // Prefix matches are case-sensitive and include the single space. The substring
                // offsets 8, 9 and 12 equal the prefix lengths. If a header repeats, the last
                // occurrence wins.
                if (Line.StartsWith("Cookie: "))
                {
                    Return.Cookies = Line.Substring(8);
                }
                else if (Line.StartsWith("Referer: "))
                {
                    Return.Referer = Line.Substring(9);
                }
                else if (Line.StartsWith("User-Agent: "))
                {
                    Return.Browser = Line.Substring(12);
                }
            }
            // The comparison is case-sensitive, so a lowercase "post" gets no FormData.
            if (Return.Method == "POST")
            {
                // The body follows the blank line that ends the headers, so no header line is
                // ever taken as form data.
                int Body = Header.IndexOf("\r\n\r\n");
                // Adding 4 skips the CR LF CR LF separator. With no separator, FormData becomes
                // "", which the check below turns into null.
                Return.FormData = Body < 0 ? "" : Header.Substring(Body + 4);
                Return.FormData = System.Web.HttpUtility.UrlDecode(Return.FormData);
                // A POST without a body has no form data.
                if (Return.FormData == "")
                    Return.FormData = null;
            }
            return Return;


        }
    }
    public static class StatisticSaver
    {
        /// <summary>
        /// Builds a "Statistic" root with one Point per StatisticPoint. Dates are written with
        /// ToShortDateString, so only the date part is stored, in the current culture's format, and
        /// LoadStatistic's DateTime.Parse depends on that same format.
        /// </summary>
        public static void SaveStatistic(Statistic statistic, String file)
        {
            System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlElement Elem = XmlDoc.CreateElement("Statistic");
            foreach (StatisticPoint Point in statistic.Points)
            {
                System.Xml.XmlElement Point_Xml = XmlDoc.CreateElement("Point");
                System.Xml.XmlElement Date = XmlDoc.CreateElement("Date");
                Date.InnerText = Point.Date.ToShortDateString();
                Point_Xml.AppendChild(Date);
                System.Xml.XmlElement Elements = XmlDoc.CreateElement("Elements");
                foreach (StatisticElement Element in Point.Elements)
                {
                    System.Xml.XmlElement Element_Xml = XmlDoc.CreateElement("Element");
                    System.Xml.XmlElement IPAddress = XmlDoc.CreateElement("IPAddress");
                    // A null IPAddress leaves this element empty, and LoadStatistic reads an empty
                    // value back as null.
                    if (Element.IPAddress != null) IPAddress.InnerText = Element.IPAddress.ToString();
                    Element_Xml.AppendChild(IPAddress);
                    System.Xml.XmlElement Address = XmlDoc.CreateElement("Address");
                    // A null string property also produces an empty element; after loading, it
                    // comes back as an empty string rather than null.
                    Address.InnerText = Element.Address;
                    Element_Xml.AppendChild(Address);
                    System.Xml.XmlElement Browser = XmlDoc.CreateElement("Browser");
                    Browser.InnerText = Element.Browser;
                    Element_Xml.AppendChild(Browser);
                    System.Xml.XmlElement Cookies = XmlDoc.CreateElement("Cookies");
                    Cookies.InnerText = Element.Cookies;
                    Element_Xml.AppendChild(Cookies);
                    System.Xml.XmlElement FormData = XmlDoc.CreateElement("FormData");
                    FormData.InnerText = Element.FormData;
                    Element_Xml.AppendChild(FormData);
                    System.Xml.XmlElement Method = XmlDoc.CreateElement("Method");
                    Method.InnerText = Element.Method;
                    Element_Xml.AppendChild(Method);
                    System.Xml.XmlElement QueryString = XmlDoc.CreateElement("QueryString");
                    QueryString.InnerText = Element.QueryString;
                    Element_Xml.AppendChild(QueryString);
                    System.Xml.XmlElement Referer = XmlDoc.CreateElement("Referer");
                    Referer.InnerText = Element.Referer;
                    Element_Xml.AppendChild(Referer);
                    Elements.AppendChild(Element_Xml);
                }
                Point_Xml.AppendChild(Elements);
                Elem.AppendChild(Point_Xml);
            }

            XmlDoc.AppendChild(Elem);

            // The target file is overwritten.
            XmlDoc.Save(file);
        }
        public static Statistic LoadStatistic(String file)
        {
            System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
            // A null XmlResolver stops Load from resolving external resources such as DTDs.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(file);
            // The root is taken to be the document's first child node.
            System.Xml.XmlElement Elem = (System.Xml.XmlElement)XmlDoc.ChildNodes[0];
            Statistic Return = new Statistic();
            Return.Points = new List<StatisticPoint>();
            foreach (System.Xml.XmlNode XPoint in Elem.ChildNodes)
            {
                StatisticPoint Point = new StatisticPoint();
                Point.Elements = new List<StatisticElement>();
                System.Xml.XmlElement XDate = (System.Xml.XmlElement)XPoint.ChildNodes[0];
                Point.Date = DateTime.Parse(XDate.InnerText);

                // Child 0 of a Point is Date and child 1 is Elements. Each Element's children are
                // read by position 0 to 7, in the order SaveStatistic appends them (IPAddress,
                // Address, Browser, Cookies, FormData, Method, QueryString, Referer), not by name.
                foreach (System.Xml.XmlNode XElement in XPoint.ChildNodes[1].ChildNodes)
                {
                    StatisticElement Element = new StatisticElement();
                    String IPText = XElement.ChildNodes[0].InnerText;
                    Element.IPAddress = String.IsNullOrEmpty(IPText) ? null : IPAddress.Parse(IPText);
                    Element.Address = XElement.ChildNodes[1].InnerText;
                    Element.Browser = XElement.ChildNodes[2].InnerText;
                    Element.Cookies = XElement.ChildNodes[3].InnerText;
                    Element.FormData = XElement.ChildNodes[4].InnerText;
                    Element.Method = XElement.ChildNodes[5].InnerText;
                    Element.QueryString = XElement.ChildNodes[6].InnerText;
                    Element.Referer = XElement.ChildNodes[7].InnerText;
                    Point.Elements.Add(Element);
                }


                Return.Points.Add(Point);
            }


            return Return;

        }
    }
    public class StatisticMain
    {
        /// <summary>
        /// Must be assigned, with a non-null Points list, before Register or SaveStatistic is used.
        /// </summary>
        public Statistic Current { get; set; }

        public void Register(String Header, IPAddress IPAddress)
        {
            // Compares only the date parts against the local date, so requests at 23:59 and 00:01
            // fall into two separate points. As long as only Register adds points, there is at
            // most one point per day, and FirstOrDefault picks it.
            StatisticPoint Point = Current.Points.Where(Point2 => Point2.Date.Date == DateTime.Now.Date).FirstOrDefault();
            if (Point == null)
            {
                Point = new StatisticPoint();
                Point.Date = DateTime.Now.Date;
                Point.Elements = new List<StatisticElement>();
                Current.Points.Add(Point);
            }
            Point.Elements.Add(StatisticElementCreator.ParseHeader(Header, IPAddress));
        }
        /// <summary>
        /// Writes the whole current collection through StatisticSaver; the file is overwritten, not
        /// appended to.
        /// </summary>
        public void SaveStatistic(String filename)
        {
            StatisticSaver.SaveStatistic(Current, filename);
        }
    }
    public class Statistic
    {
        public List<StatisticPoint> Points { get; set; }
    }
}
