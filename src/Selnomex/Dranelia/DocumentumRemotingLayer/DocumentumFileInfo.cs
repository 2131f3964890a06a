/*
 * Public fields that describe a single document's file, type, permission, lock state, identifiers
 * and version labels; there is no behaviour, so values are whatever callers assign.
 */
namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    public class DocumentumFileInfo
    {
        public string FileName;
        public string ContentType;
        public bool IsVirtualDocument;
        public int UserPermission;
        public string Title;
        public string DocType;
        public int LockState;
        public string ExtRef;
        public string FileExtension;
        public string DocId;
        public string VersionLabel;
        public string[] VersionLabels;
        public string VersionObjectId;
        public string ChronicleId;
    }
}
