/*
 * DQL query in which setDQL stores the statement and execute runs it on a session, returning an
 * IDfCollection that is read with next and closed with close.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("EFAC2D6E-175B-11D2-9927-006097C27C31")]
    public interface IDfQuery
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        IDfCollection execute([In, MarshalAs(UnmanagedType.Interface)] IDfSession session, [In] int queryType);
        [DispId(2)]
        void setDQL([In, MarshalAs(UnmanagedType.BStr)] string dqlStatement);
    }
}
