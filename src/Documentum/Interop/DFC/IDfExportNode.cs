/*
 * Export node view that gives the path of the written file and its format name, once the
 * IDfOperationNode from IDfExportOperation.add has been cast to it.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("BDA7DCA0-4EAB-11D2-B49F-00609798BDB8")]
    public interface IDfExportNode : IDfOperationNode
    {
        [DispId(60)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getFilePath();
        [DispId(0x3e)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getFormat();
    }
}
