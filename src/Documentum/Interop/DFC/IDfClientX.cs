/*
 * Root factory for the other interop types, yielding the local client, login info, queries, IDfId
 * values built from strings, and the four file operations (check-in, export, checkout and cancel
 * checkout). Callers start here, obtain a session manager from the client, and then build queries
 * or operations that run against sessions.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("EFAC2D64-175B-11D2-9927-006097C27C31")]
    public interface IDfClientX
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfClient getLocalClient();
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfLoginInfo getLoginInfo();
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfQuery getQuery();
        /// <summary>
        /// Builds an IDfId from its string form, which the caller can then check with IDfId.isNull
        /// or isObjectId.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfId getId([In, MarshalAs(UnmanagedType.BStr)] string id);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x25)]
        IDfCheckinOperation getCheckinOperation();
        [DispId(0x26)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfExportOperation getExportOperation();
        [DispId(0x27)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfCheckoutOperation getCheckoutOperation();
        [DispId(40)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfCancelCheckoutOperation getCancelCheckoutOperation();
    }
}
