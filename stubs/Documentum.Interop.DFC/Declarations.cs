// Stand-in for the DFC COM interop assembly: the declarations that the first commit's DFC files
// and the remoting layer use but do not hold. The Guids are the stand-in's own.
using System;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    /// <summary>
    /// The declarations mark their interfaces as embedded interop types, which a compiler does
    /// not take from a referenced assembly. In this assembly they are its own types: [TypeIdentifier]
    /// binds to this attribute, which means nothing, before the one in InteropServices.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
    }

    [ComImport, Guid("852B6B88-541A-4547-B92B-F8F55AF4A661")]
    public interface IDfTypedObject
    {
    }

    [ComImport, Guid("5E7D663A-C2C3-4518-827D-38D49745E552")]
    public interface IDfSessionManager
    {
        bool hasIdentity([In, MarshalAs(UnmanagedType.BStr)] string docbaseName);
        void clearIdentity([In, MarshalAs(UnmanagedType.BStr)] string docbaseName);
        void setIdentity([In, MarshalAs(UnmanagedType.BStr)] string docbaseName, [In, MarshalAs(UnmanagedType.Interface)] IDfLoginInfo loginInfo);
        void authenticate([In, MarshalAs(UnmanagedType.BStr)] string docbaseName);
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfSession getSession([In, MarshalAs(UnmanagedType.BStr)] string docbaseName);
        void release([In, MarshalAs(UnmanagedType.Interface)] IDfSession session);
    }

    [ComImport, Guid("C7386AFE-703E-4A3A-9B1E-8892728EFCFF")]
    public interface IDfOperationNode
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfId getId();
    }

    [ComImport, Guid("4959262D-88D9-4F41-BF76-81A7534FF840")]
    public interface IDfProperties
    {
    }

    [ComImport, Guid("AB4FC8DA-A5B6-4447-B714-A6DA1DD61A59")]
    public interface IDfTime
    {
    }

    public enum DF_QUERY_TYPE
    {
        DF_READ_QUERY = 0
    }

    public static class DfQueryConstants
    {
        public const int DF_READ_QUERY = 0;
    }
}
