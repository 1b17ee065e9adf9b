using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Shell32 {
    /// <summary>
    /// These are type-embedded local definitions of Shell32 interfaces. The Guid values and DispIds
    /// must match the registered type library, and as the interfaces are dual, calls go through
    /// the vtable: each _VtblGapN_M method stands for the M slots of members left out there.
    /// </summary>
    [ComImport]
    [DefaultMember("Title")]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface Folder {
        [DispId(0)]
        string Title
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Application, Parent and ParentFolder come before Items; ParseName, NewFolder and
        /// MoveHere before CopyHere.
        /// </summary>
        void _VtblGap1_3();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
        void _VtblGap2_3();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743816)]
        void CopyHere([MarshalAs(UnmanagedType.Struct), In] object vItem, [MarshalAs(UnmanagedType.Struct), In, Optional] object vOptions);
    }

    [ComImport]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface FolderItem {
        // Application and Parent come before Name; Path, GetLink, GetFolder and IsLink before IsFolder.
        void _VtblGap1_2();
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }

        void _VtblGap2_4();
        [DispId(1610743816)]
        bool IsFolder
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743816)]
            get;
        }
    }

    [ComImport]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface FolderItems : IEnumerable {
        /// <summary>
        /// Count is read without enumerating the items.
        /// </summary>
        [DispId(1610743808)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            get;
        }

        // Application, Parent and Item come before the enumerator.
        void _VtblGap1_3();

        /// <summary>
        /// DispId -4 is the standard COM enumerator id. The custom marshaler wraps the returned
        /// IEnumVARIANT so that foreach works over the items.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}
