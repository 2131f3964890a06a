// Stand-in for DFC's export, checkout, cancel checkout and checkin operations: they move content
// between the docbase in memory and files in the folders the caller names, and lock, unlock and
// version the objects. execute returns false with the errors in getErrors when a node fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    internal sealed class DfOperation : DfComObject, IDfExportOperation, IDfCheckoutOperation, IDfCancelCheckoutOperation, IDfCheckinOperation
    {
        static DfOperation() { DfComIdentity.Register(); }

        internal enum Kind { Export, Checkout, CancelCheckout, Checkin }

        private readonly Kind kind;
        private readonly List<DfOperationNode> nodes = new List<DfOperationNode>();
        private readonly List<object> errors = new List<object>();
        private string destination;

        internal DfOperation(Kind kind) { this.kind = kind; }

        public IDfOperationNode add(object newObject)
        {
            var node = new DfOperationNode((DfObject)newObject);
            nodes.Add(node);
            return node;
        }

        public void setDestinationDirectory(string dirPath) { destination = dirPath; }
        /// <summary>
        /// The flag is ignored here and no local file is ever removed, while in DFC it decides
        /// whether the local file stays after the operation.
        /// </summary>
        public void setKeepLocalFile(bool keepFile) { }
        public IDfList getErrors() { return new DfList(errors); }

        public bool execute()
        {
            errors.Clear();
            foreach (DfOperationNode node in nodes)
            {
                try
                {
                    lock (Docbase.Sync) Run(node);
                }
                catch (Exception e)
                {
                    errors.Add(new DfOperationError(e.Message));
                }
            }
            return errors.Count == 0;
        }

        private void Run(DfOperationNode node)
        {
            Record r = node.Object.Record;
            DfSession session = node.Object.Session;
            string user = session.UserName;
            string lockOwner = r.Str("r_lock_owner");
            switch (kind)
            {
                case Kind.Checkout:
                    if (lockOwner.Length > 0 && lockOwner != user)
                        throw new COMException("[DM_SYSOBJECT_E_LOCKED]error: " + r.Id + " is locked by " + lockOwner);
                    if (node.Object.getPermit() < 5)
                        throw new COMException("[DM_SYSOBJECT_E_NO_VERSION_ACCESS]error: user " + user + " has insufficient privilege to check out " + r.Id);
                    Export(node);
                    r.Set("r_lock_owner", user);
                    break;
                case Kind.Export:
                    Export(node);
                    break;
                case Kind.CancelCheckout:
                    NeedLock(r, user);
                    r.Set("r_lock_owner", "");
                    break;
                case Kind.Checkin:
                    NeedLock(r, user);
                    Checkin(node, session.Db, user);
                    break;
            }
        }

        private static void NeedLock(Record r, string user)
        {
            if (r.Str("r_lock_owner") != user)
                throw new COMException("[DM_SYSOBJECT_E_NOT_LOCKED]error: " + r.Id + " is not checked out by " + user);
        }

        /// <summary>
        /// Writes the primary content to the destination as the object name plus the format's
        /// DOS extension.
        /// </summary>
        private void Export(DfOperationNode node)
        {
            Record r = node.Object.Record;
            node.Format = r.Str("a_content_type");
            Record format = node.Object.Session.Db.Format(node.Format);
            string name = r.Str("object_name") + (format == null ? "" : "." + format.Str("dos_extension"));
            node.FilePath = Path.Combine(string.IsNullOrEmpty(destination) ? Path.GetTempPath() : destination, name);
            File.WriteAllBytes(node.FilePath, node.Object.Content(node.Format));
        }

        /// <summary>
        /// Stores the file as a new version of the same chronicle, the symbolic labels those given
        /// or CURRENT, taken off the other versions. The implicit label: from a version that is
        /// not the latest on its branch, a new branch (1.0 gives 1.0.1.0, then 1.0.2.0); else the
        /// next major (checkin version 0) or the next minor (1.1 gives 1.2, 1.0.1.0 gives 1.0.1.1).
        /// Only the version checked in stops being the latest.
        /// </summary>
        private static void Checkin(DfOperationNode node, Docbase db, string user)
        {
            Record old = node.Object.Record;
            byte[] data = File.ReadAllBytes(node.FilePath);
            List<Record> versions = db.Versions(old.Str("i_chronicle_id"));
            string oldLabel = old.Str("r_version_label");
            string[] numbers = oldLabel.Split('.');
            string implicitLabel;
            if (false.Equals(old.Get("i_latest_flag")))
            {
                int branch = 1;
                while (versions.Any(v => v.Str("r_version_label") == oldLabel + "." + branch + ".0")) branch++;
                implicitLabel = oldLabel + "." + branch + ".0";
            }
            else if (node.CheckinVersion == 0) implicitLabel = (int.Parse(numbers[0]) + 1) + ".0";
            else
            {
                numbers[numbers.Length - 1] = (int.Parse(numbers[numbers.Length - 1]) + 1).ToString();
                implicitLabel = string.Join(".", numbers);
            }
            List<string> labels = (node.VersionLabels ?? "").Split(',').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (labels.Count == 0) labels.Add("CURRENT");

            Record version = old.Copy();
            version.Set("r_object_id", db.NewId());
            foreach (Record v in versions)
                v.Set("r_version_label", v.List("r_version_label").Where(l => !labels.Contains(Values.Str(l))).ToList());
            old.Set("i_latest_flag", false);
            old.Set("r_lock_owner", "");
            version.Set("r_version_label", new[] { implicitLabel }.Concat(labels).Cast<object>().ToList());
            version.Set("i_latest_flag", true);
            version.Set("r_lock_owner", node.RetainLock ? user : "");
            string format = string.IsNullOrEmpty(node.FormatName) ? old.Str("a_content_type") : node.FormatName;
            version.Set("a_content_type", format);
            version.Contents[format] = data;
            db.Insert(version, user);
            node.NewObjectId = version.Id;
        }
    }

    /// <summary>
    /// One object in an operation, with what the operation was told and what it did.
    /// </summary>
    internal sealed class DfOperationNode : DfComObject, IDfExportNode, IDfCheckoutNode, IDfCancelCheckoutNode, IDfCheckinNode
    {
        static DfOperationNode() { DfComIdentity.Register(); }

        internal DfObject Object { get; private set; }
        internal string FilePath { get; set; }
        internal string Format { get; set; }
        internal string FormatName { get; private set; }
        internal string VersionLabels { get; private set; }
        internal string NewObjectId { get; set; }
        internal bool RetainLock { get; private set; }
        internal int CheckinVersion { get; private set; }

        internal DfOperationNode(DfObject obj) { Object = obj; }

        public IDfId getId() { return Object.getObjectId(); }
        public string getFilePath() { return FilePath; }
        public string getFormat() { return Format; }
        public IDfId getNewObjectId() { return new DfId(NewObjectId ?? DfId.NullId); }
        public void setVersionLabels(string newVersionLabels) { VersionLabels = newVersionLabels; }
        public void setFilePath(string newFilePath) { FilePath = newFilePath; }
        public void setFormat(string formatName) { FormatName = formatName; }
        public void setRetainLock(bool retainLock) { RetainLock = retainLock; }
        public void setCheckinVersion(int checkinVersion) { CheckinVersion = checkinVersion; }
    }

    internal sealed class DfOperationError : DfComObject, IDfOperationError
    {
        static DfOperationError() { DfComIdentity.Register(); }

        private readonly string message;

        internal DfOperationError(string message) { this.message = message; }

        /// <summary>
        /// Every error here has code 1 and no exception, while a DFC operation error carries the
        /// failure's own code and exception.
        /// </summary>
        public int getErrorCode() { return 1; }
        public string getMessage() { return message; }
        public IDfException getException() { return null; }
    }

    internal sealed class DfList : DfComObject, IDfList
    {
        static DfList() { DfComIdentity.Register(); }

        private readonly List<object> items;

        internal DfList(List<object> items) { this.items = new List<object>(items); }

        public object get(int index) { return items[index]; }
        public int getCount() { return items.Count; }
    }
}
