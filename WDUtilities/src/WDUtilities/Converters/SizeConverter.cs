/*
 * Formats byte counts as localized size strings. The static constructor loads the locale and reads
 * the five unit labels once, before any method of the class runs, so every formatter below uses
 * them. BytesToString truncates with integer division in 1024 steps up to gigabytes. The
 * TotalString overloads format a fractional value with a caller's format string and pick units up
 * to terabytes.
 */
using WDLocale;

namespace WDUtilities.Converters
{
    public class SizeConverter
    {
        /// <summary>
        /// These are the thresholds for BytesToString, held as longs so its divisions stay integer.
        /// </summary>
        private static long Kb = 1024;
        private static long Mb = 1024 * 1024;
        private static long Gb = 1024 * 1024 * 1024;

        protected static string BYTES;
        protected static string KB;
        protected static string MB;
        protected static string GB;
        protected static string TB;

        static SizeConverter()
        {
            Locale.LoadLocale();
            BYTES = LocaleMgr.Instance.LookupString("GENERIC_UNIT_BYTES", "WDUtilities");
            KB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_KB", "WDUtilities");
            MB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_MB", "WDUtilities");
            GB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_GB", "WDUtilities");
            TB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_TB", "WDUtilities");
        }

        public static string BytesToString(long bytes)
        {
            // Integer division drops the remainder: 1536 gives "1 KB" and 5,000,000,000 gives "4
            // GB". There is no terabyte step, and zero or negative counts fall through to bytes.
            if (bytes >= Gb)
            {
                return string.Format("{0} {1}", (bytes / Gb), GB);
            }
            if (bytes >= Mb)
            {
                return string.Format("{0} {1}", (bytes / Mb), MB);
            }
            if (bytes >= Kb)
            {
                return string.Format("{0} {1}", (bytes / Kb), KB);
            }
            return string.Format("{0} {1}", bytes, BYTES);
        }

        // Binary unit sizes in bytes.
        internal const double tebiBytes = 1099511627776.00;
        internal const double gibiBytes = 1073741824.00;
        internal const double mebiBytes = 1048576;
        internal const double kibiBytes = 1024;

        /// <summary>
        /// Values below mebiBytes are shown in kilobytes even when under 1024: 256 bytes with "#0"
        /// gives 0.25, formatted as "0 KB". With bAddUnits false the number keeps a trailing space.
        /// </summary>
        internal static string TotalString(double TotalBytes, string format, bool bAddUnits)
        {
            string TotalString = string.Format("0 {0}", bAddUnits ? KB : string.Empty );

            if (TotalBytes >= tebiBytes)
            {
                double temp = (TotalBytes / tebiBytes);
                TotalString = string.Format("{0} {1}", temp.ToString(format), bAddUnits ? TB : string.Empty );
            }
            else if (TotalBytes >= gibiBytes)
            {
                double temp = (TotalBytes / gibiBytes);
                TotalString = string.Format("{0} {1}", temp.ToString(format), bAddUnits ? GB : string.Empty );
            }
            else if (TotalBytes >= mebiBytes)
            {
                double temp = (TotalBytes / mebiBytes);
                TotalString = string.Format("{0} {1}", temp.ToString(format), bAddUnits ? MB : string.Empty );
            }
            else
            {
                double temp = (TotalBytes / kibiBytes);
                TotalString = string.Format("{0} {1}", temp.ToString(format), bAddUnits ? KB : string.Empty );
            }

            return TotalString;
        }

        internal static string TotalString(double TotalBytes, string format)
        {
            return TotalString(TotalBytes, format, true);
        }

        internal static string TotalString(double TotalBytes)
        {
            // This defaults to whole numbers with units, so 3,435,973,837 bytes, about 3.2
            // gibibytes, gives "3 GB".
            return TotalString(TotalBytes, "#0");
        }

        /// <summary>
        /// This uses the same thresholds as TotalString but returns an empty string below
        /// kibiBytes, where TotalString still shows KB.
        /// </summary>
        internal static string UnitsString(double TotalBytes)
        {
            string UnitsString = "";

            if (TotalBytes >= tebiBytes)
            {
                UnitsString = TB;
            }
            else if (TotalBytes >= gibiBytes)
            {
                UnitsString = GB;
            }
            else if (TotalBytes >= mebiBytes)
            {
                UnitsString = MB;
            }
            else if (TotalBytes >= kibiBytes)
            {
                UnitsString = KB;
            }

            return UnitsString;
        }
    }
}
