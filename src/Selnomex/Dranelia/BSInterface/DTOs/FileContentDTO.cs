namespace Selnomex.Dranelia.BSInterface.DTOs
{
    /// <summary>
    /// A document's content with the details needed to save it as a file.
    /// </summary>
    public class FileContentDTO
    {
        public string ContentType;
        public string FileName;
        public string Title;
        public string FileExtension;
        public byte[] Data;
    }
}
