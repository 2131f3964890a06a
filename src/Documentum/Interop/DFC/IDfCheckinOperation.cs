/*
 * Batch check-in in which each object passed to add becomes a node, typed loosely as
 * IDfOperationNode, and execute then runs the operation and reports success as a bool.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("BDA7DCA1-4EAB-11D2-B49F-00609798BDB8")]
    public interface IDfCheckinOperation : IDfOperation
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        IDfOperationNode add([In, MarshalAs(UnmanagedType.IDispatch)] object newObject);
        [DispId(7)]
        bool execute();
    }
}
