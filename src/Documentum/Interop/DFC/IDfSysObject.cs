/*
 * Declares embedded COM interop views of repository objects. These are a system object with
 * naming, content, versioning, permission, note and queueing calls, plus type and user objects and
 * two version-label collections. None of the interfaces holds state. Each call is forwarded by the
 * runtime to the COM object behind the reference, and returned interfaces such as IDfId, IDfFormat
 * and IDfVersionLabels are further COM references the caller navigates. IDfSysObject, IDfType and
 * IDfUser inherit IDfPersistentObject, so a reference to any of them also exposes the base
 * members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    /// <summary>
    /// ComImport with TypeIdentifier marks an embedded interop type, which the runtime treats as
    /// equivalent to any type carrying the same Guid. The Guid must match the COM interface
    /// exactly, or casting the COM object to this interface fails.
    /// </summary>
    [ComImport()]
    [Guid("EFAC2D71-175B-11D2-9927-006097C27C31")]
    [TypeIdentifier()]
    public interface IDfSysObject : Documentum.Interop.DFC.IDfPersistentObject
    {
        /// <summary>
        /// InternalCall leaves no managed body, and the runtime dispatches the call to the COM
        /// object. With no InterfaceType attribute the interface is dual, so early-bound calls use
        /// vtable slots in declaration order and DispId serves late binding. Reordering or
        /// inserting members would shift those slots.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(122)]
        void destroy();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(127)]
        void save();

        /// <summary>
        /// Both arguments and the result cross as COM BSTRs, and cmd and args are passed through as
        /// opaque strings whose format only the COM side defines.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(128)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string apiGet([MarshalAs(UnmanagedType.BStr), In] string cmd, [MarshalAs(UnmanagedType.BStr), In] string args);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(201)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getObjectName();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(202)]
        void setObjectName([MarshalAs(UnmanagedType.BStr), In] string objectName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(203)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getTypeName();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(204)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getTitle();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(244)]
        void setContentType([MarshalAs(UnmanagedType.BStr), In] string contentType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(263)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfId getChronicleId();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(265)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getLockOwner();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(269)]
        void setLogEntry([MarshalAs(UnmanagedType.BStr), In] string logEntry);

        /// <summary>
        /// The index is meant to be walked together with getVersionLabelCount; the same pair exists
        /// on IDfVersionLabels.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(270)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getVersionLabel([In] int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(272)]
        int getVersionLabelCount();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(297)]
        int getPermit();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(315)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfFormat getFormat();

        /// <summary>
        /// getResource, like the other bool parameters here, marshals by default as a COM
        /// VARIANT_BOOL, and the returned path comes back as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(333)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getFileEx([MarshalAs(UnmanagedType.BStr), In] string fileName, [MarshalAs(UnmanagedType.BStr), In] string formatName, [In] int pageNumber, [In] bool getResource);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(351)]
        void appendFile([MarshalAs(UnmanagedType.BStr), In] string fileName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(359)]
        void addNote([MarshalAs(UnmanagedType.Interface), In] Documentum.Interop.DFC.IDfId targetId, [In] bool keepPermanent);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(403)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfId queue([MarshalAs(UnmanagedType.BStr), In] string queueOwner, [MarshalAs(UnmanagedType.BStr), In] string @event, [In] int priority, [In] bool sendMail, [MarshalAs(UnmanagedType.Interface), In] Documentum.Interop.DFC.IDfTime dueDate, [MarshalAs(UnmanagedType.BStr), In] string message);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(408)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfVersionLabels getVersionLabels();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(415)]
        int getPermitEx([MarshalAs(UnmanagedType.BStr), In] string name);
    }

    /// <summary>
    /// The Guids of IDfSysObject, IDfType and IDfUser differ only in one digit, so each must stay
    /// exactly as the COM type defines it.
    /// </summary>
    [ComImport()]
    [Guid("EFAC2D72-175B-11D2-9927-006097C27C31")]
    [TypeIdentifier()]
    public interface IDfType : Documentum.Interop.DFC.IDfPersistentObject
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(201)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getName();
    }

    [ComImport()]
    [Guid("EFAC2D74-175B-11D2-9927-006097C27C31")]
    [TypeIdentifier()]
    public interface IDfUser : Documentum.Interop.DFC.IDfPersistentObject
    {
        /// <summary>
        /// The DispIds are fixed by the COM type, so 60 here and 201 below must not be renumbered
        /// to look sequential.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(60)]
        bool hasAttr([MarshalAs(UnmanagedType.BStr), In] string attrName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(201)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getUserName();
    }

    /// <summary>
    /// This interface does not derive from IDfPersistentObject. It is a plain label collection,
    /// returned by IDfSysObject.getVersionLabels and IDfVersionTreeLabels.getVersion.
    /// </summary>
    [ComImport()]
    [Guid("ECBED0B0-355D-11D2-994F-006097C27C31")]
    [TypeIdentifier()]
    public interface IDfVersionLabels
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        int getVersionLabelCount();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getVersionLabel([In] int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getImplicitVersionLabel();
    }

    [ComImport()]
    [Guid("ECBED0B1-355D-11D2-994F-006097C27C31")]
    [TypeIdentifier()]
    public interface IDfVersionTreeLabels
    {
        /// <summary>
        /// Each call returns a separate IDfVersionLabels reference for the entry picked by index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfVersionLabels getVersion([In] int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Documentum.Interop.DFC.IDfId getObjectIdFromVersionLabel([MarshalAs(UnmanagedType.BStr), In] string label);
    }
}
