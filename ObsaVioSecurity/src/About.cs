/*
 * Builds the About window in code. The program name is looked up in the loaded string tables, and
 * the running assembly's version follows it. The window sizes to its text, cannot be resized and
 * centres on its owner.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WDLocale;

namespace WDUpdateUI
{
    /// <summary>
    /// The About window: the program's name and version.
    /// </summary>
    public class About : Window
    {
        public About()
        {
            // A null locale key searches every loaded table; a missing key comes back unchanged.
            string name = LocaleMgr.Instance.LookupString("APPLICATION_TITLE", null);
            Title = "About " + name;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Margin = new Thickness(24),
                Text = name + Environment.NewLine + "Version " + Assembly.GetExecutingAssembly().GetName().Version
            };
        }
    }
}
