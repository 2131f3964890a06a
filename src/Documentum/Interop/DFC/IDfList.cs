/*
 * Indexed list whose elements arrive as plain IDispatch objects, so callers cast each element to
 * the interface they expect.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("EFAC2D7B-175B-11D2-9927-006097C27C31")]
    public interface IDfList
    {
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0x13)]
        object get([In] int index);
        [DispId(0x31)]
        int getCount();
    }
}
