namespace Selnomex.Dranelia.SystemConnectorCommon
{
    /// <summary>
    /// A tree node's value carries the object id and the node type in one string, "id:type".
    /// </summary>
    public static class TreeViewHelper
    {
        private const char Separator = ':';

        public static string MakeNodeValue(string id, string type)
        {
            return id + Separator + type;
        }

        public static string GetNodeId(string nodeValue)
        {
            int i = nodeValue.IndexOf(Separator);
            return i < 0 ? nodeValue : nodeValue.Substring(0, i);
        }

        public static string GetNodeType(string nodeValue)
        {
            int i = nodeValue.IndexOf(Separator);
            return i < 0 ? null : nodeValue.Substring(i + 1);
        }
    }
}
