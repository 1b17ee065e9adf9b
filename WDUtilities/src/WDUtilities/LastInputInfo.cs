namespace WDUtilities
{
    /// <summary>
    /// LastInputInfo structure contains the time of the last input.
    /// </summary>
    public struct LastInputInfo
    {
        ///<summary>
        /// The size of the structure, in bytes. This member must be set to sizeof(LASTINPUTINFO).
        /// </summary> 
        public uint cbSize;

        ///<summary>
        /// The tick count when the last input event was received.
        /// </summary> 
        public uint dwTime;
    }
}
