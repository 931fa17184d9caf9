/*
 * Reads attribute values and XPath-selected text from XML, returning a caller-supplied default
 * instead of throwing. The typed overloads read the attribute through the string overload with an
 * empty-string default and then parse it, so a missing, empty or unparseable attribute all yield
 * the default.
 */
using System;
using System.Xml;

namespace Selsania.Flux.Core.Services.XML
{
    /// <summary>
    /// <para>XML Utilities to help in the safe retrieval of
    /// values from XML nodes and documents.</para>
    /// </summary>
    public class XmlUtilityService
    {
        public string GetSafe(XmlNode node, string attribute, string defaultvalue)
        {
            if (node == null) return defaultvalue;
            string r = defaultvalue;
            try
            {
                // A missing attribute makes the indexer return null, and the exception from
                // reading its Value is swallowed into the default, like any other failure here.
                r = node.Attributes[attribute].Value;
            }
            catch
            {
                r = defaultvalue;
            }
            return r;
        }

        public int GetSafe(XmlNode node, string attribute, int defaultvalue)
        {
            string x = GetSafe(node, attribute, "");
            // Example: "12" gives 12, while "12.5" or "abc" fails int.Parse and returns
            // defaultvalue.
            if (x == "") return defaultvalue;
            int r = defaultvalue;
            try
            {
                r = int.Parse(x);
            }
            catch
            {
                r = defaultvalue;
            }
            return r;
        }

        public bool GetSafe(XmlNode node, string attribute, bool defaultvalue)
        {
            string x = GetSafe(node, attribute, "");
            if (x == "") return defaultvalue;
            bool r = defaultvalue;
            try
            {
                // bool.Parse accepts only "true" or "false" in any letter case, so values such as
                // "1" or "yes" fall back to the default.
                r = bool.Parse(x);
            }
            catch
            {
                r = defaultvalue;
            }
            return r;
        }

        public DateTime GetSafe(XmlNode node, string attribute, DateTime defaultvalue)
        {
            string x = GetSafe(node, attribute, "");
            if (x == "") return defaultvalue;
            DateTime r = defaultvalue;
            try
            {
                // Parsing follows the current culture, so the same text can give a different date
                // or fail under another culture setting.
                r = DateTime.Parse(x);
            }
            catch
            {
                r = defaultvalue;
            }
            return r;
        }

        public Guid GetSafe(XmlNode node, string attribute, Guid defaultvalue)
        {
            string x = GetSafe(node, attribute, "");
            if (x == "") return defaultvalue;
            Guid r = defaultvalue;
            try
            {
                r = new Guid(x);
            }
            catch
            {
                r = defaultvalue;
            }
            return r;
        }

        public string GetSafe(XmlDocument doc, string XPath, string defaultValue)
        {
            XmlNode n = doc.SelectSingleNode(XPath);
            if (n == null) return defaultValue;
            // InnerText joins the text of all descendants; a node that is present but empty yields
            // "", not the default.
            return n.InnerText;
        }

        public XmlNodeList GetSafeChildren(XmlDocument doc, string XPath)
        {
            string rp = XPath;
            if (!rp.EndsWith("/")) rp += "/";
            rp += "*";
            return doc.SelectNodes(rp);
        }

    }
}
