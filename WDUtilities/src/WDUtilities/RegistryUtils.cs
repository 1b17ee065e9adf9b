/*
 * Reads, writes, creates, copies, moves and deletes Windows registry keys and values by calling
 * advapi32 and shlwapi directly instead of going through the Microsoft.Win32 registry classes.
 * Most public operations accept the hive as a RegistryHive or as its full name string, and some
 * also as a raw predefined handle. The first two forms are turned into that handle by LookupHive
 * and GetHiveAsInt32 before an IntPtr overload does the work. Keys opened or created here request
 * the 64-bit registry view. Failures come back as false or null rather than as exceptions, but an
 * unknown hive name throws ArgumentException because LookupHive runs before any try block.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.Runtime.InteropServices;

namespace WDUtilities
{
    /// <summary>
    /// Utility class for managing registery keys.
    /// </summary>
    public class RegistryUtils
    {
        /// <summary>
        /// These are the predefined root key handles of the Win32 registry API. The unchecked int
        /// cast keeps the high bit, so each handle is sign-extended in a 64-bit process, the same
        /// form the native headers give these handles.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT         = new IntPtr(unchecked((int)0x80000000));
        private static readonly IntPtr HKEY_CURRENT_USER         = new IntPtr(unchecked((int)0x80000001));
        private static readonly IntPtr HKEY_LOCAL_MACHINE        = new IntPtr(unchecked((int)0x80000002));
        private static readonly IntPtr HKEY_USERS                = new IntPtr(unchecked((int)0x80000003));
        private static readonly IntPtr HKEY_PERFORMANCE_DATA     = new IntPtr(unchecked((int)0x80000004));
        private static readonly IntPtr HKEY_CURRENT_CONFIG       = new IntPtr(unchecked((int)0x80000005));
        private static readonly IntPtr HKEY_DYN_DATA             = new IntPtr(unchecked((int)0x80000006));
   
        /// <summary>
        /// These are access-right masks for RegOpenKeyEx. KEY_WOW64_64KEY makes a 32-bit process
        /// open the 64-bit registry view instead of the redirected 32-bit one.
        /// </summary>
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_SET_VALUE = 0x0002;
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int KEY_READ = 0x20019;
        private const int KEY_WRITE = 0x20006;
        /// <summary>
        /// This is the byte size of a REG_DWORD value. It is passed as the buffer size on reads and
        /// as cbData on writes.
        /// </summary>
        private const int Int32ByteSize = 4;

        /// <summary>
        /// These value type codes are passed as dwType or compared with the type a query reports.
        /// ERROR_SUCCESS is the zero status the native calls return on success.
        /// </summary>
        private const int REG_SZ = 1;
        private const int REG_DWORD = 4;
        private const int REG_BINARY = 3;
        private const int ERROR_SUCCESS = 0x0;

        #region "Native Methods ADVAPI32"
  
        [DllImport("advapi32.dll", SetLastError = true)]
        private extern static int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);
        
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(IntPtr hKey);
        
        /// <summary>
        /// The four RegQueryValueEx overloads bind the same entry point and differ only in how the
        /// data argument is marshaled. The IntPtr overload receives a DWORD in place, byte[] is a
        /// raw buffer, int lets 0 be passed as a null pointer for a size-only query, and
        /// StringBuilder receives text.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, out IntPtr lpData, out uint lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, byte[] data, out uint lpcbData);
  
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, int lpNull, out uint lpcbData);
        
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, out uint lpcbData);
        
        /// <summary>
        /// With no CharSet given, strings are marshaled as ANSI and the ANSI entry point is bound.
        /// The int overload passes the address of the caller's value, and the string overload
        /// passes the text as a NUL-terminated ANSI buffer.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, uint dwType, ref int lpData, int cbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, uint dwType, string lpData, int cbData);

        /// <summary>
        /// This is declared as a class rather than a struct, so a null reference can be passed
        /// where the native function takes a pointer, as CreateKey does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// RegCreateKeyEx opens the key if it already exists and creates it otherwise, reporting
        /// which happened through lpdwDisposition. The enum parameters marshal as their underlying
        /// int values.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCreateKeyEx(   
            IntPtr hKey,
            string lpSubKey,    
            int Reserved,  
            string lpClass,
            RegOption dwOptions,
            RegSAM samDesired,
            SECURITY_ATTRIBUTES lpSecurityAttributes,
            out IntPtr phkResult,   
            out RegResult lpdwDisposition);

        [Flags]
        public enum RegOption
        {
            NonVolatile = 0x0,
            Volatile        = 0x1,
            CreateLink = 0x2,
            BackupRestore = 0x4,
            OpenLink = 0x8
        }

        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }
        
        /// <summary>
        /// This is the typed access mask for RegCreateKeyEx. Read and Write carry the same values
        /// as KEY_READ and KEY_WRITE above.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            QueryValue          = 0x00000001,
            SetValue            = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify              = 0x00000010,
            CreateLink      = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res           = 0x00000300,
            Read                  = 0x00020019,
            Write                = 0x00020006,
            Execute            = 0x00020019,
            AllAccess        = 0x000f003f
        }

        [Flags]
        public enum NotifcationFlags
        {
            Subkey = 1,
            Attribute = 2,
            Value = 4,
            Security = 8
        }


        /// <summary>
        /// lpSubKey is an IntPtr so IntPtr.Zero can be passed, which copies the contents of
        /// hSourceKey itself rather than those of a named subkey.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true)]
        static extern int SHCopyKey(
            IntPtr hSourceKey,
            IntPtr lpSubKey,
            IntPtr hDestinationKey,
            uint reserved
        );


        /// <summary>
        /// SHDeleteKey removes the named subkey together with all of its subkeys and values.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true)]
        static extern int SHDeleteKey(
            IntPtr hkey,
            string lpSubKey
        );

        #endregion

        /// <summary>
        /// The hive enum is mapped to its predefined handle, and the IntPtr overload does the read.
        /// </summary>
        public static bool ReadInt32(RegistryHive hive, string key, string valueName, ref int value)
        {
            return ReadInt32(GetHiveAsInt32(hive), key, valueName, ref value);
        }

        /// <summary>
        /// LookupHive runs here, outside the callee's try block, so an unrecognized or null hive
        /// name throws to the caller instead of returning false. The same holds for every
        /// string-hive overload below.
        /// </summary>
        public static bool ReadInt32(string hive, string key, string valueName, ref int value)
        {
            return ReadInt32(GetHiveAsInt32(LookupHive(hive)), key, valueName, ref value);
        }

        /// <summary>
        /// Returns true only when the key opens read-only and the value query succeeds. The key
        /// handle is closed before a normal return.
        /// </summary>
        public static bool ReadInt32(IntPtr hive, string key, string valueName, ref int value)
        {
            try
            {
                IntPtr hKey = IntPtr.Zero;

                if (!OpenRegistryKeyRead(hive, key, ref hKey))
                {
                    return false;
                }

                uint lpType = REG_DWORD;
                IntPtr lpData;
                uint lpcbData = Int32ByteSize;
                int result = RegQueryValueEx(hKey, valueName, 0, out lpType, out lpData, out lpcbData);
                // The value is assigned even when the query failed, so callers must check the
                // return value before using it. The DWORD sits in the low 32 bits, which are taken
                // as they are, so a negative number comes back too.
                value = (int)lpData.ToInt64();
                RegCloseKey(hKey);

                return result == ERROR_SUCCESS;
            }
            catch (Exception)
            {            
            }
            return false;
        }

        public static bool ReadString(RegistryHive hive, string key, string valueName, ref string value)
        {
            return ReadString(GetHiveAsInt32(hive), key, valueName, ref value);
        }

        public static bool ReadString(string hive, string key, string valueName, ref string value)
        {
            return ReadString(GetHiveAsInt32(LookupHive(hive)), key, valueName, ref value);
        }

        /// <summary>
        /// Reads a string value with two queries: the first learns the stored size, and the second
        /// fills a buffer of that capacity. Once the key opens, value is overwritten with the
        /// buffer contents, and only the second query's status decides the result.
        /// </summary>
        public static bool ReadString(IntPtr hive, string key, string valueName, ref string value)
        {
            try
            {
                IntPtr hKey = IntPtr.Zero;

                if (!OpenRegistryKeyRead(hive, key, ref hKey))
                {
                    return false;
                }

                uint lpType = REG_SZ;
                // Determine string size first.
                uint lpcbData = 0;
                // Passing 0 as the data pointer makes the call report only the type and the byte
                // count in lpcbData. The status of this sizing call is not checked.
                RegQueryValueEx(hKey, valueName, 0, out lpType, 0, out lpcbData);
                // The capacity is the byte count, which under the ANSI marshaling used here means
                // one character per byte.
                StringBuilder data = new StringBuilder((int)lpcbData);

                int result = RegQueryValueEx(hKey, valueName, 0, out lpType, data, out lpcbData);
                value = data.ToString();
                RegCloseKey(hKey);

                return result == ERROR_SUCCESS;
            }
            catch (Exception)
            {            
            }
            return false;
        }

        /// <summary>
        /// Returns the raw bytes of a REG_BINARY value. It returns null when the key cannot be
        /// opened, when the value is missing, has another type or is empty, or when the read fails.
        /// The hive name is resolved before the try block, so an unknown name throws
        /// ArgumentException instead of giving null.
        /// </summary>
        public static byte[] ReadBinary(string hive, string key, string valueName)
        {
            IntPtr hiveKey = GetHiveAsInt32(LookupHive(hive));
            try
            {
                IntPtr hKey = IntPtr.Zero;
                if (OpenRegistryKeyRead(hiveKey, key, ref hKey))
                {
                    // Determine the size of binary data.
                    uint lpType;
                    uint lpcbData = 0;

                    // The size probe also checks the type. A value that is not REG_BINARY, or has
                    // zero length, closes the key and returns null before any buffer is allocated.
                    if ((RegQueryValueEx(hKey, valueName, 0, out lpType, 0, out lpcbData) != ERROR_SUCCESS) ||
                        (REG_BINARY != lpType) ||
                        (lpcbData == 0))
                    {
                        RegCloseKey(hKey);
                        return null;
                    }

                    byte[] data = new byte[ lpcbData ];
                    int result = RegQueryValueEx(hKey, valueName, 0, out lpType, data, out lpcbData);
                    RegCloseKey(hKey);
                    if (result == ERROR_SUCCESS)
                    {
                        return data;
                    }
                }
            }
            catch (Exception)
            {            
            }
            return null;
        }
 
        public static bool WriteInt32(RegistryHive hive, string key, string valueName, int value)
        {
            return WriteInt32(GetHiveAsInt32(hive), key, valueName, value);
        }

        public static bool WriteInt32(string hive, string key, string valueName, int value)
        {         
             return WriteInt32(GetHiveAsInt32(LookupHive(hive)), key, valueName, value);
        }

        /// <summary>
        /// Creates the key first, so a write to a missing path can succeed. The result of CreateKey
        /// is ignored, and the read-write open decides whether the write is attempted.
        /// </summary>
        public static bool WriteInt32(IntPtr hive, string key, string valueName, int value)
        {
            try
            {
                CreateKey(hive, key);

                IntPtr hKey = IntPtr.Zero;

                if (!OpenRegistryKeyReadWrite(hive, key, ref hKey))
                {
                    return false;
                }

                // Stores the four bytes of value as a REG_DWORD. Passing value by ref hands the
                // native call its address.
                int result = RegSetValueEx(hKey, valueName, 0, REG_DWORD, ref value, Int32ByteSize);
                RegCloseKey(hKey);
                return result == ERROR_SUCCESS;
            }
            catch (Exception)
            {            
            }
            return false;    
        }

        public static bool WriteString(RegistryHive hive, string key, string valueName, string value)
        {
            return WriteString(GetHiveAsInt32(hive), key, valueName, value);
        }

        public static bool WriteString(string hive, string key, string valueName, string value)
        {
            return WriteString(GetHiveAsInt32(LookupHive(hive)), key, valueName, value);
        }

        /// <summary>
        /// Follows the same sequence as WriteInt32: ensure the key exists, open it read-write,
        /// write the value, then close the key.
        /// </summary>
        public static bool WriteString(IntPtr hive, string key, string valueName, string value)
        {
            try
            {
                CreateKey(hive, key);

                IntPtr hKey = IntPtr.Zero;

                if (!OpenRegistryKeyReadWrite(hive, key, ref hKey))
                {
                    return false;
                }

                // A null value throws here, is caught, and the method returns false. The size is
                // that of the ANSI string the call receives, with its terminating NUL.
                int result = RegSetValueEx(hKey, valueName, 0, REG_SZ, value, Encoding.Default.GetByteCount(value) + 1);
                RegCloseKey(hKey);
                return result == ERROR_SUCCESS;
            }
            catch (Exception)
            {            
            }
            return false;  
        }


        /// <summary>
        /// Reports whether the key can be opened for reading. A key that exists but denies read
        /// access also gives false.
        /// </summary>
        public static bool KeyExists(string hive, string key)
        {
            return KeyExists(GetHiveAsInt32(LookupHive(hive)), key);
        }

        static private bool KeyExists(IntPtr hive, string key)
        {

            try
            {
                IntPtr hKey = IntPtr.Zero;

                // Only accepts READ permissions
                int result = RegOpenKeyEx(hive, key, 0, KEY_READ | KEY_QUERY_VALUE | KEY_WOW64_64KEY, out hKey);
                // The handle from the open is closed right away. Existence is judged only from the
                // open status and a non-zero handle.
                RegCloseKey(hKey);
                return ( result == ERROR_SUCCESS && hKey != IntPtr.Zero);
            }
            catch (Exception)
            {            
            }
            return false;
        }

        public static bool CreateKey(string hive, string key)
        {
         
            return CreateKey(GetHiveAsInt32(LookupHive(hive)), key);
        }

        /// <summary>
        /// Returns true both when the key is created and when it already exists, and RegCreateKeyEx
        /// also creates any missing intermediate keys in the path. There is no catch, so exceptions
        /// from the call reach the caller, while the finally block makes sure an opened handle is
        /// closed.
        /// </summary>
        static private bool CreateKey(IntPtr hive, string key)
        {   
            IntPtr hKey = new IntPtr();
            try
            {   
                // No security attributes are passed, so the key gets the default security
                // descriptor.
                RegResult lpdwDisposition;
                int result = RegCreateKeyEx(hive, key, 0, string.Empty, RegOption.NonVolatile, RegSAM.Write | RegSAM.WOW64_64Key, null, out hKey, out lpdwDisposition);
                return result == ERROR_SUCCESS;
            }
            finally
            {
                if (hKey != IntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }          
        }

        /// <summary>
        /// On true, hKey holds an open handle that the caller owns and must release with
        /// RegCloseKey. Exceptions are swallowed and reported as false.
        /// </summary>
        static private bool OpenRegistryKeyReadWrite(IntPtr hive, string key, ref IntPtr hKey)
        {
            try
            {
                int result = RegOpenKeyEx(hive, key, 0, KEY_READ | KEY_WRITE | KEY_QUERY_VALUE | KEY_WOW64_64KEY, out hKey);
                return (result == ERROR_SUCCESS) && (hKey != IntPtr.Zero);          
            }
            catch (Exception)
            {            
            }
            return false;
        }

        /// <summary>
        /// Same as OpenRegistryKeyReadWrite, but it asks only for read access, so it can open keys
        /// the process may not write.
        /// </summary>
        static private bool OpenRegistryKeyRead(IntPtr hive, string key, ref IntPtr hKey)
        {
            try
            {
                int result = RegOpenKeyEx(hive, key, 0, KEY_READ | KEY_QUERY_VALUE | KEY_WOW64_64KEY, out hKey);
                return (result == ERROR_SUCCESS) && (hKey != IntPtr.Zero);
            }
            catch (Exception)
            {            
            }
            return false;
        }


        /// <summary>
        /// Copies every value and subkey of sourceKey into destinationKey within one hive, creating
        /// the destination when needed. Returns false if the source cannot be opened, the
        /// destination cannot be created or opened, or the copy fails. There is no try block here,
        /// so exceptions from the native calls propagate.
        /// </summary>
        public static bool CopyRegistryKey(string hive, string sourceKey, string destinationKey)
        {
            IntPtr hiveKey = GetHiveAsInt32(LookupHive(hive));
            IntPtr hSrcKey = IntPtr.Zero;
            IntPtr hDstKey = IntPtr.Zero;
            bool result = false;

            if (OpenRegistryKeyRead(hiveKey, sourceKey, ref hSrcKey))
            {
                if ( CreateKey(hiveKey, destinationKey) &&
                        OpenRegistryKeyReadWrite(hiveKey, destinationKey, ref hDstKey))
                {
                    result = (SHCopyKey(hSrcKey, IntPtr.Zero, hDstKey, 0) == ERROR_SUCCESS);
                    RegCloseKey(hDstKey);
                }
                // The source handle is closed whether or not the destination stage succeeded. The
                // destination handle is opened, and closed, only inside the inner branch.
                RegCloseKey(hSrcKey);
            }
            return result;
        }

        /// <summary>
        /// Deletes the source only after a successful copy. The delete result is not checked, so
        /// the return value reflects the copy alone.
        /// </summary>
        public static bool MoveRegistryKey( string hive, string sourceKey, string destinationKey)
        {
            
            bool result = CopyRegistryKey(hive, sourceKey, destinationKey);
            if (result)
            {
                DeleteRegistryKey(hive, sourceKey);
            }
            return result;

        }

        public static bool DeleteRegistryKey(string hive, string key)
        {
            return DeleteRegistryKey(GetHiveAsInt32(LookupHive(hive)), key);
        }

        /// <summary>
        /// Removes the key and everything beneath it. A missing key and a refused delete both give
        /// false.
        /// </summary>
        public static bool DeleteRegistryKey(IntPtr hive, string key)
        {
            int result = SHDeleteKey(hive, key);
            return result == ERROR_SUCCESS;
        }

        /// <summary>
        /// Matches only the exact upper-case full hive names. For example, "HKEY_CURRENT_USER"
        /// gives RegistryHive.CurrentUser, while "HKCU" or "hkey_current_user" throws
        /// ArgumentException, and a null name throws NullReferenceException.
        /// </summary>
        public static RegistryHive LookupHive(string hive)
        {
            if (hive.CompareTo("HKEY_CLASSES_ROOT") == 0)
                return RegistryHive.ClassesRoot;
            else if (hive.CompareTo("HKEY_CURRENT_CONFIG") == 0)
                return RegistryHive.CurrentConfig;
            else if (hive.CompareTo("HKEY_CURRENT_USER") == 0)
                return RegistryHive.CurrentUser;
            else if (hive.CompareTo("HKEY_DYN_DATA") == 0)
                return RegistryHive.DynData;
            else if (hive.CompareTo("HKEY_LOCAL_MACHINE") == 0)
                return RegistryHive.LocalMachine;
            else if (hive.CompareTo("HKEY_PERFORMANCE_DATA") == 0)
                return RegistryHive.PerformanceData;
            else if (hive.CompareTo("HKEY_USERS") == 0)
                return RegistryHive.Users;
            else
                throw new ArgumentException();				
        }

        /// <summary>
        /// Maps each of the seven RegistryHive members handled here to its predefined root handle.
        /// Any other value throws ArgumentException.
        /// </summary>
        public static IntPtr GetHiveAsInt32(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return HKEY_CLASSES_ROOT;
                case RegistryHive.CurrentConfig:
                    return HKEY_CURRENT_CONFIG;
                case RegistryHive.CurrentUser:
                    return HKEY_CURRENT_USER;
                case RegistryHive.DynData:
                    return HKEY_DYN_DATA;
                case RegistryHive.LocalMachine:
                    return HKEY_LOCAL_MACHINE;
                case RegistryHive.PerformanceData:
                    return HKEY_PERFORMANCE_DATA;
                case RegistryHive.Users:
                    return HKEY_USERS;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns the same name strings that LookupHive accepts, so converting a hive to a string
        /// and back gives the original hive.
        /// </summary>
        public static string GetHiveAsString(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";
                case RegistryHive.CurrentConfig:
                    return "HKEY_CURRENT_CONFIG";
                case RegistryHive.CurrentUser:
                    return "HKEY_CURRENT_USER";
                case RegistryHive.DynData:
                    return "HKEY_DYN_DATA";
                case RegistryHive.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case RegistryHive.PerformanceData:
                    return "HKEY_PERFORMANCE_DATA";
                case RegistryHive.Users:
                    return "HKEY_USERS";
                default:
                    throw new ArgumentException();
            }  
        }
    }
}
