/*
 * Entry points from a local client: the known repository names through getDocbaseMap, and new
 * session managers through newSessionManager.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EFAC2D63-175B-11D2-9927-006097C27C31"), TypeIdentifier]
    public interface IDfClient
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(8)]
        IDfDocbaseMap getDocbaseMap();
        [DispId(0x10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfSessionManager newSessionManager();
    }
}
