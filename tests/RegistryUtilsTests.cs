/*
 * Checks the registry helper functions by writing values and keys through them and reading them
 * back, in each of the seven hive names the helpers accept. Each test instance points
 * REGISTRY_STANDIN_ROOT at a new GUID-named temp directory and deletes that directory in Dispose.
 * SetValue bypasses the helpers and calls advapi32 directly, on the handle RegistryUtils maps from
 * a hive name, so that a binary-typed value exists for ReadBinary to read.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WDUtilities;
using Xunit;

namespace ObsaVioSecurity.Tests
{
    public class RegistryUtilsTests : IDisposable
    {
        /// <summary>
        /// All seven names are exercised; the round-trip and key tests expect every call to succeed
        /// in each hive, including HKEY_DYN_DATA and HKEY_PERFORMANCE_DATA.
        /// </summary>
        private static readonly string[] Hives =
        {
            "HKEY_CLASSES_ROOT", "HKEY_CURRENT_CONFIG", "HKEY_CURRENT_USER", "HKEY_DYN_DATA",
            "HKEY_LOCAL_MACHINE", "HKEY_PERFORMANCE_DATA", "HKEY_USERS"
        };

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory path.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// These native calls are used only by SetValue.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int RegCreateKeyEx(IntPtr hKey, string subKey, int reserved, string keyClass, int options,
            int sam, IntPtr security, out IntPtr result, out int disposition);

        [DllImport("advapi32.dll")]
        private static extern int RegSetValueEx(IntPtr hKey, string name, int reserved, uint type, byte[] data, int size);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        public RegistryUtilsTests()
        {
            // Set in the constructor so the variable already holds before any test body calls the
            // helpers.
            Environment.SetEnvironmentVariable("REGISTRY_STANDIN_ROOT", root);
        }

        public void Dispose()
        {
            // A test may never create the directory, and Directory.Delete throws on a missing one,
            // hence the check.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        private static void SetValue(string hive, string key, string name, uint type, byte[] data)
        {
            IntPtr handle;
            int disposition;
            // LookupHive turns the name into a hive and GetHiveAsInt32 turns that into the handle
            // passed as hKey; both native calls must return 0, the Win32 success code, before the
            // handle is closed.
            Assert.Equal(0, RegCreateKeyEx(RegistryUtils.GetHiveAsInt32(RegistryUtils.LookupHive(hive)), key, 0, null, 0, 0x20006, IntPtr.Zero, out handle, out disposition));
            Assert.Equal(0, RegSetValueEx(handle, name, 0, type, data, data.Length));
            RegCloseKey(handle);
        }

        [Fact]
        public void ValuesRoundTripInEveryHive()
        {
            // For each hive, values written through the helpers read back equal, and the readers
            // return false both for a missing value name and for a missing key.
            foreach (string hive in Hives)
            {
                Assert.True(RegistryUtils.WriteInt32(hive, "Software\\Test\\Values", "Count", 42));
                Assert.True(RegistryUtils.WriteString(hive, "Software\\Test\\Values", "Name", "stand-in"));
                int count = 0;
                string name = null;
                Assert.True(RegistryUtils.ReadInt32(hive, "Software\\Test\\Values", "Count", ref count));
                Assert.True(RegistryUtils.ReadString(hive, "Software\\Test\\Values", "Name", ref name));
                Assert.Equal(42, count);
                Assert.Equal("stand-in", name);
                Assert.False(RegistryUtils.ReadInt32(hive, "Software\\Test\\Values", "Missing", ref count));
                Assert.False(RegistryUtils.ReadString(hive, "Software\\Test\\Missing", "Name", ref name));
            }

            int negative = 0;
            string accented = null;
            // A negative integer and a non-ASCII string also round-trip, checked in one hive only.
            Assert.True(RegistryUtils.WriteInt32("HKEY_CURRENT_USER", "Software\\Test\\Values", "Negative", -42));
            Assert.True(RegistryUtils.WriteString("HKEY_CURRENT_USER", "Software\\Test\\Values", "Accented", "Grüße"));
            Assert.True(RegistryUtils.ReadInt32("HKEY_CURRENT_USER", "Software\\Test\\Values", "Negative", ref negative));
            Assert.True(RegistryUtils.ReadString("HKEY_CURRENT_USER", "Software\\Test\\Values", "Accented", ref accented));
            Assert.Equal(-42, negative);
            Assert.Equal("Grüße", accented);
        }

        [Fact]
        public void ReadBinaryGivesOnlyABinaryValue()
        {
            // Type 3 is the registry's binary value type, which the Write helpers used here do not
            // produce.
            SetValue("HKEY_CURRENT_USER", "Software\\Test\\Binary", "Blob", 3, new byte[] { 0, 1, 254 });
            Assert.True(RegistryUtils.WriteString("HKEY_CURRENT_USER", "Software\\Test\\Binary", "Text", "abc"));
            Assert.Equal(new byte[] { 0, 1, 254 }, RegistryUtils.ReadBinary("HKEY_CURRENT_USER", "Software\\Test\\Binary", "Blob"));
            // ReadBinary returns null rather than throwing, alike for a string-typed value, a
            // missing value and a missing key.
            Assert.Null(RegistryUtils.ReadBinary("HKEY_CURRENT_USER", "Software\\Test\\Binary", "Text"));
            Assert.Null(RegistryUtils.ReadBinary("HKEY_CURRENT_USER", "Software\\Test\\Binary", "Missing"));
            Assert.Null(RegistryUtils.ReadBinary("HKEY_CURRENT_USER", "Software\\Test\\Missing", "Blob"));
        }

        [Fact]
        public void KeysAreCreatedCopiedMovedAndDeleted()
        {
            foreach (string hive in Hives)
            {
                Assert.False(RegistryUtils.KeyExists(hive, "Software\\Source"));
                // CreateKey makes the missing parent as well: Source did not exist a moment
                // before, and it still exists after the copy.
                Assert.True(RegistryUtils.CreateKey(hive, "Software\\Source\\Child"));
                Assert.True(RegistryUtils.KeyExists(hive, "Software\\Source\\Child"));
                Assert.True(RegistryUtils.WriteInt32(hive, "Software\\Source\\Child", "Deep", 7));
                Assert.True(RegistryUtils.WriteString(hive, "Software\\Source", "Top", "top"));

                // The copy is recursive: the child key's value and the top key's own value both
                // arrive, and the source stays in place.
                Assert.True(RegistryUtils.CopyRegistryKey(hive, "Software\\Source", "Software\\Copy"));
                int deep = 0;
                string top = null;
                Assert.True(RegistryUtils.ReadInt32(hive, "Software\\Copy\\Child", "Deep", ref deep));
                Assert.True(RegistryUtils.ReadString(hive, "Software\\Copy", "Top", ref top));
                Assert.Equal(7, deep);
                Assert.Equal("top", top);
                Assert.True(RegistryUtils.KeyExists(hive, "Software\\Source"));

                // Moving removes the source key, and the nested child comes along with its value.
                Assert.True(RegistryUtils.MoveRegistryKey(hive, "Software\\Copy", "Software\\Moved"));
                Assert.False(RegistryUtils.KeyExists(hive, "Software\\Copy"));
                Assert.True(RegistryUtils.ReadInt32(hive, "Software\\Moved\\Child", "Deep", ref deep));

                // Deleting removes the whole subtree; deleting again, or copying from the deleted
                // key, returns false rather than throwing.
                Assert.True(RegistryUtils.DeleteRegistryKey(hive, "Software\\Source"));
                Assert.False(RegistryUtils.KeyExists(hive, "Software\\Source\\Child"));
                Assert.False(RegistryUtils.DeleteRegistryKey(hive, "Software\\Source"));
                Assert.False(RegistryUtils.CopyRegistryKey(hive, "Software\\Source", "Software\\Again"));
            }
        }

        [Fact]
        public void LookupHiveThrowsForAnUnknownName()
        {
            Assert.Throws<ArgumentException>(() => RegistryUtils.LookupHive("HKEY_UNKNOWN"));
            // Hive names match case-sensitively, so the lowercase spelling throws just like an
            // unknown name.
            Assert.Throws<ArgumentException>(() => RegistryUtils.LookupHive("hkey_current_user"));
        }
    }
}
