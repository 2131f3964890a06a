// Stand-in for a DFC session: one user on one docbase.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Documentum.Interop.DFC
{
    internal sealed class DfSession : DfComObject, IDfSession
    {
        static DfSession() { DfComIdentity.Register(); }

        private static int count;
        private readonly string id = "s" + Interlocked.Increment(ref count);
        internal Docbase Db { get; private set; }
        internal Record User { get; private set; }

        internal DfSession(Docbase db, Record user)
        {
            Db = db;
            User = user;
        }

        internal string UserName { get { return User.Str("user_name"); } }

        public string getSessionId() { return id; }
        public string getDocbaseName() { return Db.Name; }
        public string getLoginUserName() { return UserName; }

        public IDfPersistentObject getObject(IDfId objectId)
        {
            lock (Docbase.Sync) return new DfObject(this, Db.Get(objectId.getId()), true);
        }

        /// <summary>
        /// The object enters the docbase when it is saved.
        /// </summary>
        public IDfPersistentObject newObject(string typeName)
        {
            lock (Docbase.Sync)
            {
                Db.CheckType(typeName);
                var r = new Record(typeName);
                r.Set("r_object_id", Db.NewId());
                return new DfObject(this, r, false);
            }
        }

        public IDfFormat getFormat(string formatName)
        {
            lock (Docbase.Sync)
            {
                Record format = Db.Format(formatName);
                return format == null ? null : new DfObject(this, format, true);
            }
        }

        public IDfUser getUser(string userName)
        {
            lock (Docbase.Sync)
            {
                Record user = Db.User(userName);
                return user == null ? null : new DfObject(this, user, true);
            }
        }

        /// <summary>
        /// Matches user_os_name; an empty domain matches any user_os_domain.
        /// </summary>
        public IDfUser getUserByOSName(string userOSName, string userOSDomain)
        {
            lock (Docbase.Sync)
            {
                Record user = Db.User(u => u.Str("user_os_name") == userOSName &&
                    (string.IsNullOrEmpty(userOSDomain) || string.Equals(u.Str("user_os_domain"), userOSDomain, StringComparison.OrdinalIgnoreCase)));
                return user == null ? null : new DfObject(this, user, true);
            }
        }

        public IDfVersionTreeLabels getVersionTreeLabels(IDfId chronicleId)
        {
            lock (Docbase.Sync) return new DfVersionTreeLabels(Db.Versions(chronicleId.getId()));
        }

        /// <summary>
        /// Only a superuser (the user_privileges bit 16) gets a ticket, good for logging in as the
        /// user.
        /// </summary>
        public string getLoginTicketForUser(string userName)
        {
            lock (Docbase.Sync)
            {
                // The superuser check comes before the user lookup, so even a ticket for the
                // session's own user needs superuser here, while DFC gives a user their own ticket
                // without it.
                if (!Docbase.IsSuperuser(User))
                    throw new COMException("[DM_SESSION_E_TICKET]error: user " + UserName + " is not a superuser");
                Record user = Db.User(u => u.Str("user_name") == userName || u.Str("user_os_name") == userName || u.Str("user_login_name") == userName);
                if (user == null) throw new COMException("[DM_USER_E_NOT_FOUND]error: user " + userName + " does not exist");
                return Db.NewTicket(user);
            }
        }
    }
}
