/*
 * Exposes a single, concurrently used WCF service that fronts a Documentum repository through the
 * DFC COM interop. A caller logs in once, receives a random GUID string, and passes it back as the
 * session id on every later call; that id keys a process-wide dictionary of DmContext objects.
 * Each operation looks up its context, borrows an IDfSession, runs DQL or object calls, and in a
 * finally block releases every COM wrapper it obtained before handing the session back. Content
 * operations stage files in a per-call temporary directory under App_Data/uploads that is always
 * deleted afterwards. Tree-browsing methods turn DQL rows into DocumentumFileInfo nodes sorted by
 * title, except virtual-document children, which keep their stored order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Web.Hosting;
using Documentum.Interop.DFC;
using log4net;
using Selnomex.Dranelia.BSInterface.DTOs;
using Selnomex.Dranelia.Common;
using Selnomex.Dranelia.DocumentumRemotingLayer.content;
using Selnomex.Dranelia.SystemConnectorCommon;
using Selnomex.Dranelia.SystemConnectorCommon.DTOs;

namespace Selnomex.Dranelia.DocumentumRemotingLayer {
    /// <summary>
    /// One instance serves every request and calls may run in parallel on any thread, so the class
    /// keeps no per-instance state; the static login cache is the only data shared between
    /// requests.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false
        )]
    public class DocumentumThunk : IDocumentumThunk {
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps a session id string (a GUID in Guid.ToString() form) to the DmContext created at
        /// login. Entries are added by LoginUser and ImpersonateUser and removed only by Logout.
        /// Methods read it with the indexer, so an id that was never issued or was already logged
        /// out raises KeyNotFoundException before any repository work starts.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DmContext> _loginCache = new ConcurrentDictionary<string, DmContext>();

        public string[] GetDocbaseNames() {
            return LoginHelper.GetDocbaseNames();
        }

        public static int GetCachedLoginCount() {
            // Snapshot count of the cache at the moment of the call; concurrent logins or logouts
            // may change it immediately afterwards.
            return _loginCache.Count;
        }

        public string LoginUser(string userName, string password, string domain, string userArg1) {
            // A null context means authentication failed; null is returned to the caller and
            // nothing is cached.
            DmContext retval = LoginHelper.Authenticate(userName, password, domain, userArg1);
            if (retval == null) return null;
            // create session id
            var cryptoRandom = new CryptoRandom();
            // The id comes from CryptoRandom, so a session id cannot be derived from earlier ones;
            // it is the only credential later calls present.
            Guid sessionId = cryptoRandom.GetGuid();
            // The lock pairs the write with the count read, so the logged total reflects this
            // insertion relative to other locked updates; the dictionary write itself is already
            // thread-safe.
            lock (_loginCache) {
                _loginCache[sessionId.ToString()] = retval;
                log.Debug("logged in session " + sessionId + ". Total sessions in cache = " + _loginCache.Count);
            }
            return sessionId.ToString();
        }

        public bool IsValidLoginSession(string sessionId) {
            // Checks only that the id is in the cache; it does not test whether the repository
            // session behind the context is still usable.
            return _loginCache.ContainsKey(sessionId);
        }

        public void Logout(string sessionId) {
            // An unknown id is logged and ignored, so logging out twice, or with a stale id, does
            // not throw.
            if (!_loginCache.ContainsKey(sessionId)) {
                log.Warn("Unable to find session " + sessionId + " in cache");
                return;
            }
            // Fetches the context before removal so its session can be passed back through
            // Release; a null entry skips that step but is still removed.
            DmContext context = _loginCache[sessionId];
            if (context != null)
                context.Release(context.Session);

            lock (_loginCache) {
                // TryRemove tolerates the entry having been removed by a concurrent Logout between
                // the ContainsKey check and this line.
                _loginCache.TryRemove(sessionId, out _);
                log.Debug("logged out session " + sessionId + ". Total sessions in cache = " + _loginCache.Count);
            }
        }

        /// <summary>
        /// Returns the dm_user attribute name to search on: "user_login_name" when
        /// DCTMUtils.UserHasLoginName reports it for this session, otherwise "user_os_name".
        /// </summary>
        public string UserNameField(string sessionId) {
            DmContext context = _loginCache[sessionId];
            IDfSession sess = null;
            try {
                sess = context.Session;
                return DCTMUtils.UserHasLoginName(sess) ? "user_login_name" : "user_os_name";
            }
            finally {
                // The session is handed back even when the login-name check throws.
                if (sess != null) context.Release(sess);
            }
        }

        public ExternalUserDTO[] FindUser(string sessionId, string docbaseName, string fieldName, string fieldValue, bool showInactiveUsers) {
            DmContext context = _loginCache[sessionId];

            // Session handling is left to DCTMUtils, which receives the whole context rather than
            // a borrowed session.
            return DCTMUtils.FindUser(context, docbaseName, fieldName, fieldValue, showInactiveUsers);
        }

        public ExternalGroupMemberDTO[] GetDocumentumGroupMembers(string sessionId, string extSource,
            string grouprid, string docbaseName, bool traverseGroups) {
            DmContext context = _loginCache[sessionId];

            return DCTMUtils.GetDocumentumGroupMembers(context, extSource, grouprid, docbaseName, traverseGroups);
        }

        public string GetGroupNameByExtRef(string sessionId, string extSource, string extRef) {
            DmContext context = _loginCache[sessionId];

            return DCTMUtils.GetGroupNameByExtRef(context, extSource, extRef);
        }

        /// <summary>
        /// Finds groups whose name matches a pattern in which '*' is the wildcard. Example: "Eng*"
        /// becomes "Eng%", is quoted by AddQuotes and ends up in "... where group_name LIKE
        /// 'Eng%'". Each row yields an ExternalGroupDTO whose WorkgroupExtRef holds the group's
        /// r_object_id. No matches give an empty array; a null groupName throws at the Replace
        /// call, after which the finally block still returns the session.
        /// </summary>
        public ExternalGroupDTO[] FindGroup(string sessionId, string extSource,
            string groupName) {
            log.Debug("start FindGroup [" + sessionId + "]");
            IDfQuery query = null;
            IDfCollection coll = null;
            DmContext context = _loginCache[sessionId];
            var retval = new List<ExternalGroupDTO>();
            IDfSession session = null;
            try {
                session = context.Session;

                query = DmContext.ClientX.getQuery();

                var sb = new StringBuilder();
                sb.Append("select group_name,r_object_id from dm_group where group_name LIKE ");
                sb.Append(DCTMUtils.AddQuotes(groupName.Replace('*', '%')));

                query.setDQL(sb.ToString());
                // DF_READ_QUERY runs the DQL as a read-only query returning a collection that must
                // be closed.
                coll = query.execute(session, (int) DF_QUERY_TYPE.DF_READ_QUERY);
                while (coll.next()) {
                    var node = new ExternalGroupDTO {
                        WorkgroupExtRef = coll.getString("r_object_id"),
                        Name = coll.getString("group_name"),
                    };

                    retval.Add(node);
                }
            }
            finally {
                if (query != null) Marshal.ReleaseComObject(query);
                // The collection is closed on the server before its COM wrapper is released;
                // releasing first would leave the call to close on a dead wrapper.
                if (coll != null) {
                    coll.close();
                    Marshal.ReleaseComObject(coll);
                }
                if (session != null) context.Release(session);
                log.Debug("end FindGroup [" + sessionId + "]");
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Creates a session for username without their password: the superuser credentials obtain
        /// a ticket for that user, and the resulting DmContext is cached under a fresh GUID exactly
        /// as LoginUser does. Any failure while building the context or resolving the user happens
        /// before the cache write, so no session id is issued in that case.
        /// </summary>
        public string ImpersonateUser(string superUser, string superUserPassword, string repoName, string username) {
            IDfSession session = null;
            DmContext ctx = null;
            try {
                ctx = new DmContext();
                ctx.SessMgr = LoginHelper.createTicketForUser(superUser, superUserPassword, repoName, username);
                ctx.DocbaseName = repoName;
                ctx.UserOSname = username;
                session = ctx.SessMgr.getSession(repoName);

                // The supplied username is treated as an OS name; the repository's own user name
                // is stored in ctx.Username, which later lock-owner comparisons and permission
                // checks rely on.
                ctx.Username = session.getUserByOSName(username, "").getUserName();
                var cryptoRandom = new CryptoRandom();
                Guid sessionId = cryptoRandom.GetGuid();
                _loginCache[sessionId.ToString()] = ctx;

                return sessionId.ToString();
            }
            finally {
                // The session borrowed only to resolve the user name is returned; the cached
                // context keeps its session manager for later calls.
                if (session != null) ctx.Release(session);
            }
        }

        /// <summary>
        /// Returns true only when the helper produced a node carrying a non-null object id. A null
        /// node, a null id and any exception all give false; exceptions are logged, so callers
        /// cannot tell these outcomes apart.
        /// </summary>
        public bool CancelCheckout(string sessionId, string objectId) {
            IDfSession session = null;
            IDfCancelCheckoutNode node = null;
            DmContext context = _loginCache[sessionId];
            try {
                session = context.Session;
                node = CxTransferHelper.cancelCheckout(session, objectId);

                if (node == null) {
                    log.Debug("Cancelling checkout failed for IDfCancelCheckoutNode object as it was null");
                    return false;
                }

                if (node.getId().isNull() == false) {
                    log.Debug("Cancelling checkout for object " + node.getId());
                    return true;
                }

                log.Debug("Cancelling checkout failed for documentum object as it was null");
                return false;
            }
            catch (Exception ex) {
                log.Error(ex);
                return false;
            }
            finally {
                if (node != null) Marshal.ReleaseComObject(node);
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Reads a document's metadata without transferring content: MIME type and file name from
        /// its format, title, type, the caller's permit, lock state and version labels. Example of
        /// the extension step: a file name "Report.docx" gives ".docx" from Path.GetExtension and
        /// then "docx" after the leading dot is stripped; "Report" gives an empty extension that is
        /// left as is. When the object has no format, ContentType stays unset and the raw object
        /// name is used as file name.
        /// </summary>
        public DocumentumFileInfo GetFileInfo(string sessionId, string objectId, string requiredLabel) {
            IDfId objIdToExport = null;
            IDfSysObject sobj = null;
            IDfFormat format = null;
            IDfSession session = null;
            var retval = new DocumentumFileInfo();
            DmContext context = null;
            IDfVersionTreeLabels versionTreeLabels = null;
            IDfId reqObjId = null;
            IDfSysObject newSobj = null;

            try {
                context = _loginCache[sessionId];
                session = context.Session;
                IDfClientX dfClient = DmContext.ClientX;

                objIdToExport = dfClient.getId(objectId);
                log.Debug("Got id to export: " + objIdToExport.getId());

                sobj = (IDfSysObject)session.getObject(objIdToExport);
                log.Debug("Got sobj:" + sobj.apiGet("get", "object_name"));

                format = sobj.getFormat();
                if (format != null) {
                    retval.ContentType = format.getMIMEType();
                    retval.FileName = GetFilename(sobj);
                }
                else
                    retval.FileName = sobj.getObjectName();
                retval.Title = TreeViewHelper.GetDocTitle(sobj);
                retval.DocType = sobj.getTypeName();
                retval.UserPermission = sobj.getPermit();
                retval.FileExtension = Path.GetExtension(retval.FileName);
                if (!string.IsNullOrEmpty(retval.FileExtension))
                    retval.FileExtension = retval.FileExtension.Substring(1);
                log.Debug("DCTM GetContent. retval filename " + retval.FileName + " with an extension of " +
                          retval.FileExtension);

                var lockOwner = sobj.getLockOwner();

                // An empty lock owner leaves LockState at its default. Otherwise Locked means the
                // owner matches this session's user, ignoring case, and Blocked means another user
                // holds the checkout.
                if (!string.IsNullOrEmpty(lockOwner)) {
                    retval.LockState = context.Username.Equals(lockOwner, StringComparison.InvariantCultureIgnoreCase)
                        ? DMLockState.Locked
                        : DMLockState.Blocked;
                }

                // The version tree of the object's chronicle lets a label such as "CURRENT" be
                // resolved to the specific version that carries it.
                versionTreeLabels = session.getVersionTreeLabels(sobj.getChronicleId());
                if (!string.IsNullOrEmpty(requiredLabel)) {
                    reqObjId = versionTreeLabels.getObjectIdFromVersionLabel(requiredLabel);
                    // When the label resolves to a valid object id, the label text and
                    // VersionObjectId come from that version; otherwise VersionLabel is built from
                    // getVersion(0) of the tree and VersionObjectId stays unset.
                    if (reqObjId != null && reqObjId.isNull() == false && reqObjId.isObjectId()) {
                        newSobj = (IDfSysObject)session.getObject(reqObjId);
                        retval.VersionLabel = TreeViewHelper.FormVersionLabel(newSobj.getVersionLabels());
                    }
                    else
                        retval.VersionLabel = TreeViewHelper.FormVersionLabel(versionTreeLabels.getVersion(0));

                    if (reqObjId != null && reqObjId.isNull() == false && reqObjId.isObjectId()) {
                        retval.VersionObjectId = reqObjId.toString();
                    }
                }
                var vLabels = new List<string>();
                // VersionLabels lists the labels of the resolved version when one was found,
                // otherwise those of the requested object itself.
                if (newSobj == null) newSobj = sobj;
                if (newSobj.getVersionLabelCount() > 0) {
                    for (var i = 0; i < newSobj.getVersionLabelCount(); i++)
                        vLabels.Add(newSobj.getVersionLabel(i));
                }
                retval.VersionLabels = vLabels.ToArray();
                return retval;
            }
            catch (Exception ex) {
                log.Error(ex);
                // When IndexOf finds "insufficient privilege" at a position above zero, the
                // repository error becomes a DraneliaUserException with DocPermissionError and the
                // repository name in its detail; any other exception is rethrown with its original
                // stack.
                if (ex.Message.IndexOf("insufficient privilege", StringComparison.Ordinal) > 0)
                    throw new DraneliaUserException(DraneliaUserExceptionCode.DocPermissionError,
                        "You have insufficient privileges to access this document.",
                        "For " + objectId + " in " + (session != null ? session.getDocbaseName() : " session was null - no docbase name"));
                throw;
            }
            finally {
                // Every COM wrapper obtained above is released here on success and failure alike,
                // and the session goes back to the context last.
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (reqObjId != null) Marshal.ReleaseComObject(reqObjId);
                if (newSobj != null) Marshal.ReleaseComObject(newSobj);
                if (versionTreeLabels != null) Marshal.ReleaseComObject(versionTreeLabels);
                if (format != null) Marshal.ReleaseComObject(format);
                if (sobj != null) Marshal.ReleaseComObject(sobj);
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Resolves a chronicle id to the r_object_id of a dm_document in that chronicle. Only the
        /// first row is read and the DQL sets no order, so the version chosen depends on the
        /// repository's row order; no row gives null.
        /// </summary>
        public string GetVdocObjectId(string sessionId, string objectId) {
            IDfCollection coll = null;
            IDfQuery query = null;
            IDfSession session = null;

            var context = _loginCache[sessionId];
            try {
                var dfClient = DmContext.ClientX;
                session = context.Session;
                query = dfClient.getQuery();
                // The id is embedded in a quoted DQL literal, so EscapeDql doubles any single
                // quote inside it first.
                query.setDQL("select r_object_id from dm_document where i_chronicle_id='" + EscapeDql(objectId) + "'");
                coll = query.execute(session, (int)DF_QUERY_TYPE.DF_READ_QUERY);
                if (coll.next()) {
                    return coll.getString("r_object_id");
                }
            }
            finally {
                if (query != null) Marshal.ReleaseComObject(query);
                if (coll != null) {
                    coll.close();
                    Marshal.ReleaseComObject(coll);
                }
                if (session != null) context.Release(session);
            }
            return null;
        }

        /// <summary>
        /// Returns a document's bytes in one of three ways: checked out when docAction is a
        /// checkout action, exported as the named rendition when renditionFormat is set, or
        /// exported as primary content otherwise. In every case the data is read into memory before
        /// the finally block deletes the local file and temp directory, so the FileName returned is
        /// a path that no longer exists. A null node from the checkout or export helper makes the
        /// method return null.
        /// </summary>
        public FileContentDTO GetFileContent(string sessionId, string extSource, string objId, string docAction,
            string renditionFormat, string userToCheckPermissionsFor) {
            log.Debug("start GetFileContent [" + sessionId + "]");
            IDfId objIdToExport = null;
            IDfSysObject sobj = null;
            IDfFormat format = null;
            IDfSession session = null;
            string localpath = null;
            DmContext context = _loginCache[sessionId];
            var fileContent = new FileContentDTO();

            string tempdir = null;
            try {
                tempdir = GetTempPath();
                session = context.Session;
                IDfClientX dfClient = DmContext.ClientX;

                objIdToExport = dfClient.getId(objId);
                log.Debug("Got id to export: " + objIdToExport.getId());

                sobj = (IDfSysObject)session.getObject(objIdToExport);
                log.Debug("Got sobj:" + sobj.apiGet("get", "object_name"));

                format = sobj.getFormat();
                fileContent.ContentType = format.getMIMEType();
                fileContent.FileName = GetFilename(sobj);
                fileContent.Title = TreeViewHelper.GetDocTitle(sobj);
                // Unlike GetFileInfo, the extension keeps its leading dot here, e.g. ".pdf" rather
                // than "pdf".
                fileContent.FileExtension = Path.GetExtension(fileContent.FileName);
                log.Debug("DCTM GetInfo. retval filename " + fileContent.FileName +
                          " with an extension of " + fileContent.FileExtension);

                if (SysconUtils.IsActionCheckout(docAction)) {
                    IDfCheckoutNode checkoutNode = null;
                    try {
                        // userToCheckPermissionsFor is itself a session id: it is looked up in the
                        // cache to get a user name, and that user must hold VERSION_PERMIT. A
                        // denial throws an exception whose message contains "insufficient
                        // privilege" after the user name, so the outer catch turns it into a
                        // DocPermissionError DraneliaUserException.
                        if (string.IsNullOrEmpty(userToCheckPermissionsFor) == false) {
                            var username = _loginCache[userToCheckPermissionsFor].Username;
                            var errMess = HasUserRequiredPermissionOnDocument(userToCheckPermissionsFor, objId, username,
                                DCTMUtils.VERSION_PERMIT);
                            if (!string.IsNullOrEmpty(errMess)) {
                                throw new Exception("User " + username +
                                                    " has insufficient privilege to check out this document");
                            }
                        }
                        checkoutNode = CxTransferHelper.checkoutContent(session, objId, tempdir);
                        if (checkoutNode != null) {
                            // The node's path replaces the name computed earlier because the
                            // checkout writes to whatever local path it picks inside tempdir.
                            fileContent.FileName = checkoutNode.getFilePath();
                            fileContent.Data = FileUtils.FileToByteArray(checkoutNode.getFilePath());
                            localpath = checkoutNode.getFilePath();
                        }
                        else
                            return null;
                    }
                    finally {
                        if (checkoutNode != null) Marshal.ReleaseComObject(checkoutNode);
                    }
                }
                else {
                    if (!string.IsNullOrEmpty(renditionFormat)) {
                        // export to rendition rather than the actual content
                        var contentFormat = format;
                        // The primary format object is swapped for the rendition's format and the
                        // original wrapper released at once, so the finally block releases only
                        // the rendition format.
                        format = session.getFormat(renditionFormat);
                        Marshal.ReleaseComObject(contentFormat);
                        var fname = sobj.getObjectName();
                        fname = Path.GetFileNameWithoutExtension(fname);
                        // Example: object "Spec.docx" with a rendition whose DOS extension is
                        // "pdf" is written to tempdir + "\Spec.pdf", and ContentType is replaced
                        // by the rendition's MIME type.
                        fname = fname + "." + format.getDOSExtension();
                        fname = tempdir + "\\" + fname;
                        sobj.getFileEx(fname, renditionFormat, 0, false);
                        fileContent.FileName = fname;
                        fileContent.Data = FileUtils.FileToByteArray(fname);
                        fileContent.ContentType = format.getMIMEType();
                        localpath = fname;
                    }
                    else {
                        // export the actual content
                        IDfExportNode exportNode = null;
                        try {
                            // The export node's path is used because the export may have renamed
                            // the file inside tempdir.
                            exportNode = CxTransferHelper.getContentToLocalFilesystem(session, objId, tempdir);
                            if (exportNode != null) {
                                // use the filepath as it may have renamed the file
                                fileContent.FileName = exportNode.getFilePath();
                                fileContent.Data = FileUtils.FileToByteArray(exportNode.getFilePath());
                                localpath = fileContent.FileName;
                            }
                            else
                                return null;
                        }
                        finally {
                            if (exportNode != null) Marshal.ReleaseComObject(exportNode);
                        }
                    }
                }
                return fileContent;
            }
            catch (Exception ex) {
                log.Error(ex);
                if (ex.Message.IndexOf("insufficient privilege", StringComparison.Ordinal) > 0)
                    throw new DraneliaUserException(DraneliaUserExceptionCode.DocPermissionError,
                        "You have insufficient privileges to access this document.",
                        "For r_object_id " + objId + " in " + extSource);
                throw;
            }
            finally {
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (format != null) Marshal.ReleaseComObject(format);
                if (sobj != null) Marshal.ReleaseComObject(sobj);
                // Local copies are removed whatever the outcome; the silent helpers keep a cleanup
                // failure from replacing the result or the original exception.
                Utils.DeleteFileSilent(localpath);
                Utils.DeleteDirectorySilent(tempdir);
                if (session != null) context.Release(session);
                log.Debug("end GetFileContent [" + sessionId + "]");
            }
        }

        /// <summary>
        /// Writes the uploaded bytes to a temp file named with the document format's DOS extension
        /// and checks it in as a new version through CxTransferHelper, passing checkinMode and
        /// extraInfo through. Returns the new version's object id, or null when the id is null or
        /// any step throws; every exception is logged and swallowed here.
        /// </summary>
        public string CheckinDocument(string sessionId, string extSource, string objId,
            int checkinMode, FileContentDTO contents, string extraInfo, String checkInDescription, string setCurrentIfNoLabel) {
            DmContext context = _loginCache[sessionId];
            IDfId objIdToExport = null;
            IDfSysObject sobj = null;
            IDfId checkedInId = null;
            IDfSession session = null;
            string tempFile = null;
            IDfVersionTreeLabels versionTreeLabels = null;
            IDfId reqObjId = null;
            string tempDir = null;
            var retval = new FileContentDTO();
            try {
                IDfClientX dfClient = DmContext.ClientX;
                session = context.Session;

                objIdToExport = dfClient.getId(objId);
                log.Debug("Got id to export: " + objIdToExport.getId());

                sobj = (IDfSysObject)session.getObject(objIdToExport);
                log.Debug("Got sobj:" + sobj.apiGet("get", "object_name"));

                IDfFormat format = sobj.getFormat();
                retval.ContentType = format.getMIMEType();
                tempDir = GetTempPath();
                tempFile = Utils.GetTempFilename(tempDir, "checkin", format.getDOSExtension());

                FileUtils.ByteArrayToFile(contents.Data, tempFile);

                // When no version in the chronicle carries setCurrentIfNoLabel, "CURRENT" is added
                // to extraInfo: "Approved" becomes "Approved,CURRENT" and an empty value becomes
                // "CURRENT". A failed lookup is only logged and the check-in continues without the
                // extra label.
                if (!string.IsNullOrEmpty(setCurrentIfNoLabel)) {
                    try {
                        versionTreeLabels = session.getVersionTreeLabels(sobj.getChronicleId());
                        reqObjId = versionTreeLabels.getObjectIdFromVersionLabel(setCurrentIfNoLabel);
                        if (reqObjId == null || reqObjId.isNull()) {
                            log.Debug("Failed to find label " + setCurrentIfNoLabel + " on objectid " +
                                      objIdToExport.toString() + " so will add CURRENT label");
                            extraInfo += !string.IsNullOrEmpty(extraInfo) ? ",CURRENT" : "CURRENT";
                        }
                        else {
                            log.Debug("Found label " + setCurrentIfNoLabel + " on objectid " +
                                      objIdToExport.toString());
                        }
                    }
                    catch (Exception ex) {
                        log.Warn("Unable to find label " + setCurrentIfNoLabel + " on objectid " + objIdToExport.toString(), ex);
                    }
                }

                // save log entry for review comments
                if (!string.IsNullOrEmpty(checkInDescription)) {
                    // The check-in description is stored as the log entry on the object fetched in
                    // this method, before the check-in runs.
                    sobj.setLogEntry(checkInDescription);
                    log.Debug("LogEntry updated for node " + objIdToExport.toString());
                }

                checkedInId = CxTransferHelper.checkinContent(session, objId, tempFile, checkinMode, extraInfo, false, null);
                log.Debug("Checkin node id is " + checkedInId.getId());

                return checkedInId.isNull() ? null : checkedInId.getId();
            }
            catch (Exception ex) {
                log.Error("Check in content failed ", ex);
                return null;
            }
            finally {
                if (versionTreeLabels != null) Marshal.ReleaseComObject(versionTreeLabels);
                if (reqObjId != null) Marshal.ReleaseComObject(reqObjId);
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (checkedInId != null) Marshal.ReleaseComObject(checkedInId);
                if (sobj != null) Marshal.ReleaseComObject(sobj);

                Utils.DeleteFileSilent(tempFile);
                Utils.DeleteDirectorySilent(tempDir);

                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Loads the object and calls queue with the given renderer name and event name, priority
        /// 0, no wait, and the request message as the final argument. Exceptions propagate to the
        /// caller; the finally block still releases the wrappers and the session.
        /// </summary>
        public void QueueAutoRender(string sessionId, string objId,string autorendererName, string renditionEventName, string PDFRenditionRequestMessage) {
            IDfId objIdToExport = null;
            IDfSysObject sObj = null;
            IDfSession session = null;

            var context = _loginCache[sessionId];
            try {
                var dfClient = DmContext.ClientX;
                session = context.Session;

                objIdToExport = dfClient.getId(objId);
                log.Debug("Got id to export: " + objIdToExport.getId());

                sObj = (IDfSysObject)session.getObject(objIdToExport);
                // args - user name, queue name (from config), priority - default to 1 (pref), 
                // wait - execute this method after setting up request, rendition event, docbase id and renderer args
                sObj.queue(autorendererName, renditionEventName, 0, false, null, PDFRenditionRequestMessage);

                log.Debug("Just sent a request for a PDF rendition for id " + objIdToExport.getId());
            }
            finally {
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (sObj != null) Marshal.ReleaseComObject(sObj);
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Creates a dm_note whose content is fileData staged through a temp file, names it
        /// objectName, attaches it to objId with addNote and saves it. contentType is used both as
        /// the repository content type and as the temp file's extension argument. If any step
        /// throws, the note is not saved and the exception propagates after cleanup.
        /// </summary>
        public void AddNoteToObject(string sessionId, string objId, byte[] fileData, string contentType, string objectName) {
            IDfId objIdToExport = null;
            IDfSession session = null;
            IDfSysObject newDoc = null;
            string tempFile = null;
            string tempDir = null;
            var context = _loginCache[sessionId];
            try {
                session = context.Session;

                IDfClientX dfClient = DmContext.ClientX;

                objIdToExport = dfClient.getId(objId);
                log.Debug("Adding mote to object " + objIdToExport.getId() + " with content type '" + contentType + "' and a name of '" + objectName + "'");

                newDoc = (IDfSysObject)session.newObject("dm_note");
                newDoc.setObjectName(objectName);
                newDoc.setContentType(contentType);
                tempDir = GetTempPath();

                tempFile = Utils.GetTempFilename(tempDir, "reconreport", contentType);
                FileUtils.ByteArrayToFile(fileData, tempFile);
                newDoc.appendFile(tempFile);

                newDoc.addNote(objIdToExport, false);

                newDoc.save();
            }
            finally {
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (newDoc != null) Marshal.ReleaseComObject(newDoc);
                if (session != null) context.Release(session);
                Utils.DeleteFileSilent(tempFile);
                Utils.DeleteDirectorySilent(tempDir);
            }
        }

        /// <summary>
        /// Finds a DM_ANNOTATE relation from objId to a child named objectName and destroys that
        /// child object. Only the first matching row is handled. Returns false when nothing matches
        /// or when destroy fails; the latter is logged with the relation id so the relation can be
        /// removed by hand. Query failures are logged with the DQL text and rethrown.
        /// </summary>
        public bool RemoveNoteFromObject(string sessionId, string objId, string objectName) {
            IDfSession session = null;
            DmContext context = _loginCache[sessionId];
            IDfCollection coll = null;
            IDfId annId = null;
            IDfSysObject sObj = null;
            var query = "";

            try {
                session = context.Session;
                IDfClientX dfClient = DmContext.ClientX;
                IDfQuery qry = DmContext.ClientX.getQuery();
                // Both values are quoted DQL literals, so each passes through EscapeDql; e.g. a
                // name "Bob's note" becomes 'Bob''s note'.
                query = string.Format(
                    "select r.parent_id as parent_id, r.r_object_id as relation_id,c.r_object_id as annot_id " +
                    " from dm_relation r,  dm_sysobject c where relation_name = 'DM_ANNOTATE' and ( r.child_id = c.r_object_id) " +
                    "and r.parent_id = '{0}' and c.object_name='{1}' ", EscapeDql(objId), EscapeDql(objectName));
                log.Debug("Remove note DQL " + query);

                qry.setDQL(query);
                coll = qry.execute(session, (int)DF_QUERY_TYPE.DF_READ_QUERY);
                if ((coll == null) || (!coll.next())) {
                    log.Info("Attempt to delete annotation for r_object_id " + objId + "failed as no annotations were found");
                    return false;
                }
                var annId1 = coll.getString("annot_id");
                var relationId = coll.getString("relation_id");
                try {
                    annId = dfClient.getId(annId1);
                    sObj = (IDfSysObject)session.getObject(annId);
                    sObj.destroy();
                    log.Info("Removed note object with id " + annId1 + " and relation object id " + relationId);
                    return true;
                }
                catch (Exception ex1) {
                    log.Error(string.Format("Unable to delete annotation annot_id {0} from relation {1}  as the annotation has been deleted. Manually remove the relation {1}", annId1, relationId), ex1);
                }
            }
            catch (Exception ex) {
                log.Error("Unable to delete annotation using " + query, ex);
                throw;
            }
            finally {
                if (coll != null) {
                    coll.close();
                    Marshal.ReleaseComObject(coll);
                }
                if (session != null) context.Release(session);
                if (annId != null) Marshal.ReleaseComObject(annId);
                if (sObj != null) Marshal.ReleaseComObject(sObj);
            }
            return false;
        }


        /// <summary>
        /// Takes the repository lock by checking the document out into a temp directory, then
        /// deletes the downloaded copy since only the lock is wanted. A failure to delete the file
        /// is logged as a warning and does not undo the checkout; the directory is removed in
        /// finally.
        /// </summary>
        public void LockDocument(string sessionId, string objId) {
            IDfSession session = null;
            IDfCheckoutNode checkoutNode = null;
            DmContext context = _loginCache[sessionId];
            string tempDir = null;
            try {
                session = context.Session;

                tempDir = GetTempPath();
                checkoutNode = CxTransferHelper.checkoutContent(session, objId, tempDir);

                if (File.Exists(checkoutNode.getFilePath())) {
                    try {
                        File.Delete(checkoutNode.getFilePath());
                    }
                    catch (Exception ex) {
                        log.Warn("During check in and relock it was not possible to delete the file " + checkoutNode.getFilePath(), ex);
                    }
                }
            }
            finally {
                Utils.DeleteDirectorySilent(tempDir);
                if (checkoutNode != null) Marshal.ReleaseComObject(checkoutNode);
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Synchronises the external inbox tasks for one review. Order matters: participants no
        /// longer listed are deleted first, then one DQL SET clause shared by all participants is
        /// built, plus a REMOVE clause only when includeParticipants is true, and finally each
        /// participant's task is synced with those clauses.
        /// </summary>
        public void UpdateExternalInboxReviewItems(string sessionId, string extSource, int reviewId,
            string reviewTitle, string reviewStatus,
            DateTime dueDate, string reviewOwner,
            int workgroupId, string workgroup, string description,
            int[] participantSubjectIds, string[] participantFullNames, string[] participantRoles, string[] participantStatuses, 
            string deletedReview, bool includeParticipants, int parentReviewId, string compoundReview) {
            IDfSession session = null;
            DmContext context = _loginCache[sessionId];
            var strRemove = "";

            try {
                log.Debug("Update external PR Inbox items for reviewid: " + reviewId);

                IDfClientX dfClient = DmContext.ClientX;
                session = context.Session;

                // first clean out removed users
                var delrst = DCTMUtils.DeleteRemovedExternalInboxParticipants(dfClient, session, reviewId, participantFullNames);
                // get a DQL string that represents a common placeholder for updating all participants
                var strSet = DCTMUtils.GetCommonDQLSetClause(reviewId, reviewTitle, reviewStatus, dueDate,
                    reviewOwner, workgroupId, workgroup, description,
                    participantFullNames, participantRoles, participantStatuses, deletedReview, includeParticipants, parentReviewId, compoundReview);

                if (includeParticipants) {
                    strRemove = DCTMUtils.GetCommonDQLRemoveClause(reviewId, delrst, participantSubjectIds.Length);
                }
                // participantFullNames and participantStatuses are read with the same index as
                // participantSubjectIds, so all three must be parallel arrays of equal length; a
                // shorter array ends in an IndexOutOfRangeException that the catch below wraps.
                var i = 0;
                foreach (int p in participantSubjectIds) {
                    DCTMUtils.SyncPRReviewTask(dfClient, session, reviewId, strSet, strRemove, p, participantFullNames[i], participantStatuses[i]);
                    i++;
                }
            }
            catch (Exception ex) {
                log.Error("Update external PR Inbox items failed ", ex);
                // Permission errors become DocPermissionError; every other failure becomes
                // UnknownUsefulToUserInformation carrying the original message and stack trace as
                // detail, so no raw exception leaves this method.
                if (ex.Message.IndexOf("insufficient privilege", StringComparison.Ordinal) > 0)
                    throw new DraneliaUserException(
                        DraneliaUserExceptionCode.DocPermissionError,
                        "You have insufficient privileges to sync the external review inbox.",
                        "For review " + reviewId +
                        " in " + (session != null ? session.getDocbaseName() : " session was null - no docbase name"));

                throw new DraneliaUserException(
                    DraneliaUserExceptionCode.UnknownUsefulToUserInformation,
                    "The external inbox sync failed, for review " + reviewId +
                    " in " + (session != null ? session.getDocbaseName() : " session was null - no docbase name"), ex.Message + ex.StackTrace);
            }
            finally {
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Removes every PR review task of the review through DCTMUtils; failures are logged and
        /// rethrown unchanged.
        /// </summary>
        public void DeleteExternalInboxReviewItems(string sessionId, string extSource, int reviewId) {
            IDfSession session = null;
            var context = _loginCache[sessionId];
            try {
                log.Debug("Delete external PR Inbox items for reviewid: " + reviewId);

                IDfClientX dfClient = DmContext.ClientX;
                session = context.Session;
                // first clean out removed users
                DCTMUtils.DeletePRReviewTask(dfClient, session, reviewId);
            }
            catch (Exception ex) {
                log.Error("Delete external PR Inbox items failed ", ex);
                throw;
            }
            finally {
                if (session != null) context.Release(session);
            }
        }

        /// <summary>
        /// Builds an export file name from the object name, appending the format's DOS extension
        /// when the name does not already end with it: "Plan" with "docx" gives "Plan.docx", while
        /// "Plan.docx" is kept. EndsWith is case-sensitive, so "Plan.DOCX" becomes
        /// "Plan.DOCX.docx". The result is passed through SanitizeFileName in every case.
        /// </summary>
        public static string GetFilename(IDfSysObject objToExport) {
            var fmt = objToExport.getFormat();

            var name = objToExport.getObjectName();
            if (!name.EndsWith(fmt.getDOSExtension())) {
                name = name + "." + fmt.getDOSExtension();
            }

            // documentum doesn't like ? in the name
            return FileUtils.SanitizeFileName(name);
        }

        /// <summary>
        /// Builds a directory path under the site's App_Data/uploads from Utils.GetTempFilename
        /// with a "DCTM" prefix and "dir" extension, creating it if missing. It relies on the
        /// ASP.NET hosting environment to map the virtual path. Callers delete the directory in
        /// their finally blocks.
        /// </summary>
        private string GetTempPath() {
            var tempDir = Utils.GetTempFilename(HostingEnvironment.MapPath("~/App_Data/uploads"), "DCTM", "dir");
            if (!Directory.Exists(tempDir)) {
                Directory.CreateDirectory(tempDir);
                log.Debug("Created temporary DCTM upload directory " + tempDir);
            }

            return tempDir;
        }

        private static string EscapeDql(string value) {
            // Doubles single quotes for use inside a DQL string literal: O'Brien becomes O''Brien.
            // Null stays null, which string concatenation then renders as nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns an empty string when userName's permit on the object is at least
        /// requiredPermission, otherwise a message naming the user, the permission (printed via its
        /// DCTMObjectPerms name) and the document. Any exception is logged and also returns a
        /// message, using objId instead of the object name, so an error counts as a denial.
        /// </summary>
        public string HasUserRequiredPermissionOnDocument(string sessionId, string objId,
            string userName, int requiredPermission) {
            IDfId objIdToExport = null;
            IDfSysObject sobj = null;
            IDfSession session = null;
            var requiredPerm = (SysconUtils.DCTMObjectPerms) requiredPermission;
            var context = _loginCache[sessionId];

            try {
                var dfClient = DmContext.ClientX;

                objIdToExport = dfClient.getId(objId);
                log.Debug("Got id to export: " + objIdToExport.getId());
                session = context.Session;
                sobj = (IDfSysObject)session.getObject(objIdToExport);
                log.Debug("Got sobj:" + sobj.getObjectName());
                int userPerm = sobj.getPermitEx(userName);
                log.Debug("CheckUserDocumentPerms: " + userName + " has a perm of " + userPerm + " on document " +
                          objId);
                if (userPerm < (int)requiredPerm) {
                    return string.Format("The user {0} cannot {1} the document {2}", userName, requiredPerm,
                        sobj.getObjectName());
                }
            }
            catch (Exception ex) {
                log.Error(ex);
                return string.Format("The user {0} cannot {1} the document {2}", userName, requiredPerm, objId);
            }
            finally {
                if (session != null) context.SessMgr.release(session);

                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (sobj != null) Marshal.ReleaseComObject(sobj);
            }
            return "";
        }

        /// <summary>
        /// Lists the repository's cabinets as tree nodes whose ExtRef encodes the r_object_id with
        /// the "dm_cabinet" type, sorted by title ignoring case. A null collection from the helper
        /// returns null; exceptions propagate after the session and collection are released.
        /// </summary>
        public DocumentumFileInfo[] ListCabinets(string sessionId) {
            IDfSession session = null;
            IDfCollection coll = null;
            var context = _loginCache[sessionId];
            var retval = new List<DocumentumFileInfo>();
            try {
                session = context.Session;

                coll = TreeViewHelper.getCabinets(session);
                if (coll == null) {
                    log.Error("Cabinets coll is null");
                    return null;
                }
                while (coll.next()) {
                    retval.Add(new DocumentumFileInfo {
                        ExtRef = Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.MakeNodeValue(coll.getString("r_object_id"),
                            "dm_cabinet"),
                        Title = coll.getString("object_name"),
                        ContentType = "dm_cabinet"
                    });
                }
                return SortTreeNodes(retval, false);
            }
            finally {
                if (session != null)
                    context.SessMgr.release(session);
                if (coll != null) {
                    try {
                        coll.close();
                        Marshal.ReleaseComObject(coll);
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Lists documents under a folder or virtual-document node. parentNodeValue carries both a
        /// type and an id; the type decides which children query runs. For a virtual document, a
        /// second query returns component_id values in the stored order, each matched against a
        /// child's ChronicleId to rebuild the list in that order. Errors are logged and whatever
        /// was collected so far is returned.
        /// </summary>
        public DocumentumFileInfo[] ListChildren(string sessionId, string parentNodeValue) {
            log.Debug("start ListChildren [" + sessionId + "]");
            IDfSession session = null;
            IDfCollection objsColl = null;
            IDfCollection objsOrderColl = null;
            var context = _loginCache[sessionId];
            var retval = new List<DocumentumFileInfo>();
            var isVirtualDocument = (Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.GetNodeType(parentNodeValue) ==
                "virtual document");
            string parentFldrId;
            try {
                session = context.Session;
                parentFldrId = Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.GetNodeId(parentNodeValue);
                log.Debug("ListChildren: parentNodeValue = " + parentNodeValue + ", parentFldrId = " +
                    parentFldrId);
                objsColl = TreeViewHelper.getChildren(session, parentFldrId,
                    isVirtualDocument ? "virtual document" : "dm_document");
                if (objsColl == null) {
                    return null;
                }

                while (objsColl.next()) {
                    var rObjId = objsColl.getString("r_object_id");
                    // Rows whose id equals the parent's own id are skipped for virtual documents,
                    // so the parent never appears among its own children.
                    if (parentFldrId == rObjId && isVirtualDocument)
                        continue;
                    retval.Add(GenerateDocumentumFileInfo(objsColl, context, rObjId, session));
                }
                if (isVirtualDocument) {
                    objsOrderColl = TreeViewHelper.getChildren(session, parentFldrId,
                        "virtual document order");
                    if (objsOrderColl == null) {
                        log.Warn("Collection was null when getting document order");
                        return null;
                    }

                    var childrenNodeVals = new List<DocumentumFileInfo>();
                    while (objsOrderColl.next()) {
                        var componentId = objsOrderColl.getString("component_id");
                        var fileInfo = retval.Find(t => t.ChronicleId == componentId);
                        if (fileInfo != null)
                            childrenNodeVals.Add(fileInfo);
                    }
                    // If at least one component matched, the ordered list replaces the unordered
                    // one and children with no order row are left out; if none matched, the
                    // unordered list is kept.
                    if (childrenNodeVals.Count > 0)
                        retval = childrenNodeVals;
                }
            }
            catch (Exception ex) {
                log.Error("Error adding children: ", ex);
            }
            finally {
                if (session != null)
                    context.SessMgr.release(session);
                if (objsColl != null) {
                    try {
                        objsColl.close();
                        Marshal.ReleaseComObject(objsColl);
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                    }
                }
                if (objsOrderColl != null) {
                    try {
                        objsOrderColl.close();
                        Marshal.ReleaseComObject(objsOrderColl);
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                    }
                }
                log.Debug("end ListChildren [" + sessionId + "]");
            }
            // Virtual-document children skip the title sort so the order rebuilt above survives.
            return SortTreeNodes(retval, isVirtualDocument);
        }

        /// <summary>
        /// Turns one children-query row into a node. A row counts as a virtual document when
        /// r_is_virtual_doc is 1 or r_link_cnt is above zero; then docId is treated as a chronicle
        /// id and replaced by the r_object_id found for it, or kept when no row matches. ExtRef
        /// uses "virtual document" or the row's object type, and the file extension is "vdoc" or
        /// the one derived from the content format.
        /// </summary>
        private static DocumentumFileInfo GenerateDocumentumFileInfo(IDfCollection coll, DmContext dmCtx, string docId, IDfSession sess) {
            var docNode = new DocumentumFileInfo {
                ContentType = coll.getString("a_content_type"),
                DocType = coll.getString("r_object_type")
            };

            var lockOwner = coll.getString("r_lock_owner");
            docNode.IsVirtualDocument = (coll.getInt("r_is_virtual_doc") == 1) ||
                                        (coll.getInt("r_link_cnt") > 0);
            docNode.ChronicleId = coll.getString("i_chronicle_id");

            if (!string.IsNullOrEmpty(lockOwner)) {
                // Same rule as GetFileInfo: Locked when the lock owner is this session's user
                // ignoring case, Blocked for anyone else, default when unlocked.
                docNode.LockState = (string.Compare(dmCtx.Username, lockOwner,
                    StringComparison.OrdinalIgnoreCase) == 0
                    ? DMLockState.Locked
                    : DMLockState.Blocked);
            }

            docNode.Title = coll.getString("object_name");
            // HACK for null and empty doc titles 
            if (String.IsNullOrWhiteSpace(docNode.Title))
            {
                docNode.Title = FileUtils.SanitizeFileName(coll.getString("object_name"));
            }
            docNode.Title = FileUtils.SanitizeFileName(docNode.Title);

            if (docNode.IsVirtualDocument) {
                // coll returns chronicle id 
                // documents can't be added to vdoc definitions so the child is the actual last version of the doc
                IDfCollection chronicleColl = null;
                IDfQuery query = null;
                try {
                    IDfClientX dfClient = DmContext.ClientX;
                    query = dfClient.getQuery();
                    query.setDQL("select r_object_id from dm_document where i_chronicle_id='" + docId + "'");
                    chronicleColl = query.execute(sess, (int)DF_QUERY_TYPE.DF_READ_QUERY);
                    if (chronicleColl.next()) {
                        docId = chronicleColl.getString("r_object_id");
                    }
                    chronicleColl.close();
                }
                finally {
                    if (query != null) Marshal.ReleaseComObject(query);
                    if (chronicleColl != null) Marshal.ReleaseComObject(chronicleColl);
                }
                docNode.IsVirtualDocument = true;
            }

            // VersionLabels is set only when the row has at least one r_version_label value;
            // otherwise it keeps its default.
            int valCnt = coll.getValueCount("r_version_label");
            if (valCnt > 0) {
                docNode.VersionLabels = new string[valCnt];
                for (int i = 0; i < valCnt; i++)
                    docNode.VersionLabels[i] = coll.getRepeatingString("r_version_label", i);
            }

            docNode.ExtRef = Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.MakeNodeValue(docId,
                docNode.IsVirtualDocument ? "virtual document" : docNode.DocType);
            docNode.FileName = FileUtils.SanitizeFileName(coll.getString("object_name"));
            docNode.FileExtension = docNode.IsVirtualDocument
                ? "vdoc"
                : TreeViewHelper.GetFileExtensionFromFormat(sess, docNode.ContentType);
            docNode.DocId = docId;
            log.Debug("  => (" + docId + ", " + docNode.FileName + ")");
            return docNode;
        }

        public DocumentumFileInfo[] ListFolders(string sessionId, string parentNodeValue) {
            IDfSession session = null;
            IDfCollection coll = null;
            var context = _loginCache[sessionId];
            var retval = new List<DocumentumFileInfo>();
            try {
                session = context.Session;
                var parentFldrId = Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.GetNodeId(parentNodeValue);
                coll = TreeViewHelper.getChildren(session, parentFldrId, "dm_folder");
                while (coll.next()) {
                    retval.Add(new DocumentumFileInfo {
                        ExtRef = Selnomex.Dranelia.SystemConnectorCommon.TreeViewHelper.MakeNodeValue(coll.getString("r_object_id"),
                            "dm_folder"),
                        Title = coll.getString("object_name"),
                        DocId = coll.getString("r_object_id")
                    });
                }
            }
            catch (Exception ex) {
                log.Error("Error adding folders: ", ex);
            }
            finally {
                if (session != null)
                    context.SessMgr.release(session);
                if (coll != null) {
                    try {
                        coll.close();
                        Marshal.ReleaseComObject(coll);
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                    }
                }
            }
            return SortTreeNodes(retval, false);
        }

        /// <summary>
        /// Sorts in place by Title with an ordinal, case-insensitive comparison, so "apple" and
        /// "Apple" compare equal and "Zeta" comes after "beta"; for virtual documents the incoming
        /// order is returned untouched.
        /// </summary>
        private DocumentumFileInfo[] SortTreeNodes(List<DocumentumFileInfo> docNodes, bool isVirtualDocument) {
            if (!isVirtualDocument)
                docNodes.Sort((x, y) => string.Compare(x.Title, y.Title, StringComparison.OrdinalIgnoreCase));
            return docNodes.ToArray();
        }

        /// <summary>
        /// Creates and saves a dm_audittrail record pointing at objectId, filling event_name,
        /// event_source, string_1 to string_5 and user_name from the arguments, and returns the new
        /// record's object id. The cache lookup sits inside try, so an unknown session id throws
        /// with nothing to release in finally.
        /// </summary>
        public string CreateAuditTrailEntry(string sessionId, string objectId, string eventName, string eventSource, string string1, string string2, string string3, string string4, string string5, string userName) {
            IDfId objIdToExport = null;
            IDfSession session = null;
            DmContext context = null;
            IDfPersistentObject newAuditRec = null;
            try {
                context = _loginCache[sessionId];
                session = context.Session;

                newAuditRec = session.newObject("dm_audittrail");
                IDfClientX dfClient = DmContext.ClientX;

                objIdToExport = dfClient.getId(objectId);
                newAuditRec.setId("audited_obj_id", objIdToExport);
                newAuditRec.setString("event_name", eventName);
                newAuditRec.setString("event_source", eventSource);
                newAuditRec.setString("string_1", string1);
                newAuditRec.setString("string_2", string2);
                newAuditRec.setString("string_3", string3);
                newAuditRec.setString("string_4", string4);
                newAuditRec.setString("string_5", string5);
                newAuditRec.setString("user_name", userName);

                newAuditRec.save();
                log.Debug("Created " + newAuditRec.getObjectId().getId() + " for object id " + objectId);
                return newAuditRec.getObjectId().getId();
            }
            finally {
                if (objIdToExport != null) Marshal.ReleaseComObject(objIdToExport);
                if (newAuditRec != null) Marshal.ReleaseComObject(newAuditRec);
                if (session != null) context.Release(session);
            }
        }
    }
}
