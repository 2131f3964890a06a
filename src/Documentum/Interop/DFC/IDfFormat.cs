/*
 * Repository format record, itself a persistent object, that gives the file extension and MIME
 * type tied to a format; IDfSession.getFormat returns it by name.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EFAC2D6B-175B-11D2-9927-006097C27C31"), TypeIdentifier]
    public interface IDfFormat : IDfPersistentObject
    {
        [DispId(0x115)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getDOSExtension();
        [DispId(0x119)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getMIMEType();
    }
}
