namespace TalviMex.Manager
{
    /// <summary>
    /// Names for places in GlobalParams.StringsGUI (the GUI section of the language file) that
    /// plugins read by name.
    /// </summary>
    public static class StringsGUI
    {
        public enum StringID
        {
            /// <summary> The menu item that inserts a text region (010) </summary>
            textregion_MenuItem = 84
        }
    }
}
