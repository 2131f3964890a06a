// Stand-in for the DFC client: the entry object, the local client, the docbase map, login info
// and session managers. A session manager keeps one identity a docbase and checks it against
// the docbase's users whenever it authenticates or hands out a session.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    public class DfClientX : DfComObject, IDfClientX
    {
        static DfClientX() { DfComIdentity.Register(); }

        public IDfClient getLocalClient() { return new DfClient(); }
        public IDfLoginInfo getLoginInfo() { return new DfLoginInfo(); }
        public IDfQuery getQuery() { return new DfQuery(); }
        public IDfId getId(string id) { return new DfId(id); }
        public IDfCheckinOperation getCheckinOperation() { return new DfOperation(DfOperation.Kind.Checkin); }
        public IDfExportOperation getExportOperation() { return new DfOperation(DfOperation.Kind.Export); }
        public IDfCheckoutOperation getCheckoutOperation() { return new DfOperation(DfOperation.Kind.Checkout); }
        public IDfCancelCheckoutOperation getCancelCheckoutOperation() { return new DfOperation(DfOperation.Kind.CancelCheckout); }
    }

    internal sealed class DfClient : DfComObject, IDfClient
    {
        static DfClient() { DfComIdentity.Register(); }

        public IDfDocbaseMap getDocbaseMap() { return new DfDocbaseMap(Docbase.Names()); }
        public IDfSessionManager newSessionManager() { return new DfSessionManager(); }
    }

    internal sealed class DfDocbaseMap : DfComObject, IDfDocbaseMap
    {
        static DfDocbaseMap() { DfComIdentity.Register(); }

        private readonly string[] names;

        internal DfDocbaseMap(string[] names) { this.names = names; }

        public int getDocbaseCount() { return names.Length; }
        public string getDocbaseName(int index) { return names[index]; }
    }

    internal sealed class DfLoginInfo : DfComObject, IDfLoginInfo
    {
        static DfLoginInfo() { DfComIdentity.Register(); }

        internal string User { get; private set; }
        internal string Password { get; private set; }

        public void setUser(string u) { User = u; }
        public void setPassword(string p) { Password = p; }
        /// <summary>
        /// The stand-in's users log in without a domain.
        /// </summary>
        public void setDomain(string d) { }
    }

    internal sealed class DfSessionManager : DfComObject, IDfSessionManager
    {
        static DfSessionManager() { DfComIdentity.Register(); }

        private readonly Dictionary<string, DfLoginInfo> identities = new Dictionary<string, DfLoginInfo>(StringComparer.OrdinalIgnoreCase);

        public bool hasIdentity(string docbaseName)
        {
            lock (identities) return identities.ContainsKey(docbaseName);
        }

        public void clearIdentity(string docbaseName)
        {
            lock (identities) identities.Remove(docbaseName);
        }

        public void setIdentity(string docbaseName, IDfLoginInfo loginInfo)
        {
            lock (identities) identities[docbaseName] = (DfLoginInfo)loginInfo;
        }

        public void authenticate(string docbaseName)
        {
            getSession(docbaseName);
        }

        /// <summary>
        /// This stub makes a new session on every call, while DFC's session manager pools sessions
        /// and hands back ones it already holds.
        /// </summary>
        public IDfSession getSession(string docbaseName)
        {
            DfLoginInfo login;
            lock (identities)
            {
                if (!identities.TryGetValue(docbaseName ?? "", out login))
                    throw new COMException("[DM_SESSION_E_NO_IDENTITY]error: no identity for docbase " + docbaseName);
            }
            Docbase db = Docbase.Open(docbaseName);
            return new DfSession(db, db.Authenticate(login.User, login.Password));
        }

        /// <summary>
        /// Does nothing in this stub, while in DFC release returns the session to the manager's
        /// pool for reuse.
        /// </summary>
        public void release(IDfSession session)
        {
        }
    }
}
