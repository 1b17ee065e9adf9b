namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// What a capability view model does for its drive.
    /// </summary>
    public enum DeviceCapabilityKind
    {
        SetSecurity,
        Unlock,
        Settings
    }
}
