/*
 * Connection to one repository that identifies itself and its login user, loads existing objects
 * by IDfId, creates new ones by type name, and looks up formats, users and version-tree labels.
 * Queries and operations run against a session, so it is the point that ties the other interfaces
 * together.
 */
namespace Documentum.Interop.DFC
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("EFAC2D70-175B-11D2-9927-006097C27C31")]
    public interface IDfSession
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(4)]
        string getSessionId();
        [DispId(0x12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfPersistentObject getObject([In, MarshalAs(UnmanagedType.Interface)] IDfId objectId);
        /// <summary>
        /// Returns a new object of the named type that is not yet stored; its attributes must be
        /// set and IDfPersistentObject.save called before it exists in the repository.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x19)]
        IDfPersistentObject newObject([In, MarshalAs(UnmanagedType.BStr)] string typeName);
        [DispId(0x1c)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getDocbaseName();
        [DispId(0x25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfFormat getFormat([In, MarshalAs(UnmanagedType.BStr)] string formatName);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x29)]
        IDfUser getUser([In, MarshalAs(UnmanagedType.BStr)] string userName);
        /// <summary>
        /// Finds a user by operating-system name and domain, unlike getUser, which looks a user up
        /// by repository user name.
        /// </summary>
        [DispId(0x2a)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfUser getUserByOSName([In, MarshalAs(UnmanagedType.BStr)] string userOSName, [In, MarshalAs(UnmanagedType.BStr)] string userOSDomain);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x30)]
        string getLoginUserName();
        [DispId(0x4e)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDfVersionTreeLabels getVersionTreeLabels([In, MarshalAs(UnmanagedType.Interface)] IDfId chronicleId);
        [DispId(0x58)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getLoginTicketForUser([In, MarshalAs(UnmanagedType.BStr)] string userName);
    }
}
