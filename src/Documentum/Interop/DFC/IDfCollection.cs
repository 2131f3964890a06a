/*
 * Cursor over query results, in which next advances to a row and returns false when none remain,
 * the getters read attributes of the current row, and close releases the cursor.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EFAC2D65-175B-11D2-9927-006097C27C31"), TypeIdentifier, ComImport]
    public interface IDfCollection : IDfTypedObject
    {
        [DispId(13)]
        int getInt([In, MarshalAs(UnmanagedType.BStr)] string attrName);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(14)]
        string getString([In, MarshalAs(UnmanagedType.BStr)] string attrName);
        /// <summary>
        /// valueIndex is zero-based, so when getValueCount returns 3 the valid indexes are 0, 1 and
        /// 2.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x15)]
        string getRepeatingString([In, MarshalAs(UnmanagedType.BStr)] string attrName, [In] int valueIndex);
        [DispId(0x35)]
        int getValueCount([In, MarshalAs(UnmanagedType.BStr)] string attrName);
        [DispId(120)]
        bool next();
        [DispId(0x7a)]
        void close();
    }
}
