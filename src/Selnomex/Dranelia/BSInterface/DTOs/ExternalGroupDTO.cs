namespace Selnomex.Dranelia.BSInterface.DTOs
{
    /// <summary>
    /// A group held in an outside source.
    /// </summary>
    public class ExternalGroupDTO
    {
        public string WorkgroupExtRef;
        public string Name;
    }
}
