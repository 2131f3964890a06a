/*
 * Repository object identifier: getId and toString return its string form, and isNull and
 * isObjectId let a caller test it before handing it to IDfSession.getObject.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EFAC2D7A-175B-11D2-9927-006097C27C31"), TypeIdentifier]
    public interface IDfId
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(2)]
        string getId();
        [DispId(5)]
        bool isNull();
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string toString();
        [DispId(8)]
        bool isObjectId();
    }
}
