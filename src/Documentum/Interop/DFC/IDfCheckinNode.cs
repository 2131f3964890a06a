/*
 * COM interface for a single check-in item, reached by casting the IDfOperationNode that
 * IDfCheckinOperation.add returns; its setters shape that item and getNewObjectId hands back an
 * IDfId.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier with this Guid lets this local copy count as the same type as any other copy
    /// that carries the same Guid.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("BDA7DCA4-4EAB-11D2-B49F-00609798BDB8")]
    public interface IDfCheckinNode : IDfOperationNode
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x3d)]
        IDfId getNewObjectId();
        [DispId(0x3f)]
        void setVersionLabels([In, MarshalAs(UnmanagedType.BStr)] string newVersionLabels);
        [DispId(0x41)]
        void setFilePath([In, MarshalAs(UnmanagedType.BStr)] string newFilePath);
        [DispId(0x44)]
        void setFormat([In, MarshalAs(UnmanagedType.BStr)] string formatName);
        [DispId(0x4a)]
        void setRetainLock([In] bool retainLock);
        [DispId(0x4c)]
        void setCheckinVersion([In] int checkinVersion);
    }
}
