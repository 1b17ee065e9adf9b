using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;

namespace WDUtilities.Converters
{
    /// <summary>
    /// Converter that is used to get the icon of file path,
    /// </summary>
    public class PathToImageConverter : IValueConverter, IMultiValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(new object[] { value }, targetType, parameter, culture);
        }
        #endregion

        #region IMultiValueConverter Members
        /// <summary>
        /// Shared path for both converter interfaces. values[0] is the path; values[1], values[2]
        /// and values[3] are optional and only read when the array is long enough.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }

            ImageSource iconimg = null;
            string strpath = values[0] as string;

            // The first (optional) parameter is the lookup flag; when it is false
            // the fallback icon image is used instead of looking up the icon
            bool brecurse = true;
            if(values.Length > 1)
            {
                // Direct cast, so a non-bool second value throws InvalidCastException rather than
                // being ignored.
                brecurse = (bool)values[1];
            }

            // The second (optional) parameter is the fallback icon image.
            ImageSource defaultImg = null;
            if (values.Length > 2)
            {
                defaultImg = values[2] as ImageSource;
            }

            // The fallback is only used when the lookup is turned off. If the lookup is on, a
            // failed lookup returns null, not the fallback.
            if (!brecurse && defaultImg != null)
            {
                iconimg = defaultImg;
            }

            // The third optional parameter indicates whether to create temp folder and use it
            // as the directory or not
            bool bcreatetempdir = false;
            if (values.Length > 3)
            {
                bcreatetempdir = (bool)values[3];
            }

            string strtemppath = string.Empty;

            // When the path is not an existing folder, it is replaced by a newly created empty
            // temp folder, so the icon returned is a folder icon.
            if (bcreatetempdir && !Directory.Exists(strpath))
            {
                // Create a temporary folder on that path and use it as the directory
                string strtmpfolder = Path.GetTempPath();
                strtemppath = Path.Combine(strtmpfolder, Guid.NewGuid().ToString());
                Directory.CreateDirectory(strtemppath);

                strpath = strtemppath;
            }

            // Get the icon out from the full path
            if (iconimg == null && !String.IsNullOrEmpty(strpath))
            {
                string strtempfile = string.Empty;

                try
                {
                    // If the given file or folder doesn't exist, we look at the temporary path instead as a fallback.
                    if (!File.Exists(strpath) && !Directory.Exists(strpath))
                    {
                        // Create an empty file with the same name in the temp folder and use that path instead
                        strpath = Path.Combine(Path.GetTempPath(), Path.GetFileName(strpath));
                        // An existing file with this name is used as it is and left in place; only
                        // a file created here is deleted by the finally block.
                        if (!File.Exists(strpath))
                        {
                            strtempfile = strpath;
                            File.Create(strtempfile).Close();
                        }
                    }

                    WinApi.SHFILEINFO shinfo = new WinApi.SHFILEINFO();
                    // A zero return means no icon was found, and iconimg stays null.
                    if (IntPtr.Zero != WinApi.SHGetFileInfo(strpath,
                                    0,
                                    ref shinfo,
                                    (uint)Marshal.SizeOf(shinfo),
                                    WinApi.SHGFI_ICON))
                    {
                        using (Icon icon = System.Drawing.Icon.FromHandle(shinfo.hIcon))
                        {
                            iconimg = ConvertIconToImageSource(icon);
                        }
                        // SHGFI_ICON hands the caller an icon handle that it must free.
                        // Icon.FromHandle does not own the handle, so disposing the Icon does not
                        // release it.
                        WinApi.DestroyIcon(shinfo.hIcon);
                    }
                }
                finally
                {
                    try
                    {
                        // Directory.Delete without recursion only removes an empty folder. Cleanup
                        // failures are swallowed so they never replace the result or an exception
                        // from the lookup.
                        if (Directory.Exists(strtemppath))
                        {
                            Directory.Delete(strtemppath);
                        }

                        if (File.Exists(strtempfile))
                        {
                            File.Delete(strtempfile);
                        }
                    }
                    catch { }
                }
            }
            return iconimg;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Converts from icon to its equivalent image
        /// </summary>
        private ImageSource ConvertIconToImageSource(Icon icon)
        {
            // The WPF bitmap is built from the handle, so it must be created before DestroyIcon
            // runs.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                new Int32Rect(0, 0, icon.Width, icon.Height),
                BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
