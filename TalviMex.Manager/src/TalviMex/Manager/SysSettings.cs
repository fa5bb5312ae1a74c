namespace TalviMex.Manager
{
    /// <summary>
    /// Defines system settings enum
    /// </summary>
    public enum SysSettings
    {
        /// <summary> No settings </summary>
        None = 0x00,
        /// <summary> Indicates than program supports only one instance </summary>
        UnRepeatable= 0x01
    }
}
