/*
 * One operation failure, made up of a numeric code, a message and an IDfException that carries a
 * stack trace and properties.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("BDA7DC99-4EAB-11D2-B49F-00609798BDB8"), TypeIdentifier, ComImport]
    public interface IDfOperationError
    {
        [DispId(3)]
        int getErrorCode();
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getMessage();
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(5)]
        IDfException getException();
    }
}
