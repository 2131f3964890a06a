/*
 * Runs each job of DocumentumThunk end to end against a seeded sample docbase: login and
 * impersonation, user and group lookups, browsing, document details, content export, checkout and
 * checkin, notes, rendition queuing, audit entries and the review inbox. Finally it checks the DQL
 * behaviour those jobs rely on. All tests share one thunk. Each test logs in to get a session id,
 * which it passes as the first argument of every thunk call. The Query helper reads state back
 * through its own admin session, so the assertions check what the thunk actually stored, not only
 * what it returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Documentum.Interop.DFC;
using NUnit.Framework;
using Selnomex.Dranelia.BSInterface.DTOs;
using Selnomex.Dranelia.Common;
using Selnomex.Dranelia.DocumentumRemotingLayer.content;
using Selnomex.Dranelia.SystemConnectorCommon;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    /// <summary>
    /// Each job of the service through DocumentumThunk, on the sample docbase of the DFC stand-in.
    /// </summary>
    [TestFixture]
    public class DocumentumThunkJobTests
    {
        private const string Docbase = "engineering";
        /// <summary>
        /// Current version of the plan document; the (all) queries show it shares a chronicle with
        /// PlanFirstVersion, and it is the highest id in that chronicle.
        /// </summary>
        private const string Plan = "0900000000000002";
        /// <summary>
        /// Earlier version of the plan, which carries the labels 1.0 and APPROVED.
        /// </summary>
        private const string PlanFirstVersion = "0900000000000001";
        /// <summary>
        /// Cabinet id, combined with its type through MakeNodeValue to browse its folders.
        /// </summary>
        private const string Projects = "0c00000000000005";
        private const string Plans = "0b00000000000001";
        /// <summary>
        /// A virtual document whose containment rows list two chapters.
        /// </summary>
        private const string Manual = "0900000000000008";
        /// <summary>
        /// Group id, used as the external reference for group lookups.
        /// </summary>
        private const string Editors = "1200000000000001";

        /// <summary>
        /// Session ids from LoginUser are only meaningful to this instance, so every test must use
        /// the same one.
        /// </summary>
        private readonly DocumentumThunk thunk = new DocumentumThunk();

        private string Login(string user)
        {
            // The admin account has its own password, and every other seeded account uses its
            // login plus a fixed suffix. LoginUser returns null on failure, so the assert fails
            // the test at the point of login.
            string sessionId = thunk.LoginUser(user, user == "dmadmin" ? "admin-secret" : user + "-secret", Docbase, "");
            Assert.IsNotNull(sessionId, "login of " + user);
            return sessionId;
        }

        /// <summary>
        /// One column of a DQL query run through the stand-in, as the layer's own code runs it.
        /// </summary>
        private static List<string> Query(string dql, string column = "r_object_id")
        {
            // Authenticates through LoginHelper rather than the thunk, so read-back does not
            // depend on any session a test has opened or closed.
            DmContext context = LoginHelper.Authenticate("dmadmin", "admin-secret", Docbase, "");
            IDfSession session = context.Session;
            try
            {
                IDfQuery query = DmContext.ClientX.getQuery();
                query.setDQL(dql);
                // Also carries create, update and delete statements in DqlChangeRules; these
                // return one row with a count column such as objects_updated.
                IDfCollection coll = query.execute(session, (int)DF_QUERY_TYPE.DF_READ_QUERY);
                var values = new List<string>();
                while (coll.next()) values.Add(coll.getString(column));
                // The collection is closed before the session is released in finally.
                coll.close();
                return values;
            }
            finally
            {
                // Runs in finally so that the queries that throw COMException in
                // DqlRefusesUnknownTypesAndMalformedStatements still give the session back.
                context.Release(session);
            }
        }

        private static FileContentDTO Text(string text)
        {
            // Only Data is set; the other FileContentDTO fields keep their defaults.
            return new FileContentDTO { Data = Encoding.UTF8.GetBytes(text) };
        }

        private static string Names(IEnumerable<DocumentumFileInfo> infos)
        {
            // Joins with bare commas, so expected strings must match titles exactly and in the
            // order the thunk returned them.
            return string.Join(",", infos.Select(i => i.Title));
        }

        // ---- log in

        [Test]
        public void GetDocbaseNamesListsTheSeededDocbases()
        {
            // AreEqual, not AreEquivalent, so the docbase order is part of the contract.
            CollectionAssert.AreEqual(new[] { Docbase, "legacy" }, thunk.GetDocbaseNames());
        }

        [Test]
        public void LoginChecksAndEndsASession()
        {
            string sessionId = Login("jsmith");
            Assert.IsTrue(thunk.IsValidLoginSession(sessionId));
            // The field depends on the docbase, not the user: both users here get user_login_name,
            // while the legacy docbase reports user_os_name.
            Assert.AreEqual("user_login_name", thunk.UserNameField(sessionId));
            Assert.AreEqual("user_login_name", thunk.UserNameField(Login("mbrown")));
            Assert.AreEqual("user_os_name", thunk.UserNameField(thunk.LoginUser("alee", "alee-secret", "legacy", "")));
            thunk.Logout(sessionId);
            Assert.IsFalse(thunk.IsValidLoginSession(sessionId));
            // Bad credentials make LoginUser return null rather than throw.
            Assert.IsNull(thunk.LoginUser("jsmith", "wrong", Docbase, ""));
            // Login is also refused for the account that FindUserRules finds only when inactive
            // users are included.
            Assert.IsNull(thunk.LoginUser("olduser", "olduser-secret", Docbase, ""));
        }

        [Test]
        public void ImpersonateUserNeedsASuperuser()
        {
            // The superuser's credentials open a session that acts as the target user, as the
            // permission read on the next line shows.
            string sessionId = thunk.ImpersonateUser("dmadmin", "admin-secret", Docbase, "jsmith");
            Assert.IsTrue(thunk.IsValidLoginSession(sessionId));
            Assert.AreEqual(7, thunk.GetFileInfo(sessionId, Plan, null).UserPermission);
            // A non-superuser asking to impersonate gets an exception of unspecified type.
            Assert.That(() => thunk.ImpersonateUser("jsmith", "jsmith-secret", Docbase, "mbrown"), Throws.Exception);
        }

        // ---- users and groups

        [Test]
        public void FindUserMatchesTheFieldWithoutRegardToCase()
        {
            // The upper-case pattern matches a lower-case name, so the match ignores case;
            // DqlSelectRules shows that a plain LIKE would miss and a LOWER on both sides hits.
            ExternalUserDTO[] users = thunk.FindUser(Login("jsmith"), Docbase, "user_name", "%SMITH%", false);
            Assert.AreEqual(1, users.Length);
            Assert.AreEqual("jsmith", users[0].SubjectRef);
            // ExtSource is the text Documentum: followed by the docbase name, and ExtRef is the
            // user's object id.
            Assert.AreEqual("Documentum:" + Docbase, users[0].ExtSource);
            Assert.AreEqual("1100000000000002", users[0].ExtRef);
            Assert.AreEqual("john.smith@example.com", users[0].MailAddress);
            Assert.IsTrue(users[0].Active);
        }

        [Test]
        public void FindUserRules()
        {
            string sessionId = Login("jsmith");
            // With the last argument false, inactive users are filtered out. With true, the same
            // pattern returns one user whose Active is false.
            Assert.IsEmpty(thunk.FindUser(sessionId, Docbase, "user_name", "old%", false));
            Assert.IsFalse(thunk.FindUser(sessionId, Docbase, "user_name", "old%", true).Single().Active);
            // The user_name field holds display names, so a display-name prefix finds a user whose
            // SubjectRef is a different login.
            Assert.AreEqual("mbrown", thunk.FindUser(sessionId, Docbase, "user_name", "Mary%", false).Single().SubjectRef);
            // Searching the legacy docbase needs a session opened on that docbase.
            Assert.AreEqual("thart", thunk.FindUser(thunk.LoginUser("alee", "alee-secret", "legacy", ""), "legacy", "user_name", "tom%", false).Single().SubjectRef);
            // A field name carrying DQL syntax is rejected with ArgumentException instead of being
            // placed into the query.
            Assert.Throws<ArgumentException>(() => thunk.FindUser(sessionId, Docbase, "user_name) or (1", "%", false));
        }

        [Test]
        public void GroupsAreFoundNamedAndListed()
        {
            string sessionId = Login("jsmith");
            // FindGroup takes * as its wildcard.
            Assert.AreEqual(Editors, thunk.FindGroup(sessionId, "", "edit*").Single().WorkgroupExtRef);
            Assert.AreEqual("editors", thunk.GetGroupNameByExtRef(sessionId, "", Editors));
            // An unknown group reference gives null, not an exception.
            Assert.IsNull(thunk.GetGroupNameByExtRef(sessionId, "", "1200000000000099"));
            CollectionAssert.AreEquivalent(new[] { "1100000000000002" },
                thunk.GetDocumentumGroupMembers(sessionId, "", Editors, Docbase, false).Select(m => m.ExtRef));
            // Setting the last flag to true adds one member that is not returned when the flag is
            // false.
            CollectionAssert.AreEquivalent(new[] { "1100000000000002", "1100000000000003" },
                thunk.GetDocumentumGroupMembers(sessionId, "", Editors, Docbase, true).Select(m => m.ExtRef));
        }

        // ---- browsing

        [Test]
        public void BrowseCabinetsFoldersAndChildren()
        {
            string sessionId = Login("jsmith");
            // Cabinet titles come back sorted, including the user's own cabinet.
            Assert.AreEqual("John Smith,Projects,Templates", Names(thunk.ListCabinets(sessionId)));
            DocumentumFileInfo[] folders = thunk.ListFolders(sessionId, SystemConnectorCommon.TreeViewHelper.MakeNodeValue(Projects, "dm_cabinet"));
            // Sorted by title, so folders[1] below is Plans and folders[0] is Manuals.
            Assert.AreEqual("Manuals,Plans", Names(folders));

            DocumentumFileInfo[] children = thunk.ListChildren(sessionId, folders[1].ExtRef);
            Assert.AreEqual("budget,contract,locked report,memo,plan,spec", Names(children));
            DocumentumFileInfo plan = children.Single(c => c.Title == "plan");
            Assert.AreEqual(Plan, plan.DocId);
            // The numeric version label comes before the symbolic one.
            CollectionAssert.AreEqual(new[] { "1.1", "CURRENT" }, plan.VersionLabels);
            Assert.AreEqual("txt", plan.FileExtension);
            Assert.AreEqual("pr_contract", children.Single(c => c.Title == "contract").DocType);
            // The document is locked by another user, so this user sees Blocked rather than
            // Locked.
            Assert.AreEqual(DMLockState.Blocked, children.Single(c => c.Title == "locked report").LockState);

            DocumentumFileInfo manual = thunk.ListChildren(sessionId, folders[0].ExtRef).Single(c => c.Title == "manual");
            Assert.IsTrue(manual.IsVirtualDocument);
            // Components follow containment order, not title order: DqlSelectRules shows chapter
            // two holds order_no 1.
            Assert.AreEqual("chapter two,chapter one", Names(thunk.ListChildren(sessionId, manual.ExtRef)));
            // An older version's id maps to the current version of the same chronicle.
            Assert.AreEqual(Plan, thunk.GetVdocObjectId(sessionId, PlanFirstVersion));
        }

        // ---- documents

        [Test]
        public void GetFileInfoDescribesTheDocumentAndTheLabelledVersion()
        {
            // Passing a label splits the result. The type, title, permission and lock fields
            // describe the document, while VersionLabel, VersionObjectId and VersionLabels
            // describe the version that carries APPROVED.
            DocumentumFileInfo info = thunk.GetFileInfo(Login("jsmith"), Plan, "APPROVED");
            Assert.AreEqual("text/plain", info.ContentType);
            Assert.AreEqual("plan.txt", info.FileName);
            Assert.AreEqual("txt", info.FileExtension);
            Assert.AreEqual("Site plan", info.Title);
            Assert.AreEqual("dm_document", info.DocType);
            Assert.AreEqual(7, info.UserPermission);
            Assert.AreEqual(0, info.LockState);
            // The format is the numeric label followed by all of that version's labels in
            // parentheses.
            Assert.AreEqual("1.0 (1.0,APPROVED)", info.VersionLabel);
            Assert.AreEqual(PlanFirstVersion, info.VersionObjectId);
            CollectionAssert.AreEqual(new[] { "1.0", "APPROVED" }, info.VersionLabels);
            Assert.AreEqual("budget", thunk.GetFileInfo(Login("mbrown"), "0900000000000003", null).Title);
        }

        [Test]
        public void GetFileContentExportsRendersAndChecksOut()
        {
            string sessionId = Login("jsmith");
            // The view action with a null format exports the primary content without locking it.
            FileContentDTO export = thunk.GetFileContent(sessionId, Docbase, Plan, "view", null, null);
            Assert.AreEqual("Site plan, second draft.\n", Encoding.UTF8.GetString(export.Data));
            Assert.AreEqual("text/plain", export.ContentType);

            // Asking for pdf returns that rendition with its own content type.
            FileContentDTO pdf = thunk.GetFileContent(sessionId, Docbase, Plan, "view", "pdf", null);
            Assert.AreEqual("application/pdf", pdf.ContentType);
            StringAssert.StartsWith("%PDF", Encoding.UTF8.GetString(pdf.Data));

            // The checkout action returns the content and also locks the document, which the next
            // line checks.
            FileContentDTO checkout = thunk.GetFileContent(sessionId, Docbase, "0900000000000005", "checkout", null, sessionId);
            Assert.AreEqual("Memo to all staff.\n", Encoding.UTF8.GetString(checkout.Data));
            Assert.AreEqual(DMLockState.Locked, thunk.GetFileInfo(sessionId, "0900000000000005", null).LockState);

            var refused = Assert.Throws<DraneliaUserException>(() =>
                thunk.GetFileContent(sessionId, Docbase, "0900000000000004", "checkout", null, Login("mbrown")));
            Assert.AreEqual(DraneliaUserExceptionCode.DocPermissionError, refused.Code);
        }

        [Test]
        public void LockDocumentAndCancelCheckout()
        {
            string sessionId = Login("jsmith");
            thunk.LockDocument(sessionId, "0900000000000003");
            Assert.AreEqual(DMLockState.Locked, thunk.GetFileInfo(sessionId, "0900000000000003", null).LockState);
            // The user who locked the document sees Locked, and any other user sees Blocked.
            Assert.AreEqual(DMLockState.Blocked, thunk.GetFileInfo(Login("mbrown"), "0900000000000003", null).LockState);
            // Returns true when a lock was released, and false on a document that is not locked,
            // as in DocumentErrorPaths.
            Assert.IsTrue(thunk.CancelCheckout(sessionId, "0900000000000003"));
            Assert.AreEqual(0, thunk.GetFileInfo(sessionId, "0900000000000003", null).LockState);
        }

        [Test]
        public void CheckinDocumentStoresANewVersion()
        {
            string sessionId = Login("jsmith");
            // The document must be locked before checkin; DocumentErrorPaths shows that an
            // unlocked checkin returns null.
            thunk.LockDocument(sessionId, "0900000000000004");
            string newId = thunk.CheckinDocument(sessionId, Docbase, "0900000000000004", 1, Text("Specification, revised."),
                "REVIEWED", "reviewed by Mary", "APPROVED");

            DocumentumFileInfo info = thunk.GetFileInfo(sessionId, newId, null);
            // The new version gets the next minor number, the given label and CURRENT. CURRENT
            // moves off the old version, which keeps only 1.0, and the lock is released.
            CollectionAssert.AreEqual(new[] { "1.1", "REVIEWED", "CURRENT" }, info.VersionLabels);
            Assert.AreEqual(0, info.LockState);
            CollectionAssert.AreEqual(new[] { "1.0" }, thunk.GetFileInfo(sessionId, "0900000000000004", null).VersionLabels);
            Assert.AreEqual("Specification, revised.",
                Encoding.UTF8.GetString(thunk.GetFileContent(sessionId, Docbase, newId, "view", null, null).Data));
            // The comment argument is stored as the new version's log_entry.
            Assert.AreEqual("reviewed by Mary", Query("select log_entry from dm_document where r_object_id = '" + newId + "'", "log_entry").Single());

            // 1.0 is no longer the latest, so it checks in on a branch; 1.1 keeps its label.
            Func<string, string, string> checkin = (id, version) =>
            {
                thunk.GetFileContent(sessionId, Docbase, id, "checkout", null, sessionId);
                // Checks the given id out and back in, then returns the implicit label of the
                // version created.
                return thunk.GetFileInfo(sessionId, thunk.CheckinDocument(sessionId, Docbase, id, 1, Text(version), null, null, null), null).VersionLabels[0];
            };
            Assert.AreEqual("1.0.1.0", checkin("0900000000000004", "branch one"));
            Assert.AreEqual("1.0.2.0", checkin("0900000000000004", "branch two"));
            Assert.AreEqual(newId, thunk.GetFileInfo(sessionId, newId, "1.1").VersionObjectId);
            string branch = thunk.GetFileInfo(sessionId, newId, "1.0.1.0").VersionObjectId;
            Assert.AreEqual("1.0.1.1", checkin(branch, "branch one, revised"));
        }

        [Test]
        public void HasUserRequiredPermissionOnDocumentNamesWhatIsMissing()
        {
            string sessionId = Login("jsmith");
            // An empty string means the user holds at least the requested level.
            Assert.AreEqual("", thunk.HasUserRequiredPermissionOnDocument(sessionId, Plan, "Mary Brown", 3));
            // When the level is short, the message names the user, the missing right and the
            // document's object name.
            Assert.AreEqual("The user Mary Brown cannot version the document plan",
                thunk.HasUserRequiredPermissionOnDocument(sessionId, Plan, "Mary Brown", 5));
            Assert.AreEqual("The user Mary Brown cannot write the document plan",
                thunk.HasUserRequiredPermissionOnDocument(sessionId, Plan, "Mary Brown", 6));
        }

        [Test]
        public void NotesAreAddedAndRemoved()
        {
            string sessionId = Login("jsmith");
            // The note is linked through a DM_ANNOTATE relation, so the test finds it through
            // dm_relation rather than through a thunk call.
            thunk.AddNoteToObject(sessionId, Plan, Encoding.UTF8.GetBytes("Looks good."), "text", "review note");
            string noteQuery = "select child_id from dm_relation where relation_name = 'DM_ANNOTATE' and parent_id = '" + Plan + "'";
            string noteId = Query(noteQuery, "child_id").Single();
            Assert.AreEqual("review note", Query("select object_name from dm_note where r_object_id = '" + noteId + "'", "object_name").Single());
            // Removing by note name deletes both the relation and the dm_note object itself.
            Assert.IsTrue(thunk.RemoveNoteFromObject(sessionId, Plan, "review note"));
            Assert.IsEmpty(Query(noteQuery, "child_id"));
            Assert.IsEmpty(Query("select r_object_id from dm_note where r_object_id = '" + noteId + "'"));
        }

        [Test]
        public void QueueAutoRenderQueuesARenditionRequest()
        {
            // The last three arguments become the queue item's name, event and message.
            thunk.QueueAutoRender(Login("jsmith"), "0900000000000007", "dm_autorender_pdf", "rendition", "rendition_req_pdf");
            string where = " from dmi_queue_item where item_id = '0900000000000007'";
            Assert.AreEqual("dm_autorender_pdf", Query("select name" + where, "name").Single());
            Assert.AreEqual("rendition", Query("select event" + where, "event").Single());
            Assert.AreEqual("rendition_req_pdf", Query("select message" + where, "message").Single());
        }

        [Test]
        public void CreateAuditTrailEntryStoresTheEvent()
        {
            // Returns the new audit trail id. The five free-text arguments land in string_1 to
            // string_5, which is why e is read back from string_5.
            string id = thunk.CreateAuditTrailEntry(Login("jsmith"), Plan, "connector_view", "connector", "a", "b", "c", "d", "e", "John Smith");
            string where = " from dm_audittrail where r_object_id = '" + id + "'";
            Assert.AreEqual(Plan, Query("select audited_obj_id" + where, "audited_obj_id").Single());
            Assert.AreEqual("connector_view", Query("select event_name" + where, "event_name").Single());
            Assert.AreEqual("e", Query("select string_5" + where, "string_5").Single());
        }

        [Test]
        public void DocumentErrorPaths()
        {
            string sessionId = Login("jsmith");
            // NUnit's Assert.Throws matches the exact type, so this expects a plain Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => thunk.GetFileContent(sessionId, Docbase, "0900000000000006", "checkout", null, null));
            // Checking in a document that is not locked returns null instead of throwing.
            Assert.IsNull(thunk.CheckinDocument(sessionId, Docbase, "0900000000000007", 0, Text("x"), null, null, null));
            Assert.IsFalse(thunk.CancelCheckout(sessionId, "0900000000000007"));
            DocumentumFileInfo info = thunk.GetFileInfo(sessionId, Plan, "NO SUCH LABEL");
            Assert.AreEqual("1.0 (1.0,APPROVED)", info.VersionLabel);
            // An unmatched label leaves VersionObjectId null.
            Assert.IsNull(info.VersionObjectId);
            // An unknown note name gives false.
            Assert.IsFalse(thunk.RemoveNoteFromObject(sessionId, Plan, "no such note"));
        }

        // ---- review inbox

        [Test]
        public void ReviewInboxItemsAreSyncedAndDeleted()
        {
            string sessionId = Login("jsmith");
            string tasks = "select r_object_id from pr_review_task where review_id = '42'";
            // The participant arrays run in parallel: ids, names, roles and statuses. The first
            // sync creates one pr_review_task per participant.
            thunk.UpdateExternalInboxReviewItems(sessionId, Docbase, 42, "Plan review", "open", new DateTime(2027, 1, 15, 9, 30, 0), "John Smith", 7, "editors", "Review the plan",
                new[] { 11, 12, 13 }, new[] { "Ann", "Bob", "Cy" }, new[] { "reviewer", "reviewer", "approver" }, new[] { "new", "new", "new" }, "false", true, 0, "false");
            Assert.AreEqual(3, Query(tasks).Count);

            thunk.UpdateExternalInboxReviewItems(sessionId, Docbase, 42, "Plan review", "closed", DateTime.MinValue, "John Smith", 7, "editors", "Review the plan",
                new[] { 11, 12 }, new[] { "Ann", "Bob" }, new[] { "reviewer", "reviewer" }, new[] { "done", "new" }, "false", true, 0, "false");
            Assert.AreEqual(2, Query(tasks).Count);
            // inbox_owner_id holds the participant id and inbox_owner_ref holds the name.
            Assert.AreEqual("Bob", Query("select inbox_owner_ref from pr_review_task where review_id = '42' and inbox_owner_id = '12'", "inbox_owner_ref").Single());
            Assert.AreEqual(2, Query(tasks + " and review_status = 'closed' and any participants in ('Bob')").Count);
            Assert.IsEmpty(Query(tasks + " and (any participants in ('Cy') or any participants_roles in ('approver'))"));

            // Removes every task of the review in one call.
            thunk.DeleteExternalInboxReviewItems(sessionId, Docbase, 42);
            Assert.IsEmpty(Query(tasks));
        }

        // ---- lookups

        [Test]
        public void FormatAndTypeLookups()
        {
            DmContext context = LoginHelper.Authenticate("jsmith", "jsmith-secret", Docbase, "");
            IDfSession session = context.Session;
            Assert.AreEqual("pdf", CxTransferHelper.getDocbaseFormatFromMimeType(session, "application/pdf"));
            // A MIME type with no docbase format gives null.
            Assert.IsNull(CxTransferHelper.getDocbaseFormatFromMimeType(session, "image/x-none"));
            // GetAllSubtypes returns only the subtypes, never the type it was given.
            CollectionAssert.AreEquivalent(new[] { "pr_contract" }, CxTransferHelper.GetAllSubtypes(session, "dm_document"));
            CollectionAssert.AreEquivalent(new[] { "dm_cabinet" }, CxTransferHelper.GetAllSubtypes(session, "dm_folder"));
            // This session is not in a finally, so a failing assert above leaves it unreleased.
            context.Release(session);
        }
        // ---- the DQL rules these jobs rest on, through the stand-in

        [Test]
        public void DqlSelectRules()
        {
            Assert.AreEqual(1, Query("select r_object_id from dm_document where object_name = 'plan'").Count);
            // Without (all), only the current version is seen; with (all), both versions of the
            // plan are.
            Assert.AreEqual(2, Query("select r_object_id from dm_document (all) where object_name = 'plan'").Count);
            CollectionAssert.AreEquivalent(new[] { "John Smith", "Mary Brown", "Build Robot" },
                Query("select user_name from dm_user where user_name in (select i_all_users_names from dm_group where group_name = 'editors')", "user_name"));
            // Plain LIKE is case-sensitive, which is why FindUser's case-insensitive match needs
            // LOWER on both sides.
            Assert.IsEmpty(Query("select user_name from dm_user where user_name like '%SMITH'", "user_name"));
            Assert.AreEqual("John Smith", Query("select user_name from dm_user where LOWER(user_name) LIKE LOWER('%SMITH')", "user_name").Single());
            // DQL uses the nullstring keyword to test for empty strings.
            Assert.AreEqual(4, Query("select user_name from dm_user where user_address is not nullstring", "user_name").Count);
            // USER stands for the querying account, here the admin, which owns these three
            // cabinets.
            Assert.AreEqual("Projects,System,Templates", string.Join(",",
                Query("select object_name from dm_cabinet where owner_name = USER order by object_name asc", "object_name")));
            // Grouping by chronicle and taking the highest id picks the current plan version.
            Assert.AreEqual(Plan, Query("select max(r_object_id) as latest from dm_document (all) where object_name = 'plan' group by i_chronicle_id", "latest").Single());
            // Containment rows point at a component's chronicle id, not at a version id.
            Assert.AreEqual("chapter two", Query("select d.object_name as name from dmr_containment c, dm_document d where c.parent_id = '" + Manual +
                "' and c.component_id = d.i_chronicle_id and c.order_no = 1", "name").Single());
            // IN DOCUMENT ID returns the virtual document itself along with its components.
            CollectionAssert.AreEquivalent(new[] { "manual", "chapter one", "chapter two" },
                Query("select object_name from dm_document in document id('" + Manual + "')", "object_name"));
        }

        [Test]
        public void DqlChangeRules()
        {
            // Repeating attributes are set by index.
            Query("create pr_review_task object set review_id = '77', set participants[0] = 'a', set participants[1] = 'b', set participants[2] = 'c'", "object_created");
            // One update can set an index and remove others; the row reports how many objects
            // changed.
            Assert.AreEqual("1", Query("update pr_review_task objects set participants[0] = 'z' remove participants[2] remove participants[1] where review_id = '77'", "objects_updated").Single());
            Assert.AreEqual(1, Query("select r_object_id from pr_review_task where review_id = '77' and any participants in ('z')").Count);
            // After the update, the removed values match no task at all.
            Assert.IsEmpty(Query("select r_object_id from pr_review_task where any participants in ('b', 'c')"));
            Assert.AreEqual("1", Query("delete pr_review_task objects where review_id = '77'", "objects_deleted").Single());
            Assert.IsEmpty(Query("select r_object_id from pr_review_task where review_id = '77'"));
        }

        [Test]
        public void DqlRefusesUnknownTypesAndMalformedStatements()
        {
            // An unknown type, a trailing WHERE, a missing FROM and a SET without = are all
            // refused with COMException.
            Assert.Throws<COMException>(() => Query("select r_object_id from dm_no_such_type"));
            Assert.Throws<COMException>(() => Query("select r_object_id from dm_document where"));
            Assert.Throws<COMException>(() => Query("select r_object_id dm_document"));
            Assert.Throws<COMException>(() => Query("update dm_document object set title 'x'"));
        }
    }
}
