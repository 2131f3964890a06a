/*
 * Credentials holder obtained from IDfClientX.getLoginInfo, which accepts a user, password and
 * domain through setters and exposes no getters.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EFAC2D7C-175B-11D2-9927-006097C27C31"), ComImport, TypeIdentifier]
    public interface IDfLoginInfo
    {
        [DispId(4)]
        void setUser([In, MarshalAs(UnmanagedType.BStr)] string u);
        [DispId(5)]
        void setPassword([In, MarshalAs(UnmanagedType.BStr)] string p);
        [DispId(6)]
        void setDomain([In, MarshalAs(UnmanagedType.BStr)] string d);
    }
}
