namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A DAS drive with hardware security, its sleep timer, its LED and its virtual CD.
    /// </summary>
    public interface IApolloDeviceModel : IDeviceModel
    {
        bool IsSecuritySet { get; }

        bool IsSecurityMismatched { get; }

        /// <summary>
        /// Too many wrong passwords: the drive takes none until it is powered off and on.
        /// </summary>
        bool IsLockedOut { get; }

        bool HasAnyDummyDiskLUN { get; }

        bool HasAnyJBODDiskLUN { get; }

        bool QuickDriveTestInProgress { get; }

        bool ExtendedDriveTestInProgress { get; }

        bool IsTCGDrive { get; }

        bool IsLEDSupported { get; }

        /// <summary>
        /// The length in bytes of the password the drive takes; 32 for its 256-bit key.
        /// </summary>
        int PasswordLength { get; }

        string PasswordHint { get; set; }

        string PasswordGUID { get; set; }

        /// <summary>
        /// In the drive's raw units; UInt32.MaxValue means off.
        /// </summary>
        uint StandByTimer { get; set; }

        byte LEDBrightness { get; set; }

        bool IsCDROMSupported { get; }

        bool DisableCDROM { get; set; }

        /// <summary>
        /// Whether the virtual CD of a slot holds an image; 0xff names a single drive's CD.
        /// </summary>
        bool IsCDROMValid(byte slot);

        bool WriteVirtualCDImage(string path);

        bool SetPassword(string password);

        bool Unlock(string password);

        /// <summary>
        /// Keeps the password, encrypted for the current user, under the given registry key.
        /// </summary>
        void StoreEncryptedPassword(string password, string registryPath);
    }
}
