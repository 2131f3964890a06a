// Reference Documentum.Interop.DFC.dll
using Documentum.Interop.DFC;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Selnomex.Dranelia.DocumentumRemotingLayer.content
{
    /// <summary>
    /// Static wrappers around DFC export, checkout, cancel-checkout and checkin operations, plus
    /// two lookup queries. Each operation method takes DmContext.ClientX, creates the operation,
    /// adds one object loaded by id from the caller's session and calls execute. It then releases
    /// the COM objects it created in finally. When execute fails, the operation's errors are
    /// collected by logOperationErrors.
    /// </summary>
    public sealed class CxTransferHelper
    {
        private static readonly log4net.ILog log =
             log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Exports the content of one sysobject to destinationLocalFolder, or to the DFC default
        /// when that is null or empty. Returns the export node, which is not released here, so the
        /// caller can read getFilePath and getFormat. A false execute, a failed lookup or a
        /// non-sysobject id (InvalidCastException on the cast) all yield null.
        /// </summary>
        public static IDfExportNode getContentToLocalFilesystem(IDfSession sess,
                string objId,
                 string destinationLocalFolder)
        {
            IDfExportOperation exportOper = null;
            IDfId oidToExport = null;
            IDfSysObject objToExport = null;
            IDfExportNode exportNode = null;
            try
            {
                IDfClientX clientXLocal = DmContext.ClientX;
                exportOper = clientXLocal.getExportOperation();
                log.Debug("Got exportOper");
                if (destinationLocalFolder != null && destinationLocalFolder.Length > 0)
                {
                    exportOper.setDestinationDirectory(destinationLocalFolder);
                }
                oidToExport = clientXLocal.getId(objId); // object id
                log.Debug("Got id to export: " + oidToExport.getId());
                objToExport = (IDfSysObject)sess.getObject(oidToExport);
                log.Debug("Got sobj:" + objToExport.getObjectName());
                exportNode = (IDfExportNode)exportOper.add(objToExport);
                log.Debug("got export node:" + exportNode.getFormat());

                // execute reports failure by returning false rather than throwing, so the errors
                // have to be read from the operation itself.
                if (exportOper.execute())
                {
                    log.Debug("Export oper succ");

                    log.Debug("Path of exported file: " + exportNode.getFilePath());
                    log.Debug("Format of exported file: " + exportNode.getFormat());
                    return exportNode;
                }
                else
                {
                    log.Debug("Export of file failed");
                    logOperationErrors(exportOper);
                    return null;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                return null;
            }
            finally
            {
                if (exportOper != null)
                {
                    Marshal.ReleaseComObject(exportOper);
                }
                if (oidToExport != null)
                {
                    Marshal.ReleaseComObject(oidToExport);
                }
                if (objToExport != null)
                {
                    Marshal.ReleaseComObject(objToExport);
                }
            }
        }

        // Checkout from path IDfSysObject.
        public static IDfCheckoutNode checkoutContent(IDfSession sess, string strObjId, String localPath)
        {
            // Checks out one sysobject into localPath, or into the DFC default directory when the
            // path is empty. Unlike the other operations here, it throws on failure. A false
            // execute becomes an Exception whose message is the error text, and any exception is
            // logged and rethrown.
            IDfCheckoutOperation chkOper = null;
            IDfId oidToCheckout = null;
            IDfSysObject objToCheckout = null;
            IDfCheckoutNode chkoutNode = null;
            try
            {
                IDfClientX clientXLocal = DmContext.ClientX;
                chkOper = clientXLocal.getCheckoutOperation();
                if (localPath != null && localPath.Length > 0)
                {
                    log.Debug("Using destination dir: " + localPath);
                    chkOper.setDestinationDirectory(localPath);
                }
                else
                {
                    log.Warn("Destination dir is empty. DFC will try to use default");
                }
                oidToCheckout = clientXLocal.getId(strObjId);
                objToCheckout = (IDfSysObject)sess.getObject(oidToCheckout);
                chkoutNode = (IDfCheckoutNode)chkOper.add(objToCheckout);

                if (chkOper.execute())
                {
                    log.Debug("Checkout operation successful");
                    return chkoutNode;
                }
                else
                {
                    log.Warn("Checkout operation failed");
                    logOperationErrors(chkOper);
                    // logOperationErrors runs again here, so the errors appear twice in the log;
                    // the text it returns becomes the exception message.
                    throw new Exception(logOperationErrors(chkOper));
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                throw e;
            }
            finally
            {
                if (chkOper != null)
                {
                    Marshal.ReleaseComObject(chkOper);
                }
                if (oidToCheckout != null)
                {
                    Marshal.ReleaseComObject(oidToCheckout);
                }
                if (objToCheckout != null)
                {
                    Marshal.ReleaseComObject(objToCheckout);
                }
            }
        }

        /// <summary>
        ///  Must call Sess.flush("persistcache", new System.DateTime()); to see changes in the Sess's object that has been cancelChkedOut.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="strObjId"></param>
        /// <returns></returns>
        public static IDfCancelCheckoutNode cancelCheckout(IDfSession sess, string strObjId)
        {
            // Cancels the checkout of one object while keeping its local file, since
            // setKeepLocalFile(true) is set before the object is added. A false execute or an
            // exception returns null instead of throwing.
            IDfCancelCheckoutOperation cancelChkOper = null;
            IDfId oidToCancelChkout = null;
            IDfSysObject objToCancelChkout = null;
            IDfCancelCheckoutNode cancelChkoutNode = null;
            try
            {
                IDfClientX clientXLocal = DmContext.ClientX;
                cancelChkOper = clientXLocal.getCancelCheckoutOperation();
                // setKeepLocalFile(true) to specified perserve local file and unlock docbase object.
                cancelChkOper.setKeepLocalFile(true);

                oidToCancelChkout = clientXLocal.getId(strObjId);
                objToCancelChkout = (IDfSysObject)sess.getObject(oidToCancelChkout);
                cancelChkoutNode = (IDfCancelCheckoutNode)cancelChkOper.add(objToCancelChkout);

                if (cancelChkOper.execute())
                {
                    log.Debug("CancelCheckout operation successful");
                    return cancelChkoutNode;
                }
                else
                {
                    log.Warn("CancelCheckout operation failed");
                    logOperationErrors(cancelChkOper);
                    return null;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                return null;
            }
            finally
            {
                if (cancelChkOper != null)
                {
                    Marshal.ReleaseComObject(cancelChkOper);
                }
                if (oidToCancelChkout != null)
                {
                    Marshal.ReleaseComObject(oidToCancelChkout);
                }
                if (objToCancelChkout != null)
                {
                    Marshal.ReleaseComObject(objToCancelChkout);
                }
            }
        }

        /// <summary>
        /// Checks in localFilePath as a new version of objId and returns the new object's id.
        /// version goes to setCheckinVersion unchanged. versionLabels and format are set only when
        /// non-empty; otherwise the DFC defaults stay. Any failure returns null. The node is
        /// released as well, since only its new id leaves the method.
        /// </summary>
        public static IDfId checkinContent(IDfSession sess, string objId, string localFilePath,
            int version, string versionLabels, bool retainLock, string format)
        {
            IDfCheckinOperation cxOper = null;
            IDfId cxId = null;
            IDfSysObject obj = null;
            IDfCheckinNode cxNode = null;
            IDfId newVersionId = null;
            try
            {
                IDfClientX clientXLocal = DmContext.ClientX;
                cxOper = clientXLocal.getCheckinOperation();
                log.Debug("Got checkin oper");
                cxId = clientXLocal.getId(objId);
                obj = (IDfSysObject)sess.getObject(cxId);
                log.Debug("Got obj to checkin: " + obj.getObjectName());
                cxNode = (IDfCheckinNode)cxOper.add(obj);
                // This check runs after the object has been added to the operation, but an empty
                // path returns before execute, and finally still releases everything.
                if (localFilePath == null || localFilePath.Length == 0)
                {
                    log.Warn("The path of the file from which to checkin is null or empty. Cannot checkin");
                    return null;
                }
                cxNode.setFilePath(localFilePath);

                log.Debug("Version to checkin: " + version);
                cxNode.setCheckinVersion(version);

                if (versionLabels != null && versionLabels.Length > 0)
                {
                    log.Debug("got version labels: " + versionLabels);
                    cxNode.setVersionLabels(versionLabels);
                }
                log.Debug("got retain lock: " + retainLock.ToString());
                cxNode.setRetainLock(retainLock);
                if (format != null && format.Length > 0)
                {
                    log.Debug("got format: " + format);
                    cxNode.setFormat(format);
                }

                if (cxOper.execute())
                {
                    // getNewObjectId is read before finally releases the node; the returned IDfId
                    // is not released and belongs to the caller.
                    newVersionId = cxNode.getNewObjectId();
                    log.Debug("Checkin succeeded: " + newVersionId.getId());
                    return newVersionId;
                }
                else
                {
                    log.Warn("Checkin operation failed");
                    logOperationErrors(cxOper);
                    return null;
                }
            }
            catch (Exception e)
            {
                log.Error("Error occurred while performing checkin");
                log.Error(e.Message + "\n" + e.StackTrace);
                return null;
            }
            finally
            {
                if (cxOper != null)
                {
                    Marshal.ReleaseComObject(cxOper);
                }
                if (cxId != null)
                {
                    Marshal.ReleaseComObject(cxId);
                }
                if (obj != null)
                {
                    Marshal.ReleaseComObject(obj);
                }
                if (cxNode != null)
                {
                    Marshal.ReleaseComObject(cxNode);
                }
            }
        }

        /// <summary>
        /// Returns the docbase format name for mimeType
        /// </summary>
        /// <returns></returns>
        public static string getDocbaseFormatFromMimeType(IDfSession dfSess, string mimeType)
        {
            // Returns the name of a dm_format row whose mime_type equals mimeType. With several
            // matches the query has no order by, so the server decides which name comes first. No
            // match or an error gives null.
            IDfCollection coll = null;
            IDfQuery qry = null;
            try
            {
                IDfClientX dfClientX = DmContext.ClientX;
                //Not 100% sure if it is safe to create query object without session manager
                qry = dfClientX.getQuery();
                StringBuilder qryDQL = new StringBuilder();
                qryDQL.Append("select name from dm_format where mime_type='");
                // Escaping keeps a quote in the mime type from ending the literal early.
                qryDQL.Append(TreeViewHelper.EscapeDqlLiteral(mimeType)).Append("'");
                qry.setDQL(qryDQL.ToString());
                coll = qry.execute(dfSess, DfQueryConstants.DF_READ_QUERY);
                if (coll.next())
                {
                    return coll.getString("name");
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                log.Error("Error obtaining docbase format from mime type", e);
                return null;
            }
            finally
            {
                // The collection is closed and released whether or not a row was found; an error
                // while closing is only logged.
                if (coll != null)
                {
                    try
                    {
                        coll.close();
                        Marshal.ReleaseComObject(coll);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
                // Do not call .Release
                // that will release the sess
                Marshal.ReleaseComObject(qry);
            }
        }

       
        /// <summary>
        /// Lists type names whose repeating r_supertype attribute contains supertype, using the ANY
        /// predicate, with the value escaped into the IN list. An empty array comes back both when
        /// nothing matches and when the query fails, so callers cannot tell these cases apart.
        /// </summary>
        public static string[] GetAllSubtypes(IDfSession dfSess, string supertype)
        {
            IDfCollection coll = null;
            IDfQuery qry = null;
            ArrayList arrList = new ArrayList();

            try
            {
                StringBuilder query = new StringBuilder(32);
                query.Append("select r_type_name from dmi_type_info where ANY r_supertype IN ('");
                query.Append(TreeViewHelper.EscapeDqlLiteral(supertype));
                query.Append("')");
                IDfClientX dfClientX = DmContext.ClientX;
                //Not 100% sure if it is safe to create query object without session manager
                qry = dfClientX.getQuery();
                qry.setDQL(query.ToString());
                coll = qry.execute(dfSess, DfQueryConstants.DF_READ_QUERY);

                while (coll.next())
                {
                    arrList.Add(coll.getString("r_type_name"));
                }
                // ToArray(typeof(string)) yields a typed string[], so the cast succeeds.
                return (string[])arrList.ToArray(typeof(string));
            }
            catch (Exception e)
            {
                log.Error("Error while obtaining subtype list");
                log.Error(e.Message + "\n" + e.StackTrace);
                return new string[] { };
            }
            finally
            {
                if (coll != null)
                {
                    try
                    {
                        coll.close();
                        Marshal.ReleaseComObject(coll);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
                Marshal.ReleaseComObject(qry);
            }
        }

        /// <summary>
        /// Walks the operation's error list and appends code=message and a newline for each error,
        /// followed by the exception's stack trace and properties when one is attached. The buffer
        /// is logged after each error without being cleared, so with two errors the second log
        /// entry repeats the first. The full text is returned for callers to reuse. Exceptions from
        /// the DFC calls propagate, but the list is still released.
        /// </summary>
        private static string logOperationErrors(IDfOperation oper)
        {
            StringBuilder buf = new StringBuilder();
            IDfList errList = null;
            try
            {
                log.Warn("BEGIN OPERATION ERRORS");
                errList = oper.getErrors();
                for (int i = 0; i < errList.getCount(); i++)
                {
                    IDfOperationError err = (IDfOperationError)errList.get(i);
                    String msg = err.getMessage();
                    buf.Append(err.getErrorCode()).Append("=").Append(msg).Append('\n');
                    if (err.getException() != null)
                    {
                        buf.Append(err.getException().getStackTrace());
                        buf.Append(err.getException().getProperties());
                    }
                    log.Warn(buf);
                }
                log.Warn("END OPERATION ERRORS");
                return buf.ToString();
            }
            finally
            {
                if (errList != null)
                {
                    Marshal.ReleaseComObject(errList);
                }
            }
        }
    }
}
