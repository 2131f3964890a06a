/*
 * Builds DQL statements as text and runs them through DFC COM objects. It looks up users and group
 * members, mapping each row to user DTOs, and resolves group names by object id. It also creates,
 * updates, finds and deletes pr_review_task objects for a review and its inbox owners. String
 * values are embedded by doubling single quotes through AddQuotes or AddQuotes2. Methods given a
 * DmContext take a session from it and hand it back in finally, while methods given a session
 * leave it to the caller but release every query and collection object they create.
 * SyncPRReviewTask combines GetPRReviewTaskId with a CREATE or UPDATE whose shared parts come from
 * GetCommonDQLSetClause and GetCommonDQLRemoveClause.
 */
using Documentum.Interop.DFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using Selnomex.Dranelia.BSInterface.DTOs;
using Selnomex.Dranelia.SystemConnectorCommon;
using Selnomex.Dranelia.SystemConnectorCommon.DTOs;
using log4net;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    /// <summary>
    /// Holds only static members, so callers use it without an instance and no state is shared
    /// between calls apart from the logger.
    /// </summary>
    public class DCTMUtils
    {
        protected readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Column names of dm_user, used by UserHasLoginName to test for an attribute and by
        /// MapExternalUser to read values from result rows.
        /// </summary>
        internal const string USER_NAME = "user_name";
        internal const string USER_LOGIN_NAME = "user_login_name";
        internal const string USER_OS_NAME = "user_os_name";
        internal const string USER_ADDRESS = "user_address";
        internal const string DESCRIPTION = "description";
        internal const string R_OBJECT_ID = "r_object_id";
        internal const string USER_STATE = "user_state";
        internal const string SUBJECTREF = "subjectref";

        /// <summary>
        /// Query type codes passed to IDfQuery.execute: 0 is used for every SELECT here, 3 for
        /// every DELETE, CREATE and UPDATE statement.
        /// </summary>
        private const int DF_READ_QUERY = 0;
        private const int DF_EXEC_QUERY = 3;

        /// <summary>
        /// Used in Login Source config and access URI Transition description
        /// </summary>
        public const string DOCUMENTUMCONNECTORNAME = "Documentum";
        /// <summary>
        /// Numeric permit levels; a higher number grants more, with version above read and read
        /// above browse.
        /// </summary>
        public const int VERSION_PERMIT = 5;
        public const int READ_PERMIT = 3;
        public const int BROWSE_PERMIT = 2;

        /// <summary>
        /// Turns a string into a DQL literal by doubling embedded quotes and wrapping it, so O'Neil
        /// becomes 'O''Neil'; null becomes the bare keyword NULL, without quotes.
        /// </summary>
        internal static string AddQuotes(string s)
        {
            if (s == null)
            {
                return "NULL";
            }
            return "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Same escaping as AddQuotes, but null becomes the empty literal '' so a SET clause always
        /// receives a quoted string.
        /// </summary>
        internal static string AddQuotes2(string s)
        {
            if (s == null)
            {
                return "''";
            }
            return "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Asks whether the logged-in user's dm_user object has a user_login_name attribute; the
        /// user queries use the answer to choose between user_login_name and user_os_name.
        /// </summary>
        public static bool UserHasLoginName(IDfSession session)
        {
            IDfUser u = session.getUser(session.getLoginUserName());
            return u.hasAttr(USER_LOGIN_NAME);
        }

        /// <summary>
        /// Get a set of users from Documentum that partially match the fieldvalue
        /// in the specified field
        /// </summary>
        public static ExternalUserDTO[] FindUser(DmContext dmCtx, string docbaseName, String fieldName, String fieldValue, bool showInactiveUsers)
        {
            // The field name goes into the DQL unquoted, so only letters, digits and underscores
            // are accepted; a null name passes this check.
            if (fieldName != null && !Regex.IsMatch(fieldName, "^[A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid field name", "fieldName");
            }
            IDfCollection rs = null;
            IDfSession sess = null;
            List<ExternalUserDTO> list = new List<ExternalUserDTO>();
            try
            {
                // The query object comes from the calling thread's ClientX, while the session
                // comes from the given context.
                IDfQuery q = DmContext.ClientX.getQuery();
                sess = dmCtx.Session;
                // Decides which column fills SubjectRef, and MapExternalUser must be given the
                // same flag so that it reads the column that was selected.
                bool hasLoginName = UserHasLoginName(sess);
                if (q != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(
                        hasLoginName ?
                            "select r_object_id,user_name,user_address,description,user_login_name,user_state from dm_user where user_address is not nullstring "
                        :   "select r_object_id,user_name,user_address,description,user_os_name,user_state from dm_user where user_address is not nullstring "
                        );
                    // Both sides are lowered, so the match ignores case; no wildcards are added,
                    // so the caller supplies any % or _, e.g. 'smi%' matches Smith while plain
                    // 'smith' matches only that exact value.
                    sb.Append(" AND LOWER(").Append(fieldName).Append(") LIKE LOWER(").Append(AddQuotes(fieldValue)).Append(") ");
                    if (!showInactiveUsers)
                    {
                        // A user_state of 0 is the state that MapExternalUser reports as Active,
                        // so this keeps only active users.
                        sb.Append(" AND user_state=0 ");
                    }
                    sb.Append(";");
                    log.Debug("FindUser DQL " + sb);
                    q.setDQL(sb.ToString());
                    rs = q.execute(sess, DF_READ_QUERY);
                    while (rs != null && rs.next())
                    {
                        list.Add(MapExternalUser(rs, hasLoginName, docbaseName));
                    }
                }

                log.Debug("FindUser found " + list.Count + " users");
                return list.ToArray();
            }
            finally
            {
                // Cleanup runs on success and on exceptions: the collection is closed and
                // released, then the session goes back to the context's session manager, and any
                // exception still propagates.
                if (rs != null)
                {
                    rs.close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rs);
                }
                if (sess != null)
                    dmCtx.Release(sess);
            }
        }

        /// <summary>
        /// Returns one entry per dm_user with a non-empty address whose user_name appears in the
        /// given group's member list; only ExtSource and ExtRef are copied from the mapped user.
        /// </summary>
        public static ExternalGroupMemberDTO[] GetDocumentumGroupMembers(DmContext dmCtx, string extSource, string grouprid, string docbaseName, bool traverseGroups)
        {
            List<ExternalGroupMemberDTO> list = new List<ExternalGroupMemberDTO>();
            IDfSession sess = null;
            IDfCollection rs = null;
            try
            {
                sess = dmCtx.Session;
                bool hasLoginName = UserHasLoginName(sess);
                IDfQuery q = DmContext.ClientX.getQuery();
                StringBuilder sb = new StringBuilder();
                sb.Append(hasLoginName ?
                         "SELECT user_name, user_address, user_state, description,user_login_name,r_object_id FROM dm_user " :
                         "SELECT user_name, user_address, user_state, description,user_os_name,r_object_id FROM dm_user "
                        );
                sb.Append(" WHERE ")
                  .Append(" user_address IS NOT NULLSTRING ")
                  .Append(" AND ");
                // i_all_users_names also holds users reached through nested groups, while
                // users_names holds only the group's direct members.
                if (traverseGroups)
                {
                    sb.Append(" user_name in (select i_all_users_names from dm_group where r_object_id = '");
                }
                else
                {
                    sb.Append(" user_name in (select users_names from dm_group where r_object_id = '");
                }
                // The id is quote-doubled inside the quotes opened above; a null id appends
                // nothing, giving r_object_id = ''.
                sb.Append(grouprid == null ? null : grouprid.Replace("'", "''")).Append("')");

                q.setDQL(sb.ToString());
                rs = q.execute(sess, DF_READ_QUERY);
                while (rs.next())
                {
                    ExternalUserDTO user = MapExternalUser(rs, hasLoginName, docbaseName);
                    ExternalGroupMemberDTO u = new ExternalGroupMemberDTO();
                    u.ExtSource = user.ExtSource;
                    u.ExtRef = user.ExtRef;
                    list.Add(u);
                }
            }
            finally
            {
                if (rs != null)
                {
                    rs.close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rs);
                }
                if (sess != null)
                    dmCtx.Release(sess);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads the collection's current row, so it must be called only after next() has returned
        /// true; the SubjectRef column follows hasLoginName, and Active is true only for user_state
        /// 0.
        /// </summary>
        private static ExternalUserDTO MapExternalUser(IDfCollection rs, bool hasLoginName, string docbaseName)
        {
            log.Debug("user stat flag for " + rs.getString(R_OBJECT_ID) + " is " + rs.getInt(USER_STATE));

            ExternalUserDTO user = new ExternalUserDTO
            {
                SubjectRef = rs.getString(hasLoginName ? USER_LOGIN_NAME : USER_OS_NAME),
                ExtSource = ExtSourceObj.MakeString(DOCUMENTUMCONNECTORNAME, docbaseName),
                ExtRef = rs.getString(R_OBJECT_ID),
                Active = rs.getInt(USER_STATE) == 0,
                MailAddress = rs.getString(USER_ADDRESS),
                FullName = rs.getString(USER_NAME)
            };
            // Logs every public field of the DTO; properties are not included by DumpPublicFields.
            log.Debug("MapSubject:ExternalUser " + DumpPublicFields(user));

            return user;
        }

        /// <summary>
        /// Returns the group_name of the first dm_group row with this r_object_id, or null when
        /// none exists; loginSource is used only in the log line.
        /// </summary>
        public static String GetGroupNameByExtRef(DmContext dmCtx, string loginSource, string extRef)
        {
            log.Debug("Looking in extSource " + loginSource + " for groups an r_object_id of " + extRef);

            IDfQuery q = null;
            IDfCollection rs = null;
            IDfSession sess = null;
            try
            {
                sess = dmCtx.Session;
                q = DmContext.ClientX.getQuery();
                q.setDQL("select group_name from dm_group where r_object_id=" + AddQuotes2(extRef));
                rs = q.execute(sess, DF_READ_QUERY);
                // The loop returns on its first row, so it acts as a single if.
                while (rs.next())
                {
                    return rs.getString("group_name");
                }

                //if we get here then not found
                return null;
            }
            finally
            {
                // Unlike the user queries, this method also releases the query object, and it does
                // so before closing the collection.
                if (q != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(q);
                if (rs != null)
                {
                    rs.close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rs);
                }
                if (sess != null)
                    dmCtx.Release(sess);
            }
        }

        /// <summary>
        /// Lists public fields found by reflection as Name:value pairs, each followed by a comma,
        /// e.g. fields A=1 and B=x give "A:1,B:x,"; a null obj throws.
        /// </summary>
        public static string DumpPublicFields(Object obj)
        {
            FieldInfo[] fis = obj.GetType().GetFields();
            StringBuilder sb = new StringBuilder();
            foreach (FieldInfo fi in fis)
            {
                sb.Append(fi.Name).Append(":").Append(fi.GetValue(obj));
                sb.Append(",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deletes every pr_review_task for the review, with (all) covering all versions of each
        /// object; the session stays open and belongs to the caller.
        /// </summary>
        public static void DeletePRReviewTask(IDfClientX clientX, IDfSession sess, int reviewId)
        {
            IDfQuery queryObj = null;
            IDfCollection coll = null;
            try
            {
                log.Debug("Deleting PR_Review_Task reviewid: " + reviewId);
                queryObj = clientX.getQuery();
                // reviewId is an int, so it needs no escaping, and 42 becomes the literal '42'.
                queryObj.setDQL("DELETE pr_review_task (all) objects WHERE review_id = '" + reviewId + "'");
                coll = queryObj.execute(sess, DF_EXEC_QUERY);
                // The result row carries objects_deleted; the count is only logged, and the method
                // returns nothing.
                if (coll.next())
                {
                    Int32 rowCount = coll.getInt("objects_deleted");
                    log.Debug(rowCount + " rows deleted");
                }
                coll.close();
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown unchanged, and finally still releases the COM
                // objects.
                log.Error("Delete failed ", e);
                throw;
            }
            finally
            {
                if (queryObj != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(queryObj);
                if (coll != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(coll);
            }
        }

        /// <summary>
        /// Deletes the single participant's task for this review. The queryObj argument is
        /// overwritten by a query of its own, which is released here.
        /// </summary>
        public static void DeletePRReviewTask(IDfClientX clientX, IDfSession sess, IDfQuery queryObj, int reviewId, int inboxOwnerId)
        {
            IDfCollection coll = null;
            try
            {
                log.Debug("Deleting PR_Review_Task reviewid: " + reviewId + " inboxownerid: " + inboxOwnerId);
                queryObj = clientX.getQuery();
                // Adds the inbox owner, so review 42 with owner 7 deletes only that participant's
                // task and leaves the other owners' tasks in place.
                queryObj.setDQL("DELETE pr_review_task (all) objects WHERE review_id = '" + reviewId + "' AND inbox_owner_id = '" + inboxOwnerId + "'");
                coll = queryObj.execute(sess, DF_EXEC_QUERY);
                if (coll.next())
                {
                    Int32 rowCount = coll.getInt("objects_deleted");
                    log.Debug(rowCount + " rows deleted");
                }
                coll.close();
            }
            catch (Exception e)
            {
                log.Error("Delete failed ", e);
                throw;
            }
            finally
            {
                if (queryObj != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(queryObj);
                if (coll != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(coll);
            }
        }

        /// <summary>
        /// Returns the r_object_id of the first task matching the review and owner, or null; the
        /// queryObj argument is replaced by a new query, which is released here.
        /// </summary>
        public static string GetPRReviewTaskId(IDfClientX clientX, IDfSession sess, IDfQuery queryObj, int reviewId, int inboxOwnerId)
        {
            IDfCollection coll = null;
            string rObjId = null;
            try
            {
                log.Debug("Searching for PR_Review_Task reviewid: " + reviewId + " inboxownerid: " + inboxOwnerId);
                queryObj = clientX.getQuery();
                queryObj.setDQL("SELECT r_object_id FROM pr_review_task WHERE review_id = '" + reviewId + "' AND inbox_owner_id = '" + inboxOwnerId + "'");
                coll = queryObj.execute(sess, DF_READ_QUERY);
                // When several tasks match, only the first returned row is used.
                if (coll.next())
                {
                    rObjId = coll.getString(R_OBJECT_ID);
                    log.Debug("Found PR_Review_Task r_object_id" + rObjId);
                }
                coll.close();
                return rObjId;
            }
            catch (Exception e)
            {
                log.Error("search failed ", e);
                throw;
            }
            finally
            {
                if (queryObj != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(queryObj);
                if (coll != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(coll);
            }
        }

        /// <summary>
        /// Creates the task for this review and owner when none exists, otherwise updates it;
        /// returns 1 after a create that yields a result row, objects_updated after an update, or 0
        /// when no row comes back.
        /// </summary>
        public static Int32 SyncPRReviewTask(IDfClientX clientX, IDfSession sess, int reviewId, string commonSetDQL,
            string commonRemoveDQL, int inboxOwnerId, string inboxOwnerRef, string inboxOwnerStatus)
        {
            IDfQuery queryObj = null;
            IDfCollection coll = null;
            int rowCount = 0;
            try
            {
                log.Debug("Sync PR_Review_Task reviewid: " + reviewId + ", ownerid: " + inboxOwnerId
                    + ", ownerref: " + inboxOwnerRef);
                // queryObj is still null here; GetPRReviewTaskId builds and releases its own query
                // object.
                string rObjId = GetPRReviewTaskId(clientX, sess, queryObj, reviewId, inboxOwnerId);
                // A null id means no task exists for this review and owner, so a new object is
                // created.
                if (rObjId == null)
                {
                    log.Debug("Create new record");
                    StringBuilder sb = new StringBuilder();
                    sb.Append("CREATE pr_review_task OBJECT");
                    // commonSetDQL is appended directly, so it must begin with " SET", as every
                    // fragment from GetCommonDQLSetClause does.
                    sb.Append(" SET review_id = " + AddQuotes2(reviewId.ToString()));
                    sb.Append(commonSetDQL);
                    sb.Append(" SET inbox_owner_id = " + AddQuotes2(inboxOwnerId.ToString()));
                    sb.Append(" SET inbox_owner_ref = " + AddQuotes2(inboxOwnerRef));
                    sb.Append(" SET my_status = " + AddQuotes2(inboxOwnerStatus));
                    // queryObj is first assigned here, so the finally block releases only the
                    // CREATE or UPDATE query.
                    queryObj = clientX.getQuery();
                    queryObj.setDQL(sb.ToString());
                    coll = queryObj.execute(sess, DF_EXEC_QUERY);
                    if (coll.next())
                    {
                        rowCount = 1;
                        log.Debug(rowCount + " row created");
                    }
                    coll.close();
                }
                else
                {
                    log.Debug("Update record " + rObjId);
                    StringBuilder sb = new StringBuilder();
                    sb.Append("UPDATE pr_review_task OBJECT");
                    // review_id and inbox_owner_id are not set again, because the lookup already
                    // matched the object on both values.
                    sb.Append(commonSetDQL);
                    sb.Append(" SET inbox_owner_ref = " + AddQuotes2(inboxOwnerRef));
                    sb.Append(" SET my_status = " + AddQuotes2(inboxOwnerStatus));
                    // REMOVE fragments come after the SETs and drop trailing repeating values left
                    // over from a longer participant list.
                    sb.Append(commonRemoveDQL);
                    sb.Append(" WHERE r_object_id = " + AddQuotes2(rObjId));
                    queryObj = clientX.getQuery();
                    queryObj.setDQL(sb.ToString());
                    coll = queryObj.execute(sess, DF_EXEC_QUERY);
                    if (coll.next())
                    {
                        rowCount = coll.getInt("objects_updated");
                        log.Debug(rowCount + " row created");
                    }
                    coll.close();
                }
                return rowCount;
            }
            catch (Exception e)
            {
                log.Error("Sync failed ", e);
                throw;
            }
            finally
            {
                if (queryObj != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(queryObj);
                if (coll != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(coll);
            }
        }

        /// <summary>
        /// Builds a chain of " SET name = value" fragments shared by CREATE and UPDATE;
        /// deletedReview and compoundReview are upper-cased and inserted without quotes, so "true"
        /// becomes TRUE, and a null for either throws.
        /// </summary>
        public static string GetCommonDQLSetClause(int reviewId, string reviewTitle,
            string reviewStatus, DateTime dueDate, string reviewOwner, int workgroupId,
            string workgroup, string description, string[] participantFullNames,
            string[] participantRoles, string[] participantStatuses, string deletedReview,
            bool includeParticipants, int parentReviewId, string compoundReview)
        {
            log.Debug("Get common pr_review_task DQL SET clause for reviewid: " + reviewId + ", deleted_review: " + deletedReview.ToUpper());
            StringBuilder sb = new StringBuilder();
            sb.Append(" SET review_title = " + AddQuotes2(reviewTitle));
            sb.Append(" SET review_status = " + AddQuotes2(reviewStatus));
            sb.Append(" SET description = " + AddQuotes2(description));
            // DateTime.MinValue stands for no due date and writes the repository's null date.
            if (dueDate == DateTime.MinValue)
            {
                sb.Append(" SET due_date = date('nulldate')");
            }
            else
            {
                // The date text is formatted as month/day/year and 24-hour time so that it matches
                // the DQL date pattern given as the second argument.
                sb.Append(" SET due_date = date(" + AddQuotes(string.Format("{0:MM/dd/yyyy HH:mm:ss}", dueDate)) + ",'MM/DD/YYYY hh:mm:ss')");
            }
            sb.Append(" SET review_owner = " + AddQuotes2(reviewOwner));
            sb.Append(" SET workgroup_id = " + AddQuotes2(workgroupId.ToString()));
            sb.Append(" SET workgroup = " + AddQuotes2(workgroup));
            sb.Append(" SET deleted_review = " + deletedReview.ToUpper());
            sb.Append(" SET parent_review_id = " + AddQuotes2(parentReviewId.ToString()));
            sb.Append(" SET compound_review = " + compoundReview.ToUpper());
            // Each array is written separately from index 0, e.g. names A and B give
            // participants[0] = 'A' and participants[1] = 'B'; the arrays may differ in length,
            // and a null array throws.
            if (includeParticipants)
            {
                int i = 0;
                foreach (string participantFullName in participantFullNames)
                {
                    sb.Append(" SET participants[" + i + "] = " + AddQuotes2(participantFullName));
                    i++;
                }
                i = 0;
                foreach (string participantRole in participantRoles)
                {
                    sb.Append(" SET participants_roles[" + i + "] = " + AddQuotes2(participantRole));
                    i++;
                }
                i = 0;
                foreach (string participantStatus in participantStatuses)
                {
                    sb.Append(" SET participants_statuses[" + i + "] = " + AddQuotes2(participantStatus));
                    i++;
                }
            }
            log.Debug("DQL SET clause: " + sb);
            return sb.ToString();
        }

        /// <summary>
        /// Removes the entries between the current and the former participant count from all three
        /// repeating attributes; with 2 current and 3 removed, the total is 5 and indices 4, 3 and
        /// 2 are removed in that order, while 0 removed gives an empty string.
        /// </summary>
        public static string GetCommonDQLRemoveClause(int reviewId, int removedParticipants, int currParticipants)
        {
            int totParticipants = currParticipants + removedParticipants;
            log.Debug("Get common pr_review_task DQL REMOVE clause for reviewid: " + reviewId);
            int i;
            StringBuilder sb = new StringBuilder();
            // Working from the highest index down keeps each lower index pointing at the same
            // value while the earlier removals run.
            for (i = totParticipants; i > currParticipants; i--)
            {
                sb.Append(" REMOVE participants[" + (i - 1) + "] ");
                sb.Append(" REMOVE participants_roles[" + (i - 1) + "] ");
                sb.Append(" REMOVE participants_statuses[" + (i - 1) + "] ");
            }
            log.Debug("DQL REMOVE clause: " + sb);
            return sb.ToString();
        }

        /// <summary>
        /// Deletes the review's tasks whose inbox_owner_ref is not among newParticipants, using an
        /// exact, case-sensitive match, and returns the number of delete calls made.
        /// </summary>
        public static int DeleteRemovedExternalInboxParticipants(IDfClientX clientX, IDfSession sess, int reviewId, string[] newParticipants)
        {
            IDfQuery queryObj = null;
            IDfCollection coll = null;
            List<int> rowsToDelete = new List<int>();
            int rowCount = 0;

            try
            {
                log.Debug("Deleting removed participants from PR_Review_Task reviewid: " + reviewId);
                queryObj = clientX.getQuery();
                queryObj.setDQL("SELECT inbox_owner_id, inbox_owner_ref FROM pr_review_task WHERE review_id = '" + reviewId + "'");
                coll = queryObj.execute(sess, DF_READ_QUERY);
                // Owner ids are gathered first and the collection is closed before any delete
                // runs.
                while (coll != null && coll.next())
                {
                    bool isNewRow = true;
                    string rObjRef = coll.getString("inbox_owner_ref");
                    foreach (string newrObjRef in newParticipants)
                    {
                        if (rObjRef.Equals(newrObjRef))
                        {
                            isNewRow = false;
                            break;
                        }
                    }
                    if (isNewRow)
                    {
                        rowsToDelete.Add(coll.getInt("inbox_owner_id"));
                    }
                }
                if (coll != null)
                    coll.close();
                foreach (int inboxOwnerId in rowsToDelete)
                {
                    // The overload receives a copy of the reference and builds its own query, so
                    // this method's queryObj stays the SELECT query, which is released in finally
                    // here.
                    DeletePRReviewTask(clientX, sess, queryObj, reviewId, inboxOwnerId);
                    // This counts delete calls, one per stale owner, rather than the
                    // objects_deleted values.
                    rowCount++;
                }
                return rowCount;
            }
            catch (Exception e)
            {
                log.Error("Deleting removed participants failed ", e);
                throw;
            }
            finally
            {
                if (queryObj != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(queryObj);
                if (coll != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(coll);
            }
        }
    }
}
