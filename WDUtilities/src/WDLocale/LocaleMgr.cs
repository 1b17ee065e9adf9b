using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace WDLocale
{
    /// <summary>
    /// Holds the string tables (TMX files) that each assembly loads under its own locale key and
    /// looks strings up in them. A key that no table holds comes back unchanged.
    /// </summary>
    public class LocaleMgr
    {
        private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

        private static readonly LocaleMgr _instance = new LocaleMgr();

        /// <summary>
        /// Locale key, then string key, then language, to the text.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _tables =
            new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        private LocaleMgr()
        {
            LocaleDir = AppDomain.CurrentDomain.BaseDirectory;
            CultureName = CultureInfo.CurrentUICulture.Name;
        }

        public static LocaleMgr Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The folder the tables, and the pages they name, ship in: the one the program's
        /// assemblies share.
        /// </summary>
        public string LocaleDir { get; private set; }

        public string CultureName { get; private set; }

        /// <summary>
        /// Reads the table fileName from LocaleDir under localeKey; a key already loaded is kept.
        /// </summary>
        public static void LoadLocale(string localeKey, string productName, string fileName)
        {
            lock (_instance._tables)
            {
                if (_instance._tables.ContainsKey(localeKey))
                {
                    return;
                }

                var table = new Dictionary<string, Dictionary<string, string>>();
                string path = Path.Combine(_instance.LocaleDir, fileName);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(path);
                    foreach (XmlElement tu in doc.SelectNodes("//tu"))
                    {
                        var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (XmlElement tuv in tu.SelectNodes("tuv"))
                        {
                            XmlNode seg = tuv.SelectSingleNode("seg");
                            texts[tuv.GetAttribute("lang", XmlNamespace)] = (seg != null) ? seg.InnerText : String.Empty;
                        }
                        table[tu.GetAttribute("tuid")] = texts;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0}: cannot read {1}: {2}", productName, path, ex.Message);
                }
                _instance._tables[localeKey] = table;
            }
        }

        public string LookupString(string key, string localeKey)
        {
            return LookupString(key, CultureName, localeKey);
        }

        /// <summary>
        /// Looks in the table of localeKey, or in every table when it is null. The culture's own
        /// text is preferred, then its language's, then the table's first.
        /// </summary>
        public string LookupString(string key, string cultureName, string localeKey)
        {
            lock (_tables)
            {
                foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, string>>> table in _tables)
                {
                    Dictionary<string, string> texts;
                    if ((localeKey == null || localeKey == table.Key) && key != null && table.Value.TryGetValue(key, out texts) && texts.Count > 0)
                    {
                        string text;
                        string culture = cultureName ?? String.Empty;
                        if (texts.TryGetValue(culture, out text) || texts.TryGetValue(culture.Split('-')[0], out text))
                        {
                            return text;
                        }
                        return texts.Values.First();
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// The system's text for an error code, in the system's own language.
        /// </summary>
        public static string GetErrorMessage(int hresult, string cultureName)
        {
            return new Win32Exception(hresult).Message;
        }
    }
}
