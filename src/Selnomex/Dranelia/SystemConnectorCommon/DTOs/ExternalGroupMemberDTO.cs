namespace Selnomex.Dranelia.SystemConnectorCommon.DTOs
{
    /// <summary>
    /// One member of a group held in an outside source.
    /// </summary>
    public class ExternalGroupMemberDTO
    {
        public string ExtSource;
        public string ExtRef;
    }
}
