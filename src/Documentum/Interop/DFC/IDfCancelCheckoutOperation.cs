/*
 * Declares COM interop interfaces for a DFC cancel-checkout operation and its node. TypeIdentifier
 * marks them as equivalent to the matching interop types. Every method is a runtime-implemented
 * stub called through its DispId, and new re-declares base members.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Documentum.Interop.DFC
{
    [ComImport]
    [Guid("BDA7DC9B-4EAB-11D2-B49F-00609798BDB8")]
    [TypeIdentifier]
    public interface IDfCancelCheckoutNode : IDfOperationNode
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new IDfId getId();
    }

    [ComImport]
    [Guid("BDA7DC9F-4EAB-11D2-B49F-00609798BDB8")]
    [TypeIdentifier]
    public interface IDfCancelCheckoutOperation : IDfOperation
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new IDfOperationNode add([In] [MarshalAs(UnmanagedType.IDispatch)] object newObject);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        new bool execute();

        /// <summary>
        /// CxTransferHelper.cancelCheckout calls this with true before it adds the object to the
        /// operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(0x48)]
        void setKeepLocalFile([In] bool keepFile);
    }
}
