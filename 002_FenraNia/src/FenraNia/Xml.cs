using System.Xml;

namespace FenraNia
{
    public static class Xml
    {
        /// <summary>The text of node's child strChild, or "".</summary>
        public static string GetNodeText(XmlNode node, string strChild)
        {
            return node.SelectSingleNode(strChild)?.InnerText ?? "";
        }

        /// <summary>The text of the progress value strValue in the plan settings.</summary>
        public static string GetProgressText(XmlDocument xmlPlan, string strValue, string strLanguageId)
        {
            return xmlPlan.SelectSingleNode("/Plan/Progress/Item[Value='" + strValue.Replace("'", "") + "']/EnglishText")?.InnerText ?? "";
        }
    }
}
