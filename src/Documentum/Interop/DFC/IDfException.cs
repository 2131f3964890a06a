/*
 * Detail of a failure, as returned by IDfOperationError.getException: a stack trace as text, plus
 * a property set.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EFAC2D81-175B-11D2-9927-006097C27C31"), TypeIdentifier, ComImport]
    public interface IDfException
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(7)]
        string getStackTrace();
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfProperties getProperties();
    }
}
