namespace TalviMex.Manager
{
    /// <summary>
    /// How a setting that a worksheet file may also give is decided (GlobalParams.PrintingBoundsMode).
    /// </summary>
    public enum ModeEnum
    {
        /// <summary> The worksheet's own value decides </summary>
        Default = 0,
        /// <summary> Always off, whatever the worksheet says </summary>
        ForceOff,
        /// <summary> Always on, whatever the worksheet says </summary>
        ForceOn
    }
}
