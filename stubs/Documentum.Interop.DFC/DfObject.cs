// Stand-in for DFC's persistent objects (sysobjects, users, formats and types), ids and version
// labels, all working on the docbase in memory. Setters change the object at once; a new object
// enters the docbase on save.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Documentum.Interop.DFC
{
    internal sealed class DfObject : DfComObject, IDfSysObject, IDfUser, IDfFormat, IDfType
    {
        static DfObject() { DfComIdentity.Register(); }

        private readonly DfSession session;
        private readonly Record r;
        private bool saved;

        internal DfObject(DfSession session, Record r, bool saved)
        {
            this.session = session;
            this.r = r;
            this.saved = saved;
        }

        internal Record Record { get { return r; } }
        internal DfSession Session { get { return session; } }

        public IDfId getObjectId() { return new DfId(r.Id); }
        /// <summary>
        /// setId and setString store any attribute name in this stub, whereas DFC throws for a name
        /// the object's type does not have.
        /// </summary>
        public void setId(string attrName, IDfId value) { r.Set(attrName, value.getId()); }
        public void setString(string attrName, string value) { r.Set(attrName, value); }

        public IDfType getType()
        {
            lock (Docbase.Sync) return new DfObject(session, session.Db.TypeInfo(r.Type), true);
        }

        public void save()
        {
            // Saving checks no permit in this stub, unlike DFC, where saving changes to an
            // existing object needs write permission.
            lock (Docbase.Sync)
            {
                if (!saved) session.Db.Insert(r, session.UserName);
                saved = true;
            }
        }

        /// <summary>
        /// Removes the object and the relations whose parent or child it is.
        /// </summary>
        public void destroy()
        {
            // No delete permit is checked here, unlike DFC, which refuses to destroy an object
            // without one.
            lock (Docbase.Sync)
            {
                session.Db.Objects.RemoveAll(o => o == r ||
                    (o.Type == "dm_relation" && (o.Str("parent_id") == r.Id || o.Str("child_id") == r.Id)));
            }
        }

        public string apiGet(string cmd, string args)
        {
            if (cmd != "get") throw new COMException("[DM_API_E_BADCMD]error: " + cmd);
            return r.Str(args);
        }

        public string getObjectName() { return r.Str("object_name"); }
        public void setObjectName(string objectName) { r.Set("object_name", objectName); }
        public string getTypeName() { return r.Type; }
        public string getTitle() { return r.Str("title"); }
        public void setContentType(string contentType) { r.Set("a_content_type", contentType); }
        public IDfId getChronicleId() { return new DfId(r.Str("i_chronicle_id")); }
        public string getLockOwner() { return r.Str("r_lock_owner"); }
        public void setLogEntry(string logEntry) { r.Set("log_entry", logEntry); }
        public string getVersionLabel(int index) { return Values.Str(r.List("r_version_label")[index]); }
        public int getVersionLabelCount() { return r.List("r_version_label").Count; }
        public IDfVersionLabels getVersionLabels() { return new DfVersionLabels(r); }
        public int getPermit() { return Docbase.Permit(r, session.User); }

        public int getPermitEx(string name)
        {
            lock (Docbase.Sync)
            {
                Record user = session.Db.User(name);
                if (user == null) throw new COMException("[DM_USER_E_NOT_FOUND]error: user " + name + " does not exist");
                return Docbase.Permit(r, user);
            }
        }

        public IDfFormat getFormat()
        {
            return session.getFormat(r.Str("a_content_type"));
        }

        /// <summary>
        /// Writes the content in formatName (the primary content when it is empty) to fileName.
        /// </summary>
        public string getFileEx(string fileName, string formatName, int pageNumber, bool getResource)
        {
            // pageNumber and getResource are ignored in this stub, which keeps one content per
            // format, while DFC reads the page it is given.
            File.WriteAllBytes(fileName, Content(string.IsNullOrEmpty(formatName) ? r.Str("a_content_type") : formatName));
            return fileName;
        }

        internal byte[] Content(string format)
        {
            byte[] data;
            lock (Docbase.Sync)
            {
                if (!r.Contents.TryGetValue(format, out data))
                    throw new COMException("[DM_SYSOBJECT_E_NO_CONTENT]error: " + r.Id + " has no content in format " + format);
            }
            return data;
        }

        public void appendFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            // This replaces the content in the object's format, whereas DFC's appendFile adds the
            // file as a further page.
            lock (Docbase.Sync) r.Contents[r.Str("a_content_type")] = data;
        }

        /// <summary>
        /// Makes this object a note of the target, through a DM_ANNOTATE relation.
        /// </summary>
        public void addNote(IDfId targetId, bool keepPermanent)
        {
            var relation = new Record("dm_relation");
            relation.Set("relation_name", "DM_ANNOTATE");
            relation.Set("parent_id", targetId.getId());
            relation.Set("child_id", r.Id);
            relation.Set("permanent_link", keepPermanent);
            lock (Docbase.Sync) session.Db.Insert(relation, session.UserName);
        }

        public IDfId queue(string queueOwner, string @event, int priority, bool sendMail, IDfTime dueDate, string message)
        {
            // sendMail and dueDate are ignored in this stub, so no mail is sent and the item gets
            // no due date.
            var item = new Record("dmi_queue_item");
            item.Set("name", queueOwner);
            item.Set("item_id", r.Id);
            item.Set("item_name", r.Str("object_name"));
            item.Set("event", @event);
            item.Set("priority", priority);
            item.Set("message", message);
            item.Set("sent_by", session.UserName);
            lock (Docbase.Sync) session.Db.Insert(item, session.UserName);
            return new DfId(item.Id);
        }

        public string getName() { return r.Str("r_type_name"); }
        public bool hasAttr(string attrName) { lock (Docbase.Sync) return session.Db.TypeHasAttr(r.Type, attrName); }
        public string getUserName() { return r.Str("user_name"); }
        public string getDOSExtension() { return r.Str("dos_extension"); }
        public string getMIMEType() { return r.Str("mime_type"); }
    }

    internal sealed class DfId : DfComObject, IDfId
    {
        static DfId() { DfComIdentity.Register(); }

        internal const string NullId = "0000000000000000";
        private readonly string id;

        internal DfId(string id) { this.id = id; }

        public string getId() { return id; }
        public string toString() { return id; }
        public bool isNull() { return string.IsNullOrEmpty(id) || id == NullId; }
        public bool isObjectId() { return !isNull() && Regex.IsMatch(id, "^[0-9a-fA-F]{16}$"); }
    }

    /// <summary>
    /// The labels of one version; the first is the implicit (numeric) one.
    /// </summary>
    internal sealed class DfVersionLabels : DfComObject, IDfVersionLabels
    {
        static DfVersionLabels() { DfComIdentity.Register(); }

        private readonly List<string> labels;

        internal DfVersionLabels(Record version)
        {
            labels = version.List("r_version_label").Select(Values.Str).ToList();
        }

        public int getVersionLabelCount() { return labels.Count; }
        public string getVersionLabel(int index) { return labels[index]; }
        public string getImplicitVersionLabel() { return labels.FirstOrDefault(); }
    }

    /// <summary>
    /// The versions of one chronicle, oldest first.
    /// </summary>
    internal sealed class DfVersionTreeLabels : DfComObject, IDfVersionTreeLabels
    {
        static DfVersionTreeLabels() { DfComIdentity.Register(); }

        private readonly List<Record> versions;

        internal DfVersionTreeLabels(List<Record> versions) { this.versions = versions; }

        public IDfVersionLabels getVersion(int index) { return new DfVersionLabels(versions[index]); }

        public IDfId getObjectIdFromVersionLabel(string label)
        {
            Record version = versions.FirstOrDefault(v => v.List("r_version_label").Any(l => Values.Str(l) == label));
            return new DfId(version == null ? DfId.NullId : version.Id);
        }
    }
}
