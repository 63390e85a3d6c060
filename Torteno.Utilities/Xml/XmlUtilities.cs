using System.Linq;
using System.Xml;

namespace Torteno.Utilities.Xml
{
    /// <summary>
    /// Utilities for working with XML.
    /// </summary>
    public class XmlUtilities
    {
        /// <summary>
        /// Tries to get the innertext of the node selected by the XPath expression. If no
        /// node is found, the safeValue parameter is returned instead.
        /// </summary>
        /// <param name="xml">The node to select from.</param>
        /// <param name="xPath">The XPath expression selecting the node whose value should be returned.</param>
        /// <param name="safeValue">The value to return if no node is found.</param>
        public static string GetSafeXmlValue(XmlNode xml, string xPath, string safeValue)
        {
            // SelectSingleNode returns the first node in document order if the XPath selects
            // several.
            XmlNode node = xml.SelectSingleNode(xPath);
            // The fallback is used only when no node exists. A node that exists but is empty
            // returns an empty string, not safeValue.
            if (node == null) return safeValue;
            // InnerText joins the text of all descendant nodes, so for an element with children it
            // is not just the element's own text.
            return node.InnerText;
        }
    }
}
