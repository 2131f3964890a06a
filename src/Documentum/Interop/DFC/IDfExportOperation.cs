/*
 * Export operation with the same shape as checkout: add, setDestinationDirectory and execute carry
 * the same DispIds (1, 0x48 and 7) as on IDfCheckoutOperation.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("BDA7DC96-4EAB-11D2-B49F-00609798BDB8"), TypeIdentifier]
    public interface IDfExportOperation : IDfOperation
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        IDfOperationNode add([In, MarshalAs(UnmanagedType.IDispatch)] object newObject);
        [DispId(7)]
        bool execute();
        [DispId(0x48)]
        void setDestinationDirectory([In, MarshalAs(UnmanagedType.BStr)] string dirPath);
    }
}
