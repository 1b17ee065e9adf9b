using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary {
    //
    // Summary:
    //     The shell object of Windows Script Host; new WshShell() creates the WshShellClass
    //     coclass. Dispatched through IDispatch, so the DispId picks the member.
    [ComImport]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(WshShellClass))]
    public interface WshShell {
        //
        // Summary:
        //     Creates or opens the shortcut at PathLink; the result is an IWshShortcut
        [DispId(1002)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([MarshalAs(UnmanagedType.BStr), In] string PathLink);
    }
}
