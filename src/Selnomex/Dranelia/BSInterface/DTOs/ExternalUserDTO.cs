namespace Selnomex.Dranelia.BSInterface.DTOs
{
    /// <summary>
    /// A user held in an outside source.
    /// </summary>
    public class ExternalUserDTO
    {
        public string SubjectRef;
        public string ExtSource;
        public string ExtRef;
        public bool Active;
        public string MailAddress;
        public string FullName;
    }
}
