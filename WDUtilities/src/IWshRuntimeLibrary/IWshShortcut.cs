using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace IWshRuntimeLibrary {
    //
    // Summary:
    //     Creates a shortcut.
    [ComImport]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    public interface IWshShortcut {
        //
        // Summary:
        //     Path of the shortcut
        [DispId(0)]
        string FullName
        {
            // The interface is dual, so accessors are called through their vtable slots; each
            // _VtblGapN_M method below stands for the M slots of members left out. The BStr
            // marshalling matches the COM string type.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        // Arguments get and set.
        void _VtblGap1_2();

        //
        // Summary:
        //     Description for the shortcut
        [DispId(1001)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }

        // Hotkey get and set.
        void _VtblGap2_2();

        //
        // Summary:
        //     ICON location
        [DispId(1003)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }

        // RelativePath set.
        void _VtblGap3_1();

        //
        // Summary:
        //     Target path for the shortcut
        [DispId(1005)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [param: MarshalAs(UnmanagedType.BStr), In]
            set;
        }

        // WindowStyle get and set, WorkingDirectory get and set, Load.
        void _VtblGap4_5();

        //
        // Summary:
        //     Save the shortcut
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
