/*
 * Turns byte counts into localized size text and compares sizes against binary unit thresholds.
 * The static constructor loads the unit names once from the locale table, and both TotalString
 * overloads join a number and one of those names through the shared Format pattern. The Compare
 * methods return a signed byte difference, so the caller reads the sign.
 */
using System;
using WDLocale;

namespace WDUtilities.Converters
{
    public class BytesToString
    {
        /// <summary>
        /// Unit names filled by the static constructor; they stay null until it has run, and a
        /// caller may reassign them afterwards.
        /// </summary>
        public static string Bytes;
        public static string KB;
        public static string MB;
        public static string GB;
        public static string TB;
        
        /// <summary>
        /// Shared by both TotalString overloads: {0} is the formatted number and {1} the unit name.
        /// </summary>
        public static string Format = "{0} {1}";

        public enum SizeType
        {
            Bytes = 0,
            KB,
            MB,
            GB,
            TB
        }

        /// <summary>
        /// Powers of 1024 (2^40, 2^30, 2^20, 2^10), used both as Compare thresholds and as
        /// TotalString divisors.
        /// </summary>
        public const double TebiBytes = 1099511627776;
        public const double GibiBytes = 1073741824;
        public const double MebiBytes = 1048576;
        public const double KibiBytes = 1024;

        private static string LocaleKey;

        /// <summary>
        /// The locale must be loaded under LocaleKey before the five lookups, which read from that
        /// key.
        /// </summary>
        static BytesToString()
        {
            LocaleKey = "WDUtilities";
            LocaleMgr.LoadLocale(LocaleKey, "DALMEVIA Utilities", "WDUtilities.tmx");

            Bytes = LocaleMgr.Instance.LookupString("GENERIC_UNIT_BYTES", LocaleKey);
            KB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_KB", LocaleKey);
            MB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_MB", LocaleKey);
            GB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_GB", LocaleKey);
            TB = LocaleMgr.Instance.LookupString("GENERIC_UNIT_TB", LocaleKey);
        }

        /// <summary>
        /// Returns size minus units KiB, so a positive result means larger. For example,
        /// CompareKB(3000, 2) = 3000 - 2048 = 952. Convert.ToInt64 throws OverflowException when
        /// the difference falls outside the long range.
        /// </summary>
        public static long CompareKB(ulong size, ushort units = 1)
        {
            return Convert.ToInt64(Convert.ToDouble(size) - (KibiBytes * units));
        }

        public static long CompareMB(ulong size, ushort units = 1)
        {
            return Convert.ToInt64(Convert.ToDouble(size) - (MebiBytes * units));
        }

        public static long CompareGB(ulong size, ushort units = 1)
        {
            return Convert.ToInt64(Convert.ToDouble(size) - (GibiBytes * units));
        }

        public static long CompareTB(ulong size, ushort units = 1)
        {
            return Convert.ToInt64(Convert.ToDouble(size) - (TebiBytes * units));
        }

        /// <summary>
        /// Treats size as already counted in GB units. At 1000 or above it is divided by 1000,
        /// rounded with Math.Round's default to-even rule and labelled TB, so 1234 becomes 1 with
        /// the TB text. Below 1000 the value is printed as is with the GB text.
        /// </summary>
        public static string TotalString(ulong size, string format)
        {
            string totalSize = string.Empty;
            
            if (size >= 1000)
            {
                double newSize = Math.Round(size / 1000.0);
                totalSize = string.Format(Format, newSize.ToString(format), TB);
            }
            else
            {
                double newSize = size;
                totalSize = string.Format(Format, newSize.ToString(format), GB);
            }

            return totalSize;
        }

        /// <summary>
        /// Divides by the binary constant for the chosen unit. For example, 1572864 with MB and
        /// format "0.0" gives "1.5" plus the MB name. The default branch covers KB and any
        /// undefined enum value.
        /// </summary>
        public static string TotalString(ulong size, SizeType type, string format)
        {
            string totalSize = string.Empty;

            double newSize = 0;
            switch (type)
            {
                case SizeType.TB:
                    newSize = size / TebiBytes;
                    totalSize = string.Format(Format, newSize.ToString(format), TB);
                    break;
                case SizeType.GB:
                    newSize = size / GibiBytes;
                    totalSize = string.Format(Format, newSize.ToString(format), GB);
                    break;
                case SizeType.MB:
                    newSize = size / MebiBytes;
                    totalSize = string.Format(Format, newSize.ToString(format), MB);
                    break;
                case SizeType.Bytes:
                    // Bytes prints the raw integer and ignores format.
                    totalSize = string.Format(Format, size, Bytes);
                    break;
                default:
                    newSize = size / KibiBytes;
                    totalSize = string.Format(Format, newSize.ToString(format), KB);
                    break;
            }

            return totalSize;
        }
    }
}
