namespace ObsaVio.DeviceViewModel
{
    /// <summary>
    /// An entry of the sleep timer list.
    /// </summary>
    public class SleeperTimeInfo
    {
        public SleeperTimeInfo(string label, uint actualTime)
        {
            Label = label;
            ActualTime = actualTime;
        }

        public string Label { get; private set; }

        /// <summary>
        /// In the drive's raw units; UInt32.MaxValue means off.
        /// </summary>
        public uint ActualTime { get; private set; }
    }
}
