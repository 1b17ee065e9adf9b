using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary {
    //
    // Summary:
    //     The WshShell coclass, created through COM by its class id.
    [ComImport]
    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass {
    }
}
