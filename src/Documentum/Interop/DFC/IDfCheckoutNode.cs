/*
 * Checkout node view that exposes only the local file path, sharing DispId 60 with
 * IDfExportNode.getFilePath.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("BDA7DC93-4EAB-11D2-B49F-00609798BDB8"), TypeIdentifier]
    public interface IDfCheckoutNode : IDfOperationNode
    {
        [DispId(60)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getFilePath();
    }
}
