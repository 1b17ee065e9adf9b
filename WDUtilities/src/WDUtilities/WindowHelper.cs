/*
 * Wraps Win32, WSH and shell calls that WPF does not expose. These change window styles through
 * GetWindowLong and SetWindowLong on a window's handle, create and read shortcuts, and open files,
 * URLs and help pages. They also read the default browser from the registry, show exceptions in a
 * message box, and start Explorer with WOW64 file-system redirection briefly turned off. The
 * static constructor sets LocaleKey, points ShowException at OnShowException and loads the locale
 * that the error lookup reads from. The style methods need a window whose handle already exists.
 */
using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Path = System.IO.Path;
using WDLocale;
using Microsoft.Win32;



namespace WDUtilities
{
    public static class WindowHelper
    {
        /// <summary>
        /// ShowException is a public field, so callers can replace this default handler after the
        /// constructor runs.
        /// </summary>
        static WindowHelper()
        {
            LocaleKey = "WDUtilities";
            ShowException = OnShowException;
            LocaleMgr.LoadLocale(LocaleKey, "DALMEVIA Utilities", "WDUtilities.tmx");
        }



        #region DllImports

        /// <summary>
        /// Stores the previous redirection state in ptr; that same value must later go to
        /// Wow64RevertWow64FsRedirection.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern Boolean Wow64DisableWow64FsRedirection( ref IntPtr ptr );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern Boolean Wow64RevertWow64FsRedirection( IntPtr ptr );

        [DllImport( "shell32.dll" )]
        public static extern IntPtr ShellExecute( IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd );

        /// <summary>
        /// CharSet.Auto binds to the Unicode entry point on NT-based Windows, which matches the
        /// LPWStr string fields of SHELLEXECUTEINFO.
        /// </summary>
        [DllImport( "shell32.dll", CharSet = CharSet.Auto )]
        public static extern bool ShellExecuteEx( ref SHELLEXECUTEINFO lpExecInfo );

        

        [DllImport( "user32.dll" )]
        private static extern int GetWindowLong( IntPtr hwnd, int index );

        /// <summary>
        /// Takes an int, so calls that pass an int pick this overload, while calls that pass an
        /// IntPtr pick the public SetWindowLong below.
        /// </summary>
        [DllImport( "user32.dll" )]
        private static extern int SetWindowLong( IntPtr hwnd, int index, int newStyle );

        [DllImport( "user32.dll" )]
        private static extern bool SetWindowPos( IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, UInt32 flags );

        [DllImport( "user32.dll" )]
        private static extern IntPtr SendMessage( IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam );


        
        #endregion

        #region Constants

        /// <summary>
        /// Set in the static constructor and passed to every LookupString call in this class.
        /// </summary>
        private static string LocaleKey;

        /// <summary>
        /// Negative indexes select the window's style or extended style in the Get/SetWindowLong
        /// calls.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        private const UInt32 WM_SETICON = 0x0080;
        /// <summary>
        /// Windows draws the ? caption button only on windows without minimize and maximize boxes,
        /// which HideMinimizeAndMaximizeButtons clears.
        /// </summary>
        private const Int32 WS_EX_CONTEXTHELP = 0x00000400;

        /// <summary>
        /// A click on the ? caption button arrives as WM_SYSCOMMAND carrying SC_CONTEXTHELP.
        /// </summary>
        public const int SC_CONTEXTHELP = 0xF180;
        public const int WM_SYSCOMMAND = 0x112;
        
        /// <summary>
        /// Clearing WS_SYSMENU removes the system menu together with the caption icon and the
        /// caption buttons.
        /// </summary>
        private const int WS_SYSMENU = 0x00080000;
        private const int WS_CAPTION = 0x00C00000;
        #endregion


        #region Structs and Enums

        /// <summary>
        /// Values for the nShowCmd argument; names that share a number are aliases.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11,
        }

        /// <summary>
        /// Passed by reference to native code, so the field order and types must match the native
        /// layout. A C# struct is laid out sequentially by default. cbSize must be set to its
        /// marshalled size.
        /// </summary>
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs( UnmanagedType.LPWStr )]
            public string lpVerb;
            [MarshalAs( UnmanagedType.LPWStr )]
            public string lpFile;
            [MarshalAs( UnmanagedType.LPWStr )]
            public string lpParameters;
            [MarshalAs( UnmanagedType.LPWStr )]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs( UnmanagedType.LPWStr )]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        #endregion
        #region Structs and Enums

        public delegate void DelegateShowException(Exception ex);

        #endregion

        /// <summary>
        /// SetWindowLongPtr is exported only by 64-bit user32; a 32-bit process has to call
        /// SetWindowLong instead, so both entry points are declared.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern IntPtr SetWindowLongPtr32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLongPtr32(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Chooses the entry point by pointer size at run time and returns the previous value of
        /// the slot.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8) // 64bit
            {
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }
            else // 32bit
            {
                return SetWindowLongPtr32(hWnd, nIndex, dwNewLong);
            }
        }

        /// <summary>
        /// hWnd is ignored; the call forwards to the two-argument overload.
        /// </summary>
        public static void CreateShortcut( string target, string lnk, IntPtr hWnd )
        {
            CreateShortcut( target, lnk );
        }

        /// <summary>
        /// WshShell.CreateShortcut builds or opens the shortcut in memory and only Save writes the
        /// file. WSH requires lnk to end in .lnk or .url.
        /// </summary>
        public static void CreateShortcut( string target, string lnk )
        {
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut( lnk );
            shortcut.TargetPath = target;
            shortcut.Save();
        }

        /// <summary>
        /// Any exception, such as a path WSH refuses, leaves the input string itself as the result.
        /// </summary>
        public static string GetTargetPath(string shortcut)
        {
            string result = shortcut;

            try
            {
                WshShell shell = new WshShell();
                IWshShortcut item = (IWshShortcut)shell.CreateShortcut( shortcut );
                result = item.TargetPath;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Read-modify-write of the extended style keeps every other bit. SetWindowPos with
        /// SWP_FRAMECHANGED, and with no move, size or z-order change, makes Windows recompute and
        /// redraw the caption so the ? button appears at once.
        /// </summary>
        public static void AddContextHelp( Window window )
        {
            IntPtr hwnd = new WindowInteropHelper( window ).Handle;
            int initialStyle = GetWindowLong( hwnd, GWL_EXSTYLE );
            SetWindowLong( hwnd, GWL_EXSTYLE, initialStyle | WS_EX_CONTEXTHELP );

            SetWindowPos( hwnd, IntPtr.Zero, 0, 0, 0, 0, (SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED ) );
        }

        public static void RemoveContextHelp( Window window )
        {
            IntPtr hwnd = new WindowInteropHelper( window ).Handle;
            int initialStyle = GetWindowLong( hwnd, GWL_EXSTYLE );
            // Clears only the context-help bit, then forces the same frame refresh as
            // AddContextHelp.
            SetWindowLong( hwnd, GWL_EXSTYLE, initialStyle & ~WS_EX_CONTEXTHELP );

            SetWindowPos( hwnd, IntPtr.Zero, 0, 0, 0, 0, (SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED ) );
        }

        public static void ShowHelp()
        {
            ShowHelp( string.Empty );
        }

        public static void ShowHelp( string tag )
        {
            var path = string.Format( "{0}\\{1}", LocaleMgr.Instance.LocaleDir, "WD2goLiveFileLearningCenter.html" );
            if (string.IsNullOrEmpty( tag ))
            {
                ShowURI( path );
            }
            else
            {
                LaunchBrowser( path, tag );
            }
        }

        public static void ShowURI(string uri)
        {
            ShowURI( uri, string.Empty );
        }

        /// <summary>
        /// parameters are used only when uri is an existing file. Any other string goes to
        /// Process.Start unchanged, and every failure is swallowed.
        /// </summary>
        public static void ShowURI( string uri, string parameters )
        {
            try
            {
                if (System.IO.File.Exists( uri ))
                {
                    ShellExecute( IntPtr.Zero, "Open", uri, parameters, string.Empty, ShowCommands.SW_SHOW );
                }
                else
                {
                    Process.Start( uri );
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the text between the first pair of quotes in the http open command, e.g.
        /// "C:\b\browser.exe" -- "%1" yields C:\b\browser.exe. A missing key or an unquoted command
        /// yields the empty string.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            string browser = string.Empty;
            string subkey = "HTTP\\shell\\open\\command";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey( subkey, false ))
            {
                // A null value name reads the key's default value. A null key or non-string value
                // becomes an empty string, which Split turns into a single element.
                string[] command = ((key != null ? key.GetValue( null, null ) as string : null) ?? string.Empty).Split( '"' );
                if (command.Length > 1)
                {
                    browser = command[1];
                }
            }
            return browser;
        }

        public static void LaunchBrowser( string url, string tag )
        {
            string defaultBrowser = GetDefaultBrowser();
            if (!string.IsNullOrEmpty( defaultBrowser ))
            {
                url += tag;

                //hash fix
                url = url.Replace( "\\", "/" );
                if (!url.ToLower().StartsWith( "http" ))
                {
                    url = "file:///" + url;
                }

                url = url.Replace( "\"", "%22" );
                url = String.Format( "\"{0}\"", url );

                try
                {
                    Process browser = new Process();
                    browser.StartInfo.FileName = defaultBrowser;
                    browser.StartInfo.Arguments = url;
                    browser.Start();
                }
                catch { };
            }
        }

        /// <summary>
        /// Passing an IntPtr selects the public SetWindowLong, which picks the 32- or 64-bit entry
        /// point.
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons( Window window )
        {
            IntPtr hwnd = new WindowInteropHelper( window ).Handle;
            int currentStyle = GetWindowLong( hwnd, GWL_STYLE);

            // clear the minimize box (0x00020000) and maximize box (0x00010000) styles
            SetWindowLong( hwnd, GWL_STYLE, new IntPtr( (currentStyle & ~(0x00020000)) & ~(0x00010000)) );
        }

        public static void RemoveSystemMenu( Window window )
        {
            IntPtr hwnd = new WindowInteropHelper( window ).Handle;

            Int32 currentStyle = GetWindowLong( hwnd, GWL_STYLE );

            currentStyle &= ~(WS_SYSMENU);

            SetWindowLong( hwnd, GWL_STYLE, new IntPtr( currentStyle ) );
        }

        /// <summary>
        /// Clears WS_SYSMENU, the same bit RemoveSystemMenu clears.
        /// </summary>
        public static void RemoveIcon( Window window )
        {
            var hWnd = new WindowInteropHelper( window ).Handle;

            //WS_SYSMENU to remove min/max window buttons 
            SetWindowLong( hWnd, GWL_STYLE, new IntPtr( GetWindowLong( hWnd, GWL_STYLE ) & ~(WS_SYSMENU)) );
        }


        
        /// <summary>
        /// Joins the messages from the outermost exception inward, one per line. For example, an
        /// outer "A" wrapping "B" gives "A", a newline, then "B".
        /// </summary>
        public static string BuildExceptionString(Exception ex)
        {
            StringBuilder sb = new StringBuilder(ex.Message);
            ex = ex.InnerException;
            while (ex != null)
            {
                sb.AppendLine();
                sb.Append(ex.Message);
                ex = ex.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Touches Application.Current.MainWindow, so it must run on the UI thread; it restores the
        /// cursor and re-enables the window content before showing the box.
        /// </summary>
        private static void OnShowException(Exception ex)
        {
            System.Windows.Application.Current.MainWindow.Cursor = null;
            ((UIElement)System.Windows.Application.Current.MainWindow.Content).IsEnabled = true;
            Exception e = null;
            // Exact type comparison: subclasses of UnauthorizedAccessException keep their own
            // message. The replacement exception has no inner exceptions, so only the localized
            // text is shown.
            if (typeof( UnauthorizedAccessException ) == ex.GetType()) //access denied
            {
                e = new Exception( LocaleMgr.Instance.LookupString( "ERROR_0x8200000D", LocaleKey ) );
            }

            if (e == null)
            {
                e = ex;
            }

            MessageBox.Show( System.Windows.Application.Current.MainWindow, BuildExceptionString( e ), System.Windows.Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand );
        }

        /// <summary>
        /// Initialized to OnShowException by the static constructor.
        /// </summary>
        public static DelegateShowException ShowException;

        /// <summary>
        /// args becomes Explorer's command line. If the Sysnative start throws, plain "explorer" is
        /// tried. An exception from that second start still passes through the finally block, so
        /// redirection is restored first.
        /// </summary>
        public static void OpenFolder(string args)
        {
            IntPtr procInfo = new IntPtr();
            var isWOW64 = false;

            try
            {
                //We are a 64 bit operating system, disable file system redirection
                if (Environment.Is64BitOperatingSystem)
                {
                    // isWOW64 records whether disabling succeeded, so the finally block reverts
                    // only a change that actually took place.
                    isWOW64 = Wow64DisableWow64FsRedirection( ref procInfo ); //disable     
                }

                //Get Windows Path
                var windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);


                // Sysnative is the WOW64 alias through which a 32-bit process reaches the 64-bit
                // System32 directory.
                var sysnative64 = Path.Combine( windir, "Sysnative" );


                //Looking for 64 bit location of Explorer
                try
                {
                    //http://msdn.microsoft.com/en-us/library/aa384187(v=vs.85).aspx  Points 1 and 4


                    //First method - explorer from the Sysnative folder
                    Process.Start(new ProcessStartInfo(Path.Combine(sysnative64, "explorer"), args) { CreateNoWindow = true, UseShellExecute = false });

                }
                catch
                {
                    //Second method - Just use default explorer 
                    Process.Start(new ProcessStartInfo("explorer", args) { CreateNoWindow = true, UseShellExecute = false });
                }
            }
            finally
            {
                if (Environment.Is64BitOperatingSystem & isWOW64)
                {
                    Wow64RevertWow64FsRedirection( procInfo ); //revert                    
                }
            }
        }

        /// <summary>
        /// Opens a file with its associated program, shown with SW_SHOW. Returns false if the shell
        /// call fails.
        /// </summary>
        public static bool Launch(string fileName)
        {
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            // ShellExecuteEx checks cbSize against the marshalled size of the structure.
            info.cbSize = Marshal.SizeOf( info );
            info.lpVerb = "open";
            info.lpFile = fileName;
            info.nShow = (int)ShowCommands.SW_SHOW;

            // Fields left unset stay zero or null, so fMask is 0 and no process handle is
            // requested.
            return ShellExecuteEx( ref info );
        }
    }
}
