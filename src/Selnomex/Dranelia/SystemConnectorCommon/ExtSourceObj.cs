namespace Selnomex.Dranelia.SystemConnectorCommon
{
    /// <summary>
    /// Names an outside source: a connector and the instance of it.
    /// </summary>
    public static class ExtSourceObj
    {
        public static string MakeString(string connectorName, string instanceName)
        {
            return connectorName + ":" + instanceName;
        }
    }
}
