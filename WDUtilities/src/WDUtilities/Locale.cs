using WDLocale;

namespace WDUtilities
{
    /// <summary>
    /// Loads the WDUtilities string table for the classes that look their strings up in it.
    /// </summary>
    public static class Locale
    {
        public static void LoadLocale()
        {
            LocaleMgr.LoadLocale("WDUtilities", "DALMEVIA Utilities", "WDUtilities.tmx");
        }
    }
}
