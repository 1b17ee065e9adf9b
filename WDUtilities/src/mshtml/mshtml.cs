/*
 * Declares embedded local MSHTML markup-container interfaces that are called through IUnknown
 * vtables, so the method order must match the native layout. A caller registers its own
 * IHTMLChangeSink object through RegisterForDirtyRange and keeps the returned cookie. It passes
 * that cookie to UnRegisterForDirtyRange to stop the registration.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("3050F648-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMarkupContainer2 : IMarkupContainer
    {
        /// <summary>
        /// OwningDoc is redeclared with new because a derived IUnknown interface must list its
        /// base's methods first to keep the later vtable slots in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void OwningDoc([MarshalAs(UnmanagedType.Interface)] out object ppDoc);
        // CreateChangeLog comes before RegisterForDirtyRange.
        void _VtblGap1_1();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterForDirtyRange([In, MarshalAs(UnmanagedType.Interface)] IHTMLChangeSink pChangeSink, out uint pdwCookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnRegisterForDirtyRange([In] uint dwCookie);
    }

    [ComImport, Guid("3050F5F9-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMarkupContainer
    {
        /// <summary>
        /// The one slot of the base interface; the document comes back as IHTMLDocument2.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OwningDoc([MarshalAs(UnmanagedType.Interface)] out object ppDoc);
    }

    [ComImport, Guid("3050F64A-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IHTMLChangeSink
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Notify();
    }
}
