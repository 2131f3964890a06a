/*
 * Base of the check-in, checkout and export operation interfaces, supplying getErrors as an
 * IDfList.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier, Guid("BDA7DC94-4EAB-11D2-B49F-00609798BDB8"), ComImport]
    public interface IDfOperation
    {
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfList getErrors();
    }
}
