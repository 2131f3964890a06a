/*
 * Lists the repository names known to the client, where getDocbaseCount gives n and getDocbaseName
 * takes indexes 0 through n − 1.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EFAC2D67-175B-11D2-9927-006097C27C31"), TypeIdentifier, ComImport]
    public interface IDfDocbaseMap : IDfTypedObject
    {
        [DispId(0x79)]
        int getDocbaseCount();
        [DispId(0x7b)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getDocbaseName([In] int index);
    }
}
