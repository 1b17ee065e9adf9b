// Stand-in for the drive hardware and the device layer that talks to it: a single DAS drive
// whose state is kept in memory. Its flags are plain state that a caller sets.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using ObsaVio.DevicePlugin;

namespace ObsaVio.DeviceLayer
{
    /// <summary>
    /// A single drive: the password it takes, its lock, hint, timer, LED and virtual CD.
    /// </summary>
    public class StandInDrive : IApolloDeviceModel
    {
        private string _password;

        public StandInDrive(string deviceUniqueID) : this(deviceUniqueID, 1)
        {
        }

        protected StandInDrive(string deviceUniqueID, int slots)
        {
            DeviceUniqueID = deviceUniqueID;
            CDImages = new byte[slots][];
            IsLEDSupported = true;
            IsCDROMSupported = true;
            PasswordLength = 32;
            PasswordHint = String.Empty;
            StandByTimer = 18000;
            LEDBrightness = 255;
        }

        public ushort VendorID { get; set; }

        public ushort ProductID { get; set; }

        public string DeviceUniqueID { get; private set; }

        public bool IsLocked { get; private set; }

        public bool IsSecuritySet
        {
            get { return _password != null; }
        }

        public bool IsSecurityMismatched { get; set; }

        public bool IsLockedOut { get; set; }

        public bool HasAnyDummyDiskLUN { get; set; }

        public bool HasAnyJBODDiskLUN { get; set; }

        public bool QuickDriveTestInProgress { get; set; }

        public bool ExtendedDriveTestInProgress { get; set; }

        public bool IsTCGDrive { get; set; }

        public bool IsLEDSupported { get; set; }

        public int PasswordLength { get; set; }

        public string PasswordHint { get; set; }

        public string PasswordGUID { get; set; }

        public uint StandByTimer { get; set; }

        public byte LEDBrightness { get; set; }

        public bool IsCDROMSupported { get; set; }

        public bool DisableCDROM { get; set; }

        /// <summary>
        /// The virtual CD image of each slot, null where none was written.
        /// </summary>
        public byte[][] CDImages { get; private set; }

        public bool IsCDROMValid(byte slot)
        {
            return CDImages[(slot == 0xff) ? 0 : slot] != null;
        }

        /// <summary>
        /// Writes the file's bytes to the virtual CD of every slot.
        /// </summary>
        public bool WriteVirtualCDImage(string path)
        {
            if (!IsCDROMSupported || DisableCDROM)
            {
                return false;
            }
            byte[] image = File.ReadAllBytes(path);
            for (int slot = 0; slot < CDImages.Length; ++slot)
            {
                CDImages[slot] = image;
            }
            return true;
        }

        public bool SetPassword(string password)
        {
            if (String.IsNullOrEmpty(password) || IsLocked)
            {
                return false;
            }
            _password = password;
            return true;
        }

        /// <summary>
        /// Locks the drive as powering it on does: only a drive with a password locks.
        /// </summary>
        public void Lock()
        {
            IsLocked = IsSecuritySet;
        }

        public bool Unlock(string password)
        {
            if (IsLocked && !IsLockedOut && password == _password)
            {
                IsLocked = false;
            }
            return !IsLocked;
        }

        /// <summary>
        /// Stores the password under the drive's unique ID, encrypted for the current user.
        /// </summary>
        public void StoreEncryptedPassword(string password, string registryPath)
        {
            byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            Registry.SetValue(registryPath.TrimEnd('\\'), DeviceUniqueID, secret, RegistryValueKind.Binary);
        }
    }
}
