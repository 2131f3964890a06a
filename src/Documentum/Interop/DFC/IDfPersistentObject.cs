/*
 * Stored repository object that reports its IDfId and type, takes attribute values through setId
 * and setString, and writes those changes when save is called.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EFAC2D6D-175B-11D2-9927-006097C27C31"), TypeIdentifier, ComImport]
    public interface IDfPersistentObject : IDfTypedObject
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        IDfId getObjectId();
        [DispId(0x29)]
        void setId([In, MarshalAs(UnmanagedType.BStr)] string attrName, [In, MarshalAs(UnmanagedType.Interface)] IDfId value);
        /// <summary>
        /// Setters change only the in-memory object; nothing reaches the repository until save is
        /// called.
        /// </summary>
        [DispId(0x2b)]
        void setString([In, MarshalAs(UnmanagedType.BStr)] string attrName, [In, MarshalAs(UnmanagedType.BStr)] string value);
        [DispId(0x7b)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfType getType();
        [DispId(0x7f)]
        void save();
    }
}
