/*
 * Runs read-only DQL lookups on a caller-supplied session for a repository tree view, plus small
 * helpers for formats, version labels, titles and ids. Each query is built from a constant prefix,
 * an id passed through EscapeDqlLiteral, and a matching constant suffix, then executed with
 * DF_READ_QUERY. The query COM object is released in finally, while the open IDfCollection goes
 * back to the caller, who must close it. Query failures are logged and become null, and file
 * extensions per format are cached in a static dictionary shared by all threads.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using Documentum.Interop.DFC;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    /// <summary>
    /// Has only static members; the private constructor keeps it from being instantiated.
    /// </summary>
    public class TreeViewHelper
    {
        private TreeViewHelper()
        {

        }

        //get children of the folder
        private const string newDocQuery = "select FOR READ r_object_id,"
                                                + "object_name,title,r_object_type, r_is_virtual_doc ,r_link_cnt,"
                                                + "a_content_type,r_lock_owner,r_version_label,i_chronicle_id "
                                                + "from dm_document (all) "
                                                + " where r_object_id in (select "
                                                + "     max(r_object_id) from "
                                                + "        dm_document (all)"
                                                + " where "
                                                + "     FOLDER(ID('";
        //get single version of the document
        private const string singleDocQuery = "select FOR READ r_object_id,"
                                                + "object_name,title,r_object_type, r_is_virtual_doc ,r_link_cnt,"
                                                + "a_content_type,r_lock_owner,r_version_label,i_chronicle_id "
                                                + "from dm_document (all) "
                                                + " where r_object_id='";
        //get all docs in the folder
        private const string docQuery = "select for READ r_object_id,object_name,"
                                                + "title,r_object_type, r_is_virtual_doc ,r_link_cnt,"
                                                + "a_content_type,r_lock_owner,r_version_label,i_chronicle_id "
                                                + "from dm_document where "
                                                + "FOLDER(ID('";
        //get the folders in the folder
        private const string fldrQuery = "select for READ r_object_id,object_name,i_chronicle_id "
                                                + "from dm_folder where "
                                                + "FOLDER(ID('";
        //get a virtual document.
        private const string vdQuery = "select for READ r_object_id,object_name,"
                                                + "title,r_object_type, r_is_virtual_doc ,r_link_cnt,"
                                                + "a_content_type,r_lock_owner, i_chronicle_id,r_version_label,i_latest_flag,i_direct_dsc "
                                                + "from dm_document(all) where i_chronicle_id in (select i_chronicle_id from dm_document IN DOCUMENT ID('";
        /// <summary>
        /// Closes the FOLDER(ID(' opened by fldrQuery and sorts by name; with id X the folder query
        /// ends in FOLDER(ID('X')) order by object_name ASC.
        /// </summary>
        private const string fldrqueryEnd = "')) order by object_name ASC";
        /// <summary>
        /// Suffix for newDocQuery: closes FOLDER(ID(' and the inner select, grouping it by
        /// i_chronicle_id. The outer query therefore returns, for each version chain in the folder,
        /// only the row with the largest r_object_id among all its versions, since the (all) clause
        /// includes non-current ones.
        /// </summary>
        private const string newqueryEnd = "')) group by i_chronicle_id) order by object_name ASC";
        private const string singleDocQueryEnd = "'";

        /// <summary>
        /// Suffix for vdQuery: closes ID(' and the chronicle subquery, then keeps only rows with
        /// i_latest_flag=1 instead of every version of each chain found in the virtual document.
        /// </summary>
        private const string vdQueryEnd = "') ) AND i_latest_flag=1";
        /// <summary>
        /// Reads the containment rows whose parent_id is the given virtual document id; the
        /// matching suffix orders them by order_no.
        /// </summary>
        private const string vdOrderQuery = "select * from dmr_containment  "
                                                + "cont where parent_id='";
        private const string vdOrderQueryEnd = "' order by order_no";

        //query to find children of  all  the cabs
        private const string cabQuery = "select r_object_id,object_name,i_chronicle_id "
                                                + "from dm_cabinet "
                                                + "where (is_private=0 "
                                                + "or owner_name=USER ) "
                                                + "AND a_is_hidden=0 "
                                                + " order by object_name ASC";
        /// <summary>
        /// Public type key that getChildren maps to the containment-order query; callers pass it in
        /// place of a repository type name.
        /// </summary>
        public const string VIRTUALDOCUMENTORDER = "virtual document order";

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Doubles each single quote so a value stays inside the '...' DQL literal that the query
        /// constants open; for example a'b becomes a''b. Null stays null, and StringBuilder.Append
        /// then adds nothing, leaving an empty literal. Both helper classes use it.
        /// </summary>
        internal static string EscapeDqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Chooses the query prefix and suffix by type: dm_document, dm_folder, virtual document or
        /// VIRTUALDOCUMENTORDER. Any other type returns null without querying, and a null type
        /// throws inside the try, so it also ends as null after a logged warning. On success the
        /// open collection is returned for the caller to close.
        /// </summary>
        public static IDfCollection getChildren(IDfSession sess, string fldrId, string type)
        {
            IDfCollection docs = null;
            IDfQuery query = null;
            try
            {
                IDfClientX clientX = DmContext.ClientX;
                StringBuilder sb = new StringBuilder(docQuery.Length + 20);
                if (type.Equals("dm_document"))
                {
                    sb.Append(newDocQuery);
                }
                else if (type.Equals("dm_folder"))
                {
                    sb.Append(fldrQuery);
                }
                else if (type.Equals("virtual document"))
                {
                    sb.Append(vdQuery);
                }
                else if (type.Equals(TreeViewHelper.VIRTUALDOCUMENTORDER))
                {
                    sb.Append(vdOrderQuery);
                }
                else
                {
                    return null;
                }
                // The id sits between a prefix and a suffix chosen by the same type, so both
                // chains must stay in step; adding a type to only one of them leaves unbalanced
                // quotes or parentheses.
                sb.Append(EscapeDqlLiteral(fldrId));
                if (type.Equals("virtual document"))
                {
                    sb.Append(vdQueryEnd);
                }
                else if (type.Equals("dm_folder"))
                {
                    sb.Append(TreeViewHelper.fldrqueryEnd);
                }
                else if (type.Equals(TreeViewHelper.VIRTUALDOCUMENTORDER))
                {
                    sb.Append(vdOrderQueryEnd);
                }
                else
                {
                    // Only dm_document reaches this branch, because unknown types have already
                    // returned earlier.
                    sb.Append(TreeViewHelper.newqueryEnd);
                }
                query = clientX.getQuery();
                query.setDQL(sb.ToString());
                log.Debug("TreeViewHelper: getChildren" + sb);
                docs = query.execute(sess, DfQueryConstants.DF_READ_QUERY);
                return docs;
            }
            catch (Exception e)
            {
                log.Warn(e);

                if (docs != null)
                {
                    try
                    {
                        docs.close();
                    }
                    catch (Exception e1)
                    {
                        log.Warn(e1);
                    }
                }
                return null;
            }
            finally
            {
                // Only the query wrapper is released here; the returned collection stays open for
                // the caller.
                if (query != null)
                {
                    Marshal.ReleaseComObject(query);
                }
            }
        }

        /// <summary>
        /// Fetches one object by exact r_object_id; the (all) clause in singleDocQuery also matches
        /// ids of non-current versions. Returns the open collection, or null after a debug-level
        /// log on failure.
        /// </summary>
        public static IDfCollection getSingleDocument(IDfSession sess, string docId)
        {
            IDfCollection dfcoll = null;
            IDfQuery query = null;
            try
            {
                IDfClientX clientX = DmContext.ClientX;
                StringBuilder sb = new StringBuilder(TreeViewHelper.singleDocQuery.Length + 20);
                sb.Append(TreeViewHelper.singleDocQuery);
                sb.Append(EscapeDqlLiteral(docId));
                sb.Append(TreeViewHelper.singleDocQueryEnd);
                query = clientX.getQuery();
                query.setDQL(sb.ToString());
                log.Debug("TreeViewHelper: getSingleDocument" + sb);
                dfcoll = query.execute(sess, DfQueryConstants.DF_READ_QUERY);
                return dfcoll;
            }
            catch (Exception e)
            {
                log.Debug(e);

                if (dfcoll != null)
                {
                    try
                    {
                        dfcoll.close();
                    }
                    catch (Exception e1)
                    {
                        log.Debug(e1);
                    }
                }
                return null;
            }
            finally
            {
                if (query != null)
                {
                    Marshal.ReleaseComObject(query);
                }
            }
        }

        /// <summary>
        /// Lists cabinets that are not hidden and are either public or owned by the session user.
        /// The query is fixed, so nothing is escaped. Returns an open collection or null.
        /// </summary>
        public static IDfCollection getCabinets(IDfSession sess)
        {
            IDfCollection cabs = null;
            IDfQuery query = null;
            try
            {
                IDfClientX clientX = DmContext.ClientX;
                query = clientX.getQuery();
                query.setDQL(cabQuery);
                cabs = query.execute(sess, DfQueryConstants.DF_READ_QUERY);
                return cabs;
            }
            catch (Exception e)
            {
                log.Warn(e);

                if (cabs != null)
                {
                    try
                    {
                        cabs.close();
                    }
                    catch (Exception e1)
                    {
                        log.Warn(e1);
                    }
                }
                return null;
            }
            finally
            {
                if (query != null)
                {
                    Marshal.ReleaseComObject(query);
                }
            }
        }
        /// <summary>
        /// Process-wide cache from format name to DOS extension, guarded by locking on itself.
        /// StringDictionary compares keys case-insensitively, so names that differ only in case
        /// share one entry.
        /// </summary>
        private static readonly StringDictionary _formatMappings = new StringDictionary();
        /// <summary>
        /// Checks the cache under the lock, then queries the format outside it, so two threads can
        /// fetch the same format and the later write simply stores the same value. A format the
        /// session cannot find is not cached and is queried again on each call. Exceptions from
        /// getFormat reach the caller.
        /// </summary>
        public static string GetFileExtensionFromFormat(IDfSession sess, string formatName)
        {
            lock (_formatMappings)
            {
                if (_formatMappings.ContainsKey(formatName))
                {
                    return _formatMappings[formatName];
                }
            }
            IDfFormat dfformat = null;
            try
            {
                dfformat = sess.getFormat(formatName);
                if (dfformat != null)
                {
                    lock (_formatMappings)
                    {
                        _formatMappings[formatName] = dfformat.getDOSExtension();
                        return _formatMappings[formatName];
                    }
                }
                log.Warn("No docFormat found for formatName " + formatName);
                return null;
            }
            finally
            {
                if (dfformat != null)
                {
                    Marshal.ReleaseComObject(dfformat);
                }
            }
        }
        /// <summary>
        /// Formats the DFC IDfVersionLabels object to a string.
        /// Documentum.Interop.DFC.
        /// </summary>
        /// <param name="vlabels"></param>
        /// <returns></returns>
        public static string FormVersionLabel(IDfVersionLabels vlabels)
        {
            // Starts with the implicit label and, when symbolic labels exist, appends them
            // comma-separated in parentheses. For example, implicit 1.2 with labels 1.2 and
            // CURRENT gives 1.2 (1.2,CURRENT), while zero labels give just 1.2.
            StringBuilder sb = new StringBuilder();
            sb.Append(vlabels.getImplicitVersionLabel());
            if (vlabels.getVersionLabelCount() > 0)
            {
                sb.Append(" (");
                for (int i = 0; i < vlabels.getVersionLabelCount(); i++)
                {
                    sb.Append(vlabels.getVersionLabel(i));
                    if (i < vlabels.getVersionLabelCount() - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append(")");
            }
            return sb.ToString();
        }
        public static string GetDocTitle(IDfSysObject objToExport)
        {
            // A null, empty or whitespace-only title falls back to the content file name without
            // its extension, as returned by DocumentumThunk.GetFilename; either result goes
            // through SanitizeFileName.
            string title = objToExport.getTitle();
            if (string.IsNullOrWhiteSpace(title))
            {
                title = System.IO.Path.GetFileNameWithoutExtension(DocumentumThunk.GetFilename(objToExport));
            }
            return Selnomex.Dranelia.Common.FileUtils.SanitizeFileName(title);
        }
        /// <summary>
        /// Converts the string id, loads the object through the session and hands it back through
        /// the out parameter. None of these COM objects are released here, so the caller owns the
        /// id and the object.
        /// </summary>
        public static IDfId GetIdToExport(string docid, IDfSession sess, out IDfSysObject objToExport)
        {
            IDfClientX clientXLocal = DmContext.ClientX;
            IDfId oidToExport = clientXLocal.getId(docid); // object id
            log.Debug("session id is " + sess.getSessionId());
            log.Debug("Got id to export: " + oidToExport.getId());
            IDfPersistentObject obj = sess.getObject(oidToExport);
            // GetType() logs the .NET wrapper type, while getType().getName() below logs the
            // repository type name.
            log.Debug("Extracting object of type " + obj.GetType().Name);

            // The cast throws InvalidCastException when the id names an object that is not a
            // sysobject.
            log.Debug("Loading object of type " + obj.getType().getName());

            objToExport = (IDfSysObject)obj;
            return oidToExport;
        }
    }
}
